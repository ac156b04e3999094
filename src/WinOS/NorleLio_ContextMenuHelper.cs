/*
 * Writes and removes Explorer right-click menu entries that launch this program with a
 * command-line switch and the clicked path. Each entry is a shell\<name> key whose default value
 * is the menu text and whose command subkey holds the command line. RegisterCompressMenu,
 * RegisterDecompressMenu and UnregisterMenu work under the current user's Software\Classes with
 * keys ending in WithMyTool. solmetix_注册所有 and solmetix_卸载所有 go through HKEY_CLASSES_ROOT with
 * names built from a NorbeTixGarlavex prefix. Each removal method clears only its own family of
 * keys.
 */
using Microsoft.Win32;
using System.IO;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class NorleLio_ContextMenuHelper
    {
        // 向注册表注册压缩菜单
        public static void RegisterCompressMenu(string 本软件路径)
        {
            // 压缩选中文件
            using (RegistryKey compressFileKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\*\shell\NorbeTixCompressWithMyTool"))
            using (RegistryKey compressFileCommandKey = compressFileKey.CreateSubKey("command"))
            {
                compressFileKey.SetValue("", "压缩选中项-obvotro");
                // Explorer replaces %1 with the clicked item's path. Both paths are quoted so
                // spaces survive, giving for example "C:\Tools\app.exe" /compress "D:\My
                // Files\a.txt".
                compressFileCommandKey.SetValue("", $"\"{本软件路径}\" /compress \"%1\"");
            }
            // 压缩选中文件夹
            using (RegistryKey compressFolderKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\Directory\shell\NorbeTixCompressWithMyTool"))
            using (RegistryKey compressFolderCommandKey = compressFolderKey.CreateSubKey("command"))
            {
                compressFolderKey.SetValue("", "压缩此文件夹-obvotro");
                compressFolderCommandKey.SetValue("", $"\"{本软件路径}\" /compress \"%1\"");
            }
            using (RegistryKey compressCurrentFolderKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\Directory\Background\shell\NorbeTixCompressWithMyTool"))
            using (RegistryKey compressCurrentFolderCommandKey = compressCurrentFolderKey.CreateSubKey("command"))
            {
                compressCurrentFolderKey.SetValue("", "压缩选中项-obvotro");
                // A click on a folder's empty background has no selected item, so %V is used;
                // Explorer fills it with the folder being viewed.
                compressCurrentFolderCommandKey.SetValue("", $"\"{本软件路径}\" /compress \"%V\"");
            }
        }

        // 向注册表注册解压菜单（仅支持zip）
        public static void RegisterDecompressMenu(string 本软件路径)
        {
            // SystemFileAssociations\.zip attaches the entry to the .zip extension whatever
            // program owns that type, so it appears only on .zip files.
            using (RegistryKey decompressKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\SystemFileAssociations\.zip\shell\NorbeTixDecompressWithMyTool"))
            using (RegistryKey decompressCommandKey = decompressKey.CreateSubKey("command"))
            {
                decompressKey.SetValue("", "解压到当前目录-obvotro");
                decompressCommandKey.SetValue("", $"\"{本软件路径}\" /decompress \"%1\"");
            }
        }
        // 移除右键菜单注册
        public static void UnregisterMenu()
        {
            // The false argument makes each deletion skip a missing key instead of throwing, so
            // this can run when nothing, or only part, was registered.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\*\shell\NorbeTixCompressWithMyTool", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\Directory\shell\NorbeTixCompressWithMyTool", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\Directory\Background\shell\NorbeTixCompressWithMyTool", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\SystemFileAssociations\.zip\shell\NorbeTixDecompressWithMyTool", false);

        }

        /// <summary>
        /// 注册右键菜单
        /// </summary>
        /// <param name="exePath">程序路径</param>
        /// <param name="registryPath">注册分栏</param>
        /// <param name="menuName">注册名称</param>
        /// <param name="menuText">注册中文</param>
        /// <param name="iconIndex">注册图标位置</param>
        public static void solmetix_注册右键(string exePath, string registryPath, string menuName, string menuText, int iconIndex = 0,string 命令行 = "")
        {
            string keyPath = registryPath + "\\shell\\" + menuName;
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(keyPath))
            {
                key.SetValue("", menuText);
                // The Icon value has the form "path",index, so the menu shows the icon at
                // iconIndex inside the executable.
                key.SetValue("Icon", string.Format("\"{0}\",{1}", exePath, iconIndex));
                key.SetValue("MultiSelectModel", "Player");
            }
            using (RegistryKey commandKey = Registry.ClassesRoot.CreateSubKey(keyPath + "\\command"))
            {
                commandKey.SetValue("", "\"" + exePath + "\" /" + 命令行 + " \"%1\"");
                // This second write to the same default value replaces the line above. The stored
                // command is therefore the quoted exe path, the switch quoted with its slash, and
                // %V, for example "app.exe"  "/compress" "%V".
                commandKey.SetValue("", "\"" + exePath + "\"  \"/"+ 命令行 + "\" \"%V\"");
            }
        }

        /// <summary>
        /// 卸载右键菜单
        /// </summary>
        /// <param name="registryPath">注册分栏</param>
        /// <param name="menuName">注册名称</param>
        public static void solmetix_卸载右键(string registryPath, string menuName)
        {
            string keyPath = registryPath + "\\shell\\" + menuName;
            Registry.ClassesRoot.DeleteSubKeyTree(keyPath, false);
        }

        public static void solmetix_注册所有(string exePath)
        {
            string 注册名左边 = "NorbeTix"+"Garlavex";
            // Each call produces a key such as *\shell\NorbeTixGarlavexCompress. The last argument
            // becomes the switch the program receives.
            solmetix_注册右键(exePath, "*", 注册名左边 + "Compress", "压缩文件-【obvotro】", 0, "compress");
            solmetix_注册右键(exePath, "*", 注册名左边 + "Decompress", "解压文件-【obvotro】", 0, "decompress");

            solmetix_注册右键(exePath, "Directory", 注册名左边 + "Compress", "压缩文件夹-【obvotro】", 0, "compress");
            solmetix_注册右键(exePath, "Directory", 注册名左边 + "Decompress", "解压文件夹-【obvotro】", 0, "decompress");

            solmetix_注册右键(exePath, "*", 注册名左边 + "gzcompress", "站点压缩gz-【obvotro】", 0, "gzcompress");
            solmetix_注册右键(exePath, "*", 注册名左边 + "googlejspass", "GCC-JS加密-【obvotro】", 0, "googlejspass");
            solmetix_注册右键(exePath, "*", 注册名左边 + "gzcompresswithwlzc", "仙盟2025加密-【obvotro】", 0, "gzcompresswithwlzc");

        }
        public static void solmetix_卸载所有()
        {
            string 注册名左边 = "NorbeTix" + "Garlavex";
            solmetix_卸载右键("*", 注册名左边 + "Compress");
            solmetix_卸载右键("*", 注册名左边 + "Decompress");
            solmetix_卸载右键("*", 注册名左边 + "gzcompress");
            solmetix_卸载右键("*", 注册名左边 + "googlejspass");
            solmetix_卸载右键("*", 注册名左边 + "gzcompresswithwlzc");
            solmetix_卸载右键("Directory", 注册名左边 + "Compress");
            solmetix_卸载右键("Directory", 注册名左边 + "Decompress");
            // Besides the seven entries registered by solmetix_注册所有, this also removes a
            // Directory\Background entry ending in CompressMULSelected.
            solmetix_卸载右键("Directory\\Background", 注册名左边 + "CompressMULSelected");
        }
    }
}
