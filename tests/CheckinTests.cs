/*
 * Tests for check-in and for cancelling a checkout. Each test drives an add-in command through
 * Ui.Run with the handlers that answer its dialogs, then checks the result against the database.
 * xUnit builds a new CheckinTests for each test, so every test starts signed in as designer.
 * CheckedOut uploads the models, can mark one released, and checks the first one out into a fresh
 * temp folder using CheckoutTests. CheckIn answers the save prompt with Yes before the test's own
 * answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Briteza.Base.DataHandler;
using Briteza.Pdm.Addin.Creo;
using Xunit;

namespace Addin.Tests
{
    public class CheckinTests
    {
        public CheckinTests()
        {
            Ui.SignedIn("designer");
        }

        /// <summary>Uploads the models, checks the first out into a new folder and opens it; the folder.</summary>
        private static string CheckedOut(string released, params string[] nameAndLines)
        {
            Ui.Uploaded(nameAndLines);
            if (released != null)
            {
                // Lifestate 2 is what the checkout tests treat as released, so the checkout that
                // follows becomes a checkout for a new revision.
                Db.Exec("update Pdm_3DDocumentRev set lifestate = '2' where name = @p0", released);
            }
            // A new GUID-named folder under the temp path keeps each test's checked-out files
            // apart from those of other tests and earlier runs.
            string target = Path.Combine(Path.GetTempPath(), "ci-" + Guid.NewGuid().ToString("N"));
            // Only the first model is picked; checking out an assembly also locks and downloads
            // the files it brings along, as CheckoutTests shows.
            Assert.Equal(1, CheckoutTests.CheckOut(nameAndLines[0], CheckoutTests.CheckoutInto(target)));
            return target;
        }

        private static int CheckIn(params Action<Form>[] answers)
        {
            return Ui.Run(CreoMain.Import2Pdm, new[] { Ui.Message("需要先保存文件", "btnYes") }.Concat(answers).ToArray());
        }

        private static string StoredMd5(string name)
        {
            // The query goes from the revision through its iteration link and the iteration's file
            // link to Sys_File, sorted by iteration id descending. First therefore gives the md5
            // of the newest iteration, and throws if the document has no iteration with a file.
            return Db.Rows("select f.md5 from Pdm_3DDocumentRevItr ri join Pdm_3DDocumentItr i on i.objid = ri.b_objid join Pdm_3DDocumentItrFile fi on fi.a_objid = i.objid join Sys_File f on f.objid = fi.b_objid where ri.a_objid = @p0 order by i.objid desc",
                Db.Doc(name).GetLongPropVal("objid")).First().GetPropVal("md5");
        }

        private static int Lockers(string like)
        {
            // The pattern goes to SQL LIKE, so "ci%" counts the locks on both ci.asm and cib.prt.
            return Db.Rows("select l.objid from Pdm_3DDocumentRevLocker l join Pdm_3DDocumentRev d on d.objid = l.a_objid where d.name like @p0", like).Count;
        }

        [Fact]
        public void Import2Pdm_checks_a_changed_file_in_as_a_new_iteration_and_cancels_the_checkout_of_an_unchanged_one()
        {
            string target = CheckedOut(null, "ci.asm", "DOC_CODE=CI-A|@cib.prt", "cib.prt", "DOC_CODE=CI-B");
            // Appending a line changes only the part's md5, so the part counts as changed and the
            // assembly as unchanged.
            File.AppendAllText(Path.Combine(target, "cib.prt"), "\nMATERIAL=alu\n");

            Assert.Equal(1, CheckIn(Ui.Press("FormCheckIn3DDocumentRev", "btnOK"), Ui.Message("【入库】操作成功")));

            var part = Db.Doc("cib.prt");
            // Lifestate 0 with iteration 2 means the part came back as a new iteration. The
            // assembly keeping iteration 1, with no locks left, means its checkout was cancelled
            // instead.
            Assert.Equal(new[] { "0", "2" }, new[] { part.GetPropVal("lifestate"), part.GetPropVal("itrno") });
            Assert.Equal(CommonFunction.GetMD5HashFromFile(Path.Combine(target, "cib.prt")), StoredMd5("cib.prt"));
            var asm = Db.Doc("ci.asm");
            Assert.Equal(new[] { "0", "1" }, new[] { asm.GetPropVal("lifestate"), asm.GetPropVal("itrno") });
            Assert.Equal(0, Lockers("ci%"));
        }

        [Fact]
        public void Import2Pdm_after_a_revision_checkout_checks_in_a_new_revision()
        {
            // rc.prt is released before the checkout, so the check-in is expected to raise revno
            // to 2 and start again at iteration 1.
            string target = CheckedOut("rc.prt", "rc.prt", "DOC_CODE=RC");
            File.AppendAllText(Path.Combine(target, "rc.prt"), "\nMATERIAL=alu\n");

            Assert.Equal(1, CheckIn(Ui.Press("FormCheckIn3DDocumentRev", "btnOK"), Ui.Message("【入库】操作成功")));

            var doc = Db.Doc("rc.prt");
            Assert.Equal(new[] { "0", "2", "1" }, new[] { doc.GetPropVal("lifestate"), doc.GetPropVal("revno"), doc.GetPropVal("itrno") });
        }

        [Fact]
        public void Import2Pdm_refuses_to_check_in_another_persons_checkout()
        {
            CheckedOut(null, "op.prt", "DOC_CODE=OP");
            // Switching user after the checkout leaves the lock held by designer, and lifestate 1
            // shows the document stays checked out.
            Ui.SignedIn("drafter");

            Assert.Equal(-1, CheckIn(Ui.Message("无权执行入库操作")));
            Assert.Equal("1", Db.Doc("op.prt").GetPropVal("lifestate"));
        }

        [Fact]
        public void Import2Pdm_stops_when_a_checked_out_file_is_missing()
        {
            string target = CheckedOut(null, "ms.asm", "DOC_CODE=MS-A|@msb.prt", "msb.prt", "DOC_CODE=MS-B");
            File.Delete(Path.Combine(target, "msb.prt"));

            Assert.Equal(-1, CheckIn(Ui.Press("FormCheckIn3DDocumentRev", "btnOK"), Ui.Message("出库文件丢失")));
            // Both locks, for ms.asm and msb.prt, remain, so the stop leaves both checkouts in
            // place.
            Assert.Equal(2, Lockers("ms%"));
        }

        /// <summary>
        /// Cancelling a plain checkout returns the document to state 0; cancelling the revision
        /// checkout of a released document returns it to 2.
        /// </summary>
        [Theory]
        [InlineData(null, "0")]
        [InlineData("ab2.prt", "2")]
        public void AbortCheckOut_cancels_the_ticked_checkouts(string released, string state)
        {
            string name = released == null ? "ab1" : "ab2";
            CheckedOut(released, name + ".prt", "DOC_CODE=" + name);

            Assert.Equal(1, Ui.Run(CreoMain.AbortCheckOut, Ui.Press("FormAbortCheckout", "btnOK"), Ui.Message("【取消出库】操作成功")));

            Assert.Equal(state, Db.Doc(name + ".prt").GetPropVal("lifestate"));
            Assert.Equal(0, Lockers(name + "%"));
        }

        [Fact]
        public void AbortCheckOut_with_nothing_ticked_asks_for_a_document()
        {
            CheckedOut(null, "nt.prt", "DOC_CODE=NT");
            Action<Form> untickAndOk = frm =>
            {
                TreeView tree = Ui.Find<TreeView>(frm, "ultraTree");
                TreeNode node = tree.Nodes[0];
                // OnMouseClick is protected, so reflection raises it at a point 5 pixels inside
                // the first node's bounds. This acts as the user's click on the node before OK is
                // pressed.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.Left + 5, node.Bounds.Top + 5, 0) });
                Ui.Click(frm, "btnOK");
            };

            // After the warning, the checkout form is cancelled. The command still returns 1, and
            // the document stays checked out.
            Assert.Equal(1, Ui.Run(CreoMain.AbortCheckOut, untickAndOk, Ui.Message("请至少勾选一个文档"), Ui.Press("FormAbortCheckout", "btnCancel"), Ui.Message("操作失败")));

            Assert.Equal("1", Db.Doc("nt.prt").GetPropVal("lifestate"));
        }
    }
}
