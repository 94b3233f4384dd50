/*
 * Uploads the model open in the CAD session into a PDM folder the user chooses. DoImport asks for
 * the target folder and reads the current model structure. It builds a chain of upload steps that
 * starts with building the original structure and continues with the steps configured for that
 * folder type, then runs the chain and saves the resulting graph in one batch. The StepDoUploadMgr
 * property builds the steps on demand and throws when no usable steps result.
 */
using Briteza.Base.CommonUI;
using Briteza.Base.Object;
using System.Windows.Forms;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.Global;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.Configuration;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;

namespace Briteza.Pdm.Addin.Creo
{
    class SimpleUploadMgr
    {
        private StepDoUploadMgr m_stepDoUploadMgr = null;
        private BritezaGraphNode m_jnodeParent = null;
        private BritezaGraph m_jgraphStructure = null;
        private BritezaForm m_frm = null;
        /// <summary>
        /// Fixed document type passed to the configured upload steps.
        /// </summary>
        private string m_strDocType = "Pdm3DDocumentRev";
        /// <summary>
        /// Type of the selected folder; it decides which configured steps are loaded.
        /// </summary>
        private string m_strFolderType = "";

        public SimpleUploadMgr(BritezaForm _frm)
        {
            this.m_frm = _frm;
        }
        
        /// <summary>
        /// 导入,生成导入步骤
        /// </summary>
        public bool DoImport()
        {
            // Returns false when the user cancels the folder dialog, without uploading anything.
            if (!this._GenerateUploadSteps())
            {
                return false;
            }

            if (!this.m_stepDoUploadMgr.IsUsable())
            {
                throw new ITMException(emErrorCodeLevel.Wargning, "未配置[Standard_WithIntegrationAndStructure]上传步骤，请联系实施人员！");
            }

            // The steps are already usable here, so the property returns them without asking for a
            // folder again.
            BritezaGraph jGraph =  this.StepDoUploadMgr.Execute();

            WebPersistenceMgr perMgr = new WebPersistenceMgr();
            // The graph produced by the steps is saved to the server in a single batch call.
            perMgr.BatchDo(null, jGraph, true);

            return true;
        }

        public StepDoUploadMgr StepDoUploadMgr
        {
            get
            {
                // Reading the property while no usable steps exist opens the folder dialog; if the
                // user cancels, the check below throws.
                if (this.m_stepDoUploadMgr == null || !m_stepDoUploadMgr.IsUsable())
                {
                    this._GenerateUploadSteps();
                }

                if (this.m_stepDoUploadMgr == null || !this.m_stepDoUploadMgr.IsUsable())
                {
                    throw new ITMException(emErrorCodeLevel.Wargning, "未配置[Standard_WithIntegrationAndStructure]上传步骤，请联系实施人员！");
                }

                return m_stepDoUploadMgr;
            }
        }
        
        /// <summary>
        /// 获取上传的步骤
        /// </summary>
        /// <returns></returns>
        private bool _GenerateUploadSteps()
        {
            // 指定存入的文件夹
            FormViewPDM frm = new FormViewPDM(1);
            // On cancel no field is changed.
            if (frm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            BritezaGraphNode jnodeParent = frm.JnodeSelectFolder;
            // 解析出的结构
            BritezaGraph jgraphStructure = ToolkitHelper.GetCurModelStructure();

            this.m_jnodeParent = jnodeParent;
            this.m_jgraphStructure = jgraphStructure;
            // A null folder, or a structure with no root, is treated as a data error.
            if (this.m_jnodeParent == null || this.m_jgraphStructure == null || this.m_jgraphStructure.roots.Count == 0)
            {
                throw new ITMException(emErrorCodeLevel.Error, "上传数据异常，请联系开发人员！");
            }

            this.m_strFolderType = jnodeParent.entity.type;

            // An existing step manager is kept and the new steps are appended to it.
            if (this.m_stepDoUploadMgr == null)
            {
                this.m_stepDoUploadMgr = new StepDoUploadMgr();
            }

            // Building the original structure from the chosen folder and the current model is
            // always the first step, followed by the configured steps in the order GetSteps
            // returns them.
            this.m_stepDoUploadMgr.Add(new CreoToolDoUpload_BuildOriStructure(m_jnodeParent, m_jgraphStructure, m_frm));

            UploadStepsMgr mgr = new UploadStepsMgr(this.m_strFolderType, m_strDocType, true, m_frm);
            foreach (IStepDoUpload step in mgr.GetSteps())
            {
                this.m_stepDoUploadMgr.Add(step);
            }

            return true;
        }
    }
}
