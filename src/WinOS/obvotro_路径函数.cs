/*
 * Two static path helpers that reject null or empty input and paths existing as neither file nor
 * folder, then branch on whether the path is a file.
 */
using System;
using System.IO;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class obvotro_路径函数
    {
        /// <summary>
        /// 获取指定路径的上一层目录路径
        /// </summary>
        /// <param name="path">文件或文件夹的绝对路径</param>
        /// <returns>上一层目录的路径</returns>
        /// <exception cref="ArgumentNullException">参数为空时抛出</exception>
        /// <exception cref="FileNotFoundException">路径不存在时抛出</exception>
        public static string GetParentDirectoryPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path), "路径不能为空");
            }

            if (!File.Exists(path) && !Directory.Exists(path))
            {
                throw new FileNotFoundException("路径不存在", path);
            }

            // 如果是文件，返回其所在目录
            if (File.Exists(path))
            {
                return Path.GetDirectoryName(path);
            }

            // 如果是目录，返回父目录
            DirectoryInfo directory = new DirectoryInfo(path);
            return directory.Parent?.FullName ?? path; // 如果已经是根目录则返回自身
        }

        /// <summary>
        /// 获取不带扩展名的文件夹或文件名
        /// </summary>
        /// <param name="path">文件或文件夹的路径</param>
        /// <returns>不带扩展名的名称</returns>
        /// <exception cref="ArgumentNullException">参数为空时抛出</exception>
        /// <exception cref="FileNotFoundException">路径不存在时抛出</exception>
        public static string GetNameWithoutExtension(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path), "路径不能为空");
            }

            if (!File.Exists(path) && !Directory.Exists(path))
            {
                throw new FileNotFoundException("路径不存在", path);
            }

            // Files lose only their last extension, so report.v2.txt becomes report.v2, while
            // folder names keep every dot, so my.data stays my.data.
            if (File.Exists(path))
            {
                return Path.GetFileNameWithoutExtension(path);
            }
            else
            {
                return new DirectoryInfo(path).Name;
            }
        }
    }
}
