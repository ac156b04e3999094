/*
 * Serves as an AssemblyResolve handler that supplies SharpZipLib, SharpCompress and ZstdSharp from
 * resources embedded in this executable when the runtime can't find them. The requested simple
 * name plus ".dll" is looked up in a fixed list, mapped to a manifest resource name, and the
 * resource's bytes are loaded as an assembly. Any other name, or a failure, returns null so the
 * runtime reports the load failure itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.东方仙盟打包
{
    public class NorbeTix_PackageLoader
    {


        public static Assembly obvotro_内景显化(object sender, ResolveEventArgs args)
        {
            try
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);
                string dllName = assemblyName.Name + ".dll";

                // The match is case-sensitive and ignores version and culture, so any requested
                // version of a listed library gets the single embedded copy.
                if (NorleLioEmbeddedDlls.Contains(dllName))
                {
                    // 正确的绝对路径
                    string resourceName = "NorleLio.NorbeTix.ECO.CompressionTools.NorleLioEmbeddedDlls." + dllName;

                    // The resource name is the fixed prefix plus the file name, e.g. ending in
                    // "NorleLioEmbeddedDlls.SharpCompress.dll", and must match how the build
                    // embeds the file.
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    { 
                        if (stream == null)
                        {
                            System.Windows.Forms.MessageBox.Show("未找到内嵌的 DLL 资源：" + resourceName, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return null;
                        }

                        byte[] assemblyBytes = new byte[stream.Length];

                        stream.Read(assemblyBytes, 0, assemblyBytes.Length);

                        // 加载程序集
                        return Assembly.Load(assemblyBytes);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("加载 DLL 失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return null;
        }

        // 内嵌的 DLL 名称列表
        private static readonly List<string> NorleLioEmbeddedDlls = new List<string>
        {
            "ICSharpCode.SharpZipLib.dll",
            "SharpCompress.dll",
            "ZstdSharp.dll"
        };
    }
}
