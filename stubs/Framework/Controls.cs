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
using System.Linq;
using System.Windows.Forms;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.FormsEx;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.Object;
using Briteza.Base.SecDevControl;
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
            TreeNode node = tree == null ? null : tree.GetNodeAt(_point);
            // The check box is taken to be the first 20 pixels of the node's bounds, and any other
            // point gives this element back. Infragistics instead returns the element actually
            // drawn at the point, searched through the element's children.
            if (node != null && _point.X >= node.Bounds.Left && _point.X < node.Bounds.Left + 20)
            {
                return new CheckEditorCheckBoxUIElement(m_control);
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
        /// <summary>
        /// Only the sort comparer is kept here, and nothing in this stub sorts nodes with it. In
        /// Infragistics, Override carries many tree settings, and its SortComparer is the comparer
        /// that orders sorted nodes.
        /// </summary>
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
            set
            {
                m_node.Row[m_strName] = value;
                m_node.ShowRow();
            }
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

        /// <summary>Shows the row: its check box (选择) and its text columns.</summary>
        public void ShowRow()
        {
            Text = (Convert.ToBoolean(Row["选择"]) ? "[√] " : "[  ] ") + string.Join("  ", Row.Table.Columns.Cast<System.Data.DataColumn>()
                .Where(o => o.DataType == typeof(string) && o.ColumnName != "keyid" && o.ColumnName != "parentkeyid").Select(o => Convert.ToString(Row[o])));
        }

        public UltraTreeNodeCells Cells { get { return new UltraTreeNodeCells(this); } }
    }
}

