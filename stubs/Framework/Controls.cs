/*
 * Stand-in for a commercial WinForms control suite that no registry serves (its tree, nodes and
 * UI elements), built on WinForms' own TreeView; and for the maker's framework's tree forms and
 * check-out/check-in dialogs that the add-in shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Briteza.Base.FormsEx;
using Briteza.Base.Object;
using Briteza.Pdm.WebServiceMgr;
using Infragistics.Win.UltraWinTree;

namespace Infragistics.Win
{
    public class UIElement
    {
        private readonly Control m_control;

        public UIElement(Control _control) { m_control = _control; }

        /// <summary>The element under the point: a node's check box, or the control itself.</summary>
        public UIElement ElementFromPoint(Point _point)
        {
            var tree = m_control as TreeView;
            TreeViewHitTestInfo hit = tree == null ? null : tree.HitTest(_point);
            if (hit != null && hit.Location == TreeViewHitTestLocations.StateImage)
            {
                return new CheckIndicatorUIElement(m_control);
            }
            return this;
        }
    }

    public class CheckEditorCheckBoxUIElement : UIElement
    {
        public CheckEditorCheckBoxUIElement(Control _control) : base(_control) { }
    }

    public class CheckIndicatorUIElement : UIElement
    {
        public CheckIndicatorUIElement(Control _control) : base(_control) { }
    }
}

namespace Infragistics.Win.UltraWinTree
{
    public class Override
    {
        public IComparer SortComparer { get; set; }
    }

    public class UltraTreeNodeCell
    {
        private readonly UltraTreeNode m_node;
        private readonly string m_strName;

        public UltraTreeNodeCell(UltraTreeNode _node, string _strName)
        {
            m_node = _node;
            m_strName = _strName;
        }

        public object Value
        {
            get { return m_node.Row[m_strName]; }
            set { m_node.Row[m_strName] = value; }
        }
    }

    public class UltraTreeNodeCells
    {
        private readonly UltraTreeNode m_node;

        public UltraTreeNodeCells(UltraTreeNode _node) { m_node = _node; }

        public UltraTreeNodeCell this[string _strName]
        {
            get { return m_node.Row != null && m_node.Row.Table.Columns.Contains(_strName) ? new UltraTreeNodeCell(m_node, _strName) : null; }
        }
    }

    public class UltraTreeNode : TreeNode
    {
        public System.Data.DataRow Row;

        public UltraTreeNode(string _strText) : base(_strText) { }

        public UltraTreeNodeCells Cells { get { return new UltraTreeNodeCells(this); } }
    }
}

namespace Briteza.Base.SecDevControl
{
    public class BritezaUltraTreeSortCommon : IComparer
    {
        public int Compare(object x, object y) { return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture); }
    }

    public class XmlConfigColumnItem
    {
        public string m_strDisplayName;

        public object GetObjLinkVal(BritezaGraphNode _jnode) { throw new NotImplementedException(); }
    }

    public class XmlConfigReport
    {
        public List<XmlConfigColumnItem> GetListConfigReport() { throw new NotImplementedException(); }
    }

    public class BritezaUltraGridTree : TreeView, ISupportInitialize
    {
        public Override Override { get; set; }

        public Infragistics.Win.UIElement UIElement { get; private set; }

        public object DataSource { get; set; }

        public bool IsUpdating { get; private set; }

        public BritezaUltraGridTree()
        {
            UIElement = new Infragistics.Win.UIElement(this);
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void Initialize(string _strXmlName, string _strFlag, bool _bReadonly) { throw new NotImplementedException(); }

        public XmlConfigReport GetConfigReport() { throw new NotImplementedException(); }

        public new void BeginUpdate() { IsUpdating = true; base.BeginUpdate(); }

        public new void EndUpdate() { IsUpdating = false; base.EndUpdate(); }

        public UltraTreeNode GetNodeFromPoint(Point _point) { return GetNodeAt(_point) as UltraTreeNode; }
    }
}

namespace Briteza.Pdm.BusinessModule
{
    public class BritezaUltraTreeSort_PdmPrdTree : IComparer
    {
        public int Compare(object x, object y) { return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture); }
    }

    /// <summary>The PDM browser's left tree: nodes whose Tag is the BritezaGraphNode.</summary>
    public class FormObjectTree : UserControl
    {
        public delegate BritezaGraph delegateInitData();
        public delegate void delegateUltraTreeNode(UltraTreeNode _nodeOld, UltraTreeNode _nodeNew);
        public delegate BritezaGraphNode delegateQueryDataWithChildren(UltraTreeNode _node);
        public delegate void delegateAction(UltraTreeNode _node);

        public event delegateInitData Briteza_EventInitData;
        public event delegateUltraTreeNode Briteza_EventSelectChange;
        public event delegateQueryDataWithChildren Briteza_EventQueryDataWithChildren;
        public event delegateAction Briteza_EventNodeDoubleClick;

        public FormObjectTree(BritezaUltraTreeSort_PdmPrdTree _sort, string _strCacheKey, bool _bFlag)
        {
            Dock = DockStyle.Fill;
        }
    }

    /// <summary>The PDM browser's right pane.</summary>
    public class FormObjectUIBase : BritezaForm
    {
        public delegate bool DelegateGetBoolFormParent();
        public delegate void delegateObjectHandle(BritezaGraphNode _jnode);

        public event DelegateGetBoolFormParent Briteza_EventSupportContextMenu;
        public event DelegateGetBoolFormParent Briteza_EventReadonly;
        public event delegateObjectHandle Briteza_EventNodeDoubleClick;

        public FormObjectUIBase()
        {
            TopLevel = false;
        }

        public virtual void InitDataBeforeShow(BritezaGraphNode _jnode, object _ctx1, object _ctx2, string _strFlag) { throw new NotImplementedException(); }

        public virtual void NotifyRefresh_Reload() { throw new NotImplementedException(); }
    }

    /// <summary>The 3D documents of a folder.</summary>
    public class FormObjectUI3DDocList : FormObjectUIBase
    {
    }
}

namespace Briteza.Pdm.BusinessModule.FormProductMainTree
{
    public static class BritezaUltraTreeHelper
    {
        /// <summary>The nodes from this tree node up to its root.</summary>
        public static IList<BritezaGraphNode> GetDataCur2Root(UltraTreeNode _node)
        {
            var lst = new List<BritezaGraphNode>();
            for (TreeNode node = _node; node != null; node = node.Parent)
            {
                lst.Add(node.Tag as BritezaGraphNode);
            }
            return lst;
        }
    }
}

namespace Briteza.Pdm.CommonUI
{
    public class FormCheckOut3DDocumentRev : BritezaForm
    {
        public enum emCheckOperate { CheckoutNotDownload, Download, NotSetReadonlyAndOpenFile }

        public List<BritezaGraphNode> LstDocCheckOut { get; private set; }

        public emCheckOperate CheckOperate { get; private set; }

        public FormCheckOut3DDocumentRev(BritezaGraphNode _jnodeParent, List<BritezaGraphNode> _lstDoc, DelegateValidateChickout _validate)
        {
            throw new NotImplementedException();
        }
    }

    public class FormCheckIn3DDocumentRev : BritezaForm
    {
        public bool IsSameUpdate { get; private set; }

        public List<BritezaGraphNode> LstDocCheckin { get; private set; }

        public string CheckInReason { get; private set; }

        public FormCheckIn3DDocumentRev(BritezaGraphNode _jnodeParent, List<BritezaGraphNode> _lstDoc, Delegate_ValidateChickin _validate)
        {
            throw new NotImplementedException();
        }
    }
}
