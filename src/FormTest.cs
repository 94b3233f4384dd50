/*
 * A test window whose single button sends a fixed mixed Latin and Chinese string to the native
 * PostTest export and shows the text it returns. This exercises BSTR marshalling in both
 * directions.
 */
using System;
using System.Windows.Forms;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.FormsEx;
using Briteza.Base.FunctionAssistant;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.SecDevControl;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.WebServiceMgr;


namespace Briteza.Pdm.Addin.Creo
{
    public partial class FormTest : Form
    {
        public FormTest()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                string strReturn;
                // PostTest's boolean result is not checked; only the returned text is shown.
                // Errors go to a message owned by this form.
                ToolkitHelper.PostTest("abcdefghijklmnopqrstuvwxyz还有中文需要测试！", out strReturn);
                BritezaFormMessage.Show("提交了" + strReturn, emMessageType.emMsgInfo);
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(this, ex);
            }
        }
    }
}
