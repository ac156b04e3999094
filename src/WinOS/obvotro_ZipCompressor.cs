/*
 * Builds a ZIP archive with SharpZipLib from files and folders given up front, and supplies a
 * small WinForms dialog for an optional password. Compress first checks that every source exists.
 * It then sums their sizes through CalculateTotalBytes so progress has a total, and streams each
 * file into one ZipOutputStream, walking folders recursively through AddDirectoryToZip and
 * AddFileToZip. Entry names come from GetEntryName, which uses GetRelativePath to keep folder
 * structure. A shared cancellation flag set by Cancel is checked between sources, files and buffer
 * chunks, and callers learn the outcome only through the StatusChanged, ProgressChanged and
 * Completion events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;
using System.Linq;

// 定义事件参数委托
public delegate void CompressProgressChangedEventHandler(long bytesProcessed, long totalBytes);
public delegate void CompressStatusChangedEventHandler(string status);
public delegate void CompressCompletionEventHandler(bool success);

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class obvotro_ZipCompressor
    {
        private string[] _sourcePaths;
        private string _targetZipPath;
        private string _password;
        private int _compressionLevel;
        public bool _isCancelled;
        /// <summary>
        /// Denominator for every progress report; CalculateTotalBytes fills it before any entry is
        /// written, and a value of zero ends Compress without creating an archive.
        /// </summary>
        private long _totalBytesToProcess;

        /// <summary>
        /// 压缩进度变更事件
        /// </summary>
        public event CompressProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// 压缩状态变更事件
        /// </summary>
        public event CompressStatusChangedEventHandler StatusChanged;

        /// <summary>
        /// 压缩完成事件
        /// </summary>
        public event CompressCompletionEventHandler Completion;

        /// <summary>
        /// Only the two paths are null-checked; a null or empty password means no encryption, and
        /// compressionLevel is handed to SharpZipLib's SetLevel, whose scale runs from 0 to 9.
        /// </summary>
        public obvotro_ZipCompressor(string[] sourcePaths, string targetZipPath, string password = null, int compressionLevel = 6)
        {
            _sourcePaths = sourcePaths ?? throw new ArgumentNullException(nameof(sourcePaths));
            _targetZipPath = targetZipPath ?? throw new ArgumentNullException(nameof(targetZipPath));
            _password = password;
            _compressionLevel = compressionLevel;
            _isCancelled = false;
            _totalBytesToProcess = 0;
        }

        public bool IsCancelled
        {
            get { return _isCancelled; }
            private set { _isCancelled = value; }
        }

        public void Cancel()
        {
            _isCancelled = true;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. Every exit, including the early returns inside
        /// the try block, passes through finally, so Completion fires once per call: false when a
        /// source is missing or an exception occurs, true when nothing needs compressing or all
        /// sources were written.
        /// </summary>
        public void Compress()
        {
            bool success = false;

            try
            {
                // 验证源路径
                foreach (var path in _sourcePaths)
                {
                    // One missing path stops the whole run before any folder or archive is
                    // created.
                    if (!File.Exists(path) && !Directory.Exists(path))
                    {
                        OnStatusChanged($"源路径不存在: {path}");
                        return;
                    }
                }

                // 确保目标目录存在
                string targetDir = Path.GetDirectoryName(_targetZipPath);
                // A bare file name gives an empty targetDir, which means the current folder.
                if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                    OnStatusChanged($"创建目标目录: {targetDir}");
                }

                // 计算总字节数用于进度报告
                OnStatusChanged("正在计算文件大小...");
                // An I/O error while walking folders here, such as a denied directory, lands in
                // the catch below and is reported only as a status message.
                CalculateTotalBytes();

                // Reached when the sources hold only empty folders or zero-length files; no
                // archive is written, yet the run counts as successful.
                if (_totalBytesToProcess == 0)
                {
                    OnStatusChanged("没有可压缩的文件内容");
                    success = true;
                    return;
                }

                // File.Create overwrites an existing archive at the target path; disposing
                // zipStream finishes the archive's central directory before the file is closed.
                using (FileStream fsOut = File.Create(_targetZipPath))
                using (var zipStream = new ZipOutputStream(fsOut))
                {
                    zipStream.SetLevel(_compressionLevel);

                    // 设置密码
                    if (!string.IsNullOrEmpty(_password))
                    {
                        // Entries written after this point are encrypted; an empty string from the
                        // dialog counts as no password because of the IsNullOrEmpty check above.
                        zipStream.Password = _password;
                        OnStatusChanged("使用密码保护压缩文件");
                    }
                    else
                    {
                        OnStatusChanged("创建无密码的压缩文件");
                    }

                    // Running byte count handed to each helper so progress events stay cumulative
                    // across sources; each helper returns the bytes it added, which are summed
                    // here.
                    long processedBytes = 0;

                    foreach (var sourcePath in _sourcePaths)
                    {
                        if (_isCancelled)
                        {
                            break;
                        }

                        if (File.Exists(sourcePath))
                        {
                            // Example: a first file of 10000 bytes reports 4096, 8192 and 10000,
                            // returns 10000, and the next source starts counting from 10000.
                            processedBytes += AddFileToZip(zipStream, sourcePath, processedBytes);
                        }
                        else if (Directory.Exists(sourcePath))
                        {
                            // 获取文件夹的父目录作为根目录
                            string parentDir = Path.GetDirectoryName(sourcePath);
                            processedBytes += AddDirectoryToZip(zipStream, sourcePath, parentDir, processedBytes);
                        }
                    }

                    if (!_isCancelled)
                    {
                        success = true;
                        OnStatusChanged("压缩完成");
                    }
                    else
                    {
                        OnStatusChanged("压缩已取消");
                    }
                }
            }
            catch (Exception ex)
            {
                OnStatusChanged($"压缩错误: {ex.Message}");
                success = false;
            }
            finally
            {
                // 取消时删除不完整的ZIP文件
                if (!success && _isCancelled)
                {
                    if (File.Exists(_targetZipPath))
                    {
                        try
                        {
                            File.Delete(_targetZipPath);
                        }
                        catch
                        {
                            // 忽略删除文件时的异常
                        }
                    }
                }
                // Raised after the cleanup, so on cancellation a handler looking at the target
                // path already finds the partial archive removed.
                OnCompletion(success);
            }
        }

        /// <summary>
        /// Resets before summing, so repeated Compress calls on one instance don't accumulate; a
        /// path that vanished since validation is skipped by both branches.
        /// </summary>
        private void CalculateTotalBytes()
        {
            _totalBytesToProcess = 0;
            foreach (var path in _sourcePaths)
            {
                if (File.Exists(path))
                {
                    _totalBytesToProcess += new FileInfo(path).Length;
                }
                else if (Directory.Exists(path))
                {
                    _totalBytesToProcess += CalculateDirectorySize(path);
                }
            }
        }

        /// <summary>
        /// Depth-first sum of file lengths in directory and every nested subfolder; empty folders
        /// add zero. It visits the same files AddDirectoryToZip later writes.
        /// </summary>
        private long CalculateDirectorySize(string directory)
        {
            long size = 0;
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                size += new FileInfo(file).Length;
            }

            string[] subDirectories = Directory.GetDirectories(directory);
            foreach (string subDir in subDirectories)
            {
                size += CalculateDirectorySize(subDir);
            }

            return size;
        }

        /// <summary>
        /// Writes one file as one entry and returns its full length for the caller's running count;
        /// processedBytes is a local copy used only for the progress events raised while copying.
        /// </summary>
        private long AddFileToZip(ZipOutputStream zipStream, string filePath, long processedBytes)
        {
            if (_isCancelled)
                return 0;

            var fileInfo = new FileInfo(filePath);
            long fileSize = fileInfo.Length;

            OnStatusChanged($"正在压缩: {fileInfo.Name}");

            var entry = new ZipEntry(GetEntryName(filePath))
            {
                DateTime = fileInfo.LastWriteTime,
                Size = fileSize
            };

            zipStream.PutNextEntry(entry);

            using (FileStream fsInput = File.OpenRead(filePath))
            {
                byte[] buffer = new byte[4096];
                int readBytes;

                // The flag is checked after every read, so a cancel takes effect within one
                // 4096-byte chunk; the entry is still closed after the loop.
                while ((readBytes = fsInput.Read(buffer, 0, buffer.Length)) > 0 && !_isCancelled)
                {
                    zipStream.Write(buffer, 0, readBytes);
                    processedBytes += readBytes;
                    OnProgressChanged(processedBytes, _totalBytesToProcess);
                }
            }

            zipStream.CloseEntry();
            return fileSize;
        }

        /// <summary>
        /// Adds the files directly inside directory first, then recurses into each subfolder,
        /// returning the bytes of everything it added. Passing processedBytes + bytes keeps the
        /// offset right: after files of 100 and 200 bytes, the first subfolder starts at
        /// processedBytes + 300. Empty folders produce no entries.
        /// </summary>
        private long AddDirectoryToZip(ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream, string directory, string rootDir, long processedBytes)
        {
            if (_isCancelled)
                return 0;

            long bytes = 0;

            // 添加文件
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                if (_isCancelled) break;
                bytes += AddFileToZip(zipStream, file, processedBytes + bytes);
            }

            // 递归处理子目录
            string[] subDirectories = Directory.GetDirectories(directory);
            foreach (string subDir in subDirectories)
            {
                if (_isCancelled) break;
                bytes += AddDirectoryToZip(zipStream, subDir,rootDir, processedBytes + bytes);
            }

            return bytes;
        }

        /// <summary>
        /// 获取相对路径,正确处理同级文件夹和父级文件夹的情况
        /// </summary>
        private string GetRelativePath(string relativeTo, string path)
        {
            // Builds a '/'-joined path from relativeTo to path by comparing separator-split
            // segments case-insensitively. Example: C:\a\b and C:\a\c\d.txt split into [C:, a, b]
            // and [C:, a, c, d.txt]; two segments match, one level is climbed, giving ../c/d.txt.
            relativeTo = relativeTo.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // 如果是同一目录,返回当前目录
            if (string.Equals(relativeTo, path, StringComparison.OrdinalIgnoreCase))
            {
                return ".";
            }

            // 分解路径为部分
            string[] relativeParts = relativeTo.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            string[] pathParts = path.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            // 找到共同前缀
            int commonLength = 0;
            for (int i = 0; i < relativeParts.Length && i < pathParts.Length; i++)
            {
                if (!string.Equals(relativeParts[i], pathParts[i], StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                commonLength++;
            }

            // 如果没有共同路径,返回原始路径(绝对路径)
            if (commonLength == 0)
            {
                // Reached when even the first segments differ, such as another drive; the input
                // path comes back whole, still using the platform separator.
                return path;
            }

            // 计算需要返回的上级目录数
            int levelsUp = relativeParts.Length - commonLength;
            List<string> relativePathParts = new List<string>();

            // 添加返回上级的部分
            for (int i = 0; i < levelsUp; i++)
            {
                relativePathParts.Add("..");
            }

            // 添加目标路径剩余部分
            for (int i = commonLength; i < pathParts.Length; i++)
            {
                relativePathParts.Add(pathParts[i]);
            }

            return string.Join("/", relativePathParts);
        }

        /// <summary>
        /// With one folder selected, names are relative to that folder, so its own name is not
        /// stored: source D:\docs and file D:\docs\sub\x.txt give sub/x.txt.
        /// </summary>
        private string GetEntryName(string path)
        {
            // 如果是选择的单个文件夹,返回相对于该文件夹的路径
            if (_sourcePaths.Length == 1 && Directory.Exists(_sourcePaths[0]))
            {
                string relativePath = GetRelativePath(_sourcePaths[0], path);
                return relativePath.Replace(Path.DirectorySeparatorChar, '/');
            }

            // 如果是多个文件夹或文件，保留它们相对于共同父目录的路径
            else
            {
                // Contains is an exact, case-sensitive match against the source list. Example with
                // sources D:\docs and D:\a.txt: a.txt is stored as a.txt, while D:\docs\sub\x.txt
                // is taken relative to D:\, the first source's parent, as docs/sub/x.txt.
                string fileName = Path.GetFileName(path);

                // With several sources a selected file is stored by bare name, while files inside
                // a selected folder keep their path below the first source's parent.
                if (_sourcePaths.Contains(path))
                {
                    return fileName; // 直接返回文件名         
                }
                else
                {
                    // 获取相对于第一个源路径的相对路径
                    string relativeDirectoryPath = GetRelativePath(Path.GetDirectoryName(_sourcePaths[0]), path);
                    // 确保路径分隔符统一为'/'
                    return relativeDirectoryPath.Replace(Path.DirectorySeparatorChar, '/');
                }
            }
        }

        /// <summary>
        /// These raisers run handlers synchronously on the thread executing Compress and do nothing
        /// when no handler is attached.
        /// </summary>
        protected virtual void OnProgressChanged(long bytesProcessed, long totalBytes)
        {
            ProgressChanged?.Invoke(bytesProcessed, totalBytes);
        }

        protected virtual void OnStatusChanged(string status)
        {
            StatusChanged?.Invoke(status);
        }

        protected virtual void OnCompletion(bool success)
        {
            Completion?.Invoke(success);
        }
    }

    public class CompressPasswordForm : Form
    {
        public string Password { get; private set; }

        public CompressPasswordForm()
        {
            this.Text = "设置压缩密码（可选）-obvotro ";
            Size = new System.Drawing.Size(350, 180);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            Label label = new Label
            {
                Text = "请输入密码（不输入则创建无密码压缩文件）:",
                Dock = DockStyle.Top,
                Padding = new Padding(10),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Height = 50
            };

            TextBox passwordBox = new TextBox
            {
                PasswordChar = '*',
                Dock = DockStyle.Top,
                Margin = new Padding(10),
                Height = 30
            };

            Panel buttonPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 40
            };

            Button okButton = new Button
            {
                Text = "确定",
                Dock = DockStyle.Left,
                Width = 80,
                DialogResult = DialogResult.OK
            };
            // Password is copied only in the OK click handler, so Cancel or closing the window
            // leaves it null; an empty box yields an empty string, which Compress treats as no
            // password.
            okButton.Click += (s, e) => { Password = passwordBox.Text; };

            Button cancelButton = new Button
            {
                Text = "取消",
                Dock = DockStyle.Right,
                Width = 80,
                DialogResult = DialogResult.Cancel
            };

            buttonPanel.Controls.Add(okButton);
            buttonPanel.Controls.Add(cancelButton);

            this.Controls.Add(label);
            this.Controls.Add(passwordBox);
            this.Controls.Add(buttonPanel);

            // Enter presses OK, running its Click handler, and Esc presses Cancel; the buttons'
            // DialogResult values close the dialog when it is shown modally.
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
        }
    }
}
