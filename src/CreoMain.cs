/*
 * Exposes the add-in's commands as static entry points that take a string parameter and return 1
 * when handled, 0 when the user cancels or a check stops the command, and -1 when an exception was
 * caught and shown. Login state is kept in step across the server session, the local login cache
 * and the native toolkit, which is told through Logined or Logouted. Upload, check-in and
 * cancelling a check-out act on the model open in the native tool. SendDrs downloads a chosen 3D
 * document's drawings, turns them into signed PDFs where possible, and sends them under a folder
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.FormsEx;
using Briteza.Base.FunctionAssistant;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.ObjectRef;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Base.Configuration;
using Briteza.Pdm.CommonUI;
using Briteza.Pdm.Configuration;
using System.IO;
using System.Windows.Forms;
using Briteza.Base.DataHandler;
using Briteza.Pdm.DataHandler;
using Briteza.Base.CommonUI;

namespace Briteza.Pdm.Addin.Creo
{
    public class CreoMain
    {
        public static int Login(string _strParam)
        {
            try
            {
                bool bLocalDebug = false;

                // The build string joins a fixed prefix with a timestamp of the last write time of
                // the executable that hosts this process.
                String strBuildTime = String.Format("{0}.{1}", "V3.2.0", TimeHelper.GetTimeStamp(System.IO.File.GetLastWriteTime(Application.ExecutablePath)));

                // InitApp runs on every call, before the dialog is shown.
                BritezaBaseAppInfo.InitApp(emItmAppType.emApp_C_S, strBuildTime, "2020-12-11", bLocalDebug);

                //显示登录窗口
                Form fl = new FormLogin();
                fl.ShowDialog();
                // Both outcomes return 1. OK saves the login to the local cache and marks the
                // toolkit logged in. Any other result clears the cache and marks the toolkit
                // logged out, so a cancelled dialog also leaves the session logged out.
                if (fl.DialogResult == DialogResult.OK)
                {
                    SimpleLoginMgr smMgr = new SimpleLoginMgr();
                    smMgr.Save();
                    ToolkitHelper.Logined();
                }
                else
                {
                    SimpleLoginMgr smMgr = new SimpleLoginMgr();
                    smMgr.ClearCache();
                    ToolkitHelper.Logouted();
                }

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show( ex);
                return -1;
            }
        }

        public static int Logout(string _strParam)
        {
            try
            {
                // The order is server logout, then clearing the local cache, then notifying the
                // native side. If the server logout throws, the later steps are skipped and -1 is
                // returned.
                LoginMgr lMgr = new LoginMgr();
                lMgr.Logout();

                SimpleLoginMgr smMgr = new SimpleLoginMgr();
                smMgr.ClearCache();

                ToolkitHelper.Logouted();

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show( ex);
                return -1;
            }
        }

        public static int Import2Pdm(string _strParam)
        {
        
            try
            {
                string strFullPath;
                ToolkitHelper.GetModelPath(out strFullPath);
                // An empty path means no model is open. The exception thrown here is caught below
                // and shown, giving -1.
                if (string.IsNullOrEmpty(strFullPath))
                {
                    throw new ITMException(emErrorCodeLevel.emErrCode, "需要先打开模型，才可以执行上传操作");
                }

                // Declining the save ends the command with 1, and nothing is uploaded.
                if (BritezaFormMessage.Show("需要先保存文件，才可以导入至PDM\r\n是否保存？", emMessageType.emMsgYesNo) != DialogResult.Yes)
                {
                    return 1;
                }

                // SaveFile reports the path the model was saved to. That path replaces the one
                // read above, and it is the one the check-in uses.
                if (!ToolkitHelper.SaveFile(out strFullPath))
                {
                    return 0;
                }
                
                //处理进出库的设计......
                CheckinMgr chkMgr= new CheckinMgr(strFullPath, null);
                BritezaObject objDocRev;
                // A model that is currently checked out goes back in through check-in, and the
                // command ends here with 1 whether DoCheckin succeeded or not. Only a model that
                // is not checked out falls through to a fresh upload.
                if (chkMgr.ValidateCheckout(out objDocRev))
                {
                    if (chkMgr.DoCheckin(objDocRev))
                    { 
                        BritezaFormMessage.Show("【入库】操作成功", emMessageType.emMsgInfo);
                    }
                    return 1;
                }

                SimpleUploadMgr sUpload = new SimpleUploadMgr(null);
                if (sUpload.DoImport())
                {
                    BritezaFormMessage.Show("【上传】操作成功", emMessageType.emMsgInfo);
                }

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(ex);
                return -1;
            }
        }

        public static int CheckOut(string _strParam)
        {
            try
            { 
                FormViewPDM fp = new FormViewPDM(2);
                if (fp.ShowDialog() != DialogResult.OK)
                {
                    return 0;
                }

                // The PDM browser hands back the chosen 3D document node; a cancelled browser has
                // already ended the command with 0.
                BritezaGraphNode objDocOver3D = fp.JnodeSelect3DDoc;
                if (objDocOver3D == null || objDocOver3D.entity == null)
                {
                    BritezaFormMessage.Show("未选择对象！", emMessageType.emMsgInfo);
                    return 0;
                }

                // Documents without a parent link are refused before check-out.
                if(objDocOver3D.GetParentObjLink() == null)
                {
                    BritezaFormMessage.Show("数据异常，未包含文档的父对象！", emMessageType.emMsgInfo);
                    return 0;
                }

                // Either of the two Lifestate values counts as archived and blocks check-out.
                if(objDocOver3D.entity.GetPropVal("Lifestate").Equals("4")
                   || objDocOver3D.entity.GetPropVal("Lifestate").Equals("归档"))
                {
                    BritezaFormMessage.Show("当前文档为归档状态，不允许出库！", emMessageType.emMsgInfo);
                    return 0;
                }

                CheckoutMgr chkMgr = new CheckoutMgr(objDocOver3D, null);
                chkMgr.DoCheckout();

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(ex);
                return -1;
            }
        }

        public static int AbortCheckOut(string _strParam)
        {
            try
            {
                string strFullPath;
                ToolkitHelper.GetModelPath(out strFullPath);

                // A missing model or a missing file shows a message but still returns 1. A model
                // that is not checked out also returns 1, with no message at all.
                if(string.IsNullOrEmpty(strFullPath))
                {
                    BritezaFormMessage.Show("请先打开需要取消出库的模型！", emMessageType.emMsgInfo);
                    return 1;
                }

                if (!File.Exists(strFullPath))
                {
                    BritezaFormMessage.Show( "模型文件路径:[" + strFullPath + "]不存在！", emMessageType.emMsgError);
                    return 1;
                }

                CheckinMgr chkMgr = new CheckinMgr(strFullPath, null);
                BritezaObject objDocRevOver3D;
                // The cancel runs only when ValidateCheckout confirms the model is checked out.
                // DoAbortCheckout reports why it failed through strErrorInfo.
                if (chkMgr.ValidateCheckout(out objDocRevOver3D))
                {
                    string strErrorInfo;
                    if (chkMgr.DoAbortCheckout(out strErrorInfo))
                    {
                        BritezaFormMessage.Show("【取消出库】操作成功！", emMessageType.emMsgInfo);
                    }
                    else
                    {
                        BritezaFormMessage.Show("【取消出库】操作失败\r\n" + strErrorInfo + "！", emMessageType.emMsgInfo);
                    }
                }

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(ex);
                return -1;
            }
        }

        public static int ValidateLoginState(string _strParam)
        {
            try
            {
                SimpleLoginMgr sloginMgr = new SimpleLoginMgr();
                // Cached credentials are tried first, without any dialog. Only when that fails
                // does the command fall back to the interactive Login, and Login's return value is
                // passed on.
                if (sloginMgr.TryLogin())
                {
                    ToolkitHelper.Logined();
                    return 1;
                }

                return Login(_strParam);
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(ex);
                return -1;
            }
        }

        public static int SendDrs(string _strParam)
        {
            // Declared outside the try so the finally block can close the wait window on every
            // exit once it has been created.
            WaitHelper wh = null;
            try
            {
                FormViewPDM fp = new FormViewPDM(2);
                if (fp.ShowDialog() != DialogResult.OK)
                {
                    return 0;
                }

                BritezaGraphNode objDocOver3D = fp.JnodeSelect3DDoc;
                if (objDocOver3D == null || objDocOver3D.entity == null)
                {
                    BritezaFormMessage.Show("未选择对象！", emMessageType.emMsgInfo);
                    return 0;
                }

                if (objDocOver3D.GetParentObjLink() == null)
                {
                    BritezaFormMessage.Show("数据异常，未包含文档的父对象！", emMessageType.emMsgInfo);
                    return 0;
                }

                // The download graph for the selected document supplies the server-side drawing
                // nodes that the local files are matched against below.
                BritezaGraphNode graph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(objDocOver3D.entity.id);
               
                // Drawing nodes are picked by a .drw suffix in any case, then grouped by name
                // ignoring case, keeping the first node of each group. For example, nodes a.drw
                // and A.drw become one key, and a lookup with A.DRW still finds it.
                var dictObjDrw = graph.GetAllNodes()
                                      .Where(o => o.entity.GetPropVal("name").EndsWith(".drw", StringComparison.CurrentCultureIgnoreCase))
                                      .GroupBy(o => o.entity.GetPropVal("name"), StringComparer.OrdinalIgnoreCase)
                                      .ToDictionary(k => k.Key, v => v.FirstOrDefault(), StringComparer.OrdinalIgnoreCase);

                if (dictObjDrw == null || dictObjDrw.Count == 0)
                {
                    BritezaFormMessage.Show("选择的模型下没有图纸文件，无法下发！", emMessageType.emMsgInfo);
                    return 0;
                }

                //下载文件
                wh = new WaitHelper();
                wh.ResetMsg("下载文件...");
                wh.AutoScroll(100, 100);
                // Files go under the app's cache view path, in Send plus a folder named from the
                // entity's key string. The directory of the path that Download returns is where
                // the drawings are looked for.
                string strCacheUploadPath = Path.Combine(SinglePathMgr.GetInstance().GetCacheViewPath_App(), "Send", objDocOver3D.entity.GetKeyString2());

                PdmDocumentRevRef docRevRef= new PdmDocumentRevRef(objDocOver3D.entity);
                var strLocalPath = Path.GetDirectoryName(docRevRef.Download(strCacheUploadPath,
                                                                         CreoToolkitDefinitation.DownloadCfg,
                                                                         wh));
                DirectoryInfo dirInfo = new DirectoryInfo(strLocalPath);

                FileInfo[] fileArray = dirInfo.GetFiles("*.drw");

                if (fileArray == null || fileArray.Length == 0)
                {
                    BritezaFormMessage.Show("选择的模型下没有图纸文件或者下载数据异常，无法下发！", emMessageType.emMsgInfo);
                    return 0;
                }

                // Progress is measured in local .drw files, not in matched nodes.
                int nDrwCount = fileArray.Length;
                wh.SetMax(nDrwCount);

                //生成结构树
                BritezaGraph gDrs = new BritezaGraph();
                // The document's parent becomes the root folder of the send graph. It is retyped
                // as PlmFolder with id 0, has creator and creation date removed, and is linked by
                // PlmFolderHierarchy.
                BritezaGraphNode gnParent = new BritezaGraphNode(objDocOver3D.GetParentObjLink());
                gnParent.entity.type = "PlmFolder";
                gnParent.entity.id = 0;
                gnParent.entity.DelProp("creator");
                gnParent.entity.DelProp("creationdate");

                gnParent.relation = new BritezaLink();
                gnParent.relation.lType = "PlmFolderHierarchy";
                gnParent.strategy = (int)emDo_MegerStrategy.Merge;
                gDrs.roots.Add(gnParent);

                int nFailCount = 0;
                int nCount = 0;
                String strFailList = "以下文件转化PDF失败，将会直接发放图纸原件！\r\n";

                wh.ResetMsg("转化PDF...");
                foreach (FileInfo fileOne in fileArray)
                {
                    nCount++;
                    string strFileName = Path.GetFileName(fileOne.FullName);
                    // A local file with no matching drawing node is skipped. nCount has already
                    // moved and the bar still steps, so the shown position counts every local
                    // drawing.
                    if (!dictObjDrw.ContainsKey(strFileName))
                    {
                        wh.StepIt();
                        continue;
                    }

                    BritezaGraphNode jObjDrw = new BritezaGraphNode(dictObjDrw[strFileName]);
                    wh.ResetMsg1(string.Format("{0}/{1} {2}", nCount, nDrwCount, strFileName));

                    //转化pdf
                    string strPdfPath;
                    // A failed conversion, an empty path or a missing output file all fall back to
                    // sending the original drawing. For example, with 3 drawings and the second
                    // failing, two PDFs and one .drw are sent, and the list shows one numbered
                    // entry.
                    if (!_ConvertPdf(jObjDrw, fileOne.FullName, out strPdfPath)
                        || string.IsNullOrEmpty(strPdfPath) || !File.Exists(strPdfPath))
                    {
                        nFailCount++;
                        strFailList += String.Format("{0}. {1}\r\n", nFailCount, fileOne.FullName);
                        strPdfPath = fileOne.FullName;
                    }

                    //修改Name和MD5
                    jObjDrw = _SetProps(jObjDrw);
                    jObjDrw.entity.SetPropVal("Name", Path.GetFileName(strPdfPath));
                    jObjDrw.entity.SetPropVal("MD5", CommonFunction.GetMD5HashFromFile(strPdfPath));
                    jObjDrw.entity.SetPropVal("fullpath", strPdfPath);
                    jObjDrw.entity.SetPropVal("*fullpath*", strPdfPath);

                    gnParent.AddChildNode(jObjDrw);

                    wh.StepIt();
                }

                // Conversion failures are reported but do not stop the send.
                if (nFailCount > 0)
                {
                    BritezaFormMessage.Show(strFailList, emMessageType.emMsgInfo);
                }

                // If every local file was skipped, the folder has no children, and the warning
                // thrown here ends the command with -1.
                if (gnParent.children.Count == 0)
                {
                    throw new ITMException(emErrorCodeLevel.emWarnCode, "不存在需要转化的图纸或者数据异常！");
                }

                wh.ResetMsg("下发至DRS");
                wh.AutoScroll(100, 100);
                DRSIntegrationHelper.SendToDRS_WithoutDownload(gDrs, null, wh);

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show( ex);
                return -1;
            }
            finally
            {
                // Closes the wait window after success, a cancel or an error, unless it has
                // already finished.
                if (wh != null && !wh.IsFinish)
                {
                    wh.Finish();
                }
            }
        }

        public static int TestCallCSharp(string _strParam)
        {
            try
            {
                // Signs a fixed local drawing with a single designer^text pair, the same
                // NAME^CONTENT form that _ConvertPdf builds, then converts it. Both results are
                // ignored; only an exception yields -1.
                ToolkitHelper.Signature(@"D:\0_PC_Lib\Desktop\示例模型\DVCEA00 - 副本 (2)\dvaaa00_3xx_022.drw.1", "designer^测试");

                string strPdfPath;
                ToolkitHelper.ConvertPDF(@"D:\0_PC_Lib\Desktop\示例模型\DVCEA00 - 副本 (2)\dvaaa00_3xx_022.drw.1", out strPdfPath);

                return 1;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(ex);
                return -1;
            }
        }

        #region 私有方法
        static bool _ConvertPdf(BritezaGraphNode _jnode,string _strDrwPath,out string _strPdfPath)
        {
            //获取图纸的签署信息
            var lsignObj = PdmWebESignatureMgr.DocumentSignatureRead(_jnode.entity.id, _jnode.entity.type);
            // Signatures are read by the drawing node's id and type. With none, the drawing is
            // converted unsigned.
            if (lsignObj == null || lsignObj.Count == 0)
            {
                return ToolkitHelper.ConvertPDF(_strDrwPath, out _strPdfPath);
            }

            string strSignInfos = "";
            // Each signature appends NAMELOCATION^SIGNCONTENT;TIMELOCATION^TIMECONTENT; in order.
            // For example, two signatures give N1^S1;T1^C1;N2^S2;T2^C2;.
            foreach(var itemSign in lsignObj)
            {
                string signOne = itemSign.GetPropVal("NAMELOCATION") + "^" + itemSign.GetPropVal("SIGNCONTENT")
                               + ";" + itemSign.GetPropVal("TIMELOCATION") + "^" + itemSign.GetPropVal("TIMECONTENT")
                               + ";";

                strSignInfos += signOne;
            }            

            // The signature is applied to the file that GetLastModelFile resolves from the drawing
            // path. If it resolves to nothing, signing is skipped and conversion still runs;
            // Signature's result is not checked.
            var modelName = CreoFileHelper.GetLastModelFile(_strDrwPath);
            if (!String.IsNullOrEmpty(modelName))
            {
                ToolkitHelper.Signature(modelName, strSignInfos);
            }

            return ToolkitHelper.ConvertPDF(_strDrwPath, out _strPdfPath);
        }

        static BritezaGraphNode _SetProps(BritezaGraphNode _jnode)
        {
            // Builds a node from the drawing node, retyped as SysDocumentRev with id 0 under a
            // PlmFolderDocument link, keeping the drawing's strategy. The revision data moves into
            // Pdm_ properties, and the original keys are removed at the end.
            BritezaGraphNode jnode = new BritezaGraphNode(_jnode);
            jnode.entity.id = 0;
            jnode.entity.type = "SysDocumentRev";


            jnode.relation = new BritezaLink();
            jnode.relation.lType = "PlmFolderDocument";
            jnode.strategy = _jnode.strategy;

            //填充文档版次附加属性
            jnode.entity.SetPropVal("Pdm_DocRev", _jnode.entity.GetPropVal("revno"));
            jnode.entity.SetPropVal("Pdm_DocItr", _jnode.entity.GetPropVal("itrno"));
            jnode.entity.SetPropVal("Pdm_Creator", _jnode.entity.GetPropVal("creator"));
            jnode.entity.SetPropVal("Pdm_Creationdate", _jnode.entity.GetPropVal("creationdate"));
            jnode.entity.SetPropVal("Pdm_LastModifier", _jnode.entity.GetPropVal("lastmodifier"));
            jnode.entity.SetPropVal("Pdm_LastModifydate", _jnode.entity.GetPropVal("lastmodifydate"));

            //分发的发放人直接取登录用户的用户名
            jnode.entity.SetPropVal("Pdm_Sender", BritezaBaseLoginInfo.m_strUser);


            jnode.entity.SetPropVal("PDM_DocClass", "Pdm3DDocumentRev");
            jnode.entity.SetPropVal("PDM_DocObjID", _jnode.entity.id.ToString());

            // The current iteration supplies the iteration id, and its SysFile supplies the file
            // id and stored MD5. PDM_DocRevID and PDM_DocObjID both carry the drawing's own id,
            // and the master id is left empty.
            BritezaGraphNode jDocCurItr = PdmWebDRDocument3DMgr.Document3DGetCurrentItr(_jnode.entity.id);
            BritezaGraphNode jSysFile = _GetSysFile(jDocCurItr.entity);
            jnode.entity.SetPropVal("PDM_FileMD5", jSysFile.entity.GetPropVal("md5"));
            jnode.entity.SetPropVal("PDM_DocMasterID", string.Empty);
            jnode.entity.SetPropVal("PDM_DocRevID", _jnode.entity.id.ToString());
            jnode.entity.SetPropVal("PDM_DocItrID", jDocCurItr.entity.id.ToString());
            jnode.entity.SetPropVal("PDM_FileID", jSysFile.entity.id.ToString());

            jnode.entity.DelProp("creator");
            jnode.entity.DelProp("creationdate");
            jnode.entity.DelProp("revno");
            jnode.entity.DelProp("itrno");
            jnode.entity.DelProp("lastmodifier");
            jnode.entity.DelProp("lastmodifydate");
            jnode.entity.DelProp("sourcerev");

            return jnode;
        }

        static BritezaGraphNode _GetSysFile(BritezaObject _objItr)
        {
            // Queries the objects linked to the iteration through Pdm3DDocumentItrFile and returns
            // the first SysFile node, or a new empty node when there is none.
            string strClass = "Pdm3DDocumentItrFile";
            WebQueryMgr queryMgr = new WebQueryMgr(null);

            List<string> lstLinkCsClasses = new List<string>();
            lstLinkCsClasses.Add(strClass);

            BritezaGraph graph = queryMgr.QueryObjectGraph(null, _objItr, lstLinkCsClasses, null, false);            
            var lsSysFile = graph.GetNodesByClass("SysFile");
            if (lsSysFile.Count == 0)
            {
                return new BritezaGraphNode();
            }

            return lsSysFile.First();
        }

        #endregion
    }
}
