/*
 * Tests the item matrix business object, which loads one item class with its member items through
 * Get and exposes them as editable rows. The fixture builds a two-dimension class whose three
 * items all sell for 10 and cost 5, plus one unrelated item that must stay out of the matrix. Rows
 * are edited through setters, UpdateByValue or UpdateByFormula, and HasChanges and PrepareHQWksh
 * report pending work. Update saves to Item and, under an HQ context, also writes worksheets whose
 * status is the number passed to Update.
 */
using System;
using System.Linq;
using MELDADEX.APP.BO;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.BO;
using MELDADEX.Fashion.DB;
using MELDADEX.RMS.DB;
using Xunit;

namespace MELDADEX.Fashion.Tests
{
    public class ItemMatrixTests
    {
        private readonly SqlDatabaseScope store = TestDb.Store;
        private readonly int classId;

        public ItemMatrixTests()
        {
            TestDb.Reset();
            classId = TestDb.Insert(store, "INSERT INTO ItemClass (ItemLookupCode, Dimensions) VALUES ('STYLE', 2)");
            foreach (var detail in new[] { new[] { "S", "Red" }, new[] { "M", "Blue" }, new[] { "M", "Black" } })
            {
                int item = TestDb.Insert(store, "INSERT INTO Item (ItemLookupCode, Price, Cost) VALUES (@code, 10, 5)", new { code = "STYLE-" + detail[0] + detail[1] });
                store.Execute("INSERT INTO ItemClassComponent (ItemClassID, ItemID, Detail1, Detail2) VALUES (@classId, @item, @d1, @d2)",
                    new { classId, item, d1 = detail[0], d2 = detail[1] });
            }
            TestDb.Insert(store, "INSERT INTO Item (ItemLookupCode) VALUES ('OTHER')");
        }

        private boaItemMatrixIE Load(boItemMatrixIE bo = null)
        {
            // An explicit business object lets a test change its rounding settings after the rows
            // are read.
            return (bo ?? new boItemMatrixIE(TestDb.Context())).Get(classId);
        }

        private static borItemMatrixIE[] Rows(boaItemMatrixIE matrix)
        {
            return matrix.Items.List.ToArray();
        }

        private decimal Stored(string column, string code)
        {
            // The column name is pasted into the SQL, so callers pass only the fixed column names
            // used below.
            return store.ExecuteScalar<decimal>("SELECT " + column + " FROM Item WHERE ItemLookupCode = @code", new { code });
        }

        [Fact]
        public void MatrixRowsAreEditedAndSaved()
        {
            var matrix = Load();
            // Rows come back sorted by lookup code, so row 0 is STYLE-MBlack and OTHER is absent.
            Assert.Equal(new[] { "STYLE-MBlack", "STYLE-MBlue", "STYLE-SRed" }, Rows(matrix).Select(r => r.ItemLookupCode));
            var row = Rows(matrix)[0];
            row.UpdateByValue("Price", 20m);
            // The formula uses the price just set: 20 × 1.1 = 22.
            row.UpdateByFormula("PriceA", "Price", rrFormulaOperator.FO_MULTIPLY, 1.1m);
            Assert.True(matrix.HasChanges());

            // Update(0) outside HQ saves both prices to Item, clears the change state and creates
            // no Worksheet rows.
            matrix.Update(0);

            Assert.False(matrix.HasChanges());
            Assert.Equal(new[] { 20m, 22m }, new[] { Stored("Price", "STYLE-MBlack"), Stored("PriceA", "STYLE-MBlack") });
            Assert.Equal(0, store.ExecuteScalar<int>("SELECT count(*) FROM Worksheet"));
            // A class ID that does not exist yields null rather than an empty matrix.
            Assert.Null(new boItemMatrixIE(TestDb.Context()).Get(classId + 1));

            // The access object keyed by the encoded class ID returns no single Item but one
            // ItemBase entry per member.
            var doa = (doaItemMatrix)new aoItemMatrix(TestDb.Context()).Get(ParamEncoder.EncodeKey(classId), null);
            Assert.Null(doa.Item);
            Assert.Equal(3, doa.ItemBase.Length);
        }

        [Fact]
        public void FormulasApplyTheirOperatorAndDivisionByZeroLeavesTheValue()
        {
            var row = Rows(Load())[0];
            row.UpdateByFormula("PriceA", "Price", rrFormulaOperator.FO_PLUS, 2m);
            row.UpdateByFormula("PriceB", "Price", rrFormulaOperator.FO_MINUS, 2m);
            row.UpdateByFormula("PriceC", "Price", rrFormulaOperator.FO_DIVIDE, 4m);
            row.UpdateByFormula("SalePrice", "Price", rrFormulaOperator.FO_NONE, 3m);
            // Starting from Price 10, plus 2 gives 12, minus 2 gives 8, divide by 4 gives 2.5,
            // FO_NONE copies 10, and dividing by zero leaves Cost at its stored 5.
            row.UpdateByFormula("Cost", "Price", rrFormulaOperator.FO_DIVIDE, 0m);
            Assert.Equal(new[] { 12m, 8m, 2.5m, 10m, 5m }, new[] { row.PriceA, row.PriceB, row.PriceC, row.SalePrice, row.Cost });
        }

