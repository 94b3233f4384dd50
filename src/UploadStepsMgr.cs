/*
 * Assembles the ordered list of upload steps for Creo. Configured previous steps from the
 * Standard_CreoToolKit import configuration come first, then the upload step, a merge-strategy
 * step and the step that removes documents not to upload, and finally the configured next steps.
 * Custom steps are created by reflection from assembly and class names. Each configured class
 * therefore needs a constructor with the seven parameters the step classes here declare.
 */
using System;
using System.Collections.Generic;
using Briteza.Base.Configuration;
using Briteza.Base.Global;
using Briteza.Base.FormsEx;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.DataHandler;
using Briteza.Base.WebInvoker.SecDev;
using Briteza.Base.ObjectRef;
using Briteza.Base.Object;
using Briteza.Base.CommonUI;
using Briteza.Pdm.CommonUI;
using Briteza.Pdm.DataHandler;
using Briteza.Pdm.BusinessModule;

namespace Briteza.Pdm.Addin.Creo
{
    class UploadStepsMgr
    {
        const string m_strExtendCfg = "Standard_CreoToolKit";

        string m_strFolderType;
        string m_strDocType;
        BritezaForm m_frm;
        bool m_bImport = true;
        public UploadStepsMgr(string _strFolderType, string _strDocType, bool _bImport, BritezaForm _frm)
        {
            m_strFolderType = _strFolderType;
            m_strDocType = _strDocType;
            m_bImport = _bImport;
            m_frm = _frm;
        }

        public IList<IStepDoUpload> GetSteps()
        {
            ImportDocCfg cfg = SingletonBase<SingleImportDocCfg>.Instance.GetImportDocCfg(m_strExtendCfg);

            // The configuration is required; without it no step list is built at all.
            if (cfg == null)
            {
                throw new ITMException(emErrorCodeLevel.Error, "不存在配置[" + m_strExtendCfg + "]");
            }
            IList<IStepDoUpload> lstSteps = new List<IStepDoUpload>();
            if (cfg != null)
            {
                if (cfg.PrevSteps != null)
                {
                    foreach (CustomClassCfg itemCfg in cfg.PrevSteps)
                    {
                        BaseStepDoUpload curStep = _GetSteps(itemCfg);
                        if (curStep != null)
                        {
                            lstSteps.Add(curStep);
                        }
                    }
                }
            }

            lstSteps.Add(new DoUpload_Upload(m_strDocType, m_frm));
            // Import uses the strategy built by Factory_Upload_MegerStrategy. Check-in chooses by
            // folder type, PdmFolder or PlmPart, ignoring case, and any other folder type gets no
            // merge-strategy step.
            if (m_bImport)
            {
                lstSteps.Add(new Factory_Upload_MegerStrategy(null, m_strFolderType, m_strDocType).GetDoUpload_MegerStrategy());
            }
            else
            {
                if (m_strFolderType.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase))
                {
                    lstSteps.Add(new DoCheckin_MegerStrategy_FolderDocument3D(m_frm));
                }
                else if (m_strFolderType.Equals("PlmPart", StringComparison.CurrentCultureIgnoreCase))
                {
                    lstSteps.Add(new DoCheckin_MegerStrategy_PartDocument3D(m_frm));
                }
            }
            lstSteps.Add(new DoUpload_RemoveNotUploadDoc(m_strDocType, m_frm));

            if (cfg != null)
            {
                if (cfg.NextSteps != null)
                {
                    foreach (CustomClassCfg itemCfg in cfg.NextSteps)
                    {
                        BaseStepDoUpload curStep = _GetSteps(itemCfg);
                        if (curStep != null)
                        {
                            lstSteps.Add(curStep);
                        }
                    }
                }
            }

            return lstSteps;
        }

        private BaseStepDoUpload _GetSteps(CustomClassCfg _cfg)
        {
            if (_cfg == null)
            {
                return null;
            }
            Dictionary<string, object> dctParam = new Dictionary<string, object>();
            try
            {
                // Arguments go in constructor order: form, folder type, document type, no control
                // result, and a new empty dictionary for each step. The configured ExtendFlag and
                // Param come last; ValidateErrID uses ExtendFlag as its match property and
                // LoopNestingCheck uses Param as its rule list.
                Object obj = ReflectHelper.CreateCoClass(_cfg.AssemblyName, _cfg.ClassName, new object[] { m_frm, m_strFolderType, m_strDocType, null, dctParam, _cfg.ExtendFlag, _cfg.Param });
                // A null instance drops the step silently instead of failing.
                if (obj == null)
                {
                    return null;
                }
                BaseStepDoUpload result = obj as BaseStepDoUpload;
                // This throw happens inside the try, so it reaches the caller rewrapped by the
                // catch below as an Error-level load failure.
                if (!(obj is BaseStepDoUpload))
                {
                    throw new ITMException(emErrorCodeLevel.NotSpecial, "自定义操作类必须继承[BaseStepDoUpload]");
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any failure is reported with the class name and the innermost exception's
                // message, so a constructor's own error shows rather than a wrapper's.
                throw new ITMException(emErrorCodeLevel.Error, "加载上传步骤[" + _cfg.ClassName + "]失败：" + ex.GetBaseException().Message);
            }
        }
    }
}
