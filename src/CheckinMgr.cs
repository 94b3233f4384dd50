/*
 * Checks in, or cancels the checkout of, the 3D document tied to one file path, with a form used
 * as owner for the upload steps. A caller first runs ValidateCheckout, which reads checkout-locker
 * rows for the file's folder and keeps the row matching the file name in m_DocLocker. DoCheckin
 * and DoAbortCheckout both read that stored locker and throw when it is missing or unusable.
 * DoCheckin shows a dialog and runs a queue of upload steps that build a graph. It then compares
 * MD5 values to choose which documents are checked in and which only have their checkout
 * cancelled, and sends the graph to a batch persistence call. A locker link whose checkoutType is
 * 1 switches both flows to the revision variants of the rights checks and server calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Briteza.Base.Global;
using Briteza.Base.Configuration;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.DataHandler;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.ObjectRef;
using Briteza.Base.CommonUI;
using Briteza.Base.FormsEx;
using Briteza.Base.FunctionAssistant;
using Briteza.Pdm.ObjectRef;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Pdm.CommonUI;
using Briteza.Pdm.Assistant;
using Briteza.Pdm.DataHandler;
using System.IO;
using Briteza.Integration.Assistant;

namespace Briteza.Pdm.Addin.Creo
{
    /// <summary>
    /// Holds one file path and, after ValidateCheckout, the locker row found for it; an instance
    /// serves one file and one checkout.
    /// </summary>
    internal class CheckinMgr
    {
        #region 成员变量
        /// <summary>
        /// Relation and end-type names for the locker link; the SQL in _GetRelatedDocs writes these
        /// table names out literally instead of reading them from here.
        /// </summary>
        private const string m_relation = @"Pdm_3DDocumentRevLocker";
        private const string m_typeA = @"Pdm_3DDocumentRev";
        private const string m_typeB = @"Sys_Person";

        /// <summary>
        /// Set only by _GetRelatedDoc through ValidateCheckout, and null when no locker row
        /// matches; DoCheckin and DoAbortCheckout need it set.
        /// </summary>
        private Doc3DLinkLocker m_DocLocker = null;

        /// <summary>
        /// Passed on to the integration step and to UploadStepsMgr, which receive it as their form.
        /// </summary>
        private Briteza.Base.FormsEx.BritezaForm m_frm = null;
        /// <summary>
        /// Its directory selects the locker rows, and its real file name picks one of them.
        /// </summary>
        private string m_strPath = "";
        #endregion
        #region 构造函数
        public CheckinMgr(string _strPath, Briteza.Base.FormsEx.BritezaForm _frm)
        {
            m_strPath = _strPath;
            m_frm = _frm;
        }
        #endregion

        /// <summary>
        /// Returns false only when no locker matches the file. A locker in a wrong state, or one
        /// held by another user, raises an exception instead, so callers must handle both outcomes.
        /// </summary>
        public bool ValidateCheckout(out BritezaObject _jobjParent)
        {
            _jobjParent = null;
            // Must run first, because every later check here reads m_DocLocker.
            _GetRelatedDoc();
            if (m_DocLocker == null)
            {
                return false;
            }

            if (!m_DocLocker.IsCurrentState())
            {
                throw new ITMException(emErrorCodeLevel.Error_Succeed,
                    "数据状态异常，当前文档:[" + m_DocLocker.JobjA.GetPropVal("name") + "]的状态为：" + m_DocLocker.JobjA.GetPropVal("LifeState"));
            }

            if (!m_DocLocker.IsRelatedPerson())
            {
                throw new ITMException(emErrorCodeLevel.MessageError,
                    "您不是当前文档:[" + m_DocLocker.JobjA.GetPropVal("name") + "]的出库人，无权执行入库操作！");
            }

            // The parent comes from the locker, and DoCheckin treats a null parent as an orphaned
            // document.
            _jobjParent = m_DocLocker.GetParent();
            return true;
        }

        /// <summary>
        /// Chooses among the folder's lockers the first whose related document matches the file's
        /// real name; FirstOrDefault leaves m_DocLocker null when none matches.
        /// </summary>
        private void _GetRelatedDoc()
        {
            var lstDocLocker = _GetRelatedDocs();
            if (lstDocLocker == null || lstDocLocker.Count == 0)
            {
                m_DocLocker = null;
                return;
            }
            m_DocLocker = lstDocLocker.FirstOrDefault(o => o.IsRelatedDoc(FileHelper.GetFileRealName(m_strPath)));
        }

        /// <summary>
        /// Lockers are matched on folder, not file, so several documents checked out to the same
        /// folder all come back here. A folder that no longer exists yields an empty list without
        /// querying.
        /// </summary>
        private IList<Doc3DLinkLocker> _GetRelatedDocs()
        {
            // GetFullPath normalises the folder so it compares equal to the stored l.path text.
            string strDirPath = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(m_strPath));
            if (!Directory.Exists(strDirPath)) 
            {
                return new List<Doc3DLinkLocker>();
            }

            WebExecuteSqlMgr mgrTemp = new WebExecuteSqlMgr(null);
            string strSql = @"select a.objid a_id, a.name a_name ,a.LifeState a_lifestate, ";
            strSql += @"b.NAME b_name,b.STAFFNO b_staffno, ";
            strSql += @"l.path l_path ,l.checkoutType l_checkoutType ";
            strSql += @"from Pdm_3DDocumentRevLocker l ";
            strSql += @"left join Pdm_3DDocumentRev a on a.ObjID = l.a_objid and a.ClassType = l.A_ClassType ";
            strSql += @"left join Sys_Person b on b.OBJID = l.B_ObjID ";
            // The inner-join-like filters drop locker rows whose document or person row is
            // missing.
            strSql += @"where a.ObjID is not null and b.OBJID is not null ";
            // Single quotes are doubled to keep the literal intact, e.g. a folder C:\O'Brien\work
            // is sent as N'C:\O''Brien\work'.
            strSql += @"and l.path = N'" + strDirPath.Replace("'", "''") + @"'";
            // Rows are wrapped as Doc3DLinkLocker, and any that report IsUsable false are
            // discarded.
            return mgrTemp.ExecuteSql(BritezaBaseAppInfo.m_strAppInnerName, strSql)
                .Select(o => new Doc3DLinkLocker(o))
                .Where(o => o.IsUsable)
                .ToList();
        }

        /// <summary>
        /// Returns false when rights are refused (after a warning) or when the dialog is not
        /// confirmed. Missing locker or parent data raises an exception.
        /// </summary>
        public bool DoCheckin(BritezaObject _jobjParent)
        {
            if (m_DocLocker == null || !m_DocLocker.IsUsable)
            {
                throw new ITMException(emErrorCodeLevel.Error_Succeed, "数据异常，请联系开发人员！");
            }
            if (_jobjParent == null)
            {
                throw new ITMException(emErrorCodeLevel.Error_Succeed, "数据异常，导入时未能找到文档["
                    + m_DocLocker.JobjA.GetPropVal("name") + "]所在文件夹，可能为孤立文档！");
            }

            // checkoutType 1 marks a revision checkout and needs the revision rights check; every
            // other value uses the plain check-in rights.
            if (m_DocLocker.Jlink.GetIntPropVal("checkoutType") == 1)
            {
                if (!RightObj3DDocumentHelper.Documentation.CheckCheckOutInRev(m_DocLocker.JobjA, null))
                {
                    BritezaFormMessage.Show("您没有针对文档[" + (new BritezaObjectRef(m_DocLocker.JobjA)).GetLabel()
                            + "]出入库的权限，不允许升版入库！", emMessageType.MessageWarning);
                    return false;
                }
            }
            else
            {
                if (!RightObj3DDocumentHelper.Documentation.CheckCheckOutIn(m_DocLocker.JobjA, null))
                {
                    BritezaFormMessage.Show("您没有针对文档[" + (new BritezaObjectRef(m_DocLocker.JobjA)).GetLabel()
                            + "]出入库的权限，不允许入库！", emMessageType.MessageWarning);
                    return false;
                }
            }

            BritezaGraphNode jnodeRoot = new BritezaGraphNode();
            jnodeRoot.entity = m_DocLocker.JobjA;

            // Both branches pass the same check-in delegates; _bItr picks which one _DoCheckin
            // uses. Type 1 gives revision validation, cancel-to-release and _bItr false, while
            // other types give iteration validation, cancel-to-design and _bItr true.
            if (m_DocLocker.Jlink.GetIntPropVal("checkoutType") == 1)
            {
                return _DoCheckin(_jobjParent, jnodeRoot, PdmWebDRDocument3DLifeStateMgr.Document3DValidateCheckinRev,
                    PdmWebDRDocument3DLifeStateMgr.Document3DCheckin_Design, PdmWebDRDocument3DLifeStateMgr.Document3DCheckinRev_Design,
                    PdmWebDRDocument3DLifeStateMgr.Document3DCancelCheckout_Release, false);
            }
            else
            {
                return _DoCheckin(_jobjParent, jnodeRoot, PdmWebDRDocument3DLifeStateMgr.Document3DValidateCheckin,
                    PdmWebDRDocument3DLifeStateMgr.Document3DCheckin_Design, PdmWebDRDocument3DLifeStateMgr.Document3DCheckinRev_Design,
                    PdmWebDRDocument3DLifeStateMgr.Document3DCancelCheckout_Design, true);
            }
        }

        /// <summary>
        /// The validate delegate goes to the dialog. The check-in delegates are applied to changed
        /// documents, and the cancel delegate to unchanged ones. _bItr true keeps documents with
        /// lifestate 1 and uses _checkin; false keeps lifestate 3 and uses _checkinRev.
        /// </summary>
        private bool _DoCheckin(BritezaObject _jobjParent, BritezaGraphNode _jnodeRoot, Delegate_ValidateChickin _validateCheckIn,
            Delegate_Document3DCheckin_Design _checkin, Delegate_Document3DCheckinRev_Design _checkinRev,
            Delegate_Document3DCancelCheckout _CancelCheckout, bool _bItr)
        {
            // Holds only the root document's id, so only the root gets its FullPath overwritten in
            // the loop below.
            HashSet<long> hsIdsExclude = new HashSet<long>();
            hsIdsExclude.Add(_jnodeRoot.entity.id);

            FormCheckIn3DDocumentRev frm = new FormCheckIn3DDocumentRev(
                new BritezaGraphNode() { entity = _jobjParent },
                new List<BritezaGraphNode>() { _jnodeRoot }, _validateCheckIn);

            // Maps a real file name, compared without case, to the document entity; a later entry
            // with the same name overwrites an earlier one.
            Dictionary<string, BritezaObject> dicCreoNameDoc = new Dictionary<string, BritezaObject>(StringComparer.OrdinalIgnoreCase);

            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
            {
                // Read once and used below: when true, all documents with an MD5 are checked in
                // without comparing MD5s.
                bool bIsSameUpdate = frm.IsSameUpdate;

                //根据出库文档更新绝对路径
                foreach (BritezaGraphNode jnodeTemp in frm.LstDocCheckin)
                {
                    BritezaGraphNode jnodeDocTemp = new BritezaGraphNode(jnodeTemp);
                    // The expected local file is derived from the document's checkout path. If the
                    // newest matching file is absent, the whole check-in aborts before any step
                    // runs.
                    string strCheckoutFilePath = PdmWebDRDocument3DLifeStateMgr.Document3DGetCheckoutPathFile(jnodeDocTemp.entity);
                    strCheckoutFilePath = CreoFileHelper.GetLastFile(strCheckoutFilePath);
                    if (!System.IO.File.Exists(strCheckoutFilePath))
                    {
                        throw new ITMException(emErrorCodeLevel.MessageError,
                           string.Format("出库文件丢失或未下载修改!请取消出库或继续编辑重新下载!文档对象:[{0}],路径:{1}", 
                           jnodeDocTemp.entity.GetKeyString(), strCheckoutFilePath)); 
                    }

                    strCheckoutFilePath = Path.GetFullPath(strCheckoutFilePath);
                    if(hsIdsExclude.Contains(jnodeTemp.entity.id))
                    {
                        jnodeDocTemp.entity.SetPropVal("FullPath", strCheckoutFilePath);
                    }

                    // The key is the real name of the resolved file, so graph nodes found later
                    // are matched by file name, not by id.
                    strCheckoutFilePath = FileHelper.GetFileRealName(strCheckoutFilePath);
                    dicCreoNameDoc[strCheckoutFilePath] = jnodeDocTemp.entity;
                }

                // Steps run in queue order, each taking the graph returned by the previous one;
                // the integration step is always first.
                var lstStepBase = _GetSteps(_jobjParent);
                var jgraph = new BritezaGraph();
                var frmWait = new WaitHelper();
                // The finally block closes the wait form if a step throws before Finish is
                // reached.
                try
                {
                    while (lstStepBase.Count > 0)
                    {
                        frmWait.ResetMsg("正在处理数据...");
                        frmWait.AutoScroll(100, 100);

                        var step = lstStepBase.Dequeue();
                        jgraph = step.DoExecute(jgraph, frmWait);
                    }
                    frmWait.Finish();
                }
                finally
                {
                    if (frmWait != null && !frmWait.IsFinish)
                    {
                        frmWait.Finish();
                    }
                }

                // The graph produced by the steps is scanned for document nodes to match back to
                // the checked-out documents.
                var docs = jgraph.GetNodesByClass("Pdm3DDocumentRev").Distinct();

                // 未修改的文档即取消出库，数据库或文件服务器有不同的文档
                IList<BritezaObject> lstCheckinActive = new List<BritezaObject>();
                // Documents whose MD5 is unchanged, or had none stored, go here and only have
                // their checkout cancelled; changed ones go to lstCheckinActive.
                IList<BritezaObject> lstCheckinReaded = new List<BritezaObject>();
                foreach (BritezaGraphNode jnodeTemp in docs)
                {
                    // The lookup name comes from the node's own fullpath, taken before it is
                    // replaced below.
                    string strDocFullPath = CreoFileHelper.GetLastFile(jnodeTemp.entity.GetPropVal("fullpath"));
                    string strDocTemp = FileHelper.GetFileRealName(strDocFullPath);
                    // For a node with a positive id the path is replaced by the one built from its
                    // checked-out relation. _GetCheckoutFilePath returns an empty string when
                    // there is not exactly one such relation.
                    if (jnodeTemp.entity.id > 0)
                    {
                        strDocFullPath = CreoFileHelper.GetLastFile(_GetCheckoutFilePath(jnodeTemp.entity));
                        jnodeTemp.entity.SetPropVal("fullpath", strDocFullPath);
                        jnodeTemp.entity.SetPropVal("*fullpath*", strDocFullPath);
                    }

                    if (dicCreoNameDoc.ContainsKey(strDocTemp))
                    {
                        // Empty values are dropped first so that merging does not blank properties
                        // already on the checked-out entity.
                        jnodeTemp.entity.RemoveEmptyPropVal();
                        dicCreoNameDoc[strDocTemp].AppendProp(jnodeTemp.entity.properties, true);
                        if (!bIsSameUpdate)
                        {
                            PdmDocumentRevRef refDocTemp = new PdmDocumentRevRef(dicCreoNameDoc[strDocTemp], null, null);
                            // A document with no stored MD5 gets the current file's MD5 and is
                            // treated as unchanged, just like an equal MD5; only a differing MD5
                            // counts as changed.
                            if (string.IsNullOrEmpty(dicCreoNameDoc[strDocTemp].GetPropVal("md5")))
                            {
                                dicCreoNameDoc[strDocTemp].SetPropVal("md5", refDocTemp.MD5);

                                //所有操作均不改变文档，只能取消出库，没有版本也不允许升版
                                lstCheckinReaded.Add(dicCreoNameDoc[strDocTemp]);
                            }
                            else if (refDocTemp.MD5.Equals(dicCreoNameDoc[strDocTemp].GetPropVal("md5"), StringComparison.CurrentCultureIgnoreCase))
                            {
                                //所有操作均不改变文档，只能取消出库，没有版本也不允许升版
                                lstCheckinReaded.Add(dicCreoNameDoc[strDocTemp]);
                            }
                            else
                            {
                                lstCheckinActive.Add(dicCreoNameDoc[strDocTemp]);
                            }
                        }
                    }
                }

                WebQueryMgr mgrQuery = new WebQueryMgr(null);
                if (bIsSameUpdate)
                {
                    // Only documents that carry an MD5 take part in this branch; the rest are left
                    // untouched.
                    List<BritezaObject> lstDocTemp = dicCreoNameDoc.Values.Distinct().Where(o => !string.IsNullOrEmpty(o.GetPropVal("md5"))).ToList();
                    if (lstDocTemp.Count > 0)
                    {
                        // Fresh life states are loaded from the server. ToDictionary throws on a
                        // repeated id, and the indexer below throws if an id was not returned.
                        Dictionary<long, int> dicLifeState = mgrQuery.MultiLoad(lstDocTemp.Select(o => new BritezaObject(o.id, o.type)).ToList())
                            .ToDictionary(o => o.id, o => o.GetIntPropVal("lifestate"));
                        foreach (BritezaObject jobjTemp in lstDocTemp)
                        {
                            jobjTemp.SetIntPropVal("lifestate", dicLifeState[jobjTemp.id]);
                            // revno and itrno are removed before check-in; the cancel-checkout
                            // path below keeps them.
                            jobjTemp.DelProp("revno");
                            jobjTemp.DelProp("itrno");
                        }

                        // Documents whose refreshed lifestate does not fit the mode are skipped
                        // silently; the other value is 3.
                        if (_bItr)
                        {
                            lstDocTemp = lstDocTemp.Where(o => o.GetIntPropVal("lifestate") == 1).ToList();
                            if (lstDocTemp.Count > 0)
                            {
                                _checkin(lstDocTemp, frm.CheckInReason);
                            }
                        }
                        else
                        {
                            lstDocTemp = lstDocTemp.Where(o => o.GetIntPropVal("lifestate") == 3).ToList();
                            if (lstDocTemp.Count > 0)
                            {
                                _checkinRev(lstDocTemp, frm.CheckInReason);
                            }
                        }
                    }
                }
                else
                {
                    if (lstCheckinActive.Count > 0)
                    {
                        // Same refresh, strip and filter sequence as the same-update branch,
                        // applied only to documents whose file content changed.
                        List<BritezaObject> lstDocTemp = lstCheckinActive.Distinct().ToList();
                        Dictionary<long, int> dicLifeState = mgrQuery.MultiLoad(lstDocTemp.Select(o => new BritezaObject(o.id, o.type)).ToList())
                            .ToDictionary(o => o.id, o => o.GetIntPropVal("lifestate"));
                        foreach (BritezaObject jobjTemp in lstDocTemp)
                        {
                            jobjTemp.SetIntPropVal("lifestate", dicLifeState[jobjTemp.id]);
                            jobjTemp.DelProp("revno");
                            jobjTemp.DelProp("itrno");
                        }

                        if (_bItr)
                        {
                            lstDocTemp = lstDocTemp.Where(o => o.GetIntPropVal("lifestate") == 1).ToList();
                            if (lstDocTemp.Count > 0)
                            {
                                _checkin(lstDocTemp, frm.CheckInReason);
                            }
                        }
                        else
                        {
                            lstDocTemp = lstDocTemp.Where(o => o.GetIntPropVal("lifestate") == 3).ToList();
                            if (lstDocTemp.Count > 0)
                            {
                                _checkinRev(lstDocTemp, frm.CheckInReason);
                            }
                        }
                    }

                    // Unchanged documents get their life state refreshed and are filtered the same
                    // way, then have their checkout cancelled instead of being checked in.
                    if (lstCheckinReaded.Count > 0)
                    {
                        List<BritezaObject> lstDocTemp = lstCheckinReaded.Distinct().ToList();
                        Dictionary<long, int> dicLifeState = mgrQuery.MultiLoad(lstDocTemp.Select(o => new BritezaObject(o.id, o.type)).ToList())
                            .ToDictionary(o => o.id, o => o.GetIntPropVal("lifestate"));
                        foreach (BritezaObject jobjTemp in lstDocTemp)
                        {
                            jobjTemp.SetIntPropVal("lifestate", dicLifeState[jobjTemp.id]);
                        }

                        if (_bItr)
                        {
                            lstDocTemp = lstDocTemp.Where(o => o.GetIntPropVal("lifestate") == 1).ToList();
                            if (lstDocTemp.Count > 0)
                            {
                                _CancelCheckout(lstDocTemp);
                            }
                        }
                        else
                        {
                            lstDocTemp = lstDocTemp.Where(o => o.GetIntPropVal("lifestate") == 3).ToList();
                            if (lstDocTemp.Count > 0)
                            {
                                _CancelCheckout(lstDocTemp);
                            }
                        }
                    }
                }

                WebPersistenceMgr mgr = new WebPersistenceMgr(null);
                // The step graph is persisted after the life-state calls. An exception from those
                // calls skips persistence, but the calls already made stay done.
                jgraph = mgr.BatchDo(null, jgraph, true);

                return true;
            }

            // Reached only when the check-in dialog is not confirmed with Yes.
            return false;
        }

        /// <summary>
        /// 1.获取集成数据
        /// 2.文件解析
        /// 3.文件上传
        /// 4.持久化入库数据
        /// </summary>
        /// <returns></returns>
        private Queue<IStepDoUpload> _GetSteps(BritezaObject _jobjParent)
        {
            // A queue keeps the order of enqueueing, which _DoCheckin relies on when it dequeues.
            Queue<IStepDoUpload> retval = new Queue<IStepDoUpload>();

            //1.获取集成数据
            retval.Enqueue(_GetIntegrationData(_jobjParent));

            #region 通用后续步骤
            // Further steps are supplied by UploadStepsMgr for the parent's type and the document
            // class, and are run after the integration step.
            UploadStepsMgr mgrSteps = new UploadStepsMgr(_jobjParent.type, "Pdm3DDocumentRev", false, m_frm);
            foreach(var step in mgrSteps.GetSteps())
            {
                retval.Enqueue(step);
            }
            #endregion
            return retval;
        }

        /// <summary>
        /// 获取集成步骤
        /// </summary>
        /// <param name="_jobjParent"></param>
        /// <returns></returns>
        private IStepDoUpload _GetIntegrationData(BritezaObject _jobjParent)
        {
            // 获取当前组件结构
            BritezaGraph jgraphMaster = ToolkitHelper.GetCurModelStructure();
            return new CreoToolDoUpload_BuildOriStructure(new BritezaGraphNode() { entity = _jobjParent }, jgraphMaster, m_frm);
        }

        /// <summary>
        /// Builds the checkout file path as the relation's path joined with the document name. An
        /// empty string means zero or several checked-out relations were found.
        /// </summary>
        private string _GetCheckoutFilePath(BritezaObject _jobj)
        {
            WebQueryMgr mgr = new WebQueryMgr(null);
            IList<BritezaGraphNode> lstRelatedCheckedout = mgr.QueryRelatedGraphNode(null, _jobj, "Pdm3DDocumentCheckedout", null, null, false);
            if (lstRelatedCheckedout == null || lstRelatedCheckedout.Count != 1)
            {
                return "";
            }

            return System.IO.Path.GetFullPath(System.IO.Path.Combine(lstRelatedCheckedout[0].relation.GetPropVal("path"), _jobj.GetPropVal("name")));
        }

        /// <summary>
        /// Unlike DoCheckin, a rights refusal is reported through _strErr and false, not through a
        /// message box. Missing locker or graph data still throws.
        /// </summary>
        public bool DoAbortCheckout(out string _strErr)
        {
            _strErr = "";
            if (m_DocLocker == null || !m_DocLocker.IsUsable)
            {
                throw new ITMException(emErrorCodeLevel.Error_Succeed, "数据异常，请联系开发人员！");
            }

            // bItr is true for a normal checkout and false for a revision checkout (type 1), and
            // picks the cancel call used later.
            bool bItr = true;
            if (m_DocLocker.Jlink.GetIntPropVal("checkoutType") == 1)
            {
                bItr = false;
                if (!RightObj3DDocumentHelper.Documentation.CheckCheckOutInRev(m_DocLocker.JobjA, null))
                {
                    _strErr = "您没有针对文档[" + (new BritezaObjectRef(m_DocLocker.JobjA)).GetLabel()
                            + "]出入库的权限，不允许取消升版出库！";
                    return false;
                }
            }
            else
            {
                if (!RightObj3DDocumentHelper.Documentation.CheckCheckOutIn(m_DocLocker.JobjA, null))
                {
                    _strErr = "您没有针对文档[" + (new BritezaObjectRef(m_DocLocker.JobjA)).GetLabel()
                            + "]出入库的权限，不允许取消出库！";
                    return false;
                }
            }

            
            BritezaGraphNode jnodeRoot = new BritezaGraphNode();
            jnodeRoot.entity = m_DocLocker.JobjA;

            // The document's drawing and hierarchy relations are loaded, so related documents
            // appear in the cancel form alongside the root.
            IList<string> lstHierachy = new List<string>() { "Pdm3DDocumentRevModelDrawing", "Pdm3DDocumentRevHierarchy" };
            WebQueryMgr mgr = new WebQueryMgr(null);
            BritezaGraph jgraph = mgr.QueryObjectGraph(null, m_DocLocker.JobjA, lstHierachy, null, false);
            if (jgraph == null || jgraph.roots.Count == 0)
            {
                throw new ITMException(emErrorCodeLevel.Error_Succeed, "数据异常，请联系开发人员！");
            }

            IList<BritezaGraphNode> lstJnodeDoc = jgraph.GetNodesByClass("Pdm3DDocumentRev");
            // Flags each document node as allowed or not before the form shows them. It throws
            // when the folder has no lockers at all.
            _CanCheckout(lstJnodeDoc, bItr);
            FormAbortCheckout frm = new FormAbortCheckout(jgraph);
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the nodes the user picked are cancelled, using the design variant for
                // normal checkouts and the release variant for revision checkouts.
                IList<BritezaGraphNode> lstJnodeRelease = frm.LstJnodeSelected;
                if (bItr)
                {
                    PdmWebDRDocument3DLifeStateMgr.Document3DCancelCheckout_Design(
                        lstJnodeRelease.Select(o => o.entity).ToList());
                }
                else
                {
                    PdmWebDRDocument3DLifeStateMgr.Document3DCancelCheckout_Release(
                        lstJnodeRelease.Select(o => o.entity).ToList());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives each document node a *NotAllowed flag. A node is allowed when some locker from the
        /// file's folder accepts it for this checkout mode.
        /// </summary>
        private void _CanCheckout(IList<BritezaGraphNode> _lstJnodeDoc, bool _bItr)
        {
            // The lockers are queried again, not taken from m_DocLocker, so every document checked
            // out to the same folder can be matched.
            IList<Doc3DLinkLocker> lstDocLocker = _GetRelatedDocs();
            if (lstDocLocker == null || lstDocLocker.Count == 0)
            {
                throw new ITMException(emErrorCodeLevel.Error_Prompt, "当前文档不满足取消出库/升版出库的条件！");
            }
            
            foreach(BritezaGraphNode jnodeTemp in _lstJnodeDoc)
            {
                bool bCan = false;
                // The loop runs backwards so RemoveAt(i) leaves the indexes of lockers not yet
                // visited unchanged.
                for (int i = lstDocLocker.Count - 1; i >= 0; i--)
                {
                    Doc3DLinkLocker linkLockerTemp = lstDocLocker[i];

                    if (_bItr)
                    {
                        if (!linkLockerTemp.CanCancelCheckout(jnodeTemp.entity))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!linkLockerTemp.CanCancelCheckoutRev(jnodeTemp.entity))
                        {
                            continue;
                        }
                    }

                    jnodeTemp.entity.SetBoolPropVal("*NotAllowed", false);
                    // A used locker is removed so it cannot approve a second node. With two nodes
                    // for the same document and only one locker, the second node is marked not
                    // allowed.
                    lstDocLocker.RemoveAt(i);
                    bCan = true;
                    break;
                }

                if(!bCan)
                {
                    // No remaining locker accepted this node; the flag tells the abort form it may
                    // not be cancelled.
                    jnodeTemp.entity.SetBoolPropVal("*NotAllowed", true);
                }
            }
        }
    }
}
