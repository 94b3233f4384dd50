/*
 * Stand-in for the PDM server's calls (the server can't be had): the framework's web managers
 * talk straight to the PDM database, a PostgreSQL database on loopback whose schema and seed
 * rows are in stubs/pdm. Its address (host[:port]) and database are the server address and
 * server folder typed at login. Sign-in and rights are plain stand-ins over the person's row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.Configuration;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Npgsql;

namespace Briteza.Base.WebServiceMgr
{
    /// <summary>The connection to the PDM database and the table rule: Pdm3DDocumentRev is stored in Pdm_3DDocumentRev.</summary>
    public static class PdmDb
    {
        public static NpgsqlConnection Open()
        {
            string[] hostPort = (BritezaBaseLoginInfo.m_strServiceIP ?? "").Split(':');
            if (string.IsNullOrEmpty(hostPort[0]))
            {
                throw new ITMException(emErrorCodeLevel.emErrCode, "未登录PDM服务器！");
            }
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = hostPort[0],
                Port = hostPort.Length > 1 ? int.Parse(hostPort[1]) : 5432,
                Database = BritezaBaseLoginInfo.m_strServiceFolder,
                Username = "postgres",
            };
            var conn = new NpgsqlConnection(builder.ConnectionString);
            conn.Open();
            return conn;
        }

        public static string TableOf(string _strType)
        {
            return Regex.Replace(_strType, "^([A-Z][a-z]+)", "$1_");
        }

        private static NpgsqlCommand _Command(NpgsqlConnection _conn, string _strSql, object[] _params)
        {
            var cmd = new NpgsqlCommand(_strSql, _conn);
            for (int i = 0; i < _params.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, _params[i] ?? DBNull.Value);
            }
            return cmd;
        }

        public static object Scalar(string _strSql, params object[] _params)
        {
            using (var conn = Open())
            using (var cmd = _Command(conn, _strSql, _params))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs the SQL with its parameters (@p0, @p1, …); one object a row, column names as properties.</summary>
        public static IList<BritezaObject> Query(string _strSql, params object[] _params)
        {
            var lst = new List<BritezaObject>();
            using (var conn = Open())
            using (var cmd = _Command(conn, _strSql, _params))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var obj = new BritezaObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            obj.SetPropVal(reader.GetName(i), reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i)));
                        }
                        lst.Add(obj);
                    }
                }
            }
            return lst;
        }
    }

    public class WebExecuteSqlMgr
    {
        public WebExecuteSqlMgr() { }

        public WebExecuteSqlMgr(object _ctx) { }

        public IList<BritezaObject> ExecuteSql(string _strAppName, string _strSql)
        {
            return PdmDb.Query(_strSql);
        }
    }

    public class WebCommonMgr
    {
        public WebCommonMgr(object _ctx) { }

        /// <summary>A setting of the server, "" when absent.</summary>
        public string ConfigGet(string _strName)
        {
            return PdmDb.Query("select value from Sys_Config where name = @p0", _strName).Select(o => o.GetPropVal("value")).FirstOrDefault() ?? "";
        }
    }
}

namespace Briteza.Base.FunctionAssistant
{
    using Briteza.Base.WebServiceMgr;

    /// <summary>Sign-in stand-in: the person's row in the PDM database.</summary>
    public class LoginMgr
    {
        public void Login(string _strUser, string _strProperty, string _strPwd, string _strIP, string _strServer)
        {
            BritezaBaseLoginInfo.m_strServiceIP = _strIP;
            BritezaBaseLoginInfo.m_strServiceFolder = _strServer;
            bool bStaffno = "staffno".Equals(_strProperty, StringComparison.OrdinalIgnoreCase);
            BritezaObject person = PdmDb.Query("select objid, name, staffno, password from Sys_Person where "
                + (bStaffno ? "staffno" : "name") + " = @p0", _strUser).FirstOrDefault();
            if (person == null || person.GetPropVal("password") != _strPwd)
            {
                throw new ITMException(emErrorCodeLevel.emErrCode, "用户名或密码错误！");
            }
            var user = new BritezaObject(person.GetLongPropVal("objid"), "SysPerson");
            user.SetPropVal("name", person.GetPropVal("name"));
            user.SetPropVal("STAFFNO", person.GetPropVal("staffno"));
            BritezaBaseLoginInfo.m_objLoginUser = user;
            BritezaBaseLoginInfo.m_strUser = user.GetPropVal("name");
            BritezaBaseLoginInfo.m_strPassWord = _strPwd;
            BritezaBaseLoginInfo.m_bStaffno = bStaffno;
        }

        public void Logout()
        {
            BritezaBaseLoginInfo.m_objLoginUser = new BritezaObject();
            BritezaBaseLoginInfo.m_strUser = "";
            BritezaBaseLoginInfo.m_strPassWord = "";
        }
    }

    /// <summary>Rights stand-in: a right is granted when the logged-in person's row lists it.</summary>
    public static class CheckRightHelper
    {
        public static bool HasRight(string _strRight)
        {
            string strRights = PdmDb.Query("select rights from Sys_Person where objid = @p0", BritezaBaseLoginInfo.m_objLoginUser.id)
                .Select(o => o.GetPropVal("rights")).FirstOrDefault() ?? "";
            return strRights.Split(';').Contains(_strRight, StringComparer.OrdinalIgnoreCase);
        }

        public static bool CheckFunction(string _strAppName) { return HasRight(_strAppName); }
    }
}

namespace Briteza.Base.Configuration
{
    public class MetaClass
    {
        public string tableName;
    }

    public class MetaDictionary
    {
        private static readonly MetaDictionary s_instance = new MetaDictionary();

        public static MetaDictionary GetInstance() { return s_instance; }

        public void GetMetaClass(string _strClass, out MetaClass _metaClass)
        {
            _metaClass = new MetaClass { tableName = Briteza.Base.WebServiceMgr.PdmDb.TableOf(_strClass) };
        }
    }
}

namespace Briteza.Pdm.Configuration
{
    using Briteza.Base.WebServiceMgr;

    public static class SysSystemParameterHelper
    {
        public static string GetAppStringParameter(string _strApp, string _strName)
        {
            return PdmDb.Query("select value from Sys_Parameter where app = @p0 and name = @p1", _strApp, _strName)
                .Select(o => o.GetPropVal("value")).FirstOrDefault() ?? "";
        }

        public static int GetAppIntParameter(string _strApp, string _strName)
        {
            int n;
            return int.TryParse(GetAppStringParameter(_strApp, _strName), out n) ? n : 0;
        }
    }

    public class SingleProductTreeCfg
    {
        public static readonly SingleProductTreeCfg Instance = new SingleProductTreeCfg();

        /// <summary>How many levels the PDM browser's tree fills at the start.</summary>
        public int GetInitLevel()
        {
            return Math.Max(1, SysSystemParameterHelper.GetAppIntParameter("PDM", "ProductTree_InitLevel"));
        }
    }
}

namespace Briteza.Base.WebServiceMgr
{
    public class WebQueryMgr
    {
        public WebQueryMgr() { }

        public WebQueryMgr(object _ctx) { }

        private static BritezaGraphNode _Tree(BritezaObject _jobj, IList<string> _lstRelTypes, bool _bRecursive, bool _bReverse, HashSet<string> _hsPath)
        {
            var node = new BritezaGraphNode { entity = PdmStore.Load(_jobj.type, _jobj.id) ?? new BritezaObject(_jobj) };
            foreach (var child in _lstRelTypes.SelectMany(o => PdmStore.Related(node.entity, o, _bReverse)))
            {
                node.AddChildNode(child);
                if (_bRecursive && _hsPath.Add(child.entity.GetKeyString()))
                {
                    child.children.AddRange(_Tree(child.entity, _lstRelTypes, true, _bReverse, _hsPath).children);
                    child.RecurseSetParent();
                    _hsPath.Remove(child.entity.GetKeyString());
                }
            }
            return node;
        }

        /// <summary>Root: the object; children: what it links to through those types, all levels down when recursive.</summary>
        public BritezaGraph QueryObjectGraph(object _ctx, BritezaObject _jobj, IList<string> _lstRelTypes, object _filter, bool _bRecursive)
        {
            return QueryObjectsGraph(_ctx, new List<BritezaObject> { _jobj }, _lstRelTypes, _filter, _bRecursive);
        }

        /// <summary>Root: the object; children: what links to it through those types.</summary>
        public BritezaGraph ReverseQueryObjectGraph(object _ctx, BritezaObject _jobj, IList<string> _lstRelTypes, object _filter, bool _bRecursive)
        {
            var graph = new BritezaGraph();
            graph.roots.Add(_Tree(_jobj, _lstRelTypes, _bRecursive, true, new HashSet<string> { _jobj.GetKeyString() }));
            return graph;
        }

        public BritezaGraph QueryObjectsGraph(object _ctx, IList<BritezaObject> _lstObj, IList<string> _lstRelTypes, object _filter, bool _bRecursive)
        {
            var graph = new BritezaGraph();
            graph.roots.AddRange(_lstObj.Select(o => _Tree(o, _lstRelTypes, _bRecursive, false, new HashSet<string> { o.GetKeyString() })));
            return graph;
        }

        public IList<BritezaGraphNode> QueryRelatedGraphNode(object _ctx, BritezaObject _jobj, string _strRelType, object _filter = null, object _sort = null, bool _bReverse = false)
        {
            return PdmStore.Related(_jobj, _strRelType, _bReverse);
        }

        public IList<BritezaObject> MultiLoad(IList<BritezaObject> _lstObj)
        {
            return _lstObj.Select(o => PdmStore.Load(o.type, o.id)).Where(o => o != null).ToList();
        }
    }

    public class WebPersistenceMgr
    {
        public WebPersistenceMgr() { }

        public WebPersistenceMgr(object _ctx) { }

        /// <summary>Stores the graph: new objects get ids, known ones are updated, each child's relation becomes a link from its parent.</summary>
        public BritezaGraph BatchDo(object _ctx, BritezaGraph _jgraph, bool _bTransaction)
        {
            foreach (var root in _jgraph.roots)
            {
                _Save(root);
            }
            return _jgraph;
        }

        private static void _Save(BritezaGraphNode _jnode)
        {
            PdmStore.Save(_jnode.entity);
            foreach (var child in _jnode.children)
            {
                _Save(child);
                if (child.relation != null && !string.IsNullOrEmpty(child.relation.lType))
                {
                    PdmStore.SaveLink(child.relation.lType, _jnode.entity, child.entity, child.relation);
                }
            }
        }
    }
}
