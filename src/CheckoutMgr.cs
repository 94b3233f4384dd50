/*
 * Checks out a 3D document revision from the PDM server and opens it in the CAD session, choosing
 * the route by the document's life state. DoCheckout first checks the user's check-in/check-out
 * right. It then sends design documents to a normal checkout, released ones to a revision
 * checkout, and ones already checked out to _ContinueEdit. The checkout route shows a selection
 * dialog, removes duplicate documents, checks them out on the server, and can then download the
 * root document and open it. _ContinueEdit instead confirms through the locker records that the
 * current user holds the checkout, fetches again any files missing from the local checkout folder,
 * and reopens the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.ObjectRef;
using Briteza.Base.CommonDataInfo;
using System.IO;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Pdm.ObjectRef;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.CommonUI;
using System.Windows.Forms;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Pdm.Assistant;

namespace Briteza.Pdm.Addin.Creo
{
    class CheckoutMgr
    {
        private const string m_relation = "Pdm_3DDocumentRevLocker";
        private const string m_typeA = "Pdm_3DDocumentRev";
        private const string m_typeB = "Sys_Person";
        /// <summary>
        /// Owner form for the wait dialogs, so progress messages are shown over it.
        /// </summary>
        private BritezaForm m_frm;
        /// <summary>
        /// Node of the document being handled; its entity supplies the id and life state, and its
        /// parent link is handed to the checkout dialog.
        /// </summary>
        private BritezaGraphNode m_jnode;
        public CheckoutMgr(BritezaGraphNode _jnode, BritezaForm _frm)
        {
            m_jnode = _jnode;
            m_frm = _frm;
        }

        public void DoCheckout()
        {
            #region - 权限控制 -
            // The right check runs before anything else; without the right only a warning is shown
            // and the method returns without an exception.
            if (!RightObj3DDocumentHelper.Documentation.CheckCheckOutIn(m_jnode.entity))
            {
                BritezaFormMessage.Show("您没有针对文档[" + new BritezaObjectRef(m_jnode.entity).GetLabel() + "]出入库的权限，不允许出库！", emMessageType.Warning);
                return;
            }
            #endregion

            long docID = m_jnode.entity.id;
            // Each state is tested both as its numeric code and as its display label, because the
            // property may hold either form; for example "0" and the design label both lead to a
            // normal checkout.
            if (m_jnode.entity.GetPropVal("Lifestate") == "0" || m_jnode.entity.GetPropVal("Lifestate") == "设计")
            {
                this._Checkout(docID, true);
            }
            else if (m_jnode.entity.GetPropVal("Lifestate") == "2" || m_jnode.entity.GetPropVal("Lifestate") == "发布")
            {
                // Released documents (code 2) are checked out as a new revision, so bItr is false
                // and the revision validator is chosen.
                this._Checkout(docID, false);
            }
            else if (m_jnode.entity.GetPropVal("Lifestate") == "1" || m_jnode.entity.GetPropVal("Lifestate") == "出库" ||
                m_jnode.entity.GetPropVal("Lifestate") == "3" || m_jnode.entity.GetPropVal("Lifestate") == "升版出库")
            {
                // Codes 1 and 3 mean the document is already checked out, so no new checkout is
                // made and the local copy is reused.
                this._ContinueEdit(m_jnode.entity);
            }
            else
            {
                // Any other value, including an empty one, stops with a warning-level exception.
                throw new ITMException(emErrorCodeLevel.Wargning, "文档状态：[" + m_jnode.entity.GetPropVal("Lifestate") + "]异常，不允许出库");
            }
        }

        /// <summary>
        /// Checkout  
        /// 一定要使用 Document3DCheckout_Design 方法返回的结构,因为这个过程中会自动处理.drw文件的第一层结构关系。
        /// 例如：.asm 结构关系中没有记录.drw 结构关系，返回时会将.drw 的结构关系加入到检出的结构当中。
        /// </summary>
        /// <param name="_docID"></param>
        private void _Checkout(long _docID, bool bItr)
        {
            #region - 检出 -
            // 检出设置
            DelegateValidateChickout delgCheckout = null;
            // The delegate is given to the dialog, which uses it to validate the selected
            // documents for either a normal or a revision checkout.
            if (bItr)
            {
                delgCheckout = PdmWebDRDocument3DLifeStateMgr.Document3DValidateCheckout;
            }
            else
            {
                delgCheckout = PdmWebDRDocument3DLifeStateMgr.Document3DValidateCheckoutRev;
            }

            FormCheckOut3DDocumentRev frmCheckOut = new FormCheckOut3DDocumentRev(this.m_jnode.GetParentObjLink(), new List<BritezaGraphNode> { m_jnode }, delgCheckout);
            // Cancel, or OK with nothing selected, skips all work except disposing the dialog.
            if (frmCheckOut.ShowDialog() == DialogResult.OK && frmCheckOut.LstDocCheckOut.Count > 0)
            {
                IList<BritezaObject> lstDocCheckOut = (from o in frmCheckOut.LstDocCheckOut select o.entity).ToList();
                // Duplicates are removed before the server call and the downloads, for the reason
                // given on _GetDistinctDoc.
                lstDocCheckOut = this._GetDistinctDoc(lstDocCheckOut);

                // 1.检出文档+所有子集关系
                IList<BritezaGraphNode> lstSubNodeOfChecoutDoc = PdmWebDRDocument3DLifeStateMgr.Document3DCheckout_Design(lstDocCheckOut);
                // The current document must be among the nodes returned by the checkout; its
                // entity also carries the target folder and the reason entered in the dialog, as
                // the *CheckoutPathFile* and *CheckoutReason* properties.
                BritezaGraphNode jnodeRootDoc = lstSubNodeOfChecoutDoc.FirstOrDefault(o => o.entity.id == _docID);
                if (jnodeRootDoc == null)
                {
                    throw new ITMException(emErrorCodeLevel.Null, "未选择当前的根组件");
                }

                string strFilePath = "";

                // With CheckoutNotDownload the server checkout stands but nothing is downloaded or
                // opened, and strFilePath stays empty.
                if (frmCheckOut.CheckOperate != FormCheckOut3DDocumentRev.emCheckOperate.CheckoutNotDownload)
                {
                    WaitHelper wait = null;
                    try
                    {
                        wait = new WaitHelper();
                        wait.SetFormAssign(m_frm);
                        // The progress maximum is the number of distinct documents, although only
                        // the root is downloaded here.
                        wait.SetMax(lstDocCheckOut.Count);
                        wait.ResetMsg("请稍候...");

                        string strTargetPath = jnodeRootDoc.entity.GetPropVal("*CheckoutPathFile*");
                        string strCheckoutReason = jnodeRootDoc.entity.GetPropVal("*CheckoutReason*");
                        // Directory.CreateDirectory also creates any missing parent folders of the
                        // target path.
                        if (!Directory.Exists(strTargetPath))
                        {
                            Directory.CreateDirectory(strTargetPath);
                        }

                        // Only the root document is downloaded directly; the value that Download
                        // returns is taken as the model file to open.
                        PdmDocumentRevRef refDoc = new PdmDocumentRevRef(jnodeRootDoc.entity, null, null);
                        wait.ResetMsg1("正在下载[" + new BritezaObjectRef(jnodeRootDoc.entity).GetLabel() + "]");
                        // 下载的文件的时候,最后传入的子类型必须为 CreoToolkit
                        strFilePath = refDoc.Download(strTargetPath, CreoToolkitDefinitation.DownloadCfg, wait);

                        // Only the NotSetReadonlyAndOpenFile operation opens the model; the other
                        // download operations stop after the download.
                        if (frmCheckOut.CheckOperate == FormCheckOut3DDocumentRev.emCheckOperate.NotSetReadonlyAndOpenFile)
                        {
                            // The model is opened only when the returned path is non-empty and the
                            // file exists; otherwise nothing is opened and no message is shown.
                            if (!(string.IsNullOrEmpty(strFilePath) || !File.Exists(strFilePath)))
                            {
                                // trick:老提示10秒未提示并关闭后，再次执行时会冻在安全提示位置。
                                wait = wait ?? new WaitHelper();
                                wait.SetFormAssign(m_frm);
                                wait.ResetMsg("打开中...");
                                wait.AutoScroll(100, 100);
                                ToolkitHelper.OpenModel(strFilePath);
                            }
                        }
                    }
                    finally
                    {
                        // The wait dialog is closed even when the download or the open throws,
                        // unless it has already finished.
                        if (wait != null && !wait.IsFinish)
                        {
                            wait.Finish();
                        }
                    }
                }
            }
            frmCheckOut.Dispose();
            #endregion
        }


        /// <summary>
        /// 去重
        /// 除了用户编辑内容之外，节点存入时可能会误保存,需要保证添加的节点没有重复。
        /// 否则下载文件时，同名文件会重复下载,导致下载数据全部丢失
        /// </summary>
        /// <param name="_lstDoc"></param>
        /// <returns></returns>
        private IList<BritezaObject> _GetDistinctDoc(IList<BritezaObject> _lstDoc)
        {
            // The dictionary serves only as a set of keys already seen; the first object for each
            // GetKeyString value is kept and input order is kept. Example: [A, B, A2] where A2 has
            // A's key gives [A, B].
            Dictionary<string, BritezaObject> dicDoc = new Dictionary<string, BritezaObject>();
            IList<BritezaObject> lstDoc = new List<BritezaObject>();
            foreach (BritezaObject jobject in _lstDoc)
            {
                if (!dicDoc.ContainsKey(jobject.GetKeyString()))
                {
                    dicDoc.Add(jobject.GetKeyString(), jobject);
                    lstDoc.Add(jobject);
                }
            }

            return lstDoc;
        }

        /// <summary>
        /// 继续编辑
        /// </summary>
        /// <param name="_jobjDoc"></param>
        private void _ContinueEdit(BritezaObject _jobjDoc)
        {
            WaitHelper wait = null;
            try
            {
                // _ContinueEdit runs the whole check-and-reopen sequence under one wait dialog,
                // which the finally block closes.
                wait = new WaitHelper();
                wait.ResetMsg("请稍候，正在验证数据...");
                wait.AutoScroll(100, 100);

                WebExecuteSqlMgr webExecSql = new WebExecuteSqlMgr();
                // Reads the locker links of the document, joined to the document row and the
                // locking person, with columns prefixed a_, b_ and l_ as Doc3DLinkLocker expects.
                string strSql = @"select a.objid a_id, a.name a_name ,a.LifeState a_lifestate, 
                                    b.NAME b_name,b.STAFFNO b_staffno, 
                                    l.path l_path ,l.checkoutType l_checkoutType 
                                    from Pdm_3DDocumentRevLocker l 
                                    left join Pdm_3DDocumentRev a on a.ObjID = l.a_objid and a.ClassType = l.A_ClassType 
                                    left join Sys_Person b on b.OBJID = l.B_ObjID ";
                strSql += string.Format(@"where a.objid = {0} ", _jobjDoc.id);
                // Rows without a matching person are dropped, although the person join is a left
                // join.
                strSql += "and b.OBJID is not null ";

                // Each row becomes a Doc3DLinkLocker, and rows missing any required column are
                // filtered out by IsUsable; if no usable row is left, the document data is treated
                // as faulty.
                List<Doc3DLinkLocker> lstLocker = (from o in webExecSql.ExecuteSql(BritezaBaseAppInfo.m_strAppInnerName, strSql) select new Doc3DLinkLocker(o)).Where(o => o.IsUsable).ToList();
                if (lstLocker == null || lstLocker.Count == 0)
                {
                    throw new ITMException(emErrorCodeLevel.Wargning, string.Format("文档数据异常，请联系开发人员！\r\n文档objid:{0}", _jobjDoc.id));
                }

                // The first usable locker whose person matches the logged-in user's name and staff
                // number is taken; if none matches, another user holds the checkout and editing is
                // refused.
                Doc3DLinkLocker linkLocker = lstLocker.FirstOrDefault(o => o.IsRelatedPerson());
                if (linkLocker == null)
                {
                    throw new ITMException(emErrorCodeLevel.Null, "当前文档[" + _jobjDoc.GetPropVal("name") + "]已经由其他人出库，您无法修改！");
                }

                List<string> lstRelationType = new List<string> { "Pdm3DDocumentRevHierarchy", "Pdm3DDocumentRevModelDrawing" };
                WebQueryMgr webQuery = new WebQueryMgr();
                // The structure is read across the hierarchy and model-drawing relations so that
                // every file of the checked-out assembly, drawings included, can be checked
                // locally.
                BritezaGraph jgraph = webQuery.QueryObjectGraph(null, _jobjDoc, lstRelationType, null, true);
                if (jgraph == null || jgraph.roots.Count == 0)
                {
                    throw new ITMException(emErrorCodeLevel.Wargning, string.Format("文档数据异常，请联系开发人员！\r\n文档objid:{0}", _jobjDoc.id));
                }

                // These document nodes are the files expected in the checkout folder.
                IList<BritezaGraphNode> lstNode = jgraph.GetNodesByClass("Pdm3DDocumentRev");
                // 本地地址,对应的模型文件
                string strLocPath = linkLocker.Jlink.GetPropVal("path");
                // The model file is the folder recorded on the locker link combined with the
                // document's name.
                string strModelFile = Path.Combine(strLocPath, linkLocker.JobjA.GetPropVal("name"));
                // If the whole folder is gone, only the root document is downloaded again, and the
                // path that Download returns replaces strModelFile.
                if (!Directory.Exists(strLocPath))
                {
                    wait.ResetMsg1("出库文件被删除，重新下载中...");
                    PdmDocumentRevRef refDoc = new PdmDocumentRevRef(_jobjDoc, null, null);
                    strModelFile = refDoc.Download(strLocPath, CreoToolkitDefinitation.DownloadCfg, wait);
                }
                else
                {
                    List<BritezaObject> lstNotExistsFile = new List<BritezaObject>();
                    // Local file names are collected into a set that ignores case, so each
                    // document name can be looked up in it.
                    HashSet<string> hashFile = new HashSet<string>(from o in Directory.GetFiles(strLocPath) select FileHelper.GetFileRealName(o), StringComparer.CurrentCultureIgnoreCase);
                    if (hashFile == null || hashFile.Count == 0)
                    {
                        // An empty folder means every document of the structure must be fetched
                        // again.
                        lstNotExistsFile = (from o in lstNode select o.entity).ToList();
                    }
                    else
                    {
                        foreach (BritezaGraphNode jnode in lstNode)
                        {
                            string strFileName = jnode.entity.GetPropVal("name");
                            if (!hashFile.Contains(strFileName))
                            {
                                lstNotExistsFile.Add(jnode.entity);
                            }
                        }
                    }

                    if (lstNotExistsFile.Count > 0)
                    {
                        wait.ResetMsg1("部分文件被删除，重新下载中...");
                        wait.StopAutoScroll();
                        // Progress switches from auto-scrolling to counted steps, one per missing
                        // file.
                        wait.SetMax(lstNotExistsFile.Count);

                        // 删除的文件重新下载
                        foreach (BritezaObject item in lstNotExistsFile)
                        {
                            PdmDocumentRevRef refDoc = new PdmDocumentRevRef(item, null, null);
                            // Each missing file is fetched into the same checkout folder, so the
                            // reopened model finds its components there.
                            refDoc.GetFile(strLocPath, wait);
                            wait.StepIt();
                        }
                    }
                }

                wait = wait ?? new WaitHelper();
                // The dialog is attached to the form again and set to the opening message before
                // the model is loaded.
                wait.SetFormAssign(m_frm);
                wait.ResetMsg("打开中...");
                wait.AutoScroll(100, 100);
                // Trick:为了防止Creo中模型打开时会冻结（windows 中的安全提示框未显示出来）
                ToolkitHelper.OpenModel(strModelFile);

            }
            finally
            {
                // Closes the wait dialog on every exit, including the exceptions thrown during
                // validation.
                if (wait != null && !wait.IsFinish)
                {
                    wait.Finish();
                }
            }
        }
    }
}
