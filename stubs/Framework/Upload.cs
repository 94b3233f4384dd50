/*
 * Stand-in for the maker's client framework (which can't be had): the upload steps, the configs
 * that name the add-in's steps and the CAD-parameter extraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.FormsEx;
using Briteza.Base.Object;

namespace Briteza.Base.CommonUI
{
    public interface IStepDoUpload
    {
        BritezaGraph DoExecute(BritezaGraph _jgraph, WaitHelper _wait);
    }

    public abstract class BaseStepDoUpload : IStepDoUpload
    {
        protected BritezaForm m_frm;
        protected string m_strFolderType;
        protected string m_strDocType;
        protected string m_strExtendFlag;
        protected string m_strParam;

        protected BaseStepDoUpload(BritezaForm _frm, string _strFolderType, string _strDocType, object _controlResult,
            Dictionary<string, object> _dctParam, string _strExtendFlag, string _strParam)
        {
            m_frm = _frm;
            m_strFolderType = _strFolderType;
            m_strDocType = _strDocType;
            m_strExtendFlag = _strExtendFlag;
            m_strParam = _strParam;
        }

        public BritezaGraph DoExecute(BritezaGraph _jgraph, WaitHelper _wait) { return _DoExecute(_jgraph, _wait); }

        protected abstract BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait);
    }

    /// <summary>Runs its steps in order, each on the graph that the one before returned.</summary>
    public class StepDoUploadMgr
    {
        private readonly List<IStepDoUpload> m_lstSteps = new List<IStepDoUpload>();

        public void Add(IStepDoUpload _step) { m_lstSteps.Add(_step); }

        public bool IsUsable() { return m_lstSteps.Count > 0; }

        public BritezaGraph Execute()
        {
            var wait = new WaitHelper();
            try
            {
                wait.ResetMsg("正在处理数据...");
                BritezaGraph jgraph = new BritezaGraph();
                foreach (var step in m_lstSteps)
                {
                    jgraph = step.DoExecute(jgraph, wait);
                }
                return jgraph;
            }
            finally
            {
                wait.Finish();
            }
        }
    }
}

namespace Briteza.Pdm.DataHandler
{
    using Briteza.Base.CommonUI;

    public class DoUpload_Upload : BaseStepDoUpload
    {
        public DoUpload_Upload(string _strDocType, BritezaForm _frm) : base(_frm, "", _strDocType, null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait) { throw new NotImplementedException(); }
    }

    public class Factory_Upload_MegerStrategy
    {
        private readonly string m_strFolderType;
        private readonly string m_strDocType;

        public Factory_Upload_MegerStrategy(object _ctx, string _strFolderType, string _strDocType)
        {
            m_strFolderType = _strFolderType;
            m_strDocType = _strDocType;
        }

        public IStepDoUpload GetDoUpload_MegerStrategy() { throw new NotImplementedException(); }
    }

    public class DoCheckin_MegerStrategy_FolderDocument3D : BaseStepDoUpload
    {
        public DoCheckin_MegerStrategy_FolderDocument3D(BritezaForm _frm) : base(_frm, "PdmFolder", "Pdm3DDocumentRev", null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait) { throw new NotImplementedException(); }
    }

    public class DoCheckin_MegerStrategy_PartDocument3D : BaseStepDoUpload
    {
        public DoCheckin_MegerStrategy_PartDocument3D(BritezaForm _frm) : base(_frm, "PlmPart", "Pdm3DDocumentRev", null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait) { throw new NotImplementedException(); }
    }

    public class DoUpload_RemoveNotUploadDoc : BaseStepDoUpload
    {
        public DoUpload_RemoveNotUploadDoc(string _strDocType, BritezaForm _frm) : base(_frm, "", _strDocType, null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait) { throw new NotImplementedException(); }
    }
}

namespace Briteza.Base.Configuration
{
    public class SingletonBase<T> where T : new()
    {
        public static readonly T Instance = new T();
    }

    public class CustomClassCfg
    {
        public string AssemblyName;
        public string ClassName;
        public string ExtendFlag;
        public string Param;
    }

    public class ImportDocCfg
    {
        public List<CustomClassCfg> PrevSteps;
        public List<CustomClassCfg> NextSteps;
    }

    public class SingleImportDocCfg
    {
        public ImportDocCfg GetImportDocCfg(string _strName) { throw new NotImplementedException(); }
    }
}

namespace Briteza.Pdm.Configuration
{
    public class SingleFileExtractCfg
    {
        private static readonly SingleFileExtractCfg s_instance = new SingleFileExtractCfg();

        public static SingleFileExtractCfg GetInstance() { return s_instance; }

        public List<BritezaObject> GetExtractCfg(string _strExt, string _strClass) { throw new NotImplementedException(); }
    }
}

namespace Briteza.Integration.Assistant
{
    public class ExtractInfoHelper
    {
        public BritezaGraphNode ConvertFileInfo2ExtractInfo(BritezaGraphNode _jnode, IList<BritezaObject> _lstCfg) { throw new NotImplementedException(); }
    }
}
