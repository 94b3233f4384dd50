using System.IO;
using System.Linq;
using System.Text;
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

        private static int Import(string model, params System.Action<System.Windows.Forms.Form>[] answers)
        {
            ToolkitHelper.OpenModel(model);
            return Ui.Run(CreoMain.Import2Pdm, new[] { Ui.Message("需要先保存文件", "btnYes") }.Concat(answers).ToArray());
        }

        private static System.Action<System.Windows.Forms.Form>[] PickFolder(string folder)
        {
            return new[] { Ui.DoubleClickTreeNode(folder), Ui.Message("是否选择当前文件夹", "btnYes") };
        }

        [Fact]
        public void Import2Pdm_uploads_an_assembly_with_its_part_and_drawing_into_the_picked_folder()
        {
            string dir = Ui.Models("up1.asm", "DOC_CODE=UP1-A|DESCRIPTION=总装|@up1b.prt|@up1.drw",
                "up1b.prt", "DOC_CODE=UP1-B|MATERIAL=steel", "up1.drw", "DESCRIPTION=总图");

            Assert.Equal(1, Import(Path.Combine(dir, "up1.asm"), PickFolder("设计文档").Concat(new[] { Ui.Message("【上传】操作成功") }).ToArray()));

            var asm = Db.Doc("up1.asm");
            Assert.Equal("0", asm.GetPropVal("lifestate"));
            Assert.Equal("UP1-A", asm.GetPropVal("doccode"));
            Assert.Equal("designer", asm.GetPropVal("creator"));
            Assert.Equal(new[] { "up1b.prt" }, Db.Linked("Pdm_3DDocumentRevHierarchy", "up1.asm"));
            Assert.Equal(new[] { "up1.drw" }, Db.Linked("Pdm_3DDocumentRevModelDrawing", "up1.asm"));
            Assert.Contains("up1.asm", Db.Rows("select d.name from Pdm_Folder3DDocument l join Pdm_Folder f on f.objid = l.a_objid join Pdm_3DDocumentRev d on d.objid = l.b_objid where f.name = '设计文档'").Select(o => o.GetPropVal("name")));
            var file = Db.Rows("select f.md5, f.content from Pdm_3DDocumentRevItr ri join Pdm_3DDocumentItrFile fi on fi.a_objid = ri.b_objid join Sys_File f on f.objid = fi.b_objid where ri.a_objid = @p0", asm.GetLongPropVal("objid")).Single();
            Assert.Equal(CommonFunction.GetMD5HashFromFile(Path.Combine(dir, "up1.asm")), file.GetPropVal("md5"));
        }
    }
}
