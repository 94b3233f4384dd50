/*
 * Stand-in for the maker's client framework (which can't be had): the upload steps, the configs
 * that name the add-in's steps and the CAD-parameter extraction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Newtonsoft.Json;

namespace Briteza.Base.CommonUI
{
    /// <summary>
    /// Upload steps as this stub runs them: StepDoUploadMgr passes one BritezaGraph through each
    /// added step in turn, starting from an empty graph, and finishes its WaitHelper even when a
    /// step throws. The merge step gives a document node the entity of an earlier node of the same
    /// name in the batch, or, while its id is 0, the id of a stored document of that name. The
    /// upload step stores each existing file in Sys_File and sets md5 and *fileid*. The remove step
    /// drops new child documents left without an md5. Both configs are read from their JSON files
    /// on every call.
    /// </summary>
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

    /// <summary>Stores each document's file on the server and sets its md5.</summary>
    public class DoUpload_Upload : BaseStepDoUpload
    {
        public DoUpload_Upload(string _strDocType, BritezaForm _frm) : base(_frm, "", _strDocType, null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait)
        {
            foreach (BritezaObject jobj in _jgraph.GetNodesByClass(m_strDocType).Select(o => o.entity).Distinct())
            {
                string strPath = jobj.GetPropVal("*fullpath*");
                if (!File.Exists(strPath))
                {
                    continue;
                }
                _wait.ResetMsg1("上传[" + jobj.GetPropVal("name") + "]");
                string strMd5 = CommonFunction.GetMD5HashFromFile(strPath);
                jobj.SetPropVal("*fileid*", Convert.ToString(PdmDb.Scalar("insert into Sys_File (name, md5, content) values (@p0, @p1, @p2) returning objid",
                    jobj.GetPropVal("name"), strMd5, File.ReadAllBytes(strPath))));
                jobj.SetPropVal("md5", strMd5);
            }
            return _jgraph;
        }
    }

    /// <summary>Matches the structure's documents to the stored ones by name: a stored document is linked, not created twice.</summary>
    public class DoUpload_MegerStrategy : BaseStepDoUpload
    {
        public DoUpload_MegerStrategy(BritezaForm _frm, string _strFolderType, string _strDocType) : base(_frm, _strFolderType, _strDocType, null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait)
        {
            var dicBatch = new Dictionary<string, BritezaObject>(StringComparer.OrdinalIgnoreCase);
            foreach (BritezaGraphNode jnode in _jgraph.GetNodesByClass(m_strDocType))
            {
                string strName = jnode.entity.GetPropVal("name");
                BritezaObject jobjSame;
                if (dicBatch.TryGetValue(strName, out jobjSame))
                {
                    jnode.entity = jobjSame;
                    continue;
                }
                dicBatch[strName] = jnode.entity;
                BritezaObject jobjStored = jnode.entity.id == 0 ? PdmStore.Find(m_strDocType, "name", strName).FirstOrDefault() : null;
                if (jobjStored != null)
                {
                    jnode.entity.id = jobjStored.id;
                }
            }
            return _jgraph;
        }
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

        public IStepDoUpload GetDoUpload_MegerStrategy() { return new DoUpload_MegerStrategy(null, m_strFolderType, m_strDocType); }
    }

    public class DoCheckin_MegerStrategy_FolderDocument3D : DoUpload_MegerStrategy
    {
        public DoCheckin_MegerStrategy_FolderDocument3D(BritezaForm _frm) : base(_frm, "PdmFolder", "Pdm3DDocumentRev") { }
    }

    public class DoCheckin_MegerStrategy_PartDocument3D : DoUpload_MegerStrategy
    {
        public DoCheckin_MegerStrategy_PartDocument3D(BritezaForm _frm) : base(_frm, "PlmPart", "Pdm3DDocumentRev") { }
    }

    /// <summary>Removes the new documents whose file was not uploaded.</summary>
    public class DoUpload_RemoveNotUploadDoc : BaseStepDoUpload
    {
        public DoUpload_RemoveNotUploadDoc(string _strDocType, BritezaForm _frm) : base(_frm, "", _strDocType, null, null, "", "") { }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _wait)
        {
            foreach (BritezaGraphNode jnode in _jgraph.GetAllNodes())
            {
                jnode.children.RemoveAll(o => o.entity.type == m_strDocType && o.entity.id == 0 && string.IsNullOrEmpty(o.entity.GetPropVal("md5")));
            }
            return _jgraph;
        }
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
        public ImportDocCfg GetImportDocCfg(string _strName)
        {
            ImportDocCfg cfg;
            return ConfigFile.Read<Dictionary<string, ImportDocCfg>>("ImportDocCfg.json").TryGetValue(_strName, out cfg) ? cfg : null;
        }
    }

    /// <summary>The configs in the Config folder beside the framework.</summary>
    public static class ConfigFile
    {
        public static string PathOf(string _strName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ConfigFile).Assembly.Location), "Config", _strName);
        }

        public static T Read<T>(string _strName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(_strName)));
        }
    }
}

namespace Briteza.Pdm.Configuration
{
    public class SingleFileExtractCfg
    {
        private static readonly SingleFileExtractCfg s_instance = new SingleFileExtractCfg();

        public static SingleFileExtractCfg GetInstance() { return s_instance; }

        /// <summary>Which CAD parameter (source) becomes which document property (target), for files of that extension.</summary>
        public List<BritezaObject> GetExtractCfg(string _strExt, string _strClass)
        {
            return Base.Configuration.ConfigFile.Read<List<Dictionary<string, string>>>("FileExtractCfg.json")
                .Where(o => o["ext"].Equals(_strExt, StringComparison.OrdinalIgnoreCase) && o["class"] == _strClass)
                .Select(o => { var jobj = new BritezaObject(); jobj.AppendProp(o, true); return jobj; })
                .ToList();
        }
    }
}

namespace Briteza.Integration.Assistant
{
    public class ExtractInfoHelper
    {
        /// <summary>A tree of the same shape whose nodes carry the file's path and the configured properties of its CAD parameters.</summary>
        public BritezaGraphNode ConvertFileInfo2ExtractInfo(BritezaGraphNode _jnode, IList<BritezaObject> _lstCfg)
        {
            string strPath = _jnode.entity.GetPropVal("*fullpath*");
            var jnodeExtract = new BritezaGraphNode
            {
                entity = new BritezaObject(0, _jnode.entity.type),
                relation = _jnode.relation == null ? new BritezaLink() : new BritezaLink(_jnode.relation),
                strategy = _jnode.strategy,
            };
            jnodeExtract.entity.SetPropVal("*fullpath*", strPath);
            jnodeExtract.entity.SetPropVal("fullpath", strPath);
            string strExt = Path.GetExtension(FileHelper.GetFileRealName(strPath));
            foreach (BritezaObject cfg in _lstCfg.Where(o => o.GetPropVal("ext").Equals(strExt, StringComparison.OrdinalIgnoreCase)))
            {
                if (_jnode.entity.IsPropDefine(cfg.GetPropVal("source")))
                {
                    jnodeExtract.entity.SetPropVal(cfg.GetPropVal("target"), _jnode.entity.GetPropVal(cfg.GetPropVal("source")));
                }
            }
            foreach (BritezaGraphNode jnodeChild in _jnode.children)
            {
                jnodeExtract.AddChildNode(ConvertFileInfo2ExtractInfo(jnodeChild, _lstCfg));
            }
            return jnodeExtract;
        }
    }
}
