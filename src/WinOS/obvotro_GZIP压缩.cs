/*
 * Compresses one file into a gzip file with System.IO.Compression, overwriting any existing
 * target, then prints the target path to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class obvotro_GZIP压缩
    {
        public static void 东方仙盟压缩GZIP(string sourceFilePath, string targetGzPath)
        {
            using (FileStream sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
            using (FileStream targetStream = new FileStream(targetGzPath, FileMode.Create, FileAccess.Write))
            using (GZipStream gzipStream = new GZipStream(targetStream, CompressionLevel.Optimal))
            {
                // The gzip stream is disposed before the target file stream, so it writes its
                // final block and trailer into the file before the file closes.
                sourceStream.CopyTo(gzipStream);
            }
            Console.WriteLine($"已压缩为: {targetGzPath}");
        }
    }
}
