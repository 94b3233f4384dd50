/*
 * Rejects an upload when a node and one of its document descendants carry the same values in the
 * configured rule properties. The rule property names come from the step parameter. The graph is
 * walked breadth-first, and each node's values are joined into one key. That key is compared,
 * ignoring case, with the key of each Pdm3DDocumentRev node under it, and all loops found are
 * reported together in one ConfirmError exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.FormsEx;
using Briteza.Base.Object;
using Briteza.Base.Global;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.ObjectRef;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.CommonUI;
using Briteza.Pdm.DataHandler;
using Briteza.Base.Configuration;
using Briteza.Base.DataHandler;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.WebInvoker.SecDev;

namespace Briteza.Pdm.Addin.Creo
{
    /// <summary>
    /// 循环嵌套检查
    /// </summary>
    public class CreoToolDoUpload_LoopNestingCheck : BaseStepDoUpload
    {
        public CreoToolDoUpload_LoopNestingCheck(BritezaForm _frm, string _strFolderType, string _strDocType, object _controlResult, Dictionary<string, object> _dctParam, string _strExtendFlag, string _strParam)
            : base(_frm, _strFolderType, _strDocType, _controlResult, _dctParam, _strExtendFlag, _strParam)
        {

        }

        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _waitHelper = null)
        {
            if (_jgraph == null || _jgraph.roots == null || _jgraph.roots.Count == 0)
            {
                throw new ITMException(emErrorCodeLevel.NotSpecial, "链式数据异常，在步骤[DoUpload_Prev_LoopNestingCheck]的前置步骤返回结果为空！请联系开发人员！");
            }
            // With no rule properties configured there is nothing to compare, so the graph passes
            // through.
            if (string.IsNullOrEmpty(m_strParam))
            {
                return _jgraph;
            }

            // Full-width and ASCII semicolons both separate property names, and empty entries are
            // dropped. For example, "code；rev" gives code and rev.
            List<string> lstRules = m_strParam.Replace("；", ";").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            Queue<BritezaGraphNode> nodeQueue = new Queue<BritezaGraphNode>(_jgraph.roots);//广度遍历
            List<string> allLoopMsgs = new List<string>();
            while (nodeQueue.Count > 0)
            {
                BritezaGraphNode curNode = nodeQueue.Dequeue();
                foreach (var item in curNode.children)
                {
                    nodeQueue.Enqueue(item);
                }

                // The key is the rule values joined by semicolons in rule order; for example,
                // code=A100 and rev=B give A100;B. A descendant therefore matches only when every
                // value agrees.
                string strCurMatchRuleProp = _GetMatchRuleProp(curNode.entity, lstRules);
                string strErrLoopRules = "[" + curNode.entity.GetPropVal("name") + "]与其下属文件形成循环嵌套，匹配值：[" + strCurMatchRuleProp + "]：\r\n";
                IList<BritezaGraphNode> lstDoc = curNode.GetAllChildNodesByType("Pdm3DDocumentRev");
                // A node is skipped only when it has no document descendants or all its rule
                // values are empty. With some values empty it is still compared, and empty values
                // match empty values.
                if (lstDoc.Count == 0 || lstRules.All(o => string.IsNullOrEmpty(curNode.entity.GetPropVal(o))))
                {
                    continue;
                }

                bool isFindLoop = false;
                foreach (BritezaGraphNode itemChild in lstDoc)
                {
                    string strCurChildMatchRuleProp = _GetMatchRuleProp(itemChild.entity, lstRules);
                    if (strCurMatchRuleProp.Equals(strCurChildMatchRuleProp, StringComparison.CurrentCultureIgnoreCase))
                    {
                        strErrLoopRules += "--[" + itemChild.entity.GetPropVal("name") + "]\r\n";
                        isFindLoop = true;
                    }
                }

                if (isFindLoop)
                {
                    allLoopMsgs.Add(strErrLoopRules);
                }
            }

            if (allLoopMsgs.Count > 0)
            {
                // All loop messages are collected first so that one exception lists them all,
                // separated by a line of equals signs.
                string strTotalMsg = string.Join("==========================================\r\n", allLoopMsgs);
                throw new ITMException(emErrorCodeLevel.ConfirmError, strTotalMsg);
            }

            return _jgraph;
        }

        private string _GetMatchRuleProp(BritezaObject _jobj, IList<string> _lstProp)
        {
            return string.Join(";", _lstProp.Select(o => _jobj.GetPropVal(o)));
        }
    }
}
