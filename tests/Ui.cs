/*
 * Helpers that let tests drive the add-in's modal WinForms dialogs. Run executes a command on the
 * test thread while a WinForms timer, ticking inside the dialogs' modal message loops, hands each
 * newly shown modal form the next queued answer. Each answer builder returns an Action<Form> that
 * checks the form it gets and then fills or clicks its controls. Models writes plain-text model
 * files, and Import and Uploaded open them in the host and run Import2Pdm. Tests run one at a time
 * because they share the static login state and the login cache file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.Configuration;
using Briteza.Pdm.Addin.Creo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Addin.Tests
{
    /// <summary>Answers the dialogs that a command opens, as a user would, one answer a dialog in order.</summary>
    static class Ui
    {
        /// <summary>
        /// These come from the PDM_SERVER and PDM_TEST_DB environment variables, with defaults, and
        /// Login types them into the dialog.
        /// </summary>
        public static readonly string Server = Environment.GetEnvironmentVariable("PDM_SERVER") ?? "localhost:5433";
        public static readonly string Database = Environment.GetEnvironmentVariable("PDM_TEST_DB") ?? "pdm_test";

        public static string LoginCache
        {
            get { return Path.Combine(SinglePathMgr.GetInstance().GetPath_CommCfg(), "CreoTempLoginCfg.jrjcfg"); }
        }

        /// <summary>Runs the command; each dialog that opens gets the next answer. A dialog with no answer left fails the test.</summary>
        public static int Run(Func<string, int> command, params Action<Form>[] answers)
        {
            var queue = new Queue<Action<Form>>(answers);
            Form last = null;
            string unexpected = null;
            // A WinForms Timer ticks on the UI thread's message loop. It therefore fires while a
            // dialog's ShowDialog loop runs inside the command, and it can touch the form
            // directly.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The last visible modal form is taken as the topmost dialog. Remembering it in
                // last gives each dialog a single answer, even though the timer ticks many times
                // while that dialog stays open.
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (top == null || top == last)
                {
                    return;
                }
                last = top;
                if (queue.Count == 0)
                {
                    // Only the first unexpected dialog is recorded. Closing it lets the command
                    // return instead of waiting forever on a dialog nobody answers.
                    unexpected = unexpected ?? top.Name + ": " + Text(top);
                    top.Close();
                    return;
                }
                Action<Form> answer = queue.Dequeue();
                // BeginInvoke lets the tick handler return at once and runs the answer afterwards
                // on the form's thread. A dialog that the answer opens is then picked up by a
                // later tick.
                top.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        answer(top);
                    }
                    catch (Exception ex)
                    {
                        // A failing assertion or a missing control inside an answer is turned into
                        // a recorded failure, and the form is closed so the command can finish.
                        unexpected = unexpected ?? top.Name + ": " + Text(top) + ": " + ex.Message;
                        top.Close();
                    }
                }));
            };
            timer.Start();
            try
            {
                // The command returns only after its dialogs close, so both checks see every
                // answer used. For example, two unused answers give "2 dialogs did not open".
                int result = command("");
                Assert.True(unexpected == null, "unexpected dialog " + unexpected);
                Assert.True(queue.Count == 0, queue.Count + " dialogs did not open");
                return result;
            }
            finally
            {
                // Disposing the timer stops it, so it cannot answer dialogs in the next test.
                timer.Dispose();
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search covers all nested controls. Single makes a missing or duplicated name
            // fail.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static string Text(Form frm)
        {
            // Message dialogs show their text in lblMessage, not in the title bar, so the label is
            // read instead of the form text.
            return frm.Name == "BritezaFormMessage" ? Find<Label>(frm, "lblMessage").Text : frm.Text;
        }

        public static void Click(Form frm, string button)
        {
            Find<Button>(frm, button).PerformClick();
        }

        /// <summary>Fills the login dialog and presses OK.</summary>
        public static Action<Form> Login(string user, string password)
        {
            return frm =>
            {
                Assert.Equal("FormLogin", frm.Name);
                Find<TextBox>(frm, "txtUser").Text = user;
                Find<TextBox>(frm, "txtPassword").Text = password;
                Find<TextBox>(frm, "txtServer").Text = Server;
                Find<TextBox>(frm, "txtFolder").Text = Database;
                Click(frm, "btnOK");
            };
        }

        /// <summary>Answers a message that contains the text with the button (btnOK, btnYes, btnNo).</summary>
        public static Action<Form> Message(string contains, string button = "btnOK")
        {
            return frm =>
            {
                Assert.Contains(contains, Text(frm));
                Click(frm, button);
            };
        }

        public static Action<Form> Press(string formName, string button)
        {
            return frm =>
            {
                Assert.Equal(formName, frm.Name);
                Click(frm, button);
            };
        }

        /// <summary>In the PDM browser: selects the tree node of that name and double-clicks it.</summary>
        public static Action<Form> DoubleClickTreeNode(string name)
        {
            return frm =>
            {
                TreeView tree = Find<TreeView>(frm, "treeObject");
                TreeNode node = Nodes(tree.Nodes).First(o => o.Text == name);
                tree.SelectedNode = node;
                // OnNodeMouseDoubleClick is protected, so it is invoked through reflection to
                // raise the event a real left double-click would raise.
                typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });
            };
        }

        /// <summary>
        /// The walk is depth-first with each parent before its children, so First returns the first
        /// match in tree order.
        /// </summary>
        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in Nodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        /// <summary>Writes model files into a new folder: each a text file of KEY=VALUE lines and @component lines.</summary>
        public static string Models(params string[] nameAndLines)
        {
            // Each call gets a fresh folder with a unique name. The arguments must come in
            // name/content pairs, and "|" becomes a newline, so "DOC_CODE=A|@b.prt" writes two
            // lines.
            string dir = Path.Combine(Path.GetTempPath(), "creo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < nameAndLines.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(dir, nameAndLines[i]), nameAndLines[i + 1].Replace("|", "\n"));
            }
            return dir;
        }

        /// <summary>Opens the model in the host and runs Import2Pdm, saving it first.</summary>
        public static int Import(string model, params Action<Form>[] answers)
        {
            ToolkitHelper.OpenModel(model);
            // Import2Pdm first asks to save the model. That prompt is answered Yes before the
            // caller's answers.
            return Run(CreoMain.Import2Pdm, new[] { Message("需要先保存文件", "btnYes") }.Concat(answers).ToArray());
        }

        public static Action<Form>[] PickFolder(string folder)
        {
            // Picking a folder takes two dialogs: a double-click in the browser, then the
            // confirmation.
            return new[] { DoubleClickTreeNode(folder), Message("是否选择当前文件夹", "btnYes") };
        }

        /// <summary>Writes the models and uploads them into the folder 设计文档; the folder of the files.</summary>
        public static string Uploaded(params string[] nameAndLines)
        {
            string dir = Models(nameAndLines);
            // The first pair names the model that is opened and imported. The upload must end with
            // the success message and return 1.
            Assert.Equal(1, Import(Path.Combine(dir, nameAndLines[0]), PickFolder("设计文档").Concat(new[] { Message("【上传】操作成功") }).ToArray()));
            return dir;
        }

        /// <summary>In the PDM browser's document mode: selects the folder, double-clicks the document and confirms.</summary>
        public static Action<Form>[] PickDocument(string folder, string document)
        {
            return new Action<Form>[]
            {
                frm =>
                {
                    TreeView tree = Find<TreeView>(frm, "treeObject");
                    // The folder node is selected before the document is looked up in lstDocument.
                    tree.SelectedNode = Nodes(tree.Nodes).First(o => o.Text == folder);
                    ListView list = Find<ListView>(frm, "lstDocument");
                    list.Items.Cast<ListViewItem>().First(o => o.Text == document).Selected = true;
                    // OnDoubleClick is protected, so reflection raises the double-click on the
                    // list with the document selected.
                    typeof(ListView).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                },
                Message("是否选择当前文档", "btnYes"),
            };
        }

        public static void SignedIn(string user)
        {
            // The user name doubles as the password.
            Assert.Equal(1, Run(CreoMain.Login, Login(user, user)));
            Assert.Equal(user, BritezaBaseLoginInfo.m_strUser);
        }
    }
}
