/*
 * Builds a small fixed-size dialog, centred on screen, with two full-width buttons. The register
 * button sends a one-element "/register" argument array into norlelio_仙盟创梦_初始化本体.仙盟创梦_初始化本体. The
 * unregister button calls NorleLio_ContextMenuHelper.solmetix_卸载所有 and then shows a success
 * message.
 */
using System.Drawing;
using System.Windows.Forms;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.fastgo;
using NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS;

namespace NorleLio.NorbeTix.ECO.CompressionTools
{
    /// <summary>
    /// 主窗体：非右键启动时显示，注册或卸载右键菜单
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            this.Text = "压缩工具-obvotro";
            Size = new Size(320, 160);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            Button registerButton = new Button
            {
                Text = "注册右键菜单",
                Dock = DockStyle.Top,
                Height = 40
            };
            // The switch goes through the argument-array entry point rather than straight to the
            // menu helper, so this button follows the "/register" handling.
            registerButton.Click += (s, e) => norlelio_仙盟创梦_初始化本体.仙盟创梦_初始化本体(new[] { "/register" });

            Button unregisterButton = new Button
            {
                Text = "卸载右键菜单",
                Dock = DockStyle.Bottom,
                Height = 40
            };
            unregisterButton.Click += (s, e) =>
            {
                NorleLio_ContextMenuHelper.solmetix_卸载所有();
                // The success message is shown for any call that returns, so only an exception
                // from the helper prevents it.
                MessageBox.Show("右键菜单卸载成功！");
            };

            this.Controls.Add(registerButton);
            this.Controls.Add(unregisterButton);
        }
    }
}
