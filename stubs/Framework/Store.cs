/*
 * Stand-in for the PDM server (which can't be had): how objects and links are read from and
 * written to the PDM database of stubs/pdm. A property whose name is a column of the class's
 * table is stored there, the others in its props column; properties named *…* are not stored.
 * Storing a new 3D document gives it what the server sets: life state, revision and iteration
 * numbers, creator, dates and its first iteration with the uploaded file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.Object;
using Newtonsoft.Json;
using Npgsql;

namespace Briteza.Base.WebServiceMgr
{
    public static class PdmStore
    {
        private static readonly string[] s_fixed = { "objid", "classtype", "props", "content", "a_objid", "a_classtype", "b_objid", "b_classtype" };

        private static readonly Dictionary<string, HashSet<string>> s_columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The named columns of the table, read once: the schema does not change while the program runs.</summary>
        private static HashSet<string> _Columns(string _strTable)
        {
            HashSet<string> columns;
            if (s_columns.TryGetValue(_strTable, out columns))
            {
                return columns;
            }
            return s_columns[_strTable] = new HashSet<string>(PdmDb.Query("select column_name from information_schema.columns where table_name = @p0", _strTable.ToLower())
                .Select(o => o.GetPropVal("column_name")).Where(o => !s_fixed.Contains(o)));
        }

        private static T _Fill<T>(T _obj, BritezaObject _row) where T : BritezaObject
        {
            foreach (var prop in _row.properties.Where(o => !s_fixed.Contains(o.Key)))
            {
                _obj.SetPropVal(prop.Key, prop.Value);
            }
            if (!string.IsNullOrEmpty(_row.GetPropVal("props")))
            {
                _obj.AppendProp(JsonConvert.DeserializeObject<Dictionary<string, string>>(_row.GetPropVal("props")), false);
            }
            return _obj;
        }

        /// <summary>The objects of a class whose rows meet the condition, read with one query.</summary>
        public static IList<BritezaObject> Select(string _strType, string _strWhere, params object[] _params)
        {
            return PdmDb.Query("select * from " + PdmDb.TableOf(_strType) + " where " + _strWhere + " order by objid", _params)
                .Select(row => _Fill(new BritezaObject(row.GetLongPropVal("objid"), row.GetPropVal("classtype") == "" ? _strType : row.GetPropVal("classtype")), row))
                .ToList();
        }

        public static BritezaObject Load(string _strType, long _id)
        {
            return Select(_strType, "objid = @p0", _id).FirstOrDefault();
        }

        /// <summary>The objects of a class that match the column's value.</summary>
        public static IList<BritezaObject> Find(string _strType, string _strColumn, object _value)
        {
            return Select(_strType, _strColumn + " = @p0", _value);
        }

        /// <summary>The time as the server stand-in writes it into creation and modification dates.</summary>
        public static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>The links of that type from the object (to it when reversed), each with the object at its other end.</summary>
        public static IList<BritezaGraphNode> Related(BritezaObject _jobj, string _strLinkType, bool _bReverse)
        {
            string strFrom = _bReverse ? "b" : "a", strTo = _bReverse ? "a" : "b";
            return PdmDb.Query("select * from " + PdmDb.TableOf(_strLinkType) + " where " + strFrom + "_objid = @p0 and lower("
                    + strFrom + "_classtype) = lower(@p1) order by objid", _jobj.id, _jobj.type)
                .Select(row => new BritezaGraphNode
                {
                    entity = Load(row.GetPropVal(strTo + "_classtype"), row.GetLongPropVal(strTo + "_objid")),
                    relation = _Fill(new BritezaLink { id = row.GetLongPropVal("objid"), type = _strLinkType, lType = _strLinkType }, row),
                })
                .Where(o => o.entity != null)
                .ToList();
        }

        private static long _Write(string _strTable, BritezaObject _obj, long _id, IDictionary<string, object> _fixedValues)
        {
            HashSet<string> columns = _Columns(_strTable);
            var values = new Dictionary<string, object>(_fixedValues);
            var props = new Dictionary<string, string>();
            foreach (var prop in _obj.properties.Where(o => !o.Key.StartsWith("*") && !s_fixed.Contains(o.Key.ToLower())))
            {
                if (columns.Contains(prop.Key.ToLower()))
                {
                    values[prop.Key.ToLower()] = prop.Value ?? "";
                }
                else
                {
                    props[prop.Key] = prop.Value;
                }
            }
            var names = values.Keys.ToList();
            using (var conn = PdmDb.Open())
            using (var cmd = new NpgsqlCommand { Connection = conn })
            {
                for (int i = 0; i < names.Count; i++)
                {
                    cmd.Parameters.AddWithValue("v" + i, values[names[i]]);
                }
                cmd.Parameters.AddWithValue("props", NpgsqlTypes.NpgsqlDbType.Jsonb, JsonConvert.SerializeObject(props));
                if (_id == 0)
                {
                    cmd.CommandText = "insert into " + _strTable + " (" + string.Concat(names.Select(o => o + ", ")) + "props) values ("
                        + string.Concat(names.Select((o, i) => "@v" + i + ", ")) + "@props) returning objid";
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
                cmd.Parameters.AddWithValue("id", _id);
                cmd.CommandText = "update " + _strTable + " set " + string.Concat(names.Select((o, i) => o + " = @v" + i + ", ")) + "props = props || @props where objid = @id";
                cmd.ExecuteNonQuery();
                return _id;
            }
        }

        /// <summary>Stores the object: a new one (id 0) gets its id, a known one is updated.</summary>
        public static void Save(BritezaObject _obj)
        {
            bool bNewDoc = _obj.id == 0 && _obj.type.Equals("Pdm3DDocumentRev", StringComparison.OrdinalIgnoreCase);
            if (bNewDoc)
            {
                string strNow = Now();
                _obj.SetPropVal("lifestate", "0");
                _obj.SetPropVal("revno", "1");
                _obj.SetPropVal("itrno", "1");
                _obj.SetPropVal("creator", BritezaBaseLoginInfo.m_strUser);
                _obj.SetPropVal("creationdate", strNow);
                _obj.SetPropVal("lastmodifier", BritezaBaseLoginInfo.m_strUser);
                _obj.SetPropVal("lastmodifydate", strNow);
            }
            _obj.id = _Write(PdmDb.TableOf(_obj.type), _obj, _obj.id, new Dictionary<string, object> { { "classtype", _obj.type } });
            if (bNewDoc)
            {
                AddIteration(_obj);
            }
        }

        /// <summary>A new iteration of the document with the file that the upload stored (*fileid*).</summary>
        public static BritezaObject AddIteration(BritezaObject _doc)
        {
            var itr = new BritezaObject(0, "Pdm3DDocumentItr");
            itr.SetPropVal("name", _doc.GetPropVal("name"));
            itr.SetPropVal("itrno", _doc.GetPropVal("itrno"));
            itr.SetPropVal("revno", _doc.GetPropVal("revno"));
            itr.SetPropVal("creator", BritezaBaseLoginInfo.m_strUser);
            itr.SetPropVal("creationdate", Now());
            Save(itr);
            SaveLink("Pdm3DDocumentRevItr", _doc, itr, new BritezaLink());
            if (_doc.GetLongPropVal("*fileid*") > 0)
            {
                SaveLink("Pdm3DDocumentItrFile", itr, new BritezaObject(_doc.GetLongPropVal("*fileid*"), "SysFile"), new BritezaLink());
            }
            return itr;
        }

        /// <summary>Stores the link from a to b, updating the one of that type that is already there.</summary>
        public static void SaveLink(string _strLinkType, BritezaObject _a, BritezaObject _b, BritezaLink _link)
        {
            string strTable = PdmDb.TableOf(_strLinkType);
            long id = PdmDb.Query("select objid from " + strTable + " where a_objid = @p0 and a_classtype = @p1 and b_objid = @p2 and b_classtype = @p3",
                _a.id, _a.type, _b.id, _b.type).Select(o => o.GetLongPropVal("objid")).FirstOrDefault();
            _link.id = _Write(strTable, _link, id, new Dictionary<string, object>
            {
                { "a_objid", _a.id }, { "a_classtype", _a.type }, { "b_objid", _b.id }, { "b_classtype", _b.type },
            });
            if (_strLinkType == "PdmFolder3DDocument")
            {
                var inFolder = new BritezaLink();
                inFolder.SetPropVal("reference", "0");
                SaveLink("Pdm3DDocumentInFolder", _b, _a, inFolder);
            }
        }

        public static void DeleteLinks(string _strLinkType, string _strWhere, params object[] _params)
        {
            PdmDb.Scalar("delete from " + PdmDb.TableOf(_strLinkType) + " where " + _strWhere, _params);
        }
    }
}
