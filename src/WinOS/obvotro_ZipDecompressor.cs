/*
 * Extracts a ZIP archive into a target folder with SharpZipLib's ZipInputStream, reading entries
 * one by one and writing each file in 4096-byte chunks. Decompress opens the archive, checks each
 * entry's resolved path against the target root, and reports through StatusChanged and
 * ProgressChanged. When an error looks password-related according to IsPasswordRequiredException,
 * it asks for a password in a dialog and retries from the start of the archive. Cancel sets a flag
 * checked between entries and chunks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

// 定义事件参数委托
public delegate void ProgressChangedEventHandler(long bytesProcessed, long totalBytes);
public delegate void StatusChangedEventHandler(string status);

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class obvotro_ZipDecompressor
    {
        private string _zipFilePath;
        private string _targetDirectory;
        private string _password;
        private bool _isCancelled;

        /// <summary>
        /// 解压进度变更事件
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// 解压状态变更事件
        /// </summary>
        public event StatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Neither path is checked here; the password starts unset and is filled only by the retry
        /// dialog inside Decompress.
        /// </summary>
        public obvotro_ZipDecompressor(string zipFilePath, string targetDirectory)
        {
            _zipFilePath = zipFilePath;
            _targetDirectory = targetDirectory;
            _isCancelled = false;
        }

        public void Cancel()
        {
            _isCancelled = true;
        }

        public void Decompress()
        {
            if (!File.Exists(_zipFilePath))
            {
                OnStatusChanged("ZIP文件不存在");
                return;
            }

            // 确保目标目录存在
            if (!Directory.Exists(_targetDirectory))
            {
                Directory.CreateDirectory(_targetDirectory);
                OnStatusChanged("创建目标目录: " + _targetDirectory);
            }

            int maxAttempts = 3;
            int attempts = 0;
            bool success = false;

            // Each pass reopens the archive and extracts from the first entry, so files written by
            // an earlier failed pass are overwritten by File.Create. At most two password prompts
            // appear: the third password-related failure ends the run.
            while (!success && attempts < maxAttempts && !_isCancelled)
            {
                try
                {
                    using (FileStream fsInput = File.OpenRead(_zipFilePath))
                    {
                        // totalBytes is the archive's length on disk, while processedBytes counts
                        // extracted bytes, so the two measure different things.
                        long totalBytes = fsInput.Length;
                        long processedBytes = 0;

                        using (var zipStream = new ZipInputStream(fsInput))
                        {
                            if (!string.IsNullOrEmpty(_password))
                            {
                                zipStream.Password = _password;
                            }

                            string targetRoot = Path.GetFullPath(_targetDirectory);
                            // The trailing separator keeps a sibling such as C:\out2 from passing
                            // the prefix test for the root C:\out.
                            if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                targetRoot += Path.DirectorySeparatorChar;
                            }

                            ZipEntry entry;
                            while ((entry = zipStream.GetNextEntry()) != null && !_isCancelled)
                            {
                                string entryPath = Path.Combine(_targetDirectory, entry.Name);
                                entryPath = Path.GetFullPath(entryPath);

                                // 防止路径遍历
                                if (!entryPath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                                {
                                    OnStatusChanged("跳过潜在的路径遍历攻击: " + entry.Name + ",pd:" + _targetDirectory);
                                    continue;
                                }

                                OnStatusChanged("正在解压: " + entry.Name);

                                if (entry.IsDirectory)
                                {
                                    Directory.CreateDirectory(entryPath);
                                }
                                else
                                {
                                    // Parent folders are created on demand because an archive need
                                    // not contain separate directory entries.
                                    string entryDir = Path.GetDirectoryName(entryPath);
                                    if (!Directory.Exists(entryDir))
                                    {
                                        Directory.CreateDirectory(entryDir);
                                    }

                                    using (FileStream fsOut = File.Create(entryPath))
                                    {
                                        byte[] buffer = new byte[4096];
                                        int readBytes;

                                        while ((readBytes = zipStream.Read(buffer, 0, buffer.Length)) > 0 && !_isCancelled)
                                        {
                                            fsOut.Write(buffer, 0, readBytes);
                                            processedBytes += readBytes;
                                            OnProgressChanged(processedBytes, totalBytes);
                                        }
                                    }

                                    // A cancel mid-file returns at once; the partly written file
                                    // has already been closed by the using block.
                                    if (_isCancelled)
                                    {
                                        OnStatusChanged("解压已取消");
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    success = true;
                    OnStatusChanged("解压完成");
                }
                catch (Exception ex)
                {
                    // Only password-like errors lead to a retry; any other exception is reported
                    // as status and ends the run.
                    if (IsPasswordRequiredException(ex))
                    {
                        attempts++;
                        if (attempts >= maxAttempts)
                        {
                            OnStatusChanged("达到最大密码尝试次数");
                            return;
                        }

                        using (PasswordInputForm passwordForm = new PasswordInputForm())
                        {
                            if (passwordForm.ShowDialog() == DialogResult.OK)
                            {
                                _password = passwordForm.Password;
                                OnStatusChanged("使用新密码重试解压");
                            }
                            else
                            {
                                OnStatusChanged("用户取消密码输入");
                                return;
                            }
                        }
                    }
                    else
                    {
                        OnStatusChanged("解压完成,结果代码: " + ex.Message);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Treats a CryptographicException, or any message holding a password or encryption keyword
        /// in English or Chinese, as a missing or wrong password. The message is lowercased first,
        /// so Password and PASSWORD match too.
        /// </summary>
        private bool IsPasswordRequiredException(Exception ex)
        {
            if (ex is CryptographicException)
            {
                return true;
            }

            string message = ex.Message.ToLower();
            return message.Contains("password") || message.Contains("密码") || message.Contains("encrypted") || message.Contains("加密");
        }

        /// <summary>
        /// Both raisers call handlers synchronously and do nothing when none is attached.
        /// </summary>
        protected virtual void OnProgressChanged(long bytesProcessed, long totalBytes)
        {
            ProgressChanged?.Invoke(bytesProcessed, totalBytes);
        }

        protected virtual void OnStatusChanged(string status)
        {
            StatusChanged?.Invoke(status);
        }
    }
}
