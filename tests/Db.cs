using System.Collections.Generic;
using System.Linq;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;

namespace Addin.Tests
{
    /// <summary>Reads the PDM server stand-in's database as the tests check it.</summary>
    static class Db
    {
        public static IList<BritezaObject> Rows(string sql, params object[] args)
        {
            return PdmDb.Query(sql, args);
        }

        public static void Exec(string sql, params object[] args)
        {
            PdmDb.Scalar(sql, args);
        }

        public static BritezaObject Doc(string name)
        {
            return Rows("select * from Pdm_3DDocumentRev where name = @p0", name).Single();
        }

        /// <summary>The names of what the document links to through that link type.</summary>
        public static string[] Linked(string linkTable, string name)
        {
            return Rows("select d.name from " + linkTable + " l join Pdm_3DDocumentRev d on d.objid = l.b_objid join Pdm_3DDocumentRev a on a.objid = l.a_objid where a.name = @p0 order by d.name", name)
                .Select(o => o.GetPropVal("name")).ToArray();
        }
    }
}
