using System.Collections.Generic;
using MELDADEX.APP.DB;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// Reads items and classes for the HQ link worksheet, and reads and writes the links of a
    /// database's rows to HQ. A mapping code is the name of the linked table; a row's HQID is the ID
    /// of its HQ row. Lookup codes compare ignoring case.
    /// </summary>
    public class doHQItemLink
    {
        /// <summary>
        /// The items that the query selects and that are not linked yet.
        /// </summary>
        public static dorItemHQLink[] SelectItem(SqlDatabaseScope scope, rrTableQuery query)
        {
            var values = new Dictionary<string, object>();
            return scope.Query<dorItemHQLink>("SELECT * FROM Item WHERE HQID = 0" + query.Where(values) + " ORDER BY ID", values);
        }

        /// <summary>
        /// The item classes that the query selects and that are not linked yet.
        /// </summary>
        public static dorItemHQLink[] SelectClass(SqlDatabaseScope scope, rrTableQuery query)
        {
            var values = new Dictionary<string, object>();
            return scope.Query<dorItemHQLink>("SELECT * FROM ItemClass WHERE HQID = 0" + query.Where(values) + " ORDER BY ID", values);
        }

        public dorItemHQLink GetItem(SqlDatabaseScope scope, string code)
        {
            return scope.QueryFirstOrDefault<dorItemHQLink>("SELECT * FROM Item WHERE lower(ItemLookupCode) = lower(@code) ORDER BY ID", new { code });
        }

        public dorItemHQLink GetClass(SqlDatabaseScope scope, string code)
        {
            return scope.QueryFirstOrDefault<dorItemHQLink>("SELECT * FROM ItemClass WHERE lower(ItemLookupCode) = lower(@code) ORDER BY ID", new { code });
        }

        /// <summary>
        /// True when no item and no item class uses the code.
        /// </summary>
        public bool TestUniqueCode(SqlDatabaseScope scope, string code)
        {
            return scope.ExecuteScalar<bool>(
                "SELECT NOT EXISTS (SELECT 1 FROM Item WHERE lower(ItemLookupCode) = lower(@code))" +
                " AND NOT EXISTS (SELECT 1 FROM ItemClass WHERE lower(ItemLookupCode) = lower(@code))", new { code });
        }

        public dorItemClassComponentHQ[] SelectComponents(SqlDatabaseScope scope, int itemId)
        {
            return scope.Query<dorItemClassComponentHQ>(
                "SELECT c.ID, c.ItemClassID, c.ItemID, c.Detail1, c.Detail2, c.Detail3, ic.HQID FROM ItemClassComponent c" +
                " JOIN ItemClass ic ON ic.ID = c.ItemClassID WHERE c.ItemID = @itemId ORDER BY c.ID", new { itemId });
        }

        public dorSupplierListHQ[] SelectSuppliers(SqlDatabaseScope scope, int itemId)
        {
            return scope.Query<dorSupplierListHQ>(
                "SELECT l.ID, l.ItemID, l.SupplierID, l.ReorderNumber, l.Cost, s.HQID FROM SupplierList l" +
                " JOIN Supplier s ON s.ID = l.SupplierID WHERE l.ItemID = @itemId ORDER BY l.ID", new { itemId });
        }

        public static int GetHQIDfromStore(SqlDatabaseScope scope, string code, int id)
        {
            return scope.ExecuteScalar<int>("SELECT COALESCE((SELECT HQID FROM " + code + " WHERE ID = @id), 0)", new { id });
        }

        public static int GetStoreIDfromHQ(SqlDatabaseScope scope, string code, int hqid)
        {
            return scope.ExecuteScalar<int>("SELECT COALESCE((SELECT ID FROM " + code + " WHERE HQID = @hqid ORDER BY ID LIMIT 1), 0)", new { hqid });
        }

        public static dorItemHQLink[] SelectHQLink(SqlDatabaseScope scope, string code)
        {
            return scope.Query<dorItemHQLink>("SELECT ID, HQID FROM " + code + " ORDER BY ID");
        }

        public static void LinkToHQ(SqlDatabaseScope scope, string code, int id, int hqid)
        {
            scope.Execute("UPDATE " + code + " SET HQID = @hqid WHERE ID = @id", new { id, hqid });
        }
    }
}
