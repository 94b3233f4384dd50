/*
 * Validates the match property, named by the extend flag, in two stages. First, within the batch,
 * each match value may belong to only one file name. Then, against PDM, a match value already
 * stored must carry the same file name. Drawing files are left out of both checks, by path pattern
 * in the batch and by a name filter in the query. Any conflict stops the upload with a
 * GeneralError listing every clash.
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
using System.Text.RegularExpressions;

namespace Briteza.Pdm.Addin.Creo
{
    /// <summary>
    /// 匹配值范围验证（本批次内部是否重复、PDM里面是否存在）
    /// </summary>
    public class CreoToolDoUpload_ValidateErrID : BaseStepDoUpload
    {
        /// <summary>
        /// Matches names ending in drw in any case, optionally followed by one more character and
        /// digits, such as box.drw or box.drw.2.
        /// </summary>
        Regex m_drwRg = new Regex(@".[Dd][Rr][Ww](.\d*)?$");
        public CreoToolDoUpload_ValidateErrID(BritezaForm _frm, string _strFolderType, string _strDocType, object _controlResult, Dictionary<string, object> _dctParam, string _strExtendFlag, string _strParam)
            : base(_frm, _strFolderType, _strDocType, _controlResult, _dctParam, _strExtendFlag, _strParam)
        {

        }
        protected override BritezaGraph _DoExecute(BritezaGraph _jgraph, WaitHelper _waitHelper)
        {
            if (_jgraph == null || _jgraph.roots == null || _jgraph.roots.Count == 0)
            {
                throw new ITMException(emErrorCodeLevel.NotSpecial, "链式数据异常，在步骤[CreoToolDoUpload_ValidateErrID]的前置步骤返回结果为空！请联系开发人员！");
            }

            // With no match property configured there is nothing to validate.
            if (string.IsNullOrEmpty(m_strExtendFlag))
            {
                return _jgraph;
            }

            //一、部门级验证
            //1：不同PDM文件编码，同编码下不同文件名
            Dictionary<string, List<string>> dctIDAndPDMFileName = _jgraph.GetNodesByClass(m_strDocType).Where(o => !m_drwRg.IsMatch(o.entity.GetPropVal("*fullpath*"))).GroupBy(o => o.entity.GetPropVal(m_strExtendFlag), StringComparer.OrdinalIgnoreCase).ToDictionary(k => k.Key, v => v.Select(o => FileHelper.GetFileRealName(o.entity.GetPropVal("*fullpath*")).ToLower()).Distinct().ToList(), StringComparer.OrdinalIgnoreCase);

            var errdctIDAndPDMFileName = from o in dctIDAndPDMFileName where o.Value.Count > 1 select o;

            if (errdctIDAndPDMFileName.Count() > 0)
            {
                string strTemp = "";
                int i = 0;
                foreach (var itemErr in errdctIDAndPDMFileName)
                {
                    i++;
                    strTemp += string.Format("{0}. {1}: {2}\r\n{3}", i, m_strExtendFlag, itemErr.Key, string.Join("\r\n", itemErr.Value));
                    strTemp += "\r\n-------------------\r\n";
                }
                throw new ITMException(emErrorCodeLevel.GeneralError, "导入数据异常，匹配值[" + m_strExtendFlag + "]在不同文件中存在重复！\r\n" + strTemp);
            }

            //2：同编码下在数据库中存在不同文件名
            string strErr2 = "";
            // If PDM returns no rows, the second check has nothing to compare against.
            Dictionary<string, string> pdmIDAndName = _GetIDAndNameFromPDM();
            if (pdmIDAndName.Count == 0)
            {
                return _jgraph;
            }

            int j = 0;
            foreach (var itemNameWithID in dctIDAndPDMFileName)
            {
                // The first check left exactly one name per match value, so First() is that name.
                // It is compared with the stored name ignoring case, which also covers the
                // lowercasing above.
                if (pdmIDAndName.ContainsKey(itemNameWithID.Key) && !pdmIDAndName[itemNameWithID.Key].Equals(itemNameWithID.Value.First(), StringComparison.CurrentCultureIgnoreCase))
                {
                    j++;
                    strErr2 += string.Format("{0}. {1}: {2}\r\n待上传文件名：{3}\tPDM中文件名：{4}\r\n", j, m_strExtendFlag, itemNameWithID.Key, itemNameWithID.Value.First(), pdmIDAndName[itemNameWithID.Key]);
                }
            }
            if (j > 0)
            {
                throw new ITMException(emErrorCodeLevel.GeneralError, "导入数据异常，匹配值[" + m_strExtendFlag + "]在本批次文件与系统中文件中存在冲突！\r\n" + strErr2);
            }

            return _jgraph;
        }

        /// <summary>
        /// Reads every non-drawing row of the document type's table, selecting the match property
        /// as a column along with name. It maps match value to name ignoring case, and when several
        /// rows share a value the last one read wins.
        /// </summary>
        private Dictionary<string, string> _GetIDAndNameFromPDM()
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            MetaClass classPdmDoc;
            MetaDictionary.GetInstance().GetMetaClass(m_strDocType, out classPdmDoc);
            string strSql = "select " + m_strExtendFlag + ",name from " + classPdmDoc.tableName + " where name not like N'%.drw'";
            IList<BritezaObject> lst = new WebExecuteSqlMgr(null).ExecuteSql(BritezaBaseAppInfo.m_strAppInnerName, strSql);
            if (lst == null || lst.Count == 0)
            {
                return result;
            }
            foreach (var item in lst)
            {
                result[item.GetPropVal(m_strExtendFlag)] = item.GetPropVal("name");
            }
            return result;
        }
    }
}
