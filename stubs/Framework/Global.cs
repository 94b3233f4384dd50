/*
 * Stand-in for the maker's client framework (which can't be had): errors, app and login state,
 * and the small helpers for time, paths, files and reflection that the add-in calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Briteza.Base.Object;

namespace Briteza.Base.Global
{
    public enum emErrorCodeLevel
    {
        emErrCode, emWarnCode, emSysErrCode, Error_Succeed, MessageError, Error_Prompt, Wargning, Null, Fatal,
        NotSpecial, ConfirmError, GeneralError, Error
    }

    public class ITMException : Exception
    {
        public ITMException(emErrorCodeLevel _level, string _strMsg) : base(_strMsg) { }
    }
}

namespace Briteza.Base.CommonDataInfo
{
    public enum emItmAppType { emApp_C_S, CreoTookAddIn }

    public static class BritezaBaseAppInfo
    {
        public static string m_strAppInnerName = "";

        public static void InitApp(emItmAppType _type, string _strVersion, string _strDate, bool _bDebug)
        {
            m_strAppInnerName = _type.ToString();
        }
    }

    public static class BritezaBaseLoginInfo
    {
        public static BritezaObject m_objLoginUser = new BritezaObject();
        public static string m_strUser = "";
        public static string m_strPassWord = "";
        public static bool m_bStaffno;
        public static string m_strServiceIP = "";
        public static string m_strServiceFolder = "";
    }
}

namespace Briteza.Base.Configuration
{
    public class SinglePathMgr
    {
        private static readonly SinglePathMgr s_instance = new SinglePathMgr();

        public static SinglePathMgr GetInstance() { return s_instance; }

        private static string _Dir(string _strName)
        {
            string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Briteza", _strName);
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        public string GetPath_CommCfg() { return _Dir("CommCfg"); }

        public string GetCacheViewPath_App() { return _Dir("CacheView"); }
    }
}

namespace Briteza.Base.DataHandler
{
    public enum emBritezaFileType { Unknown, CreoNX零件, CreoNX装配, CreoNX图纸 }

    public static class TimeHelper
    {
        public static long GetTimeStamp(DateTime _time)
        {
            return (long)(_time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }

    public static class Base64
    {
        public static string DecodeBase64(string _str)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(_str));
        }
    }

    public static class CommonFunction
    {
        public static string GetMD5HashFromFile(string _strPath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(_strPath))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        public static bool ConvertToBool(object _val)
        {
            string str = Convert.ToString(_val);
            return str == "1" || str.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class FileHelper
    {
        private static readonly Regex s_version = new Regex(@"\.\d+$");

        /// <summary>The file name without its folder and without the CAD version suffix.</summary>
        public static string GetFileRealName(string _strPath)
        {
            return s_version.Replace(Path.GetFileName(_strPath ?? ""), "");
        }

        public static emBritezaFileType GetFileType(string _strPath)
        {
            switch (Path.GetExtension(GetFileRealName(_strPath)).ToLower())
            {
                case ".prt": return emBritezaFileType.CreoNX零件;
                case ".asm": return emBritezaFileType.CreoNX装配;
                case ".drw": return emBritezaFileType.CreoNX图纸;
                default: return emBritezaFileType.Unknown;
            }
        }

        public static string GetFileType_3D(string _strPath)
        {
            return Path.GetExtension(GetFileRealName(_strPath)).TrimStart('.').ToUpper();
        }
    }

    /// <summary>How a stored node meets what the server holds: Merge links to a stored document of the same name.</summary>
    public enum emDo_MegerStrategy { Create = 1, Merge = 17 }
}

namespace Briteza.Pdm.DataHandler
{
    public static class CreoFileHelper
    {
        /// <summary>The highest-numbered version name.N of that file in its folder; the path unchanged when none exists.</summary>
        public static string GetLastFile(string _strPath)
        {
            string strLast = GetLastModelFile(_strPath);
            return string.IsNullOrEmpty(strLast) ? _strPath : strLast;
        }

        /// <summary>The highest-numbered version name.N of that file in its folder, "" when none exists.</summary>
        public static string GetLastModelFile(string _strPath)
        {
            if (string.IsNullOrEmpty(_strPath))
            {
                return "";
            }
            string strDir = Path.GetDirectoryName(Path.GetFullPath(_strPath));
            string strName = Base.DataHandler.FileHelper.GetFileRealName(_strPath);
            if (!Directory.Exists(strDir))
            {
                return "";
            }
            var versions = Directory.GetFiles(strDir)
                .Where(o => Base.DataHandler.FileHelper.GetFileRealName(o).Equals(strName, StringComparison.OrdinalIgnoreCase))
                .Select(o => new { path = o, n = _Version(o) })
                .OrderByDescending(o => o.n)
                .ToList();
            return versions.Count == 0 ? "" : versions[0].path;
        }

        private static int _Version(string _strPath)
        {
            Match m = Regex.Match(_strPath, @"\.(\d+)$");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }
    }

    public static class PdmFileHelper
    {
        public static bool Is3DDrawing(string _strName)
        {
            return Base.DataHandler.FileHelper.GetFileType(_strName) == Base.DataHandler.emBritezaFileType.CreoNX图纸;
        }
    }
}

namespace Briteza.Base.WebInvoker.SecDev
{
    public static class ReflectHelper
    {
        /// <summary>Creates the class of that assembly, found beside the running assemblies, with these arguments.</summary>
        public static object CreateCoClass(string _strAssembly, string _strClass, object[] _args)
        {
            Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(o => o.GetName().Name == _strAssembly)
                ?? Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(ReflectHelper).Assembly.Location), _strAssembly + ".dll"));
            return Activator.CreateInstance(asm.GetType(_strClass, true), _args);
        }
    }
}
