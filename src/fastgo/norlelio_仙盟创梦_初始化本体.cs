/*
 * Handles the program's command-line switches: /register anywhere among the arguments passes this
 * executable's path to the context-menu helper, while /compress and /decompress only count as the
 * first argument.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.fastgo
{
    /// <summary>
    /// 东方仙盟主程序类
    /// </summary>
    /// <remarks>
    /// 东方仙盟是一套Windows桌面应用程序，提供压缩/解压缩功能并集成到系统右键菜单
    /// 主要功能包括：ZIP格式的压缩解压缩、系统右键菜单集成
    /// </remarks>
    public class norlelio_仙盟创梦_初始化本体
    {
        /// <summary>
        /// 应用程序入口点
        /// </summary>
        /// <param name="args">命令行参数</param>
        /// <remarks>
        /// 处理以下命令行参数：
        /// - /register: 注册右键菜单
        /// </remarks>
        public static void 仙盟创梦_初始化本体(string[] args)
        {
            // 检查注册命令
            if (args.Contains("/register"))
            {
                // The success message is shown as soon as the call returns; with no recognized
                // switch the method does nothing.
                NorleLio_ContextMenuHelper.solmetix_注册所有(Application.ExecutablePath);
                MessageBox.Show("右键菜单注册成功！");
                return;
            }

            // 处理压缩命令
            if (args.Length >= 2 && args[0] == "/compress")
            {
                // Every argument after the switch is gathered as a path, whereas /decompress below
                // accepts exactly one path.
                var filesToCompress = args.Skip(1).ToArray();
                return;
            }

            // 处理解压缩命令
            if (args.Length == 2 && args[0] == "/decompress")
            {
                var zipFile = args[1];
                return;
            }
            
        }
    }
}
