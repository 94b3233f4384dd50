/*
 * Collects the document iterations to download together with a selected document revision and
 * returns them under the empty-string key. GetItrs branches on the revision type. For 3D document
 * revisions it may first switch from a drawing to its model, and for plain document revisions it
 * queries the revision hierarchy; other types start from the revision alone. In every branch
 * _GetAllDocInFolder then adds other revisions of the same type that share a folder or a part with
 * those already collected, and _GetRelation supplies the relation name for each type and container
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.Object;
using Briteza.Pdm.ObjectRef;
using Briteza.Pdm.DataHandler;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.Global;

namespace Briteza.Pdm.Addin.Creo
{
    /// <summary>
    /// Download-association provider; GetItrs is its only public member and each call is
    /// self-contained, with no fields shared between calls.
    /// </summary>
    public class CreoToolDownload: IDownloadAssociation
    {
        /// <summary>
        /// 获取指定文件下载关联
        /// </summary>
        /// <param name="_curRevRef">当前文件版本</param>
        /// <returns>指定分组下的关联数据（key数据为""，或Model）</returns>
        public Dictionary<string, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef)
        {
            // Only the key "" is ever written, so every dictionary this method returns holds
            // exactly one entry.
            Dictionary<string, IList<PdmDocumentItrRef>> dicItrs = new Dictionary<string, IList<PdmDocumentItrRef>>(StringComparer.OrdinalIgnoreCase);

            // Type names are compared case-insensitively with the current culture; the three
            // branches differ only in how the starting graph node is obtained.
            if (_curRevRef.currentRev.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))
            {
                //3D文件
                BritezaGraphNode jnodeDrawing = null;
                //根据3D通知书获取图纸
                if (PdmFileHelper.Is3DDrawing(_curRevRef.GetPropVal("name")))
                {
                    //3D通知书
                    IList<BritezaGraphNode> lstDocment3D = PdmWebDRDocument3DMgr.Document3DGetModelByDrw(_curRevRef.currentRev.id);
                    // When the drawing lookup finds nothing, jnodeDrawing stays null and the
                    // drawing's own id is used below as if it were a part 3D file.
                    if (lstDocment3D != null && lstDocment3D.Count > 0)
                    {
                        // Only the first model returned for the drawing is used; any further
                        // models are ignored.
                        jnodeDrawing = lstDocment3D[0];
                    }
                }
                BritezaGraphNode jnodeDocumentRev = null;
                if (jnodeDrawing == null)
                {
                    //当前为零件3D
                    jnodeDocumentRev = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(_curRevRef.currentRev.id);
                }
                else
                {
                    //当前为图纸3D
                    jnodeDocumentRev = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(jnodeDrawing.entity.id);
                }
                // Only a null node or a null children list raises the fatal error; an empty
                // children list continues normally.
                if (jnodeDocumentRev == null || jnodeDocumentRev.children == null)
                {
                    throw new ITMException(emErrorCodeLevel.Fatal, "数据异常，请联系开发人员！");
                }
                // Every node of the download graph becomes one iteration reference, in the order
                // GetAllNodes returns them.
                IList<BritezaGraphNode> lstDocuReqVer = jnodeDocumentRev.GetAllNodes();
                IList<PdmDocumentItrRef> lstItrs = new List<PdmDocumentItrRef>();
                foreach (BritezaGraphNode jnodeRev in lstDocuReqVer)
                {
                    // The revision entity is wrapped in a revision reference so that its current
                    // revision and current iteration can be read and paired.
                    PdmDocumentRevRef itrRevRef = new PdmDocumentRevRef(jnodeRev.entity, null, null);
                    PdmDocumentItrRef itrRef = new PdmDocumentItrRef(itrRevRef.currentRev, itrRevRef.currentItr, null);
                    lstItrs.Add(itrRef);
                }
                //该文件夹内的数据
                IList<BritezaGraphNode> lstFolder = _GetAllDocInFolder(jnodeDocumentRev);
                foreach (BritezaGraphNode jnodeRev in lstFolder)
                {
                    PdmDocumentRevRef itrRevRef = new PdmDocumentRevRef(jnodeRev.entity, null, null);
                    PdmDocumentItrRef itrRef = new PdmDocumentItrRef(itrRevRef.currentRev, itrRevRef.currentItr, null);
                    lstItrs.Add(itrRef);
                }

                //零件及子零件关联模型
                dicItrs[""] = lstItrs;
                return dicItrs;
            }
            else if (_curRevRef.currentRev.type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase))
            {
                //零部件的文件
                IList<string> lstRelation = new List<string>();
                lstRelation.Add("PdmDocumentRevHierarchy");
                // Follows the PdmDocumentRevHierarchy relation from the current revision; the
                // result must have exactly one root, otherwise the fatal error below is thrown.
                BritezaGraph jgraph = new WebQueryMgr(null).QueryObjectGraph(null, _curRevRef.currentRev, lstRelation, null, true);
                if (jgraph == null || jgraph.roots == null || jgraph.roots.Count != 1)
                {
                    throw new ITMException(emErrorCodeLevel.Fatal, "数据异常，请联系开发人员！");
                }
                // Only nodes of type PdmDocumentRev are kept, so hierarchy nodes of other types
                // are not downloaded.
                IList<BritezaGraphNode> lstDocuReqVer = jgraph.roots[0].GetAllChildNodesByType("PdmDocumentRev");
                IList<PdmDocumentItrRef> lstItrs = new List<PdmDocumentItrRef>();
                foreach (BritezaGraphNode jnodeRev in lstDocuReqVer)
                {
                    PdmDocumentRevRef itrRevRef = new PdmDocumentRevRef(jnodeRev.entity, null, null);
                    PdmDocumentItrRef itrRef = new PdmDocumentItrRef(itrRevRef.currentRev, itrRevRef.currentItr, null);
                    lstItrs.Add(itrRef);
                }
                //该文件夹内的数据
                IList<BritezaGraphNode> lstFolder = _GetAllDocInFolder(jgraph.roots[0]);
                foreach (BritezaGraphNode jnodeRev in lstFolder)
                {
                    PdmDocumentRevRef itrRevRef = new PdmDocumentRevRef(jnodeRev.entity, null, null);
                    PdmDocumentItrRef itrRef = new PdmDocumentItrRef(itrRevRef.currentRev, itrRevRef.currentItr, null);
                    lstItrs.Add(itrRef);
                }
                dicItrs[""] = lstItrs;
                return dicItrs;
            }
            else
            {
                // Builds a bare node with no children around the current revision, so only the
                // folder and part lookup contributes results for this branch.
                BritezaGraphNode jnodeParent = new BritezaGraphNode();
                jnodeParent.entity = _curRevRef.currentRev;
                IList<BritezaGraphNode> lstFolder = _GetAllDocInFolder(jnodeParent);
                IList<PdmDocumentItrRef> lstItrs = new List<PdmDocumentItrRef>();
                foreach (BritezaGraphNode jnodeRev in lstFolder)
                {
                    PdmDocumentRevRef itrRevRef = new PdmDocumentRevRef(jnodeRev.entity, null, null);
                    PdmDocumentItrRef itrRef = new PdmDocumentItrRef(itrRevRef.currentRev, itrRevRef.currentItr, null);
                    lstItrs.Add(itrRef);
                }
                dicItrs[""] = lstItrs;
                return dicItrs;
            }
        }

        /// <summary>
        /// Returns revisions of the same type as the root that share a folder or part with a
        /// revision in the root's graph, as new copied nodes. Example: if revision A sits in folder
        /// F holding A, B and C, and is linked to part P holding B and D, the result is B, C, B, D,
        /// because duplicates across the two sources are not merged.
        /// </summary>
        private IList<BritezaGraphNode> _GetAllDocInFolder(BritezaGraphNode _jnodeRev)
        {
            WebQueryMgr webQuery = new WebQueryMgr(null);

            // Keys of the same-typed nodes in the graph form the exclusion set; if none match, the
            // method returns an empty list before running any query.
            List<BritezaObject> lstExistsRev = _jnodeRev.GetAllNodes().Where(o => o.entity.type.Equals(_jnodeRev.entity.type, StringComparison.CurrentCultureIgnoreCase)).Select(o => new BritezaObject(o.entity)).ToList();
            if (lstExistsRev == null || lstExistsRev.Count == 0)
            {
                return new List<BritezaGraphNode>();
            }
            // Keys are compared ignoring case, so keys that differ only in letter case count as
            // the same object.
            HashSet<string> hsExistKeys = new HashSet<string>(lstExistsRev.Select(o => o.GetKeyString()).ToList(), StringComparer.OrdinalIgnoreCase);

            //文件夹
            List<string> lstRelation1 = _GetRelation(_jnodeRev.entity.type, 0);
            // The reverse query walks the folder relation backwards from the root entity to find
            // what contains it.
            BritezaGraph jgraphFile = webQuery.ReverseQueryObjectGraph(null, _jnodeRev.entity, lstRelation1, null, false);

            //零件
            List<string> lstRelation2 = _GetRelation(_jnodeRev.entity.type, 1);
            BritezaGraph jgraphPart = webQuery.ReverseQueryObjectGraph(null, _jnodeRev.entity, lstRelation2, null, false);

            //所在文件夹、零件
            List<BritezaObject> lstDocuments = new List<BritezaObject>();
            List<BritezaObject> lstParts = new List<BritezaObject>();
            // For each root that has children, exactly one child is taken as the container: the
            // first whose relation has "reference" false, or else the first child.
            foreach (BritezaGraphNode jnodeSearch in jgraphFile.roots)
            {
                if (jnodeSearch.children.Count > 0)
                {
                    BritezaGraphNode jnodeSearchChild = jnodeSearch.children.FirstOrDefault(o => o.relation.GetBoolPropVal("reference") == false);
                    if (jnodeSearchChild == null)
                    {
                        jnodeSearchChild = jnodeSearch.children[0];
                    }
                    BritezaObject jobjDocu = new BritezaObject(jnodeSearchChild.entity);
                    lstDocuments.Add(jobjDocu);
                }
            }
            // Same selection as the folder loop, applied to the part graph.
            foreach (BritezaGraphNode jnodeSearch in jgraphPart.roots)
            {
                if (jnodeSearch.children.Count > 0)
                {
                    BritezaGraphNode jnodeSearchChild = jnodeSearch.children.FirstOrDefault(o => o.relation.GetBoolPropVal("reference") == false);
                    if (jnodeSearchChild == null)
                    {
                        jnodeSearchChild = jnodeSearch.children[0];
                    }
                    BritezaObject jobjPart = new BritezaObject(jnodeSearchChild.entity);
                    lstParts.Add(jobjPart);
                }
            }

            //循环从上往下查询
            List<BritezaGraphNode> lstResult = new List<BritezaGraphNode>();
            if (lstDocuments.Count > 0)
            {
                // A forward query from the collected folders over the same relation lists their
                // contents; children already in the exclusion set are dropped and the rest are
                // copied as new nodes.
                IList<BritezaGraphNode> lstObjGraph1 = webQuery.QueryObjectsGraph(null, lstDocuments, _GetRelation(_jnodeRev.entity.type, 0), null, false).roots;
                foreach (BritezaGraphNode jnodeResult in lstObjGraph1)
                {
                    lstResult.AddRange(jnodeResult.children.Where(o => !hsExistKeys.Contains(o.entity.GetKeyString())).Select(o => new BritezaGraphNode(o)).ToList());
                }
            }
            // Part results are appended after folder results, with no check against entries the
            // folder pass already added.
            if (lstParts.Count > 0)
            {
                IList<BritezaGraphNode> lstObjGraph2 = webQuery.QueryObjectsGraph(null, lstParts, _GetRelation(_jnodeRev.entity.type, 1), null, false).roots;
                foreach (BritezaGraphNode jnodeResult in lstObjGraph2)
                {
                    lstResult.AddRange(jnodeResult.children.Where(o => !hsExistKeys.Contains(o.entity.GetKeyString())).Select(o => new BritezaGraphNode(o)).ToList());
                }
            }
            return lstResult;
        }

        /// <summary>
        /// 获取指定文件类型与对应的关系
        /// </summary>
        /// <param name="_type">数据类型</param>
        /// <param name="_nTypeParent">0:文件夹下的文件；1：零件下的文件</param>
        /// <returns></returns>
        private List<string> _GetRelation(string _type, int _nTypeParent)
        {
            // A parent kind of 0 selects folder relations and 1 selects part relations; each is
            // mapped for exactly four revision types.
            if (_nTypeParent == 0)
            {
                if (_type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmFolderDocument" };
                }
                if (_type.Equals("PdmDrawingRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmFolderDrawing" };
                }
                if (_type.Equals("PdmCappDocumentRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmFolderCappDocument" };
                }
                if (_type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmFolder3DDocument" };
                }
            }
            else if (_nTypeParent == 1)
            {
                if (_type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmPartDocument" };
                }
                if (_type.Equals("PdmDrawingRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmPartDrawing" };
                }
                if (_type.Equals("PdmCappDocumentRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmPartCappDocument" };
                }
                if (_type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new List<string>() { "PdmPart3DDocument" };
                }
            }
            // Any other type, or a parent kind other than 0 or 1, reaches this fatal error.
            throw new ITMException(emErrorCodeLevel.Fatal, "异常的关系，请联系开发人员！");
        }
    }
}
