/*
 * Tests for SendDrs, which turns the drawings of a document picked in the PDM browser into PDFs
 * stored in Drs_Folder and Drs_Document. Each test signs in as designer and uploads text models
 * with Ui.Uploaded. A test can add a Sys_Signature row for a drawing before it runs the command.
 * It then reads the stored PDF bytes back as text to check the signature markers.
 */
using System;
using System.Linq;
using System.Text;
using Briteza.Pdm.Addin.Creo;
using Xunit;

namespace Addin.Tests
{
    public class SendDrsTests
    {
        public SendDrsTests()
        {
            Ui.SignedIn("designer");
        }

        private static string SentPdf(string name)
        {
            // If several rows share the name, the one with the highest objid is read. The bytes
            // are decoded as UTF-8 so the assertions can search them as text.
            return Encoding.UTF8.GetString((byte[])Briteza.Base.WebServiceMgr.PdmDb.Scalar("select content from Drs_Document where name = @p0 order by objid desc limit 1", name));
        }

        private static void Sign(string drawing)
        {
            // The row is keyed by the drawing's objid. Each location/content pair shows up in the
            // signed PDF as location^content;.
            Db.Exec("insert into Sys_Signature (doc_objid, doc_classtype, namelocation, signcontent, timelocation, timecontent) values (@p0, 'Pdm3DDocumentRev', 'designer', 'zhang', 'date', '2026-12-18')",
                Db.Doc(drawing).GetLongPropVal("objid"));
        }

        [Fact]
        public void SendDrs_sends_the_drawings_as_pdfs_the_signed_one_signed_under_the_documents_folder()
        {
            // sd.asm holds sdb.prt and the drawing sd.drw, and sdb.prt has its own drawing
            // sdb.drw. Both drawings are sent, but only sd.drw is signed.
            Ui.Uploaded("sd.asm", "DOC_CODE=SD-A|@sdb.prt|@sd.drw", "sdb.prt", "DOC_CODE=SD-B|@sdb.drw", "sd.drw", "VIEW=front", "sdb.drw", "VIEW=top");
            Sign("sd.drw");

            Assert.Equal(1, Ui.Run(CreoMain.SendDrs, Ui.PickDocument("设计文档", "sd.asm")));

            // The newest Drs_Folder is taken as the one this send created; it carries the name of
            // the PDM folder.
            var folder = Db.Rows("select objid, name from Drs_Folder order by objid desc").First();
            Assert.Equal("设计文档", folder.GetPropVal("name"));
            var docs = Db.Rows("select name, props->>'PDM_DocRevID' revid, props->>'Pdm_Sender' sender from Drs_Document where folder_objid = @p0 order by name", folder.GetLongPropVal("objid"));
            Assert.Equal(new[] { "sd.pdf", "sdb.pdf" }, docs.Select(o => o.GetPropVal("name")));
            // docs is ordered by name, so docs[0] is sd.pdf. Its PDM_DocRevID property must hold
            // the objid of the drawing revision.
            Assert.Equal(Db.Doc("sd.drw").GetPropVal("objid"), docs[0].GetPropVal("revid"));
            Assert.Equal("designer", docs[0].GetPropVal("sender"));
            Assert.StartsWith("%PDF", SentPdf("sd.pdf"));
            Assert.Contains("SIGNATURE=designer^zhang;date^2026-12-18;", SentPdf("sd.pdf"));
            Assert.DoesNotContain("SIGNATURE", SentPdf("sdb.pdf"));
        }

        [Fact]
        public void SendDrs_signs_with_the_old_export_when_the_server_setting_says_so()
        {
            Ui.Uploaded("so.asm", "DOC_CODE=SO-A|@so.drw", "so.drw", "VIEW=front");
            Sign("so.drw");
            // This server setting switches signing to the old export. The finally block removes it
            // even if the send fails, so later tests get the default.
            Db.Exec("insert into Sys_Config (name, value) values ('CreoTookAddIn/CreoSignature_Old', 'True')");
            try
            {
                Assert.Equal(1, Ui.Run(CreoMain.SendDrs, Ui.PickDocument("设计文档", "so.asm")));
            }
            finally
            {
                Db.Exec("delete from Sys_Config where name = 'CreoTookAddIn/CreoSignature_Old'");
            }

            Assert.Contains("SIGNATURE_OLD=designer^zhang;", SentPdf("so.pdf"));
        }

        [Fact]
        public void SendDrs_refuses_a_document_without_drawings()
        {
            Ui.Uploaded("sn.prt", "DOC_CODE=SN");

            // A document with no drawings makes the command show the message and return 0. The
            // pick answers and the message answer are joined into one array for Run.
            Assert.Equal(0, Ui.Run(CreoMain.SendDrs, Ui.PickDocument("设计文档", "sn.prt").Concat(new Action<System.Windows.Forms.Form>[] { Ui.Message("没有图纸文件") }).ToArray()));
        }

        [Fact]
        public void TestCallCSharp_runs_against_the_host_without_the_fixed_drawing()
        {
            // No answers are given, so any dialog the command opens fails the test.
            Assert.Equal(1, Ui.Run(CreoMain.TestCallCSharp));
        }

        [Fact]
        public void FormTest_sends_its_text_to_the_host_and_shows_what_comes_back()
        {
            // FormTest is not a command, so this lambda wraps its modal ShowDialog in the
            // Func<string, int> shape that Run needs. The answers click btnSave, check the echoed
            // text and close the form.
            Func<string, int> showFormTest = _ =>
            {
                using (var frm = new FormTest())
                {
                    frm.ShowDialog();
                }
                return 1;
            };

            Ui.Run(showFormTest, frm => Ui.Click(frm, "btnSave"), Ui.Message("提交了abcdefghijklmnopqrstuvwxyz还有中文需要测试！"), frm => frm.Close());
        }
    }
}
