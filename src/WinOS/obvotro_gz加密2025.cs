/*
 * Turns a file into a Base64 text file by gzip-compressing its bytes, XORing them with the key's
 * UTF-8 bytes, and Base64-encoding the result. ReadFileThenCompressEncrypt runs these steps in
 * order, writes the text to the target path and also returns it. Reading it back means
 * Base64-decoding, XORing with the same key and gunzipping.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class obvotro_gz加密2025
    {
        /// <summary>
        /// 压缩、异或加密并Base64编码文件，然后保存到txt
        /// </summary>
        public static string ReadFileThenCompressEncrypt(string filePath, string key,string 目标路径)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("文件不存在", filePath);

            // 读取文件字节
            byte[] fileBytes = File.ReadAllBytes(filePath);

            // GZip压缩
            byte[] compressedBytes = GZipCompress(fileBytes);

            // 异或加密
            byte[] encryptedBytes = XorBytes(compressedBytes, key);

            // Base64编码
            string base64 = Convert.ToBase64String(encryptedBytes);

            // 写入txt
            File.WriteAllText(目标路径, base64, Encoding.UTF8);

            return base64;
        }

        /// <summary>
        /// GZip压缩字节数组
        /// </summary>
        private static byte[] GZipCompress(byte[] inputBytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(ms, CompressionLevel.Optimal))
                {
                    gzip.Write(inputBytes, 0, inputBytes.Length);
                }
                // ToArray is called after the gzip stream is disposed, so the buffer already holds
                // the gzip trailer. MemoryStream.ToArray still works on a closed stream.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 异或加密字节数组
        /// </summary>
        private static byte[] XorBytes(byte[] inputBytes, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] result = new byte[inputBytes.Length];
            for (int i = 0; i < inputBytes.Length; i++)
            {
                // The key repeats over the data: with a 3-byte key, byte 4 uses key byte 1. An
                // empty key makes the modulo divide by zero, so the key must not be empty.
                result[i] = (byte)(inputBytes[i] ^ keyBytes[i % keyBytes.Length]);
            }
            return result;
        }
    }
}
