// Stand-in for the retail module's data layer (MELDADEX.RMS.DB): its records and data objects over the
// stand-in schema of stubs/rms.sql, and the retail descriptor that the host stores in the context.
using System;
using System.Collections.Generic;
using System.Linq;
using MELDADEX.APP.BO;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.DB;

namespace MELDADEX.RMS.DB
{
    /// <summary>The retail module as the host describes it: its schema number and whether it works for HQ.</summary>
    public class DescriptorRms
    {
        public int Number { get; set; }
        public bool HQ { get; set; }
    }

    internal static class Records
    {
        internal static int Insert(SqlDatabaseScope scope, string table, object rec, string[] columns)
        {
            return scope.ExecuteScalar<int>(string.Format("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING ID",
                table, string.Join(", ", columns), string.Join(", ", columns.Select(c => "@" + c))), rec);
        }

        internal static void Update(SqlDatabaseScope scope, string table, object rec, string[] columns)
        {
            scope.Execute(string.Format("UPDATE {0} SET {1} WHERE ID = @ID",
                table, string.Join(", ", columns.Select(c => c + " = @" + c))), rec);
        }
    }

    [Serializable]
    public class dorItemBase : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
    }

    [Serializable]
    public class dorItem : dorItemBase
    {
        public string SubDescription1 { get; set; }
        public string SubDescription2 { get; set; }
        public string SubDescription3 { get; set; }
        public string ExtendedDescription { get; set; }
        public string BinLocation { get; set; }
        public ItemType ItemType { get; set; }
        public bool Inactive { get; set; }
        public int DepartmentID { get; set; }
        public int CategoryID { get; set; }
        public int TaxID { get; set; }
        public int SupplierID { get; set; }
        public int MessageID { get; set; }
        public int TagAlongItem { get; set; }
        public double TagAlongQuantity { get; set; }
        public int ParentItem { get; set; }
        public double ParentQuantity { get; set; }
        public int SaleScheduleID { get; set; }
        public int BlockSalesScheduleID { get; set; }
        public int QuantityDiscountID { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdated { get; set; }
        public decimal Price { get; set; }
        public decimal PriceA { get; set; }
        public decimal PriceB { get; set; }
        public decimal PriceC { get; set; }
        public decimal Cost { get; set; }
        public decimal ReplacementCost { get; set; }
        public decimal PriceLowerBound { get; set; }
        public decimal PriceUpperBound { get; set; }
        public decimal SalePrice { get; set; }
        public DateTime? SaleStartDate { get; set; }
        public DateTime? SaleEndDate { get; set; }
        public double ReorderPoint { get; set; }
        public double RestockLevel { get; set; }
        public double Weight { get; set; }
    }

    /// <summary>Items. The stand-in's Item table has one layout, so the update mode chooses nothing.</summary>
    public class doItem
    {
        private static readonly string[] Columns = typeof(dorItem).GetProperties()
            .Where(p => p.DeclaringType != typeof(dorBase) && p.Name != "ID").Select(p => p.Name).ToArray();

        private static T[] Select<T>(SqlDatabaseScope scope, rrTableQuery query)
        {
            var values = new Dictionary<string, object>();
            return scope.Query<T>("SELECT * FROM Item WHERE 1 = 1" + query.Where(values) + " ORDER BY ID", values);
        }

        public static dorItem[] Select(SqlDatabaseScope scope, rrTableQuery query, int mode, bool full)
        {
            return Select<dorItem>(scope, query);
        }

        public static dorItemBase[] Select(SqlDatabaseScope scope, rrTableQuery query, int mode)
        {
            return Select<dorItemBase>(scope, query);
        }

        public dorItem Get(SqlDatabaseScope scope, int id, int mode)
        {
            return scope.QueryFirstOrDefault<dorItem>("SELECT * FROM Item WHERE ID = @id", new { id });
        }

        public dorItemBase GetBase(SqlDatabaseScope scope, int id, int mode)
        {
            return scope.QueryFirstOrDefault<dorItemBase>("SELECT ID, HQID, ItemLookupCode, Description FROM Item WHERE ID = @id", new { id });
        }

        public void Insert(SqlDatabaseScope scope, dorItem item, DateTime now, int mode)
        {
            item.LastUpdated = now;
            item.ID = Records.Insert(scope, "Item", item, Columns);
            item.AcceptChanges();
        }

        public void Update(SqlDatabaseScope scope, dorItem item, DateTime now, bool quantities, bool prices, int mode)
        {
            item.LastUpdated = now;
            Records.Update(scope, "Item", item, Columns);
            item.AcceptChanges();
        }
    }

    public class doItemDynamic
    {
        /// <summary>A row of the item for each store that the database knows.</summary>
        public void Create(SqlDatabaseScope scope, dorItem item)
        {
            scope.Execute("INSERT INTO ItemDynamic (ItemID, StoreID) SELECT @ID, ID FROM Store", new { item.ID });
        }
    }

    [Serializable]
    public class dorItemClass : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
        public ItemClassType ClassType { get; set; }
        public byte Dimensions { get; set; }
        public string Title1 { get; set; }
        public string Title2 { get; set; }
        public string Title3 { get; set; }
        public int DepartmentID { get; set; }
        public int CategoryID { get; set; }
        public int TaxID { get; set; }
        public int SupplierID { get; set; }
    }

    public class doItemClass
    {
        private static readonly string[] Columns = { "HQID", "ItemLookupCode", "Description", "ClassType", "Dimensions",
            "Title1", "Title2", "Title3", "DepartmentID", "CategoryID", "TaxID", "SupplierID" };

        public dorItemClass Get(SqlDatabaseScope scope, int id)
        {
            return scope.QueryFirstOrDefault<dorItemClass>("SELECT * FROM ItemClass WHERE ID = @id", new { id });
        }

        /// <summary>Display orders are copied by the caller, so the flag for them selects nothing here.</summary>
        public void Insert(SqlDatabaseScope scope, dorItemClass rec, int displayOrders)
        {
            rec.ID = Records.Insert(scope, "ItemClass", rec, Columns);
        }
    }

    [Serializable]
    public class dorItemClassComponentBase : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
        public int ItemClassID { get; set; }
        public int ItemID { get; set; }
        public string Detail1 { get; set; }
        public string Detail2 { get; set; }
        public string Detail3 { get; set; }
    }

    public class doItemClassComponent
    {
        private static readonly string[] Columns = { "ItemClassID", "ItemID", "Detail1", "Detail2", "Detail3" };

        public dorItemClassComponentBase[] Select(SqlDatabaseScope scope, int classId)
        {
            return scope.Query<dorItemClassComponentBase>("SELECT * FROM ItemClassComponent WHERE ItemClassID = @classId ORDER BY ID", new { classId });
        }

        public void Insert(SqlDatabaseScope scope, dorItemClassComponentBase rec, DateTime now)
        {
            rec.ID = Records.Insert(scope, "ItemClassComponent", rec, Columns);
        }
    }

    [Serializable]
    public class dorSupplier : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
    }

    public class doSupplier
    {
        public dorSupplier Get(SqlDatabaseScope scope, int id)
        {
            return scope.QueryFirstOrDefault<dorSupplier>("SELECT ID, HQID FROM Supplier WHERE ID = @id", new { id });
        }
    }

    [Serializable]
    public class dorSupplierList : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
        public int ItemID { get; set; }
        public int SupplierID { get; set; }
        public string ReorderNumber { get; set; }
        public decimal Cost { get; set; }
    }

    public class doSupplierList
    {
        public void Insert(SqlDatabaseScope scope, dorSupplierList rec)
        {
            rec.ID = Records.Insert(scope, "SupplierList", rec, new[] { "ItemID", "SupplierID", "ReorderNumber", "Cost" });
        }
    }

    [Serializable]
    public class dorMatrixAttributeDisplayOrder : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
        public int ItemClassID { get; set; }
        public int Dimension { get; set; }
        public string Attribute { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class doMatrixAttributeDisplayOrder
    {
        public dorMatrixAttributeDisplayOrder[] Select(SqlDatabaseScope scope, int classId)
        {
            return scope.Query<dorMatrixAttributeDisplayOrder>("SELECT * FROM MatrixAttributeDisplayOrder WHERE ItemClassID = @classId ORDER BY ID", new { classId });
        }

        public void Insert(SqlDatabaseScope scope, dorMatrixAttributeDisplayOrder rec)
        {
            rec.ID = Records.Insert(scope, "MatrixAttributeDisplayOrder", rec, new[] { "HQID", "ItemClassID", "Dimension", "Attribute", "DisplayOrder" });
        }
    }

    [Serializable]
    public class dorWorksheet : dorBase
    {
        public int ID { get; set; }
        public int Style { get; set; }
        public int Status { get; set; }
        public DateTime EffectiveDate { get; set; }
        public string Title { get; set; }
        public DateTime FromDate { get; set; }
    }

    /// <summary>Worksheets, their stores and their entries (one entry table, a column per value).</summary>
    public class doWorksheet
    {
        public void Insert(SqlDatabaseScope scope, dorWorksheet rec)
        {
            rec.ID = Records.Insert(scope, "Worksheet", rec, new[] { "Style", "Status", "EffectiveDate", "Title", "FromDate" });
        }

        public void CreateStore(SqlDatabaseScope scope, int worksheetId, int storeId)
        {
            scope.Execute("INSERT INTO Worksheet_Store (WorksheetID, StoreID) VALUES (@worksheetId, @storeId)", new { worksheetId, storeId });
        }

        private void Entry(SqlDatabaseScope scope, int worksheetId, int itemId, object values, params string[] columns)
        {
            var param = new Dapper.DynamicParameters(values);
            param.Add("WorksheetID", worksheetId);
            param.Add("ItemID", itemId);
            var all = new[] { "WorksheetID", "ItemID" }.Concat(columns).ToArray();
            Records.Insert(scope, "WorksheetEntry", param, all);
        }

        public void CreateEntry250(SqlDatabaseScope scope, int worksheetId, int itemId)
        {
            Entry(scope, worksheetId, itemId, null);
        }

        public void CreateEntry301(SqlDatabaseScope scope, int worksheetId, int itemId, decimal salePrice, DateTime saleStartDate, DateTime saleEndDate)
        {
            Entry(scope, worksheetId, itemId, new { salePrice, saleStartDate, saleEndDate }, "SalePrice", "SaleStartDate", "SaleEndDate");
        }

        public void CreateEntry302(SqlDatabaseScope scope, int worksheetId, int itemId, decimal cost)
        {
            Entry(scope, worksheetId, itemId, new { cost }, "Cost");
        }

        public void CreateEntry304(SqlDatabaseScope scope, int worksheetId, int itemId, decimal price)
        {
            Entry(scope, worksheetId, itemId, new { price }, "Price");
        }

        public void CreateEntry305(SqlDatabaseScope scope, int worksheetId, int itemId, decimal priceA, decimal priceB, decimal priceC)
        {
            Entry(scope, worksheetId, itemId, new { priceA, priceB, priceC }, "PriceA", "PriceB", "PriceC");
        }

        public void CreateEntry306(SqlDatabaseScope scope, int worksheetId, int itemId, decimal priceLowerBound, decimal priceUpperBound)
        {
            Entry(scope, worksheetId, itemId, new { priceLowerBound, priceUpperBound }, "PriceLowerBound", "PriceUpperBound");
        }

        public void CreateEntry308(SqlDatabaseScope scope, int worksheetId, int itemId, double reorderPoint, double restockLevel)
        {
            Entry(scope, worksheetId, itemId, new { reorderPoint, restockLevel }, "ReorderPoint", "RestockLevel");
        }

        public void CreateEntry320(SqlDatabaseScope scope, int worksheetId, int itemId, int taxId)
        {
            Entry(scope, worksheetId, itemId, new { taxId }, "TaxID");
        }
    }

    /// <summary>The item table's schema for queries.</summary>
    public static class tsItem
    {
        public static rrTable Build(IBusinessContext ctx) { return TableSchema.Blank("Item"); }
    }
}
