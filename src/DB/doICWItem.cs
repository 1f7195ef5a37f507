/*
 * Reads rows of the view ICW_Item and writes edits back to the Item table by ID. Select can narrow
 * the rows to one item class and further by the query's conditions, and it orders them by lookup
 * code. Update copies the record's descriptive, stock and price columns. Delete removes the item
 * row itself, while DeleteClass removes only the item's membership in the record's item class.
 */
using System.Collections.Generic;
using MELDADEX.APP.DB;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// Reads the view ICW_Item and writes its rows back to Item and ItemClassComponent.
    /// </summary>
    public class doICWItem
    {
        /// <summary>
        /// The rows that the query selects; a key other than 0 limits them to that item class.
        /// </summary>
        public static dorICWItemBase[] Select(SqlDatabaseScope scope, rrTableQuery query, int key, string param)
        {
            var values = new Dictionary<string, object>();
            // The always-true term gives a WHERE clause that the class condition and the query's
            // text are appended to, even when key is 0.
            string sql = "SELECT * FROM ICW_Item WHERE 1 = 1";
            if (key != 0)
            {
                sql += " AND ItemClassID = @key";
                values["key"] = key;
            }
            return scope.Query<dorICWItemBase>(sql + query.Where(values) + " ORDER BY ItemLookupCode", values);
        }

        public void Update(SqlDatabaseScope scope, dorICWItemBase rec)
        {
            // ItemLookupCode, ItemType, DepartmentID, CategoryID and the class columns are not
            // written back, whatever the record holds.
            scope.Execute("UPDATE Item SET Description = @Description, SubDescription1 = @SubDescription1," +
                " SubDescription2 = @SubDescription2, SubDescription3 = @SubDescription3, BinLocation = @BinLocation," +
                " ExtendedDescription = @ExtendedDescription, Inactive = @Inactive, Weight = @Weight," +
                " ReorderPoint = @ReorderPoint, RestockLevel = @RestockLevel, Price = @Price, PriceA = @PriceA," +
                " PriceB = @PriceB, PriceC = @PriceC, Cost = @Cost, ReplacementCost = @ReplacementCost WHERE ID = @ID", rec);
        }

        public void Delete(SqlDatabaseScope scope, dorICWItemBase rec)
        {
            scope.Execute("DELETE FROM Item WHERE ID = @ID", rec);
        }

        public void DeleteClass(SqlDatabaseScope scope, dorICWItemBase rec)
        {
            // Both ItemID and ItemClassID must match, so the item and its membership of other
            // classes stay.
            scope.Execute("DELETE FROM ItemClassComponent WHERE ItemID = @ID AND ItemClassID = @ItemClassID", rec);
        }
    }
}
