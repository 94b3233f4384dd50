/*
 * Saves and replays a login for the add-in. The constructor registers the application with a
 * version string built from the executable's last write time. Save writes the current user,
 * protected password, server address and folder as JSON to a file in the common config folder.
 * Read loads that file back, TryLogin logs in with it and then checks the add-in's function right,
 * and ClearCache deletes the file.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Briteza.Base.Global;
using Briteza.Base.Configuration;
using System.IO;
using Newtonsoft.Json;
using Briteza.Base.FunctionAssistant;
using Briteza.Base.CommonDataInfo;
using System.Windows.Forms;
using Briteza.Base.DataHandler;

namespace Briteza.Pdm.Addin.Creo
{
    class SimpleLoginMgr
    {
        private const string m_strCfgPath = "CreoTempLoginCfg.jrjcfg";

        public SimpleLoginMgr()
        {
            bool bDebug = false;
            // The version is a fixed prefix plus a timestamp of the executable's last write time,
            // so each rebuilt executable reports a different version.
            string strVersion = string.Format("{0}.{1}", "V3.2.0", TimeHelper.GetTimeStamp(File.GetLastWriteTime(Application.ExecutablePath)));
            BritezaBaseAppInfo.InitApp(emItmAppType.CreoTookAddIn, strVersion, "2020-12-11", bDebug);
        }

        public void Save()
        {
            SimpleLoginCfg cfg = new SimpleLoginCfg
            {
                User = BritezaBaseLoginInfo.m_objLoginUser.GetPropVal(BritezaBaseLoginInfo.m_bStaffno ? "STAFFNO" : "name"),
                Pwd = _ProtectPwd(BritezaBaseLoginInfo.m_strPassWord),
                Property = BritezaBaseLoginInfo.m_bStaffno ? "staffno" : "name",
                IP = BritezaBaseLoginInfo.m_strServiceIP,
                Server = BritezaBaseLoginInfo.m_strServiceFolder,
                AutoLogin = true

            };

            string strContent = JsonConvert.SerializeObject(cfg);
            string strFilePath = this._GetPathFile();
            // Any earlier saved login is overwritten.
            File.WriteAllText(strFilePath, strContent);
        }

        private string _GetPathFile()
        {
            string strFilePath = SinglePathMgr.GetInstance().GetPath_CommCfg();
            string strPathFile = Path.Combine(strFilePath, m_strCfgPath);
            return strPathFile;
        }

        private static string _ProtectPwd(string _strPwd)
        {
            byte[] data = Encoding.UTF8.GetBytes(_strPwd);
            // The password is encrypted with Windows DPAPI for the current user, so only the same
            // Windows account can decrypt it; the bytes are Base64-encoded to fit in JSON.
            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        private static string _UnprotectPwd(string _strPwd)
        {
            try
            {
                // Reverses _ProtectPwd; when decryption fails, or the value is not valid Base64,
                // the stored value is passed to Base64.DecodeBase64 instead.
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(_strPwd), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (CryptographicException)
            {
                // 兼容旧版本保存的配置
                return Base64.DecodeBase64(_strPwd);
            }
            catch (FormatException)
            {
                return Base64.DecodeBase64(_strPwd);
            }
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        public bool TryLogin()
        {
            // A missing file gives a default config with null fields, which fails IsUsable, so the
            // method returns false without trying to log in.
            SimpleLoginCfg cfg = this.Read();
            if (!cfg.IsUsable())
            {
                return false;
            }

            LoginMgr loginMgr = new LoginMgr();
            loginMgr.Login(cfg.User, cfg.Property, _UnprotectPwd(cfg.Pwd), cfg.IP, cfg.Server);

            // A login alone is not enough; the result is whether the logged-in user has the right
            // to use this application.
            return CheckRightHelper.CheckFunction(BritezaBaseAppInfo.m_strAppInnerName);
        }

        public SimpleLoginCfg Read()
        {
            string strFilePath = this._GetPathFile();
            if (!File.Exists(strFilePath))
            {
                return new SimpleLoginCfg();
            }

            string strContent = File.ReadAllText(strFilePath);
            // Fields absent from the JSON stay null, which makes IsUsable false.
            SimpleLoginCfg cfg = JsonConvert.DeserializeObject<SimpleLoginCfg>(strContent);
            return cfg;
        }

        public void ClearCache()
        {
            string strFilePath = this._GetPathFile();
            if (File.Exists(strFilePath))
            {
                File.Delete(strFilePath);
            }
        }
    }

    /// <summary>
    /// Plain value type serialized as the JSON content of the login file; its default instance has
    /// all strings null.
    /// </summary>
    struct SimpleLoginCfg
    {
        public string User;
        public string Pwd;
        public string Property;
        public string IP;
        public string Server;
        public bool AutoLogin;
        public bool IsUsable() 
        {
            // All five strings must be non-empty; AutoLogin plays no part in this check.
            if (string.IsNullOrEmpty(this.User) || string.IsNullOrEmpty(this.Pwd) || 
                string.IsNullOrEmpty(this.Property) || string.IsNullOrEmpty(this.IP) || 
                string.IsNullOrEmpty(this.Server))
            {
                return false;
            }

            return true;
        }
    }
}
