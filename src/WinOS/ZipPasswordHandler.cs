/*
 * Extracts a zip file into a folder with SharpZipLib, asking for a password when reading fails
 * with what looks like a password error. DecompressWithPasswordCheck first tries with no password.
 * Each failure that IsPasswordRequiredException judges password-related shows PasswordInputForm
 * and restarts the whole extraction from the start of the file with the new password. Any other
 * failure, a cancelled prompt, or too many wrong passwords ends the loop with a message box;
 * success also shows one.
 */
using System;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class ZipPasswordHandler
    {
        public static void DecompressWithPasswordCheck(string zipFilePath, string targetDirectory)
        {
            if (!System.IO.File.Exists(zipFilePath))
            {
                MessageBox.Show("文件不存在", "错误-obvotro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string passwordInput = null;
            bool success = false;
            // Tracing the counter: the first try has no password, and failures set attempts to 1,
            // 2 and 3, prompting each time. The fourth failure makes attempts 4, which exceeds 3
            // and stops, so the user gets at most three password prompts.
            int maxAttempts = 3; // 最大尝试次数
            int attempts = 0;

            while (!success && attempts <= maxAttempts)
            {
                try
                {
                    // 确保目标目录存在
                    if (!System.IO.Directory.Exists(targetDirectory))
                    {
                        System.IO.Directory.CreateDirectory(targetDirectory);
                    }

                    // The archive is reopened on every pass because the previous stream was
                    // disposed when the exception left the using block.
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(zipFilePath))
                    using (ZipInputStream zipStream = new ZipInputStream(fs))
                    {
                        // 设置密码（如果有）
                        if (!string.IsNullOrEmpty(passwordInput))
                        {
                            zipStream.Password = passwordInput;
                        }

                        // The root ends with exactly one separator so the prefix check below
                        // matches only paths inside the folder. Without it, a target of C:\out
                        // would also accept C:\outside\x.
                        string targetRoot = System.IO.Path.GetFullPath(targetDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;

                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            // 组合目标路径
                            string filePath = System.IO.Path.Combine(targetDirectory, entry.Name);
                            // 安全检查：防止路径遍历攻击
                            filePath = System.IO.Path.GetFullPath(filePath);
                            if (!filePath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            if (entry.IsDirectory)
                            {
                                // 创建子目录
                                System.IO.Directory.CreateDirectory(filePath);
                            }
                            else
                            {
                                // 确保所有父目录已创建
                                string directory = System.IO.Path.GetDirectoryName(filePath);
                                if (!System.IO.Directory.Exists(directory))
                                {
                                    System.IO.Directory.CreateDirectory(directory);
                                }

                                // 写入文件，确保不需要覆盖确认
                                using (System.IO.FileStream fileOutput = System.IO.File.Create(filePath))
                                {
                                    // Entries are copied in 4096-byte chunks. File.Create above
                                    // truncates any existing file, so a retry overwrites whatever
                                    // an earlier pass wrote.
                                    byte[] buffer = new byte[4096];
                                    int bytesRead;
                                    while ((bytesRead = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        fileOutput.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }
                        }
                    }
                    success = true;
                    MessageBox.Show("解压成功！", "提示-obvotro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // 检查是否是密码错误
                    if (IsPasswordRequiredException(ex))
                    {
                        attempts++;
                        if (attempts > maxAttempts)
                        {
                            MessageBox.Show("密码错误，已达到最大尝试次数", "错误-obvotro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }
                        // 弹出密码输入对话框
                        using (PasswordInputForm passwordForm = new PasswordInputForm())
                        {
                            if (passwordForm.ShowDialog() == DialogResult.OK)
                            {
                                passwordInput = passwordForm.Password;
                            }
                            else
                            {
                                // 用户取消输入
                                MessageBox.Show("解压已取消", "提示-obvotro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // 其他异常处理
                        MessageBox.Show($"解压失败: {ex.Message}", "错误-obvotro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
            }
        }

        private static bool IsPasswordRequiredException(Exception ex)
        {
            // 检查是否是密码错误异常
            if (ex is System.Security.Cryptography.CryptographicException) return true;

            // 检查异常消息中是否包含密码相关关键词
            string message = ex.Message.ToLower();
            // Apart from CryptographicException, the match is by text: a lowercased message
            // containing password, encrypted, or the Chinese words for password or encryption
            // counts as a password problem. Other errors whose message mentions these words also
            // lead to a prompt.
            return message.Contains("password") ||
                   message.Contains("密码") ||
                   message.Contains("encrypted") ||
                   message.Contains("加密");
        }
    }
}
