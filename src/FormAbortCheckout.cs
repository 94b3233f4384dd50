/*
 * Lets the user choose which nodes of a structure graph go into a cancel-checkout action, using a
 * check box tree. The constructor keeps the graph, and Load builds the tree from an XML layout
 * before flattening the graph into the tree's DataTable, one row per node. Each row is linked to
 * its parent through keyid and parentkeyid. Clicks on a check box flip the 选择 cell, and OK gathers
 * every checked row's bound node into LstJnodeSelected before closing with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.SecDevControl;

namespace Briteza.Pdm.Addin.Creo
{
    public partial class FormAbortCheckout : BritezaForm
    {
        /// <summary>
        /// Graph passed in by the caller; it is read only while the rows are filled.
        /// </summary>
        private BritezaGraph m_jgraphStructure;//编辑的数据

        /// <summary>
        /// Set only by the OK handler; it stays null after Cancel or any close that does not go
        /// through OK.
        /// </summary>
        public IList<BritezaGraphNode> LstJnodeSelected { get; private set; }

        public FormAbortCheckout(BritezaGraph _jgraphStructure)
        {
            m_jgraphStructure = _jgraphStructure;
            InitializeComponent();
        }

        private void FormAbortCheckout_Load(object sender, EventArgs e)
        {
            try
            {
                _InitTree();
                _FillData();
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }

        /// <summary>
        /// 初始化树
        /// </summary>
        private void _InitTree()
        {
            // Must run before _FillData, which reads the DataTable and the column configuration
            // that this call leaves on the tree.
            ultraTree.Initialize("PDM_3D文档取消出库_Creo.xml", "", true);
            ultraTree.MouseClick += new MouseEventHandler(ultraTree_MouseClick);
        }

        /// <summary>
        /// 填充数据
        /// </summary>
        private void _FillData()
        {
            DataTable dt = ultraTree.DataSource as DataTable;
            // Rows are cleared before the null check, so a null or root-less graph leaves an empty
            // tree.
            dt.Rows.Clear();

            if (m_jgraphStructure == null || m_jgraphStructure.roots.Count == 0)
            {
                return;
            }

            List<XmlConfigColumnItem> lstConfig = ultraTree.GetConfigReport().GetListConfigReport();

            try
            {
                // Row additions are batched. If an exception skips EndUpdate, the finally block
                // ends the update so the tree is not left suspended.
                ultraTree.BeginUpdate();

                foreach (BritezaGraphNode jnodeRoot in m_jgraphStructure.roots)
                {
                    // Each root starts with a null parent row, so its parentkeyid is null.
                    _RecursiveFillData(jnodeRoot, null, dt, lstConfig);
                }

                ultraTree.DataSource = dt;
                ultraTree.EndUpdate();
                ultraTree.ExpandAll();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ultraTree.IsUpdating)
                {
                    ultraTree.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Works depth-first: a node's row is added before its children's rows, and each child's
        /// parentkeyid is copied from the row just created for its parent.
        /// </summary>
        private void _RecursiveFillData(BritezaGraphNode _jnode, DataRow _parentRow, DataTable _dt, IList<XmlConfigColumnItem> _lstConfig)
        {
            DataRow row = _dt.NewRow();

            foreach (XmlConfigColumnItem item in _lstConfig)
            {
                row[item.m_strDisplayName] = item.GetObjLinkVal(_jnode);
            }

            // A node whose *NotAllowed converts to true starts unchecked, and the click handler
            // also refuses to toggle it, so it cannot be selected this way.
            row["选择"] = !CommonFunction.ConvertToBool(_jnode.entity.GetPropVal("*NotAllowed"));
            row["keyid"] = _jnode.entity.GetKeyString();
            row["parentkeyid"] = _parentRow == null ? null : _parentRow["keyid"];

            _dt.Rows.Add(row);

            foreach (BritezaGraphNode jnodeChild in _jnode.children)
            {
                _RecursiveFillData(jnodeChild, row, _dt, _lstConfig);
            }
        }

        private void ultraTree_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // 获得当前鼠标所在的UI元素
                var uiElement = ultraTree.UIElement.ElementFromPoint(e.Location);

                // Only clicks that land on a check box element count; clicks elsewhere on a row
                // leave the selection unchanged.
                if (uiElement == null || !(uiElement is CheckEditorCheckBoxUIElement || uiElement is CheckIndicatorUIElement))
                {
                    return;
                }

                var node = ultraTree.GetNodeFromPoint(e.Location);
                // The toggle needs both cells to exist, a BritezaGraphNode in 绑定对象, and
                // *NotAllowed false on that node's entity.
                if (node != null && node.Cells["选择"] != null && node.Cells["绑定对象"] != null && node.Cells["绑定对象"].Value is BritezaGraphNode && !CommonFunction.ConvertToBool((node.Cells["绑定对象"].Value as BritezaGraphNode).entity.GetPropVal("*NotAllowed")))
                {
                    node.Cells["选择"].Value = !(bool)node.Cells["选择"].Value;
                }
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                var dt = ultraTree.DataSource as DataTable;
                LstJnodeSelected = new List<BritezaGraphNode>();

                foreach (DataRow row in dt.Rows)
                {
                    var jnode = row["绑定对象"] as BritezaGraphNode;

                    // 选择 is passed through ToString before conversion, so the same check is used
                    // whatever type the cell holds.
                    if (jnode != null && CommonFunction.ConvertToBool(row["选择"].ToString()))
                    {
                        // Adds a new BritezaGraphNode built from the bound node, not the row's own
                        // object.
                        LstJnodeSelected.Add(new BritezaGraphNode(jnode));
                    }
                }

                // If nothing is checked, a warning is shown and the form stays open, so OK never
                // ends with an empty list.
                if (LstJnodeSelected.Count > 0)
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    BritezaFormMessage.Show(this, "请至少勾选一个文档！", emMessageType.Warn);
                }
            }
            catch (Exception eX)
            {
                BritezaFormMessage.Show(this, eX);
            }
        }
    }
}
