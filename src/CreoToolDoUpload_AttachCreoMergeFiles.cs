/*
 * Adds missing Creo part and assembly files to the upload graph. For each folder node, it looks at
 * the model documents already under it and scans the directory of the first one for other model
 * files not yet in the graph. Each missing file is read with ToolkitHelper.GetCurModelProps,
 * converted through PropConverter and attached with its whole subtree under that folder. Added
 * nodes get the document type, a FileType_3D value where a *fullpath* is set, a relation type and
 * the Merge strategy, like the documents already present.
 */
using Briteza.Base.CommonUI;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Pdm.CommonUI;
using Briteza.Pdm.DataHandler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Briteza.Pdm.Addin.Creo
{
    /// <summary>
    /// 补充创建有结构的设计图稿
    /// </summary>
    public class CreoToolDoUpload_AttachCreoMergeFiles : BaseStepDoUpload
    {
        /// <summary>
        /// Matches names ending in prt or asm in any case, optionally followed by one more
        /// character and digits. For example, both bracket.prt and bracket.prt.3 match. It is
        /// applied to graph paths and to directory file names alike.
        /// </summary>
        Regex m_modelRg = new Regex(@".([Pp][Rr][Tt]|[Aa][Ss][Mm])(.\d*)?$");
        public CreoToolDoUpload_AttachCreoMergeFiles(BritezaForm _frm, string _strFolderType, string _strDocType, object _controlResult, Dictionary<string, object> _dctParam, string _strExtendFlag, string _strParam)
            : base(_frm, _strFolderType, _strDocType, _controlResult, _dctParam, _strExtendFlag, _strParam)
        {

        }
        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _waitHelper)
        {
            // A previous step must have produced a graph with at least one root; otherwise the
            // chain is broken and the step stops with an error.
            if (_jgraph == null || _jgraph.roots == null || _jgraph.roots.Count == 0)
            {
                throw new ITMException(emErrorCodeLevel.NotSpecial, "链式数据异常，在步骤[CreoToolDoUpload_AttachCreoMergeFiles]的前置步骤返回结果为空！请联系开发人员！");
            }

            IList<BritezaGraphNode> lstFolderNode = _jgraph.GetNodesByClass(m_strFolderType);
            // Without folder nodes there is nowhere to attach extra models, so the graph passes
            // through unchanged.
            if (lstFolderNode.Count == 0)
            {
                return _jgraph;
            }
            foreach (var itemFolder in lstFolderNode)
            {
                BritezaGraphNode folder = itemFolder;
                ReadOnlyCollection<BritezaGraphNode> lstSubFolderNode = itemFolder.GetChildByType(m_strFolderType);//PdmFolder下只有PdmFolder，没有PdmDocument
                List<BritezaGraphNode> lstModelNode = itemFolder.GetChildByType(m_strDocType).Where(o => m_modelRg.IsMatch(o.entity.GetPropVal("fullPath"))).ToList();

                // Folders with no model documents are skipped. The directory to scan comes from
                // the first model only, and GetFiles lists just that directory, not its
                // subdirectories.
                if (lstModelNode.Count > 0)
                {
                    // Only the lType of the first model's relation is used later, as the relation
                    // type of each added top-level node.
                    BritezaLink refLink = new BritezaLink(lstModelNode[0].relation);
                    // Holds names from FileHelper.GetFileRealName, compared ignoring case. A
                    // directory file whose real name is already in this set is not added again.
                    HashSet<string> curAllModels = new HashSet<string>(lstModelNode.Select(o => FileHelper.GetFileRealName(o.entity.GetPropVal("fullPath"))), StringComparer.OrdinalIgnoreCase);

                    DirectoryInfo maindir = new DirectoryInfo(Path.GetFullPath(Path.GetDirectoryName(lstModelNode[0].entity.GetPropVal("fullPath"))));
                    var allsubfiles = maindir.GetFiles().Where(o => m_modelRg.IsMatch(o.Name));

                    Dictionary<string, string> allMissingModels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (FileInfo item in allsubfiles)
                    {
                        string strSubModelName = FileHelper.GetFileRealName(item.Name);
                        if (!curAllModels.Contains(strSubModelName))
                        {
                            // Several files can share one real name. The first stores its full
                            // path, and each later one replaces the entry with
                            // CreoFileHelper.GetLastFile of that file, so each name yields one
                            // added node.
                            if (!allMissingModels.ContainsKey(strSubModelName))
                            {
                                allMissingModels.Add(strSubModelName, Path.GetFullPath(item.FullName));
                            }
                            else
                            {
                                allMissingModels[strSubModelName] = CreoFileHelper.GetLastFile(item.FullName);
                            }
                        }
                    }

                    List<BritezaGraphNode> lstSupplementNodes = new List<BritezaGraphNode>();
                    foreach (var item in allMissingModels)
                    {
                        // Each missing file is read by its path, and the resulting node is
                        // converted by PropConverter before it is attached below.
                        BritezaGraphNode oriNode = ToolkitHelper.GetCurModelProps(item.Value);
                        PropConverter convert = new PropConverter();
                        BritezaGraphNode newNode = convert.DoConvert(oriNode);
                        lstSupplementNodes.Add(newNode);
                    }

                    foreach (var itemFirstLv in lstSupplementNodes)
                    {
                        if (!string.IsNullOrEmpty(itemFirstLv.entity.GetPropVal("*fullpath*")))
                        {
                            itemFirstLv.entity.SetPropVal("FileType_3D", FileHelper.GetFileType_3D(itemFirstLv.entity.GetPropVal("*fullpath*")));
                        }
                        // Every descendant of an added node is retyped as the document type and
                        // linked to its parent with a fresh relation.
                        foreach (BritezaGraphNode itemNode in itemFirstLv.GetAllChildNodes())
                        {
                            itemNode.entity.type = m_strDocType;
                            if (!string.IsNullOrEmpty(itemNode.entity.GetPropVal("*fullpath*")))
                            {
                                itemNode.entity.SetPropVal("FileType_3D", FileHelper.GetFileType_3D(itemNode.entity.GetPropVal("*fullpath*")));
                            }
                            itemNode.relation = new BritezaLink();
                            //图文关系
                            if (FileHelper.GetFileType(itemNode.entity.GetPropVal("*fullpath*")) != emBritezaFileType.CreoNX图纸)
                            {
                                itemNode.relation.lType = "Pdm3DDocumentRevHierarchy";
                            }
                            else
                            {
                                itemNode.relation.lType = "Pdm3DDocumentRevModelDrawing";//之前没有该关系，否则同DesignDocuement的配置重复
                            }
                            itemNode.strategy = (int)emDo_MegerStrategy.Merge;
                        }
                        // The added top-level node takes the relation type of the folder's
                        // existing models and is marked Merge like its descendants.
                        itemFirstLv.entity.type = m_strDocType;
                        itemFirstLv.relation = new BritezaLink();
                        itemFirstLv.relation.lType = refLink.lType;
                        itemFirstLv.strategy = (int)emDo_MegerStrategy.Merge;
                        folder.AddChildNode(itemFirstLv);
                    }
                }
            }

            return _jgraph;
        }
    }
}
