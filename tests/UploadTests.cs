/*
 * Tests for Import2Pdm. Each test signs in as designer, writes text models and imports the top one
 * with Ui.Import, answering the save prompt, the folder pick and the result message. It then
 * checks the Pdm tables through Db. The failing cases expect -1 and a message, and check that no
 * revision was stored.
 */
using System.IO;
using System.Linq;
using System.Text;
using Briteza.Base.Configuration;
using Briteza.Base.DataHandler;
using Briteza.Pdm.Addin.Creo;
using Xunit;

namespace Addin.Tests
{
    public class UploadTests
    {
        public UploadTests()
        {
            Ui.SignedIn("designer");
        }

        [Fact]
        public void Import2Pdm_uploads_an_assembly_with_its_part_and_drawing_into_the_picked_folder()
        {
            // up1.asm names the part and the drawing on @ lines. Its DOC_CODE line becomes the
            // doccode column.
            string dir = Ui.Models("up1.asm", "DOC_CODE=UP1-A|DESCRIPTION=总装|@up1b.prt|@up1.drw",
                "up1b.prt", "DOC_CODE=UP1-B|MATERIAL=steel", "up1.drw", "DESCRIPTION=总图");

            Assert.Equal(1, Ui.Import(Path.Combine(dir, "up1.asm"), Ui.PickFolder("设计文档").Concat(new[] { Ui.Message("【上传】操作成功") }).ToArray()));

            var asm = Db.Doc("up1.asm");
            // A new revision starts in lifestate "0", with the signed-in user as its creator.
            Assert.Equal("0", asm.GetPropVal("lifestate"));
            Assert.Equal("UP1-A", asm.GetPropVal("doccode"));
            Assert.Equal("designer", asm.GetPropVal("creator"));
            // Db.Linked follows a_objid to b_objid. The part is expected in the hierarchy link
            // table, and the drawing in the model-drawing link table.
            Assert.Equal(new[] { "up1b.prt" }, Db.Linked("Pdm_3DDocumentRevHierarchy", "up1.asm"));
            Assert.Equal(new[] { "up1.drw" }, Db.Linked("Pdm_3DDocumentRevModelDrawing", "up1.asm"));
            Assert.Contains("up1.asm", Db.Rows("select d.name from Pdm_Folder3DDocument l join Pdm_Folder f on f.objid = l.a_objid join Pdm_3DDocumentRev d on d.objid = l.b_objid where f.name = '设计文档'").Select(o => o.GetPropVal("name")));
            // The stored file is reached through revision, iteration, iteration file and then
            // Sys_File. Its md5 must match the hash of the local file.
            var file = Db.Rows("select f.md5, f.content from Pdm_3DDocumentRevItr ri join Pdm_3DDocumentItrFile fi on fi.a_objid = ri.b_objid join Sys_File f on f.objid = fi.b_objid where ri.a_objid = @p0", asm.GetLongPropVal("objid")).Single();
            Assert.Equal(CommonFunction.GetMD5HashFromFile(Path.Combine(dir, "up1.asm")), file.GetPropVal("md5"));
        }
    
        [Fact]
        public void Import2Pdm_adds_the_models_of_the_folder_that_the_structure_leaves_out()
        {
            // at.asm has no @ lines, yet atx.prt, which sits in the same folder, is expected to be
            // uploaded too.
            string dir = Ui.Models("at.asm", "DOC_CODE=AT-A", "atx.prt", "DOC_CODE=AT-X");

            Assert.Equal(1, Ui.Import(Path.Combine(dir, "at.asm"), Ui.PickFolder("结构件").Concat(new[] { Ui.Message("【上传】操作成功") }).ToArray()));

            // The filter like 'at%' limits the check to this test's documents, since the folder
            // can also hold others.
            Assert.Equal(new[] { "at.asm", "atx.prt" }, Db.Rows("select d.name from Pdm_Folder3DDocument l join Pdm_Folder f on f.objid = l.a_objid join Pdm_3DDocumentRev d on d.objid = l.b_objid where f.name = '结构件' and d.name like 'at%' order by d.name").Select(o => o.GetPropVal("name")));
        }

        [Theory]
        [InlineData("lp", "DOC_CODE=LP-A|@lpb.asm", "DOC_CODE=LP-B|@lp.asm", "循环嵌套")]
        [InlineData("dup", "DOC_CODE=DUP|@dupb.asm", "DOC_CODE=DUP", "在不同文件中存在重复")]
        public void Import2Pdm_stops_on_a_rule_of_the_steps(string name, string asm, string sub, string message)
        {
            string dir = Ui.Models(name + ".asm", asm, name + "b.asm", sub);

            Assert.Equal(-1, Ui.Import(Path.Combine(dir, name + ".asm"), Ui.PickFolder("设计文档").Concat(new[] { Ui.Message(message) }).ToArray()));

            // The whole batch is refused, so not even the top model gets a revision.
            Assert.Empty(Db.Rows("select name from Pdm_3DDocumentRev where name = @p0", name + ".asm"));
        }

        [Fact]
        public void Import2Pdm_stops_when_a_configured_step_cannot_be_loaded()
        {
            string cfg = ConfigFile.PathOf("ImportDocCfg.json");
            string original = File.ReadAllText(cfg);
            // Renaming a step in ImportDocCfg.json leaves a step that cannot be loaded, and the
            // message must name it. The finally block restores the file for later tests.
            File.WriteAllText(cfg, original.Replace("CreoToolDoUpload_LoopNestingCheck", "CreoToolDoUpload_Missing"));
            try
            {
                string dir = Ui.Models("ms.prt", "DOC_CODE=MS");

                Assert.Equal(-1, Ui.Import(Path.Combine(dir, "ms.prt"), Ui.PickFolder("设计文档").Concat(new[] { Ui.Message("CreoToolDoUpload_Missing") }).ToArray()));

                Assert.Empty(Db.Rows("select name from Pdm_3DDocumentRev where name = 'ms.prt'"));
            }
            finally
            {
                File.WriteAllText(cfg, original);
            }
        }

        [Fact]
        public void Import2Pdm_stops_on_a_matching_value_that_the_pdm_holds_under_another_name()
        {
            // A revision inserted directly holds doccode HELD under the name held.prt, so the new
            // nw.prt with the same DOC_CODE conflicts with it.
            Db.Exec("insert into Pdm_3DDocumentRev (classtype, name, doccode) values ('Pdm3DDocumentRev', 'held.prt', 'HELD')");
            string dir = Ui.Models("nw.prt", "DOC_CODE=HELD");

            Assert.Equal(-1, Ui.Import(Path.Combine(dir, "nw.prt"), Ui.PickFolder("设计文档").Concat(new[] { Ui.Message("在本批次文件与系统中文件中存在冲突") }).ToArray()));
        }

        [Fact]
        public void Import2Pdm_ends_when_no_folder_is_picked()
        {
            string dir = Ui.Models("nf.prt", "DOC_CODE=NF");

            // Closing the browser instead of picking a folder ends the command with 1. Only the
            // save prompt and this answer are used, and nothing is stored.
            Assert.Equal(1, Ui.Import(Path.Combine(dir, "nf.prt"), frm => frm.Close()));

            Assert.Empty(Db.Rows("select name from Pdm_3DDocumentRev where name = 'nf.prt'"));
        }
    }
}