        [Fact]
        public void RoundingFollowsTheChosenMethod()
        {
            var bo = new boItemMatrixIE(TestDb.Context());
            var row = Rows(Load(bo))[0];
            // With two price decimals, round up takes 2.341 to 2.35, round down takes 2.349 to
            // 2.34, and RHK takes 2.345 to 2.34.
            bo.RoundingMethod = rrFormulaRounding.FC_ROUND_UP;
            row.Price = 2.341m;
            Assert.Equal(2.35m, row.Price);
            bo.RoundingMethod = rrFormulaRounding.FC_ROUND_DOWN;
            row.Price = 2.349m;
            Assert.Equal(2.34m, row.Price);
            bo.RoundingMethod = rrFormulaRounding.FC_ROUND_RHK;
            row.Price = 2.345m;
            Assert.Equal(2.34m, row.Price);
            // A PriceRound handler wins over the rounding method for prices.
            bo.PriceRound = p => 9.99m;
            row.Price = 2.345m;
            Assert.Equal(9.99m, row.Price);
            bo.RoundingMethod = rrFormulaRounding.FC_ROUND_DEFAULT;
            // Cost ignores the price handler and keeps four decimals, so 1.23456 becomes 1.2346.
            row.Cost = 1.23456m;
            Assert.Equal(1.2346m, row.Cost);
        }

        [Fact]
        public void ChangeFlagsCountASaleOnlyWithBothDates()
        {
            var matrix = Load();
            var row = Rows(matrix)[0];
            row.SalePrice = 7m;
            row.SaleStartDate = DateTime.Today;
            // A sale price with only a start date does not count as a change for the worksheets.
            Assert.False(matrix.PrepareHQWksh());

            row.SaleEndDate = DateTime.Today.AddDays(7);
            Assert.True(matrix.PrepareHQWksh());
        }

        [Fact]
        public void UnderHQChangesAreWrittenAsWorksheets()
        {
            // hq: true sets the HQ flag in the stored descriptor, which makes Update write
            // worksheets.
            var matrix = Load(new boItemMatrixIE(TestDb.Context(hq: true)));
            var rows = Rows(matrix);
            rows[0].Cost = 6m;
            rows[1].Price = 11m;
            rows[1].PriceB = 9m;
            rows[2].SalePrice = 8m;
            rows[2].SaleStartDate = DateTime.Today;
            rows[2].SaleEndDate = DateTime.Today.AddDays(1);
            rows[2].ReorderPoint = 3;
            Assert.True(matrix.PrepareHQWksh());

            matrix.Update(1);

            // The changes above produce five worksheets, each with status 1, and because the joins
            // multiply store links by entries, a count of 1 means exactly one store and one entry
            // each.
            Assert.Equal(new[] { "301 1 1", "302 1 1", "304 1 1", "305 1 1", "308 1 1" }, store.Query<string>(
                "SELECT w.Style || ' ' || w.Status || ' ' || count(e.ID) FROM Worksheet w JOIN Worksheet_Store s ON s.WorksheetID = w.ID" +
                " JOIN WorksheetEntry e ON e.WorksheetID = w.ID GROUP BY w.ID ORDER BY w.Style"));
            // Cost is still written straight to Item, and only the sale entry carries a SalePrice.
            Assert.Equal(6m, Stored("Cost", "STYLE-MBlack"));
            Assert.Equal(8m, store.ExecuteScalar<decimal>("SELECT SalePrice FROM WorksheetEntry WHERE SalePrice IS NOT NULL"));
            Assert.False(matrix.HasChanges());

            rows[0].Cost = 7m;
            matrix.PrepareHQWksh();
            matrix.Update(2);
            // The newest worksheet carries status 2, the argument of the second Update.
            Assert.Equal(2, store.ExecuteScalar<int>("SELECT Status FROM Worksheet WHERE ID = (SELECT max(ID) FROM Worksheet)"));
        }

        [Fact]
        public void ResyncReloadsTheClassOrAnswersFalseWhenItIsGone()
        {
            var matrix = Load();
            store.Execute("UPDATE Item SET Price = 15 WHERE ItemLookupCode = 'STYLE-SRed'");
            Assert.True(matrix.Resync());
            // STYLE-SRed sorts last, so the reloaded price shows in the final row.
            Assert.Equal(15m, Rows(matrix).Last().Price);

            store.Execute("DELETE FROM ItemClass");
            // With the class deleted, Resync answers false.
            Assert.False(matrix.Resync());
        }
    }
}
