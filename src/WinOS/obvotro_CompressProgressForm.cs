/*
 * Window that shows the progress of a zip compression running on a background thread and turns its
 * Cancel button into Close when the work ends. The constructor builds the controls, creates an
 * obvotro_ZipCompressor, subscribes to its progress, status and completion events, and starts its
 * Compress method on a background thread. Those events arrive on the worker thread, so each
 * handler re-invokes itself on the UI thread before touching controls. Closing the form requests
 * cancellation and waits briefly for the worker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    /// <summary>
    /// 压缩进度窗口类（东方仙盟特供版）
    /// 职责：显示ZIP压缩进度，包含进度条、状态文本和操作按钮
    /// 设计模式：事件驱动模式 - 通过订阅压缩服务的事件来更新UI
    /// </summary>
    public class obvotro_CompressProgressForm : Form
    {
        private ProgressBar _progressBar;
        private Label _statusLabel;
        private Button _cancelButton;
        /// <summary>
        /// Shared between the UI thread, which calls Cancel and reads IsCancelled, and the worker
        /// thread running Compress.
        /// </summary>
        private obvotro_ZipCompressor _compressor;
        private Thread _workerThread;
        /// <summary>
        /// 初始化进度窗口并启动压缩操作
        /// </summary>
        /// <param name="sourcePaths">源文件或文件夹路径列表</param>
        /// <param name="targetZipPath">目标ZIP文件路径</param>
        /// <param name="password">压缩密码（可选）</param>
        public obvotro_CompressProgressForm(string[] sourcePaths, string targetZipPath, string password = null)
        {
            // 窗体基本设置
            this.Text = "正在压缩文件-obvotro";
            this.Size = new Size(500, 150);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // With no control box the title bar has no close button, so the bottom button is the
            // way out until the work ends.
            this.ControlBox = false; // 初始阶段禁用关闭按钮
            
            // 初始化UI控件
            InitializeControls();
            
            // 创建压缩器实例并订阅事件
            _compressor = new obvotro_ZipCompressor(sourcePaths, targetZipPath, password, 6);
            _compressor.ProgressChanged += Compressor_ProgressChanged;
            _compressor.StatusChanged += Compressor_StatusChanged;
            _compressor.Completion += Compressor_Completion;
            
            // 在后台线程启动压缩操作
            _workerThread = new Thread(_compressor.Compress);
            // A background thread does not keep the process alive, so exiting the application does
            // not wait for compression to finish.
            _workerThread.IsBackground = true;
            _workerThread.Start();
        }

        /// <summary>
        /// 初始化UI控件（东方仙盟特供版）
        /// </summary>
        private void InitializeControls()
        {
            // 状态标签设置
            _statusLabel = new Label
            {
                Dock = DockStyle.Top,
                Location = new Point(10, 50),
                Text = "准备开始压缩...",
            };
            
            // 进度条设置
            _progressBar = new ProgressBar
            {
                Dock = DockStyle.Top,
                Height = 30,
                Margin = new Padding(10),
            };
            
            // 取消按钮设置
            _cancelButton = new Button
            {
                Text = "取消",
                Dock = DockStyle.Bottom,
                Height = 35,
                Margin = new Padding(10),
            };
            _cancelButton.Click += CancelButton_Click;
            
            // 控件添加到窗体（注意添加顺序）
            Panel mainPanel = new Panel { Dock = DockStyle.Fill };
            mainPanel.Controls.Add(_statusLabel);
            mainPanel.Controls.Add(_progressBar);
            mainPanel.Controls.Add(_cancelButton);
            this.Controls.Add(mainPanel);
        }

        /// <summary>
        /// 压缩进度更新事件处理（东方仙盟特供版）
        /// </summary>
        private void Compressor_ProgressChanged(long bytesProcessed, long totalBytes)
        {
            // 在UI线程安全更新进度条
            if (this.InvokeRequired)
            {
                // Invoke blocks the worker until the UI thread has run this same method with the
                // same arguments. The return stops the worker-thread call from touching controls
                // itself.
                this.Invoke(new Action<long, long>(Compressor_ProgressChanged), bytesProcessed, totalBytes);
                return;
            }

            if (totalBytes > 0)
            {
                // 计算并更新进度百分比
                int progressPercentage = (int)((double)bytesProcessed / totalBytes * 100.0);
                _progressBar.Value = progressPercentage;
                // 状态文本由压缩算法自动更新，这里不再单独设置
            }
        }

        /// <summary>
        /// 压缩状态更新事件处理（东方仙盟特供版）
        /// </summary>
        private void Compressor_StatusChanged(string status)
        {
            // 在UI线程安全更新状态文本
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(Compressor_StatusChanged), status);
                return;
            }

            _statusLabel.Text = status;
        }

        /// <summary>
        /// 压缩完成事件处理（东方仙盟特供版）
        /// </summary>
        private void Compressor_Completion(bool success)
        {
            // 在UI线程安全更新界面
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>(Compressor_Completion), success);
                return;
            }

            if (success)
            {
                _statusLabel.Text = "压缩完成！";

            }
            else if (!_compressor.IsCancelled)
            {
                // After a cancellation the label keeps the last status text shown, since only a
                // failure that was not cancelled is labelled as failed.
                _statusLabel.Text = "压缩失败";
            }

            // 修改为关闭按钮
            _cancelButton.Text = "关闭";
            // CancelButton_Click disabled the button, so it must be re-enabled here or a cancelled
            // form could not be closed.
            _cancelButton.Enabled = true; // 取消时按钮已被禁用
            // The cancel handler is detached before the close handler is attached, so a click only
            // closes the form and does not also call Cancel.
            _cancelButton.Click -= CancelButton_Click;
            _cancelButton.Click += (s, e) => this.Close();
        }

        /// <summary>
        /// 取消按钮点击事件处理（东方仙盟特供版）
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // 请求取消压缩操作
            _compressor.Cancel();
            _statusLabel.Text = "正在取消...";
            _cancelButton.Enabled = false;
        }

        /// <summary>
        /// 窗体关闭事件处理，确保释放资源（东方仙盟特供版）
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // 确保压缩操作已取消
            _compressor?.Cancel();
            // Join waits at most one second. If the worker is still running after that, the form
            // closes anyway and the background thread is left to end on its own.
            _workerThread?.Join(1000); // 等待线程结束，最多1秒

        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // obvotro_CompressProgressForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "obvotro_CompressProgressForm";
            this.Load += new System.EventHandler(this.obvotro_CompressProgressForm_Load);
            this.ResumeLayout(false);

        }

        private void obvotro_CompressProgressForm_Load(object sender, EventArgs e)
        {

        }
    }
}
