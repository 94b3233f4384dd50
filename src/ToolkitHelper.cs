/*
 * Wraps the native Creo30Addin.dll. Every import uses the Cdecl convention and passes strings as
 * BSTRs, which are length-prefixed UTF-16 strings. Some exports are called directly. Others go
 * through managed wrappers that parse JSON replies into BritezaGraph, resolve a file path before
 * opening it, or choose between two native signature entry points from a server setting.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Integration.Assistant;
using Briteza.Pdm.DataHandler;
using Briteza.Pdm.WebServiceMgr;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Briteza.Pdm.Addin.Creo
{
    public class ToolkitHelper
    {
        /// <summary>
        /// The loader resolves this file on the first call to any import below; if the file cannot
        /// be found, that call throws DllNotFoundException.
        /// </summary>
        const string ToolKitDll = "Creo30Addin.dll";

        #region UI对dll的互调

        /// <summary>
        /// 保存当前模型
        /// </summary>
        /// <returns></returns>
        [DllImport(ToolKitDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SaveFile(
             [MarshalAs(UnmanagedType.BStr)] out string _strNewPath);

        /// <summary>
        /// 获取当前模型树
        /// </summary>
        /// <returns></returns>
        [DllImport(ToolKitDll, EntryPoint = "GetCurModelStructure", CallingConvention = CallingConvention.Cdecl)]
        public static extern void _GetCurModelStructure([MarshalAs(UnmanagedType.BStr)]out string _strStructure);

        public static BritezaGraph GetCurModelStructure()
        {
            string strJson;
            _GetCurModelStructure(out strJson);
            // An empty reply is a system-level error. JSON that parses to null, or to anything
            // other than exactly one root, is a warning. On success the whole graph is returned.
            if (string.IsNullOrEmpty(strJson))
            {
                throw new ITMException(emErrorCodeLevel.emSysErrCode, "读取文件结构数据异常！");
            }

            BritezaGraph graph = JsonConvert.DeserializeObject<BritezaGraph>(strJson);
            if (graph == null || graph.roots.Count != 1)
            {
                throw new ITMException(emErrorCodeLevel.emWarnCode, "读取返回的结构数据异常！");
            }

            return graph;
        }

        [DllImport(ToolKitDll, EntryPoint = "GetCurModelProps", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _GetCurModelProps([MarshalAs(UnmanagedType.BStr)]string _strPath, 
                                                     [MarshalAs(UnmanagedType.BStr)]out string _strProps);

        /// <summary>
        /// Makes the same checks as GetCurModelStructure for the given path, but returns only the
        /// single root node.
        /// </summary>
        public static BritezaGraphNode GetCurModelProps(string _strPath)
        {
            string strJson;
            _GetCurModelProps(_strPath, out strJson);
            if (string.IsNullOrEmpty(strJson))
            {
                throw new ITMException(emErrorCodeLevel.emSysErrCode, "读取文件[" + _strPath + "]数据异常！");
            }

            BritezaGraph graph = JsonConvert.DeserializeObject<BritezaGraph>(strJson);
            if (graph == null || graph.roots.Count != 1)
            {
                throw new ITMException(emErrorCodeLevel.emWarnCode, "读取文件[" + _strPath + "]数据异常！");
            }

            return graph.roots[0];
        }
    
        /// <summary>
        /// 标记为登录成功
        /// </summary>
        [DllImport(ToolKitDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Logined();

        /// <summary>
        /// 标记为登录退出
        /// </summary>
        [DllImport(ToolKitDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Logouted();

        [DllImport(ToolKitDll, EntryPoint = "OpenModel", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _OpenModel([MarshalAs(UnmanagedType.BStr)] string _sourceStr);

        public static void OpenModel(string _strPath)
        {
            // The path is passed through CreoFileHelper.GetLastFile before the native open call.
            _OpenModel(CreoFileHelper.GetLastFile(_strPath));
        }

        /// <summary>
        /// 获取模型当前路径
        /// </summary>
        /// <param name="_strCreoModelPath"></param>
        /// <returns></returns>
        [DllImport(ToolKitDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetModelPath([MarshalAs(UnmanagedType.BStr)] out string _strCreoModelPath);

        #endregion

        #region dll对UI的互调

        /// <summary>
        /// 测试辅助函数
        /// </summary>
        /// <param name="_strInput">输入</param>
        /// <param name="_strReturn">返回</param>
        /// <returns></returns>
        [DllImport(ToolKitDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PostTest([MarshalAs(UnmanagedType.BStr)] string _strInput, [MarshalAs(UnmanagedType.BStr)] out string _strReturn);


        /// <summary>
        /// 转化为PDF
        /// </summary>
        /// <param name="_strInput"></param>
        /// <param name="_strReturn"></param>
        /// <returns></returns>
        [DllImport(ToolKitDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ConvertPDF([MarshalAs(UnmanagedType.BStr)] string _strInput, [MarshalAs(UnmanagedType.BStr)] out string _strReturn);

        /// <summary>
        /// 标注签署信息
        /// </summary>
        /// <param name="_strDrwPath"></param>
        /// <param name="_strSignInfo"></param>
        /// <returns></returns>
        [DllImport(ToolKitDll, EntryPoint = "Signature", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool _Signature([MarshalAs(UnmanagedType.BStr)] string _strDrwPath, [MarshalAs(UnmanagedType.BStr)] string _strSignInfo);
        
        /// <summary>
        /// An alternate native export with the same parameters, reached only through Signature.
        /// </summary>
        [DllImport(ToolKitDll, EntryPoint = "Signature_Old", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool _Signature_Old([MarshalAs(UnmanagedType.BStr)] string _strDrwPath, [MarshalAs(UnmanagedType.BStr)] string _strSignInfo);

        public static bool Signature(string _strDrwPath, string _strSignInfo)
        {
            // Reads a server setting on every call. The key is the app's inner name joined by
            // Path.Combine with CreoSignature_Old. Only the value true, in any case, selects the
            // old entry point; a missing or other value uses Signature. The native boolean is
            // returned unchanged.
            string strConfigName = Path.Combine(BritezaBaseAppInfo.m_strAppInnerName, "CreoSignature_Old");
            WebCommonMgr webCommon = new WebCommonMgr(null);
            string strConfigVal = webCommon.ConfigGet(strConfigName);
            if (!string.IsNullOrEmpty(strConfigVal) &&
                strConfigVal.Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                return _Signature_Old(_strDrwPath, _strSignInfo);
            }
            return _Signature(_strDrwPath, _strSignInfo);
        }
 
        #endregion
    }
}