namespace Briteza.Base.SecDevControl
{
    public class BritezaUltraTreeSortCommon : IComparer
    {
        public int Compare(object x, object y) { return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture); }
    }

    /// <summary>A column of a view config: its name and the property it shows (*node*: the node itself).</summary>
    public class XmlConfigColumnItem
    {
        public string m_strDisplayName;
        public string m_strProp;

        public object GetObjLinkVal(BritezaGraphNode _jnode)
        {
            return m_strProp == "*node*" ? (object)_jnode : _jnode.entity.GetPropVal(m_strProp);
        }
    }

    public class XmlConfigReport
    {
        private readonly List<XmlConfigColumnItem> m_lstColumns;

        public XmlConfigReport(List<XmlConfigColumnItem> _lstColumns) { m_lstColumns = _lstColumns; }

        public List<XmlConfigColumnItem> GetListConfigReport() { return m_lstColumns; }
    }

    /// <summary>A tree over a DataTable whose rows name their parent (keyid, parentkeyid), each with a check box (选择).</summary>
    public class BritezaUltraGridTree : TreeView, ISupportInitialize
    {
        private XmlConfigReport m_report;
        private object m_dataSource;

        public Override Override { get; set; }

        public Infragistics.Win.UIElement UIElement { get; private set; }

        public bool IsUpdating { get; private set; }

        public BritezaUltraGridTree()
        {
            UIElement = new Infragistics.Win.UIElement(this);
        }

        public object DataSource
        {
            get { return m_dataSource; }
            set
            {
                m_dataSource = value;
                Nodes.Clear();
                var dicNodes = new Dictionary<object, UltraTreeNode>();
                foreach (System.Data.DataRow row in ((System.Data.DataTable)value).Rows)
                {
                    var node = new UltraTreeNode("") { Row = row, Tag = row["绑定对象"] };
                    node.ShowRow();
                    UltraTreeNode parent;
                    (row["parentkeyid"] != DBNull.Value && dicNodes.TryGetValue(row["parentkeyid"], out parent) ? parent.Nodes : Nodes).Add(node);
                    dicNodes[row["keyid"]] = node;
                }
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>Reads the view config of that name from the Config folder: its columns become the table's.</summary>
        public void Initialize(string _strXmlName, string _strFlag, bool _bReadonly)
        {
            var doc = new System.Xml.XmlDocument();
            doc.Load(Briteza.Base.Configuration.ConfigFile.PathOf(_strXmlName));
            m_report = new XmlConfigReport(doc.SelectNodes("/Report/Column").Cast<System.Xml.XmlElement>()
                .Select(o => new XmlConfigColumnItem { m_strDisplayName = o.GetAttribute("name"), m_strProp = o.GetAttribute("prop") }).ToList());
            var dt = new System.Data.DataTable();
            foreach (XmlConfigColumnItem item in m_report.GetListConfigReport())
            {
                dt.Columns.Add(item.m_strDisplayName, item.m_strProp == "*node*" ? typeof(object) : typeof(string));
            }
            dt.Columns.Add("选择", typeof(bool));
            dt.Columns.Add("keyid", typeof(string));
            dt.Columns.Add("parentkeyid", typeof(string));
            DataSource = dt;
        }

        public XmlConfigReport GetConfigReport() { return m_report; }

        public new void BeginUpdate() { IsUpdating = true; base.BeginUpdate(); }

        public new void EndUpdate() { IsUpdating = false; base.EndUpdate(); }

        public UltraTreeNode GetNodeFromPoint(Point _point) { return GetNodeAt(_point) as UltraTreeNode; }
    }
}

namespace Briteza.Pdm.BusinessModule
{
    public class BritezaUltraTreeSort_PdmPrdTree : Briteza.Base.SecDevControl.BritezaUltraTreeSortCommon
    {
    }

    /// <summary>The PDM browser's left tree: nodes whose Tag is the BritezaGraphNode; a node with *ExistSub is filled when expanded.</summary>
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

        private readonly TreeView m_tree = new TreeView { Name = "treeObject", Dock = DockStyle.Fill, HideSelection = false };
        private UltraTreeNode m_nodeSelected;

        public FormObjectTree(BritezaUltraTreeSort_PdmPrdTree _sort, string _strCacheKey, bool _bFlag)
        {
            Dock = DockStyle.Fill;
            Controls.Add(m_tree);
            m_tree.BeforeExpand += (s, e) =>
            {
                var node = (UltraTreeNode)e.Node;
                if (node.Nodes.Count == 1 && node.Nodes[0].Tag == null && Briteza_EventQueryDataWithChildren != null)
                {
                    node.Nodes.Clear();
                    BritezaGraphNode jnode = Briteza_EventQueryDataWithChildren(node);
                    _AddNodes(node.Nodes, jnode == null ? new List<BritezaGraphNode>() : jnode.children);
                }
            };
            m_tree.AfterSelect += (s, e) =>
            {
                UltraTreeNode old = m_nodeSelected;
                m_nodeSelected = (UltraTreeNode)e.Node;
                if (Briteza_EventSelectChange != null) Briteza_EventSelectChange(old, m_nodeSelected);
            };
            m_tree.NodeMouseDoubleClick += (s, e) =>
            {
                if (Briteza_EventNodeDoubleClick != null) Briteza_EventNodeDoubleClick((UltraTreeNode)e.Node);
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Briteza_EventInitData != null)
            {
                _AddNodes(m_tree.Nodes, Briteza_EventInitData().roots);
            }
        }

        private static void _AddNodes(TreeNodeCollection _nodes, IEnumerable<BritezaGraphNode> _lstJnode)
        {
            foreach (BritezaGraphNode jnode in _lstJnode)
            {
                var node = new UltraTreeNode(jnode.entity.GetPropVal("name")) { Tag = jnode };
                _nodes.Add(node);
                _AddNodes(node.Nodes, jnode.children);
                if (jnode.children.Count == 0 && jnode.entity.GetBoolPropVal("*ExistSub"))
                {
                    node.Nodes.Add(new TreeNode("..."));
                }
            }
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

        protected BritezaGraphNode m_jnode;

        public FormObjectUIBase()
        {
            TopLevel = false;
        }

        public virtual void InitDataBeforeShow(BritezaGraphNode _jnode, object _ctx1, object _ctx2, string _strFlag) { m_jnode = _jnode; }

        public virtual void NotifyRefresh_Reload() { }

        protected void RaiseNodeDoubleClick(BritezaGraphNode _jnode)
        {
            if (Briteza_EventNodeDoubleClick != null) Briteza_EventNodeDoubleClick(_jnode);
        }
    }

    /// <summary>The 3D documents of a folder, with name, life state and revision.</summary>
    public class FormObjectUI3DDocList : FormObjectUIBase
    {
        private readonly ListView m_list = new ListView { Name = "lstDocument", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };

        public FormObjectUI3DDocList()
        {
            m_list.Columns.Add("名称", 200);
            m_list.Columns.Add("状态", 80);
            m_list.Columns.Add("版本", 60);
            m_list.DoubleClick += (s, e) =>
            {
                if (m_list.SelectedItems.Count == 1) RaiseNodeDoubleClick((BritezaGraphNode)m_list.SelectedItems[0].Tag);
            };
            Controls.Add(m_list);
        }

        public override void NotifyRefresh_Reload()
        {
            m_list.Items.Clear();
            foreach (BritezaGraphNode jnode in Briteza.Base.WebServiceMgr.PdmStore.Related(m_jnode.entity, "PdmFolder3DDocument", false))
            {
                var item = new ListViewItem(new[] { jnode.entity.GetPropVal("name"), jnode.entity.GetPropVal("lifestate"), jnode.entity.GetPropVal("revno") }) { Tag = jnode };
                m_list.Items.Add(item);
            }
        }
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
    /// <summary>The documents to check out, the target folder, a reason and what to do after the checkout.</summary>
    public class FormCheckOut3DDocumentRev : BritezaForm
    {
        public enum emCheckOperate { CheckoutNotDownload, Download, NotSetReadonlyAndOpenFile }

        private readonly List<BritezaGraphNode> m_lstDoc;
        private readonly DelegateValidateChickout m_validate;
        private readonly TextBox txtPath = new TextBox { Name = "txtPath", Width = 300 };
        private readonly TextBox txtReason = new TextBox { Name = "txtReason", Width = 300 };
        private readonly ComboBox cboOperate = new ComboBox { Name = "cboOperate", DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };

        public List<BritezaGraphNode> LstDocCheckOut { get; private set; }

        public emCheckOperate CheckOperate { get; private set; }

        public FormCheckOut3DDocumentRev(BritezaGraphNode _jnodeParent, List<BritezaGraphNode> _lstDoc, DelegateValidateChickout _validate)
        {
            m_lstDoc = _lstDoc;
            m_validate = _validate;
            LstDocCheckOut = new List<BritezaGraphNode>();
            Name = "FormCheckOut3DDocumentRev";
            Text = "出库";
            Size = new Size(460, 300);
            StartPosition = FormStartPosition.CenterScreen;
            cboOperate.Items.AddRange(new object[] { "出库不下载", "出库并下载", "出库下载并打开" });
            cboOperate.SelectedIndex = 2;
            var lst = new ListBox { Name = "lstDoc", Width = 300, Height = 80 };
            lst.Items.AddRange(_lstDoc.Select(o => (object)o.entity.GetPropVal("name")).ToArray());
            var btnOK = new BritezaButton { Name = "btnOK", Text = "确定" };
            btnOK.Click += btnOK_Click;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] { lst, new Label { Text = "出库路径" }, txtPath, new Label { Text = "出库原因" }, txtReason, cboOperate, btnOK,
                new BritezaButton { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel } });
            Controls.Add(panel);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtPath.Text))
            {
                BritezaFormMessage.Show(this, "请选择出库路径！", emMessageType.Warning);
                return;
            }
            foreach (BritezaGraphNode jnode in m_lstDoc)
            {
                string strErr = m_validate(jnode.entity);
                if (!string.IsNullOrEmpty(strErr))
                {
                    BritezaFormMessage.Show(this, strErr, emMessageType.Warning);
                    return;
                }
                jnode.entity.SetPropVal("*CheckoutPathFile*", txtPath.Text);
                jnode.entity.SetPropVal("*CheckoutReason*", txtReason.Text);
            }
            LstDocCheckOut = m_lstDoc;
            CheckOperate = (emCheckOperate)cboOperate.SelectedIndex;
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    /// <summary>The documents of the structure checked out to the person, a reason and "same update".</summary>
    public class FormCheckIn3DDocumentRev : BritezaForm
    {
        private readonly Delegate_ValidateChickin m_validate;
        private readonly TextBox txtReason = new TextBox { Name = "txtReason", Width = 300 };
        private readonly CheckBox chkSameUpdate = new CheckBox { Name = "chkSameUpdate", Text = "相同更新", Width = 300 };

        public bool IsSameUpdate { get; private set; }

        public List<BritezaGraphNode> LstDocCheckin { get; private set; }

        public string CheckInReason { get; private set; }

        public FormCheckIn3DDocumentRev(BritezaGraphNode _jnodeParent, List<BritezaGraphNode> _lstDoc, Delegate_ValidateChickin _validate)
        {
            m_validate = _validate;
            LstDocCheckin = _lstDoc.SelectMany(o => PdmWebDRDocument3DMgr.Document3DGetDocForDownload(o.entity.id).GetAllNodes())
                .Where(o => PdmStore.Related(o.entity, "Pdm3DDocumentRevLocker", false).Any(l => l.entity.id == BritezaBaseLoginInfo.m_objLoginUser.id))
                .GroupBy(o => o.entity.id).Select(o => o.First()).ToList();
            Name = "FormCheckIn3DDocumentRev";
            Text = "入库";
            Size = new Size(460, 300);
            StartPosition = FormStartPosition.CenterScreen;
            var lst = new ListBox { Name = "lstDoc", Width = 300, Height = 80 };
            lst.Items.AddRange(LstDocCheckin.Select(o => (object)o.entity.GetPropVal("name")).ToArray());
            var btnOK = new BritezaButton { Name = "btnOK", Text = "确定" };
            btnOK.Click += btnOK_Click;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] { lst, new Label { Text = "入库原因" }, txtReason, chkSameUpdate, btnOK,
                new BritezaButton { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel } });
            Controls.Add(panel);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            foreach (BritezaGraphNode jnode in LstDocCheckin)
            {
                string strErr = m_validate(jnode.entity);
                if (!string.IsNullOrEmpty(strErr))
                {
                    BritezaFormMessage.Show(this, strErr, emMessageType.Warning);
                    return;
                }
            }
            IsSameUpdate = chkSameUpdate.Checked;
            CheckInReason = txtReason.Text;
            DialogResult = DialogResult.Yes;
            Close();
        }
    }
}
