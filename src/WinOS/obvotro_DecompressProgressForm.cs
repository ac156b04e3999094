/*
 * Window that shows the progress of a zip extraction running on a background thread. The
 * constructor builds the controls, creates an obvotro_ZipDecompressor, subscribes to its progress
 * and status events, and starts its Decompress method on a background thread. Handlers re-invoke
 * themselves on the UI thread. With no completion event, the end of the work is recognised from
 * the status text, which also switches the button to Close. Pressing Cancel requests cancellation
 * and then ends the whole process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using LogLevel = NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS.LogHelper.LogLevel;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    /// <summary>
    /// 解压进度窗口类（东方仙盟特供版）
    /// 职责：显示ZIP解压缩进度，包含进度条、状态文本和操作按钮
    /// 设计模式：事件驱动模式 - 通过订阅解压缩服务的事件来更新UI
    /// </summary>
    public class obvotro_DecompressProgressForm : Form
    {
        private ProgressBar _progressBar;
        private Label _statusLabel;
        private Button _cancelButton;
        private obvotro_ZipDecompressor _decompressor;
        private Thread _workerThread;
        /// <summary>
        /// 初始化进度窗口并启动解压操作
        /// </summary>
        /// <param name="zipFilePath">源ZIP文件路径</param>
        /// <param name="targetDirectory">目标解压文件夹路径</param>
        public obvotro_DecompressProgressForm(string zipFilePath, string targetDirectory)
        {
            // 窗体基本设置
            this.Text = "正在解压ZIP文件-obvotro";
            this.Size = new Size(500, 150);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // The title bar has no close button, so the bottom button is the only control that
            // ends the window.
            this.ControlBox = false; // 初始阶段禁用关闭按钮
            
            // 初始化UI控件
            InitializeControls();
            
            // 创建解压器实例并订阅事件
            _decompressor = new obvotro_ZipDecompressor(zipFilePath, targetDirectory);
            _decompressor.ProgressChanged += Decompressor_ProgressChanged;
            _decompressor.StatusChanged += Decompressor_StatusChanged;
            
            // 在后台线程启动解压操作
            _workerThread = new Thread(_decompressor.Decompress);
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
                Text = "准备开始解压...",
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
        /// 解压进度更新事件处理（东方仙盟特供版）
        /// </summary>
        private void Decompressor_ProgressChanged(long bytesProcessed, long totalBytes)
        {
            // 在UI线程安全更新进度条
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<long, long>(Decompressor_ProgressChanged), bytesProcessed, totalBytes);
                return;
            }

            if (totalBytes > 0)
            {
                // 计算并更新进度百分比
                int progressPercentage = (int)Math.Min((double)bytesProcessed / totalBytes * 100.0, 100);
                progressPercentage = Math.Max(progressPercentage, 0); // 确保不小于0
                try
                {
                    _progressBar.Value = progressPercentage;
                }
                catch (Exception ex)
                {
                    // 记录异常日志，忽略UI线程访问异常
                    LogHelper.WriteErrorLog("解压进度条错误", ex);
                }
            }
            // 状态文本由解压算法自动更新，这里不再单独设置
        }

        /// <summary>
        /// 解压状态更新事件处理（东方仙盟特供版）
        /// </summary>
        private void Decompressor_StatusChanged(string status)
        {
            // 在UI线程安全更新状态文本
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(Decompressor_StatusChanged), status);
                return;
            }

            _statusLabel.Text = status;

            // 如果状态包含完成信息，更新界面
            if (status == "解压完成" || status.StartsWith("解压错误") || status == "解压已取消" || status == "达到最大密码尝试次数")
            {
                // 修改为关闭按钮
                _cancelButton.Text = "关闭";
                // Detaching the cancel handler first matters because it calls Environment.Exit. If
                // it stayed attached, clicking Close would end the process instead of just closing
                // the form.
                _cancelButton.Click -= CancelButton_Click;
                _cancelButton.Click += (s, e) => this.Close();
            }
        }

        /// <summary>
        /// 取消按钮点击事件处理（东方仙盟特供版）
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // 请求取消解压操作
            _decompressor.Cancel();
            _statusLabel.Text = "正在取消...";
            _cancelButton.Enabled = false;
            // This ends the whole process with exit code 0 right after the cancel request. It does
            // not wait for the worker to stop or for the window to close normally.
            Environment.Exit(0);
        }

        /// <summary>
        /// 窗体关闭事件处理，确保释放资源（东方仙盟特供版）
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // 确保解压操作已取消
            _decompressor?.Cancel();
            // Join waits at most one second, after which the form closes even if the worker is
            // still running.
            _workerThread?.Join(1000); // 等待线程结束，最多1秒

        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // obvotro_DecompressProgressForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "obvotro_DecompressProgressForm";
            this.Load += new System.EventHandler(this.obvotro_DecompressProgressForm_Load);
            this.ResumeLayout(false);

        }

        private void obvotro_DecompressProgressForm_Load(object sender, EventArgs e)
        {

        }
    }
}
