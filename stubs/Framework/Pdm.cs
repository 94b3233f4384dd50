/*
 * Stand-in for the PDM server's document calls (the server can't be had), over the PDM database
 * of stubs/pdm: the browser's queries, the 3D documents' life states, signatures, the document
 * references that download files, the rights of the person, and the drawing-release system (DRS),
 * which stores what it is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.Configuration;
using Briteza.Base.WebInvoker.SecDev;
using Briteza.Base.WebServiceMgr;
using Newtonsoft.Json;
using Briteza.Base.FormsEx;
using Briteza.Base.FunctionAssistant;
using Briteza.Base.Object;
using Briteza.Pdm.ObjectRef;
using Briteza.Pdm.WebServiceMgr;

namespace Briteza.Pdm.WebServiceMgr
{
    /// <summary>"" when the document may be checked out, else what is wrong.</summary>
    public delegate string DelegateValidateChickout(BritezaObject _jobj);

    /// <summary>"" when the document may be checked in, else what is wrong.</summary>
    public delegate string Delegate_ValidateChickin(BritezaObject _jobj);

    public delegate void Delegate_Document3DCheckin_Design(List<BritezaObject> _lstDoc, string _strReason);

    public delegate void Delegate_Document3DCheckinRev_Design(List<BritezaObject> _lstDoc, string _strReason);

    public delegate void Delegate_Document3DCancelCheckout(List<BritezaObject> _lstDoc);

    /// <summary>The browser's queries: children through the link types, each with the counts of what is below it.</summary>
    internal static class BrowserQuery
    {
        private static readonly Dictionary<string, string[]> s_subLinks = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "PdmFolder", new[] { "PdmFolderHierarchy" } },
            { "PlmProductClassification", new[] { "PlmProductClsHierarchy", "PlmProductClsProduct" } },
            { "PlmProduct", new[] { "PlmProductPart", "PlmProductFolder" } },
            { "PlmPart", new[] { "PlmPartHierarchy" } },
        };

        private static readonly Dictionary<string, string> s_countProps = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "PdmFolder", "*SubFolderCount" }, { "PlmProductClassification", "*SubPrdClsCount" }, { "PlmProduct", "*SubProductCount" }, { "PlmPart", "*SubPartCount" },
        };

        /// <summary>The children of the object; for id 0, the objects of that class that nothing holds.</summary>
        public static IList<BritezaGraphNode> Children(string _strType, long _id)
        {
            IList<BritezaGraphNode> lst;
            if (_id == 0)
            {
                string strLink = PdmDb.TableOf(s_subLinks[_strType][0]);
                lst = PdmStore.Select(_strType, "objid not in (select b_objid from " + strLink + " where lower(b_classtype) = lower(@p0))", _strType)
                    .Select(o => new BritezaGraphNode { entity = o, relation = new BritezaLink() })
                    .ToList();
            }
            else
            {
                var jobj = new BritezaObject(_id, _strType);
                lst = s_subLinks[_strType].SelectMany(o => PdmStore.Related(jobj, o, false)).ToList();
            }
            foreach (var node in lst.Where(o => s_subLinks.ContainsKey(o.entity.type)))
            {
                foreach (var sub in s_subLinks[node.entity.type].SelectMany(o => PdmStore.Related(node.entity, o, false)).GroupBy(o => o.entity.type))
                {
                    string strProp;
                    if (s_countProps.TryGetValue(sub.Key, out strProp))
                    {
                        node.entity.SetPropVal(strProp, sub.Count().ToString());
                    }
                }
            }
            return lst;
        }
    }

    public static class PdmWebDRFolderMgr
    {
        public static IList<BritezaGraphNode> FolderGetSubFolder(long _id) { return BrowserQuery.Children("PdmFolder", _id); }
    }

    public static class PdmWebDRProductClsMgr
    {
        public static IList<BritezaGraphNode> ProductClsGetSubProductClsAndProduct(long _id) { return BrowserQuery.Children("PlmProductClassification", _id); }
    }

    public static class PdmWebDRProductMgr
    {
        public static IList<BritezaGraphNode> ProductGetSubPartAndFolder(long _id) { return BrowserQuery.Children("PlmProduct", _id); }
    }

    public static class PdmWebDRPartMgr
    {
        public static IList<BritezaGraphNode> PartGetSubPart(long _id, long _sn) { return BrowserQuery.Children("PlmPart", _id); }
    }

    public static class PdmWebDRDocument3DMgr
    {
        internal static readonly string[] Structure = { "Pdm3DDocumentRevHierarchy", "Pdm3DDocumentRevModelDrawing" };

        /// <summary>The document with its structure and drawings, all levels down.</summary>
        public static BritezaGraphNode Document3DGetDocForDownload(long _id)
        {
            return new WebQueryMgr().QueryObjectGraph(null, new BritezaObject(_id, "Pdm3DDocumentRev"), Structure, null, true).roots[0];
        }

        /// <summary>The models whose drawing this is.</summary>
        public static IList<BritezaGraphNode> Document3DGetModelByDrw(long _drwId)
        {
            return PdmStore.Related(new BritezaObject(_drwId, "Pdm3DDocumentRev"), "Pdm3DDocumentRevModelDrawing", true);
        }

        public static BritezaGraphNode Document3DGetCurrentItr(long _id)
        {
            return PdmStore.Related(new BritezaObject(_id, "Pdm3DDocumentRev"), "Pdm3DDocumentRevItr", false).LastOrDefault()
                ?? new BritezaGraphNode { entity = new BritezaObject(0, "Pdm3DDocumentItr") };
        }
    }

    /// <summary>Life states: 0 设计, 1 出库, 2 发布, 3 升版出库, 4 归档.</summary>
    public static class PdmWebDRDocument3DLifeStateMgr
    {
        private static string _Validate(BritezaObject _jobj, string _strState, string _strAction)
        {
            BritezaObject jobjStored = PdmStore.Load(_jobj.type, _jobj.id);
            return jobjStored != null && jobjStored.GetPropVal("lifestate") == _strState ? ""
                : "文档[" + _jobj.GetPropVal("name") + "]的状态为[" + (jobjStored == null ? "" : jobjStored.GetPropVal("lifestate")) + "]，不允许" + _strAction + "！";
        }

        public static string Document3DValidateCheckout(BritezaObject _jobj) { return _Validate(_jobj, "0", "出库"); }

        public static string Document3DValidateCheckoutRev(BritezaObject _jobj) { return _Validate(_jobj, "2", "升版出库"); }

        public static string Document3DValidateCheckin(BritezaObject _jobj) { return _Validate(_jobj, "1", "入库"); }

        public static string Document3DValidateCheckinRev(BritezaObject _jobj) { return _Validate(_jobj, "3", "升版入库"); }

        /// <summary>Checks the documents and the structure below them out to the logged-in person, into the folder the form set.</summary>
        public static IList<BritezaGraphNode> Document3DCheckout_Design(IList<BritezaObject> _lstDoc)
        {
            var lstResult = new List<BritezaGraphNode>();
            var hsDone = new HashSet<long>();
            foreach (BritezaObject jobjDoc in _lstDoc)
            {
                BritezaGraphNode jnodeRoot = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(jobjDoc.id);
                string strState = jnodeRoot.entity.GetPropVal("lifestate");
                bool bRev = strState == "2";
                foreach (BritezaGraphNode jnode in jnodeRoot.GetAllNodes())
                {
                    if (jnode.entity.GetPropVal("lifestate") != strState || !hsDone.Add(jnode.entity.id))
                    {
                        continue;
                    }
                    jnode.entity.AppendProp(jobjDoc.properties.Where(o => o.Key.StartsWith("*")).ToDictionary(o => o.Key, o => o.Value), true);
                    jnode.entity.SetPropVal("lifestate", bRev ? "3" : "1");
                    PdmStore.Save(new BritezaObject(jnode.entity.id, jnode.entity.type) { properties = { { "lifestate", bRev ? "3" : "1" } } });
                    var locker = new BritezaLink();
                    locker.SetPropVal("path", jobjDoc.GetPropVal("*CheckoutPathFile*"));
                    locker.SetPropVal("checkoutType", bRev ? "1" : "0");
                    locker.SetPropVal("reason", jobjDoc.GetPropVal("*CheckoutReason*"));
                    PdmStore.SaveLink("Pdm3DDocumentRevLocker", jnode.entity, BritezaBaseLoginInfo.m_objLoginUser, locker);
                    PdmStore.SaveLink("Pdm3DDocumentCheckedout", jnode.entity, BritezaBaseLoginInfo.m_objLoginUser, new BritezaLink { properties = { { "path", locker.GetPropVal("path") } } });
                    lstResult.Add(jnode);
                }
            }
            return lstResult;
        }

        /// <summary>Gives each document a new iteration (a new revision when _bRev) with its uploaded file, life state 0, and removes its checkout.</summary>
        private static void _Checkin(List<BritezaObject> _lstDoc, bool _bRev)
        {
            foreach (BritezaObject jobjDoc in _lstDoc)
            {
                BritezaObject jobjStored = PdmStore.Load(jobjDoc.type, jobjDoc.id);
                var jobjNew = new BritezaObject(jobjDoc.id, jobjDoc.type);
                jobjNew.SetPropVal("name", jobjStored.GetPropVal("name"));
                jobjNew.SetPropVal("lifestate", "0");
                jobjNew.SetPropVal("revno", (jobjStored.GetIntPropVal("revno") + (_bRev ? 1 : 0)).ToString());
                jobjNew.SetPropVal("itrno", _bRev ? "1" : (jobjStored.GetIntPropVal("itrno") + 1).ToString());
                jobjNew.SetPropVal("lastmodifier", BritezaBaseLoginInfo.m_strUser);
                jobjNew.SetPropVal("lastmodifydate", PdmStore.Now());
                jobjNew.SetPropVal("*fileid*", jobjDoc.GetPropVal("*fileid*"));
                PdmStore.Save(jobjNew);
                PdmStore.AddIteration(jobjNew);
                _RemoveCheckout(jobjDoc);
            }
        }

        private static void _RemoveCheckout(BritezaObject _jobjDoc)
        {
            foreach (string strLink in new[] { "Pdm3DDocumentRevLocker", "Pdm3DDocumentCheckedout" })
            {
                PdmStore.DeleteLinks(strLink, "a_objid = @p0 and a_classtype = @p1", _jobjDoc.id, _jobjDoc.type);
            }
        }

        private static void _CancelCheckout(List<BritezaObject> _lstDoc, string _strState)
        {
            foreach (BritezaObject jobjDoc in _lstDoc)
            {
                PdmStore.Save(new BritezaObject(jobjDoc.id, jobjDoc.type) { properties = { { "lifestate", _strState } } });
                _RemoveCheckout(jobjDoc);
            }
        }

        public static void Document3DCheckin_Design(List<BritezaObject> _lstDoc, string _strReason) { _Checkin(_lstDoc, false); }

        public static void Document3DCheckinRev_Design(List<BritezaObject> _lstDoc, string _strReason) { _Checkin(_lstDoc, true); }

        public static void Document3DCancelCheckout_Design(List<BritezaObject> _lstDoc) { _CancelCheckout(_lstDoc, "0"); }

        public static void Document3DCancelCheckout_Release(List<BritezaObject> _lstDoc) { _CancelCheckout(_lstDoc, "2"); }

        /// <summary>Where the document's checked-out file is: the checkout's folder and the document's name.</summary>
        public static string Document3DGetCheckoutPathFile(BritezaObject _jobj)
        {
            BritezaGraphNode jnode = PdmStore.Related(_jobj, "Pdm3DDocumentCheckedout", false).FirstOrDefault();
            return jnode == null ? "" : Path.Combine(jnode.relation.GetPropVal("path"), _jobj.GetPropVal("name"));
        }
    }

    public static class PdmWebESignatureMgr
    {
        /// <summary>The drawing's signatures: NAMELOCATION SIGNCONTENT TIMELOCATION TIMECONTENT.</summary>
        public static IList<BritezaObject> DocumentSignatureRead(long _id, string _strType)
        {
            return PdmDb.Query("select namelocation, signcontent, timelocation, timecontent from Sys_Signature where doc_objid = @p0 and doc_classtype = @p1 order by objid", _id, _strType);
        }
    }

    /// <summary>The drawing-release system stand-in: stores the folder, each document with its properties and its file.</summary>
    public static class DRSIntegrationHelper
    {
        public static void SendToDRS_WithoutDownload(BritezaGraph _jgraph, object _ctx, WaitHelper _wait)
        {
            foreach (BritezaGraphNode jnodeFolder in _jgraph.roots)
            {
                long folderId = Convert.ToInt64(PdmDb.Scalar("insert into Drs_Folder (name, props) values (@p0, cast(@p1 as jsonb)) returning objid",
                    jnodeFolder.entity.GetPropVal("name"), JsonConvert.SerializeObject(jnodeFolder.entity.properties)));
                foreach (BritezaGraphNode jnodeDoc in jnodeFolder.children)
                {
                    _wait.ResetMsg1("下发[" + jnodeDoc.entity.GetPropVal("Name") + "]");
                    PdmDb.Scalar("insert into Drs_Document (folder_objid, name, props, content) values (@p0, @p1, cast(@p2 as jsonb), @p3)",
                        folderId, jnodeDoc.entity.GetPropVal("Name"), JsonConvert.SerializeObject(jnodeDoc.entity.properties), File.ReadAllBytes(jnodeDoc.entity.GetPropVal("*fullpath*")));
                }
            }
        }
    }
}

namespace Briteza.Pdm.ObjectRef
{
    public interface IDownloadAssociation
    {
        Dictionary<string, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef);
    }

    public class PdmDocumentItrRef
    {
        public BritezaObject rev;
        public BritezaObject itr;

        public PdmDocumentItrRef(BritezaObject _rev, BritezaObject _itr, object _ctx)
        {
            rev = _rev;
            itr = _itr;
        }
    }

    public class PdmDocumentRevRef
    {
        public BritezaObject currentRev;
        private BritezaObject m_itr;

        public PdmDocumentRevRef(BritezaObject _jobj) : this(_jobj, null, null) { }

        public PdmDocumentRevRef(BritezaObject _jobj, object _ctx1, object _ctx2)
        {
            currentRev = _jobj;
        }

        public BritezaObject currentItr
        {
            get { return m_itr ?? (m_itr = PdmWebDRDocument3DMgr.Document3DGetCurrentItr(currentRev.id).entity); }
        }

        /// <summary>The md5 of the stored current file.</summary>
        public string MD5
        {
            get { return _File(currentItr).GetPropVal("md5"); }
        }

        public string GetPropVal(string _name) { return currentRev.GetPropVal(_name); }

        private static BritezaObject _File(BritezaObject _itr)
        {
            BritezaGraphNode jnode = PdmStore.Related(_itr, "Pdm3DDocumentItrFile", false).FirstOrDefault();
            return jnode == null ? new BritezaObject() : jnode.entity;
        }

        private static void _Write(BritezaObject _rev, BritezaObject _itr, string _strFolder)
        {
            BritezaObject file = _File(_itr);
            Directory.CreateDirectory(_strFolder);
            byte[] content = (byte[])PdmDb.Scalar("select content from Sys_File where objid = @p0", file.id);
            File.WriteAllBytes(Path.Combine(_strFolder, _rev.GetPropVal("name")), content);
        }

        /// <summary>Writes the files that the download association named _strCfgName lists into the folder; the path of this document's file.</summary>
        public string Download(string _strFolder, string _strCfgName, WaitHelper _wait)
        {
            CustomClassCfg cfg = ConfigFile.Read<Dictionary<string, CustomClassCfg>>("DownloadAssociationCfg.json")[_strCfgName];
            var association = (IDownloadAssociation)ReflectHelper.CreateCoClass(cfg.AssemblyName, cfg.ClassName, new object[0]);
            foreach (PdmDocumentItrRef itrRef in association.GetItrs(this).Values.SelectMany(o => o))
            {
                _wait.ResetMsg1("正在下载[" + itrRef.rev.GetPropVal("name") + "]");
                _Write(itrRef.rev, itrRef.itr, _strFolder);
            }
            return Path.Combine(_strFolder, currentRev.GetPropVal("name"));
        }

        public void GetFile(string _strFolder, WaitHelper _wait)
        {
            _Write(currentRev, currentItr, _strFolder);
        }
    }
}

namespace Briteza.Base.ObjectRef
{
    public class BritezaObjectRef
    {
        private readonly BritezaObject m_jobj;

        public BritezaObjectRef(BritezaObject _jobj) { m_jobj = _jobj; }

        public string GetLabel() { return m_jobj.GetPropVal("name"); }

        public override string ToString() { return GetLabel(); }
    }
}

namespace Briteza.Pdm.Assistant
{
    /// <summary>Rights stand-in: a right is granted when the logged-in person's row lists it.</summary>
    public class RightObjHelper
    {
        public bool CheckCheckOutIn(BritezaObject _jobj, IList<BritezaGraphNode> _ctx = null) { return CheckRightHelper.HasRight("CheckOutIn"); }

        public bool CheckCheckOutInRev(BritezaObject _jobj, IList<BritezaGraphNode> _ctx) { return CheckRightHelper.HasRight("CheckOutInRev"); }

        public bool CheckView(BritezaObject _jobj, IList<BritezaGraphNode> _ctx) { return CheckRightHelper.HasRight("View"); }
    }

    public static class RightObj3DDocumentHelper
    {
        public static readonly RightObjHelper Documentation = new RightObjHelper();
    }

    public static class RightObjProductClsHelper
    {
        public static readonly RightObjHelper Base = new RightObjHelper();
    }

    public static class RightObjProductHelper
    {
        public static readonly RightObjHelper Base = new RightObjHelper();
    }

    public static class RightObjPartHelper
    {
        public static readonly RightObjHelper Base = new RightObjHelper();
    }

    public static class RightObjFolderHelper
    {
        public static readonly RightObjHelper Base = new RightObjHelper();
    }
}
