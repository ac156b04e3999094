/*
 * Modal dialog that asks for an archive password in a masked text box and exposes what was typed
 * through Password. The OK button's Click handler copies the text into Password before closing.
 * Cancel or Escape closes without setting it, so callers must check the dialog result before
 * reading Password.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    public class PasswordInputForm : Form
    {
        /// <summary>
        /// Stays null unless OK was clicked; an empty box yields an empty string.
        /// </summary>
        public string Password { get; private set; }

        public PasswordInputForm()
        {
            // 窗体设置
            this.Text = "文件已加密-obvotro";
            this.Size = new Size(320, 160);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // 提示标签
            Label promptLabel = new Label
            {
                Text = "请输入解压密码:",
                Dock = DockStyle.Top,
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(10, 50)
            };

            // 密码输入框
            TextBox passwordBox = new TextBox
            {
                PasswordChar = '*',
                Dock = DockStyle.Top,
                Margin = new Padding(20, 5, 20, 10),
                Height = 30
            };

            // 按钮面板
            Panel buttonPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                Padding = new Padding(10, 5, 10, 5)
            };

            // 确定按钮
            Button okButton = new Button
            {
                Text = "确认",
                Dock = DockStyle.Left,
                Width = 80,
                DialogResult = DialogResult.OK
            };
            // Pressing Enter also runs this handler, because AcceptButton clicks okButton. The
            // button's DialogResult of OK is what ShowDialog returns.
            okButton.Click += (sender, e) =>
            {
                Password = passwordBox.Text;
                this.Close();
            };


            // 取消按钮
            Button cancelButton = new Button
            {
                Text = "取消",
                Dock = DockStyle.Right,
                Width = 80,
                DialogResult = DialogResult.Cancel
            };

            buttonPanel.Controls.Add(okButton);
            buttonPanel.Controls.Add(cancelButton);

            // 将控件添加到窗体（注意添加顺序）
            this.Controls.Add(promptLabel);
            this.Controls.Add(passwordBox);
            this.Controls.Add(buttonPanel);

            // 设置按钮
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            // TopMost keeps the prompt above other windows so it is not hidden while extraction
            // waits for input.
            this.TopMost = true; // 让窗口显示在最上层
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PasswordInputForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 361);
            this.Name = "PasswordInputForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.PasswordInputForm_Load_1);
            this.ResumeLayout(false);

        }

        private void PasswordInputForm_Load(object sender, EventArgs e)
        {

        }

        private void PasswordInputForm_Load_1(object sender, EventArgs e)
        {

        }
    }
}
