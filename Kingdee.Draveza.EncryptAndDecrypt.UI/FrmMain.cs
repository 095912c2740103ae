/*
 * Shows a fixed-size dialog that reports encryption state and forwards button clicks to the
 * business layer. The constructor parses the host's JSON, sets the process-wide DbHelper
 * connection string, then builds the business object and layout. Every button action goes through
 * Run, which shows success or error text and then re-reads the state from the database.
 */
using Kingdee.Draveza.EncryptAndDecrypt.Bussiness;
using Kingdee.Draveza.EncryptAndDecrypt.SqlServerDAL.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Kingdee.Draveza.EncryptAndDecrypt.UI
{
    /// <summary>
    /// 数据加密设置窗口
    /// props 为 JSON：{"AcctNumber","Tid","IsPublic","Pid","ConnectionString"}；kisVersion 为产品版本号（数字）
    /// </summary>
    public class FrmMain : Form
    {
        private readonly DataEncryptAndDecryptDealBLL bll;
        private readonly Label lblState = new Label { Name = "lblState", Location = new Point(12, 12), Size = new Size(460, 40) };
        private readonly TextBox txtDataKey = new TextBox { Name = "txtDataKey", Location = new Point(12, 60), Size = new Size(330, 23) };
        private readonly Button btnOpen = new Button { Name = "btnOpen", Text = "开启加密", Location = new Point(352, 58), Size = new Size(120, 27) };
        private readonly Button btnImportKey = new Button { Name = "btnImportKey", Text = "导入数据密钥", Location = new Point(12, 96), Size = new Size(140, 27) };
        private readonly Button btnImportFile = new Button { Name = "btnImportFile", Text = "导入密钥文件", Location = new Point(162, 96), Size = new Size(140, 27) };
        private readonly Button btnSecretKey = new Button { Name = "btnSecretKey", Text = "查看密钥", Location = new Point(312, 96), Size = new Size(160, 27) };
        private readonly TextBox txtSecretKey = new TextBox { Name = "txtSecretKey", Location = new Point(12, 134), Size = new Size(460, 80), Multiline = true, ReadOnly = true };

        public FrmMain(string props, string kisVersion, string tag)
        {
            // Invalid JSON throws here. A missing string key casts to null, but a missing IsPublic
            // makes the bool conversion throw.
            JObject p = JObject.Parse(props);
            // DbHelper is static, so this sets the connection for every DbHelper call in the
            // process. It must be set before any database access, including the Load refresh.
            DbHelper.ConnectionString = (string)p["ConnectionString"];
            bll = new DataEncryptAndDecryptDealBLL((string)p["AcctNumber"], (string)p["Tid"], (bool)p["IsPublic"], (string)p["Pid"], kisVersion, tag);

            Text = "数据加密";
            ClientSize = new Size(484, 226);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { lblState, txtDataKey, btnOpen, btnImportKey, btnImportFile, btnSecretKey, txtSecretKey });

            // Surrounding spaces are trimmed from the typed key before it is passed on.
            btnOpen.Click += (s, e) => Run(() => bll.OpenEncrypt(txtDataKey.Text.Trim()), "已开启加密");
            btnImportKey.Click += (s, e) => Run(() =>
            {
                string result;
                // The outcome comes back as text and is shown whether or not it succeeded. doneMsg
                // is null, so Run adds no second message.
                bll.ImportDataKey(out result);
                MessageBox.Show(this, result, Text);
            }, null);
            btnImportFile.Click += (s, e) =>
            {
                // The dialog is disposed after use; the import runs only when the user confirms
                // with OK.
                using (FolderBrowserDialog dlg = new FolderBrowserDialog { Description = "选择 draveza.key 所在文件夹" })
                {
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        Run(() => bll.ImportDataKeyFile(dlg.SelectedPath), "密钥文件导入成功");
                }
            };
            // The returned key text goes into the read-only box; a failure leaves the previous
            // text.
            btnSecretKey.Click += (s, e) => Run(() => txtSecretKey.Text = bll.GetSecretKey(), null);
            // State is first read on Load, when the window is shown, rather than in the
            // constructor.
            Load += (s, e) => RefreshState();
        }

        /// <summary>
        /// 显示加密状态
        /// </summary>
        private void RefreshState()
        {
            try
            {
                lblState.Text = bll.CheckExistEncryptData() ? "加密状态：已开启" : "加密状态：未开启";
            }
            catch (Exception ex)
            {
                // Read errors, such as a missing connection string, show in the label instead of
                // escaping the Load handler.
                lblState.Text = "加密状态读取失败：" + ex.Message;
            }
        }

        private void Run(Action action, string doneMsg)
        {
            try
            {
                // A thrown exception skips doneMsg and shows the exception message with an error
                // icon instead.
                action();
                if (doneMsg != null)
                    MessageBox.Show(this, doneMsg, Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after success and after failure, so the label always matches the database.
            RefreshState();
        }
    }
}
