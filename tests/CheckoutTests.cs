/*
 * Checkout tests. Each one uploads models, runs CreoMain.CheckOut with the document-picking
 * answers and any further dialog handlers, then checks lifestate, the Pdm_3DDocumentRevLocker
 * rows, the downloaded files and the model the CAD side has open. The static CheckOut and
 * CheckoutInto are also used by CheckinTests to set up a checked-out document.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Briteza.Pdm.Addin.Creo;
using Xunit;

namespace Addin.Tests
{
    public class CheckoutTests
    {
        public CheckoutTests()
        {
            Ui.SignedIn("designer");
        }

        /// <summary>Fills the checkout dialog with the target folder and "download and open", and presses OK.</summary>
        public static Action<Form> CheckoutInto(string target)
        {
            // The handler fails the test at once if the dialog it gets is not the checkout form.
            return frm =>
            {
                Assert.Equal("FormCheckOut3DDocumentRev", frm.Name);
                Ui.Find<TextBox>(frm, "txtPath").Text = target;
                Ui.Click(frm, "btnOK");
            };
        }

        public static int CheckOut(string document, params Action<Form>[] answers)
        {
            // The picking answers go before the caller's, so callers list only the answers that
            // follow the pick.
            return Ui.Run(CreoMain.CheckOut, Ui.PickDocument("设计文档", document).Concat(answers).ToArray());
        }

        private static string Model()
        {
            string model;
            // This is the path of the model the CAD side has open; tests compare it with the
            // downloaded copy to see that checkout opened it.
            ToolkitHelper.GetModelPath(out model);
            return model;
        }

        [Fact]
        public void CheckOut_locks_the_assembly_with_its_part_and_drawing_downloads_them_and_opens_the_model()
        {
            Ui.Uploaded("co.asm", "DOC_CODE=CO-A|@cob.prt|@co.drw", "cob.prt", "DOC_CODE=CO-B", "co.drw", "DESCRIPTION=d");
            string target = Path.Combine(Path.GetTempPath(), "co-" + Guid.NewGuid().ToString("N"));

            Assert.Equal(1, CheckOut("co.asm", CheckoutInto(target)));

            Assert.Equal(new[] { "1", "1", "1" }, new[] { "co.asm", "cob.prt", "co.drw" }.Select(o => Db.Doc(o).GetPropVal("lifestate")));
            // One lock row per document matching co% must name designer, the chosen folder and
            // checkouttype 0, giving three rows.
            Assert.Equal(3, Db.Rows("select l.path from Pdm_3DDocumentRevLocker l join Pdm_3DDocumentRev d on d.objid = l.a_objid join Sys_Person p on p.objid = l.b_objid where d.name like 'co%' and p.name = 'designer' and l.path = @p0 and l.checkouttype = '0'", target).Count);
            // xUnit's Subset takes the superset first: all three models must be in the folder,
            // which may also hold other files.
            Assert.Subset(Directory.GetFiles(target).Select(Path.GetFileName).ToHashSet(), new[] { "co.asm", "co.drw", "cob.prt" }.ToHashSet());
            Assert.Equal(Path.Combine(target, "co.asm"), Model());
        }

        [Fact]
        public void CheckOut_of_a_released_document_is_a_checkout_for_a_new_revision()
        {
            Ui.Uploaded("rv.prt", "DOC_CODE=RV");
            Db.Exec("update Pdm_3DDocumentRev set lifestate = '2' where name = 'rv.prt'");

            Assert.Equal(1, CheckOut("rv.prt", CheckoutInto(Path.Combine(Path.GetTempPath(), "rv-" + Guid.NewGuid().ToString("N")))));

            // A released document (state 2) goes to 3 with checkouttype 1, where a plain checkout
            // gives state 1 and type 0.
            Assert.Equal("3", Db.Doc("rv.prt").GetPropVal("lifestate"));
            Assert.Equal("1", Db.Rows("select l.checkouttype from Pdm_3DDocumentRevLocker l join Pdm_3DDocumentRev d on d.objid = l.a_objid where d.name = 'rv.prt'").Single().GetPropVal("checkouttype"));
        }

        [Fact]
        public void CheckOut_refuses_an_archived_document()
        {
            Ui.Uploaded("ar.prt", "DOC_CODE=AR");
            Db.Exec("update Pdm_3DDocumentRev set lifestate = '4' where name = 'ar.prt'");

            // Lifestate 4 makes the command show its message and return 0.
            Assert.Equal(0, CheckOut("ar.prt", Ui.Message("归档状态")));
        }

        [Fact]
        public void CheckOut_refuses_a_person_without_the_right_and_changes_nothing()
        {
            Ui.Uploaded("nr.prt", "DOC_CODE=NR");
            Ui.SignedIn("viewer");

            // The command returns 1 even though it refuses, so the unchanged lifestate 0 is what
            // shows nothing was checked out.
            Assert.Equal(1, CheckOut("nr.prt", Ui.Message("出入库的权限")));

            Assert.Equal("0", Db.Doc("nr.prt").GetPropVal("lifestate"));
        }

        [Fact]
        public void CheckOut_of_a_checked_out_document_continues_editing_and_fetches_a_deleted_file_again()
        {
            Ui.Uploaded("ce.asm", "DOC_CODE=CE-A|@ceb.prt", "ceb.prt", "DOC_CODE=CE-B");
            string target = Path.Combine(Path.GetTempPath(), "ce-" + Guid.NewGuid().ToString("N"));
            Assert.Equal(1, CheckOut("ce.asm", CheckoutInto(target)));
            File.Delete(Path.Combine(target, "ceb.prt"));
            // Opening "" first makes the model path checked at the end come from the second
            // checkout, not the first.
            ToolkitHelper.OpenModel("");

            // No answers follow the pick: continuing one's own checkout shows no checkout dialog
            // and reuses the locked folder.
            Assert.Equal(1, CheckOut("ce.asm"));

            Assert.True(File.Exists(Path.Combine(target, "ceb.prt")));
            Assert.Equal(Path.Combine(target, "ce.asm"), Model());
        }

        [Fact]
        public void CheckOut_refuses_to_continue_editing_another_persons_checkout()
        {
            Ui.Uploaded("ot.prt", "DOC_CODE=OT");
            Assert.Equal(1, CheckOut("ot.prt", CheckoutInto(Path.Combine(Path.GetTempPath(), "ot-" + Guid.NewGuid().ToString("N")))));
            Ui.SignedIn("drafter");

            // A lock held by another person makes the command return -1.
            Assert.Equal(-1, CheckOut("ot.prt", Ui.Message("已经由其他人出库")));
        }
    }
}
