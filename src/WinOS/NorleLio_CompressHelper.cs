/*
 * Writes ZIP or TAR archives from a mix of files and folders, and extracts them again, using
 * SharpZipLib streams. Compress picks a writer from the format string, and Decompress picks a
 * reader from the archive's extension; both create the destination folder first. Folders are
 * walked recursively, and each file becomes an entry named by its path below the selected folder,
 * joined with '/'. Extraction passes each entry name through ResolveEntryPath and skips entries
 * that would land outside the target folder. Only the ZIP path uses the password.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    /// <summary>
    /// Every member is static, and each call opens and closes its own streams.
    /// </summary>
    internal class NorleLio_CompressHelper
    {

        /// <summary>
        /// 压缩文件（支持文件/文件夹）
        /// </summary>
        public static void Compress(string[] sourcePaths, string targetPath, string password, string format)
        {
            // GetDirectoryName gives an empty string for a bare name like "out.zip"; then no
            // folder is created and the path is resolved against the current directory.
            string targetDir = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // Matched case-insensitively, e.g. "ZIP" selects ZIP. A null format throws here, and
            // an unknown one throws ArgumentException after the target folder may already exist.
            switch (format.ToLower())
            {
                case "zip":
                    CompressToZip(sourcePaths, targetPath, password);
                    break;
                case "tar":
                    CompressToTar(sourcePaths, targetPath);
                    break;
                case "rar":
                    break;
                default:
                    throw new ArgumentException("不支持的压缩格式");
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        public static void Decompress(string archivePath, string targetDir, string password)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // Only the last extension counts, case-insensitively: "a.ZIP" is read as ZIP, while
            // "a.tar.gz" yields ".gz" and throws ArgumentException.
            string ext = Path.GetExtension(archivePath).ToLower();
            switch (ext)
            {
                case ".zip":
                    DecompressZip(archivePath, targetDir, password);
                    break;
                case ".tar":
                    DecompressTar(archivePath, targetDir);
                    break;
                case ".rar":
                    break;
                default:
                    throw new ArgumentException("不支持的压缩格式");
            }
        }

        // ZIP 压缩（兼容3.0.2，需密码）
        private static void CompressToZip(string[] sourcePaths, string targetPath, string password)
        {
            // File.Create truncates an existing archive at targetPath. The usings dispose in
            // reverse order, so the ZipOutputStream finishes the archive before the FileStream is
            // closed.
            using (FileStream fs = File.Create(targetPath))
            using (ZipOutputStream zipStream = new ZipOutputStream(fs))
            {
                // 在设置密码前配置压缩级别
                zipStream.SetLevel(6);

                // 设置密码加密（3.0.2 兼容写法）
                if (!string.IsNullOrEmpty(password))
                {
                    // Set before any entry is added, so every entry written afterwards is
                    // encrypted with it; with a null or empty password the entries are written
                    // unencrypted.
                    zipStream.Password = password; 
                }

                // Sources that are neither an existing file nor folder are skipped without error.
                // For example, "D:/a/x.txt" plus folder "D:/a/img" holding "p.png" and "sub/q.png"
                // give entries "x.txt", "img/p.png" and "img/sub/q.png".
                foreach (var path in sourcePaths)
                {
                    if (File.Exists(path))
                    {
                        AddFileToZip(zipStream, path, "");
                    }
                    else if (Directory.Exists(path))
                    {
                        // For a folder path ending in a separator, Path.GetFileName returns an
                        // empty string, so that folder's contents go to the archive root instead
                        // of under its name.
                        AddDirToZip(zipStream, path, Path.GetFileName(path));
                    }
                }
            }
        }

        
        // ZIP 解压（兼容3.0.2，需密码）
        private static void DecompressZip(string zipPath, string targetDir, string password)
        {
            using (FileStream fs = File.OpenRead(zipPath))
            using (ZipInputStream zipStream = new ZipInputStream(fs))
            {
                // 设置解压密码
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password; // 3.0.2 设置密码
                }

                ZipEntry entry;
                // GetNextEntry positions the stream at the next entry's data, so reading zipStream
                // yields only that entry's bytes, which the CopyTo below relies on.
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    string entryPath = ResolveEntryPath(targetDir, entry.Name);
                    // Entries that resolve outside targetDir, such as "../x.txt", return null and
                    // are skipped silently.
                    if (entryPath == null)
                    {
                        continue;
                    }

                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(entryPath);
                    }
                    else
                    {
                        // 创建父目录
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        // The parent folder is created first because an archive can list a file
                        // without a separate folder entry; File.Create overwrites any file already
                        // at that path.
                        using (FileStream outStream = File.Create(entryPath))
                        {
                            // 解压文件到指定路径
                            zipStream.CopyTo(outStream);
                        }
                    }
                }
            }
        }
        

        // TAR 压缩
        private static void CompressToTar(string[] sourcePaths, string targetPath)
        {
            // The TAR is written uncompressed and takes no password; entry naming follows the same
            // rules as for ZIP.
            using (FileStream fs = File.Create(targetPath))
            using (TarOutputStream tarStream = new TarOutputStream(fs))
            {
                foreach (var path in sourcePaths)
                {
                    if (File.Exists(path))
                    {
                        AddFileToTar(tarStream, path, "");
                    }
                    else if (Directory.Exists(path))
                    {
                        AddDirToTar(tarStream, path, Path.GetFileName(path));
                    }
                }
            }
        }

        // TAR 解压
        private static void DecompressTar(string tarPath, string targetDir)
        {
            using (FileStream fs = File.OpenRead(tarPath))
            using (TarInputStream tarInputStream = new TarInputStream(fs))
            {
                TarEntry entry;
                while ((entry = tarInputStream.GetNextEntry()) != null)
                {
                    string entryPath = ResolveEntryPath(targetDir, entry.Name);
                    if (entryPath == null)
                    {
                        continue;
                    }

                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(entryPath);
                    }
                    else
                    {
                        // 创建父目录
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        using (FileStream outStream = File.Create(entryPath))
                        {
                            tarInputStream.CopyTo(outStream);
                        }
                    }
                }
            }
        }

        #region 内部工具方法

        // 计算条目在目标目录下的完整路径，超出目标目录时返回 null
        private static string ResolveEntryPath(string targetDir, string entryName)
        {
            // Both paths are made absolute so "." and ".." segments are collapsed before the
            // prefix comparison.
            string baseDir = Path.GetFullPath(targetDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling folder from passing the prefix test:
                // without it, "C:\out2\x" would start with "C:\out".
                baseDir += Path.DirectorySeparatorChar;
            }
            // A rooted entryName makes Path.Combine return it unchanged, so an absolute name
            // resolves outside baseDir and is rejected. Likewise, base "C:\out\" with
            // "../evil.txt" gives "C:\evil.txt" and returns null.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
            // The prefix comparison ignores case.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        // 添加文件到 ZIP
         private static void AddFileToZip(ZipOutputStream zipStream, string filePath, string parentDir)
        {
            // ZIP 条目名称（相对路径）
            string entryName = string.IsNullOrEmpty(parentDir)
                              ? Path.GetFileName(filePath)
                              : parentDir + "/" + Path.GetFileName(filePath);
            

            // The entry's timestamp is the moment of compression, not the file's own modification
            // time.
            ZipEntry entry = new ZipEntry(entryName)
            {
                DateTime = DateTime.Now
            };
            // PutNextEntry, the copy and CloseEntry must run in this order, because the bytes
            // written between them form this entry's data.
            zipStream.PutNextEntry(entry);

            using (FileStream fileStream = File.OpenRead(filePath))
            {
                fileStream.CopyTo(zipStream);
            }
            zipStream.CloseEntry();
        }

        // 添加文件夹到 ZIP（递归）
        private static void AddDirToZip(ZipOutputStream zipStream, string dirPath, string parentDir)
        {
            // 添加当前文件夹下的所有文件
            foreach (var file in Directory.GetFiles(dirPath))
            {
                // A folder's files are added before its subfolders. A folder without files
                // produces no entry, so empty folders are not recreated on extraction.
                AddFileToZip(zipStream, file, parentDir);
            }

            // 递归添加子文件夹
            foreach (var subDir in Directory.GetDirectories(dirPath))
            {
                string subDirName = Path.GetFileName(subDir);
                // Entry names use '/' whatever the platform separator, e.g. parent "img" and
                // subfolder "sub" give "img/sub".
                string newParentDir = string.IsNullOrEmpty(parentDir) ? subDirName : parentDir + "/" + subDirName;
                AddDirToZip(zipStream, subDir, newParentDir);
            }
        }

        // 添加文件到 TAR
        private static void AddFileToTar(TarOutputStream tarStream, string filePath, string parentDir)
        {
            string entryName = string.IsNullOrEmpty(parentDir)
                              ? Path.GetFileName(filePath)
                              : parentDir + "/" + Path.GetFileName(filePath);

            // CreateEntryFromFile fills the header, including the size, from the file on disk;
            // only the name is then replaced with the relative entry name.
            TarEntry entry = TarEntry.CreateEntryFromFile(filePath);
            entry.Name = entryName;
            tarStream.PutNextEntry(entry);

            using (FileStream fileStream = File.OpenRead(filePath))
            {
                fileStream.CopyTo(tarStream);
            }
            tarStream.CloseEntry();
        }

        // 添加文件夹到 TAR（递归）
        private static void AddDirToTar(TarOutputStream tarStream, string dirPath, string parentDir)
        {
            // Same traversal order and naming as AddDirToZip.
            foreach (var file in Directory.GetFiles(dirPath))
            {
                AddFileToTar(tarStream, file, parentDir);
            }

            foreach (var subDir in Directory.GetDirectories(dirPath))
            {
                string subDirName = Path.GetFileName(subDir);
                string newParentDir = string.IsNullOrEmpty(parentDir) ? subDirName : parentDir + "/" + subDirName;
                AddDirToTar(tarStream, subDir, newParentDir);
            }
        }
        #endregion
    }
}
