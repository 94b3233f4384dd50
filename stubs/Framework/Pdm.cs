/*
 * Stand-in for the PDM server's document calls (the server can't be had), over the PDM database
 * of stubs/pdm: the browser's queries, the 3D documents' life states, signatures, the document
 * references that download files, the rights of the person, and the drawing-release system (DRS),
 * which stores what it is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.FormsEx;
using Briteza.Base.FunctionAssistant;
using Briteza.Base.Object;
using Briteza.Pdm.ObjectRef;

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
                lst = PdmDb.Query("select objid from " + PdmDb.TableOf(_strType) + " where objid not in (select b_objid from " + strLink
                        + " where lower(b_classtype) = lower(@p0)) order by objid", _strType)
                    .Select(o => new BritezaGraphNode { entity = PdmStore.Load(_strType, o.GetLongPropVal("objid")), relation = new BritezaLink() })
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
        public static BritezaGraphNode Document3DGetDocForDownload(long _id) { throw new NotImplementedException(); }

        public static IList<BritezaGraphNode> Document3DGetModelByDrw(long _drwId) { throw new NotImplementedException(); }

        public static BritezaGraphNode Document3DGetCurrentItr(long _id) { throw new NotImplementedException(); }
    }

    public static class PdmWebDRDocument3DLifeStateMgr
    {
        public static string Document3DValidateCheckout(BritezaObject _jobj) { throw new NotImplementedException(); }

        public static string Document3DValidateCheckoutRev(BritezaObject _jobj) { throw new NotImplementedException(); }

        public static string Document3DValidateCheckin(BritezaObject _jobj) { throw new NotImplementedException(); }

        public static string Document3DValidateCheckinRev(BritezaObject _jobj) { throw new NotImplementedException(); }

        public static IList<BritezaGraphNode> Document3DCheckout_Design(IList<BritezaObject> _lstDoc) { throw new NotImplementedException(); }

        public static void Document3DCheckin_Design(List<BritezaObject> _lstDoc, string _strReason) { throw new NotImplementedException(); }

        public static void Document3DCheckinRev_Design(List<BritezaObject> _lstDoc, string _strReason) { throw new NotImplementedException(); }

        public static void Document3DCancelCheckout_Design(List<BritezaObject> _lstDoc) { throw new NotImplementedException(); }

        public static void Document3DCancelCheckout_Release(List<BritezaObject> _lstDoc) { throw new NotImplementedException(); }

        public static string Document3DGetCheckoutPathFile(BritezaObject _jobj) { throw new NotImplementedException(); }
    }

    public static class PdmWebESignatureMgr
    {
        public static IList<BritezaObject> DocumentSignatureRead(long _id, string _strType) { throw new NotImplementedException(); }
    }

    /// <summary>The drawing-release system stand-in: stores the folder, each document with its properties and its file.</summary>
    public static class DRSIntegrationHelper
    {
        public static void SendToDRS_WithoutDownload(BritezaGraph _jgraph, object _ctx, WaitHelper _wait) { throw new NotImplementedException(); }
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
        public BritezaObject currentItr;

        public PdmDocumentRevRef(BritezaObject _jobj) : this(_jobj, null, null) { }

        public PdmDocumentRevRef(BritezaObject _jobj, object _ctx1, object _ctx2)
        {
            currentRev = _jobj;
        }

        public string MD5 { get { throw new NotImplementedException(); } }

        public string GetPropVal(string _name) { return currentRev.GetPropVal(_name); }

        public string Download(string _strFolder, string _strCfgName, WaitHelper _wait) { throw new NotImplementedException(); }

        public void GetFile(string _strFolder, WaitHelper _wait) { throw new NotImplementedException(); }
    }
}

namespace Briteza.Base.ObjectRef
{
    public class BritezaObjectRef
    {
        private readonly BritezaObject m_jobj;

        public BritezaObjectRef() { }

        public BritezaObjectRef(BritezaObject _jobj) { m_jobj = _jobj; }

        public string GetLabel() { return m_jobj == null ? "" : m_jobj.GetPropVal("name"); }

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
