/*
 * Shows the product and document tree on the left and a read-only list of the selected folder's 3D
 * documents on the right. In two modes it also returns the user's pick. The left FormObjectTree
 * obtains its starting graph, each node's children and view-right checks from this form through
 * events. Selecting a folder fills and shows the right pane, and any other selection hides it. In
 * mode 1 a double-clicked folder sets JnodeSelectFolder, and in mode 2 a double-clicked document
 * sets JnodeSelect3DDoc; both close with DialogResult.OK after a confirmation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.CommonUI;
using Briteza.Base.FormsEx;
using Briteza.Pdm.BusinessModule;
using Briteza.Pdm.BusinessModule.FormProductMainTree;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.FunctionAssistant;
using Briteza.Pdm.Configuration;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.ObjectRef;
using Briteza.Pdm.Assistant;
using Briteza.Base.CommonDataInfo;
using Infragistics.Win.UltraWinTree;
using Briteza.Base.SecDevControl;

namespace Briteza.Pdm.Addin.Creo
{
    /// <summary>
    /// Desc:PDM快速查看界面。
    /// </summary>
    public partial class FormViewPDM : BritezaForm
    {
        //左边树
        private FormObjectTree m_frmObjectTree;

        //右边
        public FormObjectUIBase m_frmObjectDetail;
                
        //form操作类型，0：查看，1：选择文件夹，2:选择文档
        private int m_nFormType;

        /// <summary>
        /// 选择的文件夹
        /// </summary>
        public BritezaGraphNode JnodeSelectFolder { get; private set; }

        /// <summary>
        /// 选择的文档
        /// </summary>
        public BritezaGraphNode JnodeSelect3DDoc { get; private set; }

        /// <summary>
        /// Only the values 1 and 2 are compared later. Any other value leaves the form in view-only
        /// mode.
        /// </summary>
        public FormViewPDM(int _nType)
        {
            InitializeComponent();
            m_nFormType = _nType;
        }

        private void FormViewPDM_Load(object sender, EventArgs e)
        {
            try
            {
                // The right pane has to exist before any tree selection reaches
                // ObjectTree_EventSelectChange, which uses m_frmObjectDetail.
                _InitLeftWin();
                _InitRightWin();
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }

        private void _InitLeftWin()
        {
            BritezaUltraTreeSort_PdmPrdTree britezaUltraTreeSort_PdmPrdTree = new BritezaUltraTreeSort_PdmPrdTree();
             
            string strCacheKeyCustomFlag = null;
            // A value of 1 turns tree caching off by leaving the cache key null.
            int nCloseCache = SysSystemParameterHelper.GetAppIntParameter("PDM", "ProductTree_CloseCache");

            if (nCloseCache != 1)
            {
                // The key includes the server address and service folder, so trees from different
                // servers are cached under separate keys.
                strCacheKeyCustomFlag = "产品结构树_树结构缓存__[" + BritezaBaseLoginInfo.m_strServiceIP + "(" + BritezaBaseLoginInfo.m_strServiceFolder + ")]";
            }

            m_frmObjectTree = new FormObjectTree(britezaUltraTreeSort_PdmPrdTree, strCacheKeyCustomFlag, true);
            // The tree calls back into this form for its initial graph, selection changes, loading
            // a node's children, and double-clicks.
            m_frmObjectTree.Briteza_EventInitData += new FormObjectTree.delegateInitData(this.ObjectTree_EvenInitData);
            m_frmObjectTree.Briteza_EventSelectChange += new FormObjectTree.delegateUltraTreeNode(ObjectTree_EventSelectChange);
            m_frmObjectTree.Briteza_EventQueryDataWithChildren += new FormObjectTree.delegateQueryDataWithChildren(ObjectTree_EventQueryDataWithChildren);
            m_frmObjectTree.Briteza_EventNodeDoubleClick += new FormObjectTree.delegateAction(ObjectTree_EventNodeDoubleClick);

            this.splitContainer1.Panel1.Controls.Add(m_frmObjectTree);
            m_frmObjectTree.Visible = true;
        }

        private void _InitRightWin()
        {
            // The right pane is a document list. It is embedded without a border and stays hidden
            // until a folder is selected.
            m_frmObjectDetail = new FormObjectUI3DDocList();
            m_frmObjectDetail.Briteza_EventSupportContextMenu += new FormObjectUIBase.DelegateGetBoolFormParent(DetailPage_EventSupportContextMenu);
            m_frmObjectDetail.Briteza_EventReadonly += new FormObjectUIBase.DelegateGetBoolFormParent(DetailPage_EventReadonly);
            m_frmObjectDetail.Briteza_EventNodeDoubleClick += new FormObjectUIBase.delegateObjectHandle(DetailPage_EventNodeDoubleClick);

            m_frmObjectDetail.Dock = DockStyle.Fill;
            m_frmObjectDetail.FormBorderStyle = FormBorderStyle.None;

            this.splitContainer1.Panel2.Controls.Add(m_frmObjectDetail);
            m_frmObjectDetail.Visible = false;
        }

        #region 左边树控件事件

        /// <summary>
        /// Returns a node built from the selected one, with its children attached. Without view
        /// right, the message is shown and a node with no children added is returned. On an
        /// exception the result is null.
        /// </summary>
        private BritezaGraphNode ObjectTree_EventQueryDataWithChildren(UltraTreeNode _nodeTree)
        {
            try
            {
                BritezaGraphNode jnodeCurSelect = _nodeTree.Tag as BritezaGraphNode;

                string strNoRightMsg;

                if (!VirtualDefault_CheckObjViewRight(_nodeTree, out strNoRightMsg))
                {
                    BritezaFormMessage.Show(strNoRightMsg, emMessageType.Message);
                    // A node is still returned here rather than null, but it has no children
                    // added.
                    return new BritezaGraphNode(jnodeCurSelect);
                }

                return Virtual_QueryObjectTreeNodeDataWithChildren(jnodeCurSelect);
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
                return null;
            }
        }

        private BritezaGraph ObjectTree_EvenInitData()
        {
            // A blank or whitespace parameter falls back to a built-in name, so both default roots
            // are always created here.
            string strRootPrdClsName = SysSystemParameterHelper.GetAppStringParameter("PDM", "RootProductClassificationCustomName");
            strRootPrdClsName = string.IsNullOrWhiteSpace(strRootPrdClsName) ? "产品大类" : strRootPrdClsName;

            string strRootFolderName = SysSystemParameterHelper.GetAppStringParameter("PDM", "RootFolderCustomName");
            strRootFolderName = string.IsNullOrWhiteSpace(strRootFolderName) ? "通用文档" : strRootFolderName;

            // Number of levels below the roots that are loaded when the tree is first built.
            int nInitLevel = SingleProductTreeCfg.Instance.GetInitLevel();

            return _InitTreeDefaultGraph(strRootPrdClsName, strRootFolderName, nInitLevel);
        }

        private void ObjectTree_EventSelectChange(UltraTreeNode _nodeTreeOld, UltraTreeNode _nodeTreeNew)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Cleared first, so a rejected or non-folder selection leaves no folder picked. A
                // mode 2 double-click later reads this value.
                this.JnodeSelectFolder = null;

                string strNoRightMsg;

                if (!VirtualDefault_CheckObjViewRight(_nodeTreeNew, out strNoRightMsg))
                {
                    m_frmObjectDetail.Visible = false;
                    BritezaFormMessage.Show(strNoRightMsg, emMessageType.Message);
                    return;
                }

                BritezaGraphNode jnodeNew = _nodeTreeNew.Tag as BritezaGraphNode;

                // Only folders list documents on the right; other node types hide the pane.
                if (!jnodeNew.entity.type.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase))
                {
                    m_frmObjectDetail.Visible = false;
                    return;
                }

                this.JnodeSelectFolder = jnodeNew;                
                // The pane is given the folder before it is shown and reloaded.
                m_frmObjectDetail.InitDataBeforeShow(this.JnodeSelectFolder, null, null, "");

                if (!m_frmObjectDetail.Visible)
                {
                    m_frmObjectDetail.Visible = true;
                }

                m_frmObjectDetail.NotifyRefresh_Reload();
            }
            catch (Exception eX)
            {
                throw eX;
            }
            finally
            {
                // Restores the cursor even when a step throws.
                this.Cursor = Cursors.Default;
            }
        }

        private void ObjectTree_EventNodeDoubleClick(UltraTreeNode _treeNode)
        {
            try
            {
                // Folder picking applies only in mode 1.
                if (m_nFormType != 1)
                {
                    return;
                }

                if (_treeNode == null || _treeNode.Tag == null)
                {
                    return;
                }

                var jnodeCurSelect = _treeNode.Tag as BritezaGraphNode;

                // id 0 marks the default roots built in _InitTreeDefaultGraph, so the generic root
                // folder cannot be picked.
                if (jnodeCurSelect == null || jnodeCurSelect.entity.id == 0)
                {
                    return;
                }

                if (!jnodeCurSelect.entity.type.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                if (BritezaFormMessage.Show(this, "是否选择当前文件夹？", emMessageType.Confirm) == DialogResult.Yes)
                {
                    this.JnodeSelectFolder = jnodeCurSelect;
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }

        #endregion     

        #region  对象详细页事件

        /// <summary>
        /// detailpage是否支持快捷菜单
        /// </summary>
        /// <returns></returns>
        private bool DetailPage_EventSupportContextMenu()
        {
            // Returning false keeps the context menu off the document list.
            return false;
        }

        /// <summary>
        /// detail page加载数据时，是否readonly
        /// </summary>
        /// <returns></returns>
        private bool DetailPage_EventReadonly()
        {
            // Returning true makes the list load read-only.
            return true;
        }

        private void DetailPage_EventNodeDoubleClick(BritezaGraphNode _jnode)
        {
            try
            {
                // Document picking applies only in mode 2.
                if (m_nFormType != 2)
                {
                    return;
                }

                if (_jnode == null)
                {
                    return;
                }

                // The list is only filled after a folder selection has set JnodeSelectFolder.
                if (!this.JnodeSelectFolder.entity.type.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new ITMException(emErrorCodeLevel.Error, "仅允许选择文件夹下文档进行出库/升版出库操作");
                }

                if (BritezaFormMessage.Show(this, "是否选择当前文档？", emMessageType.Confirm) == DialogResult.Yes)
                {
                    this.JnodeSelect3DDoc = _jnode;
                    // The chosen document gets the selected folder set as its parent link before
                    // the form closes.
                    _jnode.SetParentObjLink(JnodeSelectFolder);

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }
        #endregion 

        #region 功能方法
        /// <summary>
        /// Builds up to two roots with id 0 and loads their children breadth-first for _nMaxLevel
        /// levels. For example, with _nMaxLevel 2 the first pass queries both roots and attaches
        /// their children. The second pass queries each of those children, and grandchildren get no
        /// children loaded. A null name skips that root.
        /// </summary>
        private BritezaGraph _InitTreeDefaultGraph(string _strPrdClsRootName, string _strRootFolderName, int _nMaxLevel)
        {
            BritezaGraph jgraphDefault = new BritezaGraph();

            if (_strPrdClsRootName != null)
            {
                BritezaGraphNode jnodeRootProductCls = new BritezaGraphNode();
                jgraphDefault.roots.Add(jnodeRootProductCls);
                jnodeRootProductCls.entity = new BritezaObject(0, "PlmProductClassification");
                jnodeRootProductCls.entity.SetPropVal("name", _strPrdClsRootName);
                jnodeRootProductCls.entity.SetPropVal("id", "0");
            }

            if (_strRootFolderName != null)
            {
                BritezaGraphNode jnodeRootFolder = new BritezaGraphNode();
                jgraphDefault.roots.Add(jnodeRootFolder);
                jnodeRootFolder.entity = new BritezaObject(0, "PdmFolder");
                jnodeRootFolder.entity.SetPropVal("name", _strRootFolderName);
                jnodeRootFolder.entity.SetPropVal("id", "0");
            }

            var lstJnodeParent = new List<BritezaGraphNode>();
            foreach (var item in jgraphDefault.roots)
            {
                lstJnodeParent.Add(item);
            }

            // Stops early once a level yields no children, so a shallow tree triggers no further
            // queries.
            for (int i = 0; i < _nMaxLevel; i++)
            {
                if (lstJnodeParent.Count == 0)
                {
                    break;
                }

                IList<BritezaGraphNode> lstJnodeChild = new List<BritezaGraphNode>();

                foreach (var jnodeParent in lstJnodeParent)
                {
                    // Children come back on a separate node. They are attached to the graph's own
                    // parent node and become the parents for the next level.
                    BritezaGraphNode jnodeWithChildren = Virtual_QueryObjectTreeNodeDataWithChildren(jnodeParent);

                    foreach (var jnodeChild in jnodeWithChildren.children)
                    {
                        jnodeParent.AddChildNode(jnodeChild);
                        lstJnodeChild.Add(jnodeChild);
                    }
                }

                lstJnodeParent = new List<BritezaGraphNode>(lstJnodeChild);
            }

            return jgraphDefault;
        }

        /// <summary>
        /// Roots with id 0, and types other than the four checked below, pass without a right
        /// check. The context list from GetDataCur2Root is passed to every right check along with
        /// the entity.
        /// </summary>
        private bool VirtualDefault_CheckObjViewRight(UltraTreeNode _treeNodeCurSelect, out string _strNoRightMsg)
        {
            _strNoRightMsg = "";
            var lstJnodeCtx = BritezaUltraTreeHelper.GetDataCur2Root(_treeNodeCurSelect);

            BritezaGraphNode jnodeCurSelect = _treeNodeCurSelect.Tag as BritezaGraphNode;
            //根节点分为两种，都不需要权限控制，可以返回
            if (jnodeCurSelect.entity.id == 0)
            {
                return true;
            }

            if (jnodeCurSelect.entity.type.Equals("PlmProductClassification", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!RightObjProductClsHelper.Base.CheckView(jnodeCurSelect.entity, lstJnodeCtx))
                {
                    _strNoRightMsg = string.Format("您没有当前产品大类【{0}】的查看权限！", new BritezaObjectRef(jnodeCurSelect.entity));
                    return false;
                }
            }
            else if (jnodeCurSelect.entity.type.Equals("PlmProduct", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!RightObjProductHelper.Base.CheckView(jnodeCurSelect.entity, lstJnodeCtx))
                {
                    _strNoRightMsg = string.Format("您没有当前产品【{0}】的查看权限！", new BritezaObjectRef(jnodeCurSelect.entity));
                    return false;
                }
            }
            else if (jnodeCurSelect.entity.type.Equals("PlmPart", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!RightObjPartHelper.Base.CheckView(jnodeCurSelect.entity, lstJnodeCtx))
                {
                    _strNoRightMsg = string.Format("您没有当前零件【{0}】的查看权限！", new BritezaObjectRef(jnodeCurSelect.entity));
                    return false;
                }
            }
            else if (jnodeCurSelect.entity.type.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!RightObjFolderHelper.Base.CheckView(jnodeCurSelect.entity, lstJnodeCtx))
                {
                    _strNoRightMsg = string.Format("您没有当前文件夹【{0}】的查看权限！", new BritezaObjectRef(jnodeCurSelect.entity));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fetches one level of children from the server according to the parent's type. It sets
        /// *ExistSub on each child from the counts the server returns. A parent of any other type
        /// yields the new node with no children added.
        /// </summary>
        private BritezaGraphNode Virtual_QueryObjectTreeNodeDataWithChildren(BritezaGraphNode _nodeData)
        {
            BritezaGraphNode jnodeWithChildren = new BritezaGraphNode(_nodeData);

            if (_nodeData.entity.type.Equals("PlmProductClassification", StringComparison.CurrentCultureIgnoreCase))
            {
                var lstChildrenGraphNode = PdmWebDRProductClsMgr.ProductClsGetSubProductClsAndProduct(_nodeData.entity.id);

                foreach (var webJnodeChild in lstChildrenGraphNode)
                {
                    if (webJnodeChild.entity.type.Equals("PlmProductClassification", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A classification has more below if it has sub-classifications or
                        // products. Children that are not classifications are always flagged true.
                        webJnodeChild.entity.SetBoolPropVal("*ExistSub", webJnodeChild.entity.GetLongPropVal("*SubPrdClsCount") > 0 || webJnodeChild.entity.GetLongPropVal("*SubProductCount") > 0);
                    }
                    else
                    {
                        webJnodeChild.entity.SetBoolPropVal("*ExistSub", true);
                    }

                    jnodeWithChildren.AddChildNode(webJnodeChild);
                }
            }
            else if (_nodeData.entity.type.Equals("PlmProduct", StringComparison.CurrentCultureIgnoreCase))
            {
                var lstChildrenGraphNode = PdmWebDRProductMgr.ProductGetSubPartAndFolder(_nodeData.entity.id);

                foreach (var webJnodeChild in lstChildrenGraphNode)
                {
                    if (webJnodeChild.entity.type.Equals("PlmPart", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Parts are flagged by their sub-part count, and every other child by its
                        // sub-folder count.
                        webJnodeChild.entity.SetBoolPropVal("*ExistSub", webJnodeChild.entity.GetLongPropVal("*SubPartCount") > 0);
                    }
                    else
                    {
                        webJnodeChild.entity.SetBoolPropVal("*ExistSub", webJnodeChild.entity.GetLongPropVal("*SubFolderCount") > 0);
                    }

                    jnodeWithChildren.AddChildNode(webJnodeChild);
                }
            }
            else if (_nodeData.entity.type.Equals("PlmPart", StringComparison.CurrentCultureIgnoreCase))
            {
                long lSn_PartCur = 0;
                // A missing or non-numeric *currentSN leaves the SN at 0 for the sub-part query.
                long.TryParse(_nodeData.entity.GetPropVal("*currentSN"), out lSn_PartCur);
                bool blIsDisplaySub = false;
                // This decides whether every sub-part returned below is given *HasParentReference.
                if (_nodeData.entity.GetBoolPropVal("*HasReference") || _nodeData.entity.GetBoolPropVal("*HasParentReference"))
                {
                    blIsDisplaySub = true;
                }

                IList<BritezaGraphNode> lstSubPartMap = PdmWebDRPartMgr.PartGetSubPart(_nodeData.entity.id, lSn_PartCur);

                foreach (BritezaGraphNode jnodeSubPartMap in lstSubPartMap)
                {
                    // A sub-part is flagged only by its own sub-part count.
                    jnodeSubPartMap.entity.SetBoolPropVal("*ExistSub", jnodeSubPartMap.entity.GetLongPropVal("*SubPartCount") > 0);
                    if (blIsDisplaySub)
                    {
                        //因当前零件可能已经被其他零件引用，为了保证零件子结构正确显示，此处强行加标志
                        jnodeSubPartMap.entity.SetBoolPropVal("*HasParentReference", true);
                    }

                    jnodeWithChildren.AddChildNode(jnodeSubPartMap);
                }
            }
            else if (_nodeData.entity.type.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase))
            {
                var lstChildFolder = PdmWebDRFolderMgr.FolderGetSubFolder(_nodeData.entity.id);

                foreach (BritezaGraphNode jnodeFolder in lstChildFolder)
                {
                    // Folders are flagged only by their sub-folder count.
                    jnodeFolder.entity.SetBoolPropVal("*ExistSub", (jnodeFolder.entity.GetLongPropVal("*SubFolderCount") > 0));
                    jnodeWithChildren.AddChildNode(jnodeFolder);
                }
            }

            return jnodeWithChildren;
        }
        #endregion  
    }
}
