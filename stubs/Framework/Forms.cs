/*
 * Stand-in for the maker's client framework (which can't be had): the base form, the message
 * dialog, the login dialog, the progress window and the button, on plain WinForms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Briteza.Base.FunctionAssistant;
using Briteza.Base.SecDevControl;

namespace Briteza.Base.FormsEx
{
    public class BritezaForm : Form
    {
    }

    public enum emMessageType { emMsgYesNo, emMsgInfo, emMsgError, MessageWarning, Warning, Warn, Message, Confirm }

    /// <summary>The message dialog: Yes/No for the asking types, OK for the others.</summary>
    public static class BritezaFormMessage
    {
        public static DialogResult Show(Exception _ex) { return Show(null, _ex); }

        public static DialogResult Show(IWin32Window _owner, Exception _ex)
        {
            return Show(_owner, _ex.Message, emMessageType.emMsgError);
        }

        public static DialogResult Show(string _strMsg, emMessageType _type) { return Show(null, _strMsg, _type); }

        public static DialogResult Show(IWin32Window _owner, string _strMsg, emMessageType _type)
        {
            bool bAsk = _type == emMessageType.emMsgYesNo || _type == emMessageType.Confirm;
            using (var frm = new BritezaForm { Text = _type.ToString(), Name = "BritezaFormMessage", Size = new Size(460, 240), StartPosition = FormStartPosition.CenterScreen })
            {
                var lbl = new Label { Name = "lblMessage", Text = _strMsg, Dock = DockStyle.Fill, Padding = new Padding(10) };
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
                foreach (DialogResult result in bAsk ? new[] { DialogResult.No, DialogResult.Yes } : new[] { DialogResult.OK })
                {
                    panel.Controls.Add(new BritezaButton { Name = "btn" + result, Text = result.ToString(), DialogResult = result });
                }
                frm.Controls.Add(lbl);
                frm.Controls.Add(panel);
                Console.Error.WriteLine("[" + frm.Text + "] " + _strMsg);
                return _owner == null ? frm.ShowDialog() : frm.ShowDialog(_owner);
            }
        }
    }

    /// <summary>The login dialog: OK signs in through LoginMgr and stays open on a refused login.</summary>
    public class FormLogin : BritezaForm
    {
        private readonly TextBox txtUser = new TextBox { Name = "txtUser" };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };
        private readonly TextBox txtServer = new TextBox { Name = "txtServer" };
        private readonly TextBox txtFolder = new TextBox { Name = "txtFolder" };

        public FormLogin()
        {
            Text = "登录";
            Name = "FormLogin";
            StartPosition = FormStartPosition.CenterScreen;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            string[] labels = { "用户", "密码", "服务器地址", "服务器文件夹" };
            TextBox[] boxes = { txtUser, txtPassword, txtServer, txtFolder };
            for (int i = 0; i < labels.Length; i++)
            {
                table.Controls.Add(new Label { Text = labels[i] }, 0, i);
                boxes[i].Width = 180;
                table.Controls.Add(boxes[i], 1, i);
            }
            var btnOK = new BritezaButton { Name = "btnOK", Text = "登录" };
            var btnCancel = new BritezaButton { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            table.Controls.Add(btnOK, 0, labels.Length);
            table.Controls.Add(btnCancel, 1, labels.Length);
            Controls.Add(table);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                new LoginMgr().Login(txtUser.Text, "name", txtPassword.Text, txtServer.Text, txtFolder.Text);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(this, ex);
            }
        }
    }

    /// <summary>A small progress window.</summary>
    public class WaitHelper
    {
        private readonly BritezaForm m_frm = new BritezaForm { Name = "WaitHelper", Text = "请稍候", Size = new Size(360, 120), StartPosition = FormStartPosition.CenterScreen };
        private readonly Label m_lblMsg = new Label { Dock = DockStyle.Top };
        private readonly Label m_lblMsg1 = new Label { Dock = DockStyle.Top };
        private readonly ProgressBar m_bar = new ProgressBar { Dock = DockStyle.Bottom };

        public bool IsFinish { get; private set; }

        public WaitHelper()
        {
            m_frm.Controls.Add(m_lblMsg1);
            m_frm.Controls.Add(m_lblMsg);
            m_frm.Controls.Add(m_bar);
            m_frm.Show();
            _Refresh();
        }

        private void _Refresh() { Application.DoEvents(); }

        public void ResetMsg(string _strMsg) { m_lblMsg.Text = _strMsg; _Refresh(); }

        public void ResetMsg1(string _strMsg) { m_lblMsg1.Text = _strMsg; _Refresh(); }

        public void AutoScroll(int _nMax, int _nInterval) { m_bar.Style = ProgressBarStyle.Marquee; _Refresh(); }

        public void StopAutoScroll() { m_bar.Style = ProgressBarStyle.Continuous; }

        public void SetMax(int _nMax) { m_bar.Style = ProgressBarStyle.Continuous; m_bar.Maximum = Math.Max(1, _nMax); m_bar.Value = 0; }

        public void StepIt() { m_bar.Value = Math.Min(m_bar.Maximum, m_bar.Value + 1); _Refresh(); }

        public void SetFormAssign(BritezaForm _frm) { m_frm.Owner = _frm; }

        public void Finish()
        {
            IsFinish = true;
            m_frm.Close();
            m_frm.Dispose();
        }
    }
}

namespace Briteza.Base.SecDevControl
{
    public class BritezaButton : Button
    {
    }
}
