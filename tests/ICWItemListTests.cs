/*
 * Exercises the item list business object against a freshly reset store database that holds one
 * class, STYLE, with one member item, A1, and one loose item, B1. Each test fills the list through
 * Fill, edits or deletes the returned row, and then checks the stored Item rows, so the row
 * setters, Update, Delete and Resync are tested end to end. Rounding expectations rest on the two
 * price decimals and four cost decimals that TestDb.Reset writes.
 */
using System.Linq;
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.BO;
using MELDADEX.RMS.DB;
using Xunit;

namespace MELDADEX.Fashion.Tests
{
    public class ICWItemListTests
    {
        private readonly SqlDatabaseScope store = TestDb.Store;
        private readonly int classId;
        private readonly boICWItemList list = new boICWItemList(TestDb.Context());

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from Reset and the same
        /// three inserts, and the class ID is kept for the key tests.
        /// </summary>
        public ICWItemListTests()
        {
            TestDb.Reset();
            classId = TestDb.Insert(store, "INSERT INTO ItemClass (ItemLookupCode) VALUES ('STYLE')");
            int inClass = TestDb.Insert(store, "INSERT INTO Item (ItemLookupCode, Description) VALUES ('A1', 'Shirt')");
            store.Execute("INSERT INTO ItemClassComponent (ItemClassID, ItemID, Detail1, Detail2) VALUES (@classId, @inClass, 'S', 'Red')", new { classId, inClass });
            TestDb.Insert(store, "INSERT INTO Item (ItemLookupCode, Description) VALUES ('B1', 'Belt')");
        }

        private borICWItem Fill(string key = null)
        {
            // An encoded class key narrows the list to that class's members, while a null key
            // lists every item with A1 first, as the tests assume.
            list.Select(new rrTableQuery(list.GetListTable()), key, null);
            return list.List[0];
        }

        private dorItem Stored(string code)
        {
            return store.QueryFirstOrDefault<dorItem>("SELECT * FROM Item WHERE ItemLookupCode = @code", new { code });
        }

        [Fact]
        public void ItemsAreListedEditedAndUpdated()
        {
            // With the class key only A1 comes back, carrying the class code and both details, and
            // the unused third detail reads as an empty string.
            var row = Fill(ParamEncoder.EncodeKey(classId));
            Assert.Equal(new object[] { 1, "A1", "STYLE", "S", "Red", "" },
                new object[] { list.List.Count, row.ItemLookupCode, row.ItemClassCode, row.ItemClassDetail1, row.ItemClassDetail2, row.ItemClassDetail3 });

            var table = list.GetListTable();
            var filter = new rrFilterConditions(table);
            filter.AddFilter(new rrTableColumn("Description", null, rrTableColumnType.Physical), rrFilterComparisionOperator.Equal, "Belt");
            var query = new rrTableQuery(table);
            // The filter becomes system conditions on the query, so only the row whose Description
            // equals Belt is selected.
            query.SystFilters = filter.GetSqlConditions(false);
            list.Select(query, null, null);
            Assert.Equal("B1", list.List.Single().ItemLookupCode);

            row = Fill();
            Assert.Equal(2, list.List.Count);
            row.Description = "Polo";
            row.SubDescription2 = "Cotton";
            row.BinLocation = "X9";
            row.Inactive = true;
            row.Weight = 1.5;
            row.RestockLevel = 8;
            // Under two price decimals and four cost decimals, 12.345 is stored as 12.34 and
            // 4.56789 as 4.5679, and RestockLevel 8 reads back as 8.0.
            row.Price = 12.345m;
            row.Cost = 4.56789m;
            row.Update();

            var stored = Stored("A1");
            Assert.Equal(new object[] { "Polo", "Cotton", "X9", true, 1.5, 8.0, 12.34m, 4.5679m },
                new object[] { stored.Description, stored.SubDescription2, stored.BinLocation, stored.Inactive, stored.Weight, stored.RestockLevel, stored.Price, stored.Cost });
            // After Update the row reports no pending changes.
            Assert.False(row.HasChanges());
        }

        [Fact]
        public void PricesRoundBySettingsOrByTheHandler()
        {
            // With one price decimal and two cost decimals, PriceA 2.35 becomes 2.4 and
            // ReplacementCost 1.005 becomes 1.0, and Cost is expected to read 1.0 as well, though
            // it was not set.
            store.Execute("UPDATE Configuration SET PriceDecimals = 1, CostDecimals = 2");
            var row = Fill();
            row.PriceA = 2.35m;
            row.ReplacementCost = 1.005m;
            Assert.Equal(new[] { 2.4m, 1.0m, 1.0m }, new[] { row.PriceA, row.ReplacementCost, row.Cost });

            // A PriceRound handler replaces the decimal setting for prices: 3.2 gives its ceiling
            // 4 minus 0.01, which is 3.99, while Cost still follows two decimals.
            list.PriceRound = p => decimal.Ceiling(p) - 0.01m;
            row.PriceC = 3.2m;
            row.Cost = 1.005m;
            Assert.Equal(new[] { 3.99m, 1.0m }, new[] { row.PriceC, row.Cost });
        }

        [Fact]
        public void DeleteRemovesTheItemAndItsClassMembership()
        {
            var row = Fill();
            row.Delete();
            list.List.Single(r => r.ItemLookupCode == "B1").Delete();

            Assert.Empty(list.List);
            // Deleting a row removes it from the list as well as from Item and ItemClassComponent.
            Assert.Equal(0, store.ExecuteScalar<int>("SELECT count(*) FROM Item"));
            Assert.Equal(0, store.ExecuteScalar<int>("SELECT count(*) FROM ItemClassComponent"));
        }

        [Fact]
        public void ResyncReloadsTheRowOrAnswersFalseWhenItIsGone()
        {
            var row = Fill();
            store.Execute("UPDATE Item SET Description = 'Changed' WHERE ItemLookupCode = 'A1'");
            Assert.True(row.Resync());
            Assert.Equal("Changed", row.Description);

            // Once the stored item is gone, Resync answers false instead of reloading.
            store.Execute("DELETE FROM Item WHERE ItemLookupCode = 'A1'");
            Assert.False(row.Resync());
        }
    }
}
