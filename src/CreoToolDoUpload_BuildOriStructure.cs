/*
 * Builds the upload graph for an inserted structure. The root of the supplied structure graph is
 * converted by PropConverter and linked to the given parent node as PdmFolder3DDocument with the
 * Merge strategy. A new graph rooted at that parent is returned, with FileType_3D set on each node
 * that has a *fullpath*. The incoming graph argument is not read.
 */
using Briteza.Base.CommonUI;
using Briteza.Base.FormsEx;
using Briteza.Base.Global;
using Briteza.Base.DataHandler;
using Briteza.Base.Object;

namespace Briteza.Pdm.Addin.Creo
{
    class CreoToolDoUpload_BuildOriStructure : BaseStepDoUpload
    {
        BritezaGraphNode m_jnodeParent;
        BritezaGraph m_jgraphStructure;
        string m_strLink = "PdmFolder3DDocument";
        public CreoToolDoUpload_BuildOriStructure(BritezaGraphNode _jnodeParent, BritezaGraph _jgraphStructure, BritezaForm _frm) : base(_frm, "", "", null, null, "", "") 
        {
            m_jnodeParent = _jnodeParent;
            m_jgraphStructure = _jgraphStructure;
        }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _waitHelper = null)
        {
            // The structure graph must have a root at index 0; any further roots are ignored.
            PropConverter propConverter = new PropConverter();
            //插入结构只有一个根节点
            BritezaGraphNode orinode = propConverter.DoConvert(this.m_jgraphStructure.roots[0]);

            //得到文件的jtype
            orinode.relation = new BritezaLink();
            orinode.relation.lType = m_strLink;//之前没有该关系，否则同DesignDocuement的配置重复
            orinode.strategy = (int)emDo_MegerStrategy.Merge;
            m_jnodeParent.AddChildNode(orinode);

            BritezaGraph structuregraph = new BritezaGraph();
            structuregraph.roots.Add(m_jnodeParent);

            //给图纸赋值
            foreach (BritezaGraphNode ite in structuregraph.GetAllNodes())
            {
                if (!string.IsNullOrEmpty(ite.entity.GetPropVal("*fullpath*")))
                {
                    ite.entity.SetPropVal("FileType_3D", FileHelper.GetFileType_3D(ite.entity.GetPropVal("*fullpath*")));
                }
            }

            return structuregraph;
        }
    }
}
