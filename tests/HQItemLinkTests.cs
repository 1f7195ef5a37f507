/*
 * Checks boHQItemLinkWksh, the worksheet that pairs each item or item class of the store database
 * with one in the HQ database, running xUnit tests against both databases. Every test resets the
 * databases in the constructor, seeds rows with SQL through the Item and Class helpers, opens the
 * worksheet on the connection from TestDb.HQOpen and calls Calculate. Calculate fills List with
 * rows that carry an action, an HQ code and an HQ ID. Some tests then edit those rows and expect
 * ValidationException for refused values. Others call Commit and read both databases to see what
 * was copied to HQ and which HQ IDs were written back to the store.
 */
using System;
using System.Linq;
using MELDADEX.APP.Core;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.BO;
using MELDADEX.Fashion.DB;
using MELDADEX.RMS.DB;
using Xunit;

namespace MELDADEX.Fashion.Tests
{
    public class HQItemLinkTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these scopes are fetched and the
        /// constructor's TestDb.Reset runs once per test, before its seeding.
        /// </summary>
        private readonly SqlDatabaseScope store = TestDb.Store;
        private readonly SqlDatabaseScope hq = TestDb.HQ;

        public HQItemLinkTests()
        {
            TestDb.Reset();
        }

        /// <summary>
        /// Inserts an item whose description repeats its code, with a price of 10 and parent,
        /// tag-along and department IDs that default to 0. The tests use the value TestDb.Insert
        /// returns as the new row's ID, as the comparisons with HQID show.
        /// </summary>
        private int Item(SqlDatabaseScope scope, string code, int parent = 0, int tagAlong = 0, int department = 0)
        {
            return TestDb.Insert(scope, "INSERT INTO Item (ItemLookupCode, Description, ParentItem, TagAlongItem, DepartmentID, Price)" +
                " VALUES (@code, @code, @parent, @tagAlong, @department, 10)", new { code, parent, tagAlong, department });
        }

        /// <summary>
        /// Inserts an item class with the given code and department; like Item, it returns the new
        /// row's ID.
        /// </summary>
        private int Class(SqlDatabaseScope scope, string code, int department = 0)
        {
            return TestDb.Insert(scope, "INSERT INTO ItemClass (ItemLookupCode, DepartmentID) VALUES (@code, @department)", new { code, department });
        }

        /// <summary>
        /// Opens a worksheet on the HQ database and calculates it over the whole table, because a
        /// query without SystFilters adds nothing to the WHERE clause. itemMode true lists items
        /// and false lists item classes, as ClassWorksheetLinksAndUploadsClasses shows.
        /// </summary>
        private boHQItemLinkWksh Worksheet(bool itemMode = true)
        {
            var bo = new boHQItemLinkWksh(TestDb.Context());
            bo.Open(TestDb.HQOpen);
            bo.Calculate(itemMode, new rrTableQuery(bo.GetTable()), TestDb.Worker());
            return bo;
        }

        /// <summary>
        /// Single throws when no row or more than one row has the code, so each lookup also asserts
        /// that the code appears exactly once. The match is exact, so "pant1" and "PANT1" are
        /// different codes here.
        /// </summary>
        private static borHQItemLink Row(boHQItemLinkWksh bo, string code)
        {
            return bo.List.Single(r => r.ItemLookupCode == code);
        }

        [Fact]
        public void ItemWorksheetLinksAndUploadsItems()
        {
            // Two HQ stores: the uploaded item is expected to get one ItemDynamic row per store,
            // hence the count of 2 below.
            hq.Execute("INSERT INTO Store DEFAULT VALUES; INSERT INTO Store DEFAULT VALUES");
            // Creates HQ departments 1 and 2 and supplier 1. The store rows below point at them
            // through HQID, and the uploaded item is expected to carry these HQ IDs rather than
            // the store's own IDs.
            hq.Execute("INSERT INTO Department DEFAULT VALUES; INSERT INTO Department DEFAULT VALUES; INSERT INTO Supplier DEFAULT VALUES");
            int hqClass = Class(hq, "CL1");
            int hqPant = Item(hq, "PANT1", department: 2);
            int department = TestDb.Insert(store, "INSERT INTO Department (HQID) VALUES (2)");
            int supplier = TestDb.Insert(store, "INSERT INTO Supplier (HQID) VALUES (1)");
            // otherSupplier has no HQ counterpart, so its supplier-list row R2 is expected to stay
            // behind, while R1 of the linked supplier is copied.
            int otherSupplier = TestDb.Insert(store, "INSERT INTO Supplier DEFAULT VALUES");
            // The local class is already linked to CL1 in HQ, so the shirt's component row is
            // expected to land in hqClass.
            int localClass = TestDb.Insert(store, "INSERT INTO ItemClass (ItemLookupCode, HQID) VALUES ('CL1', @hqClass)", new { hqClass });
            int shirt = Item(store, "SHIRT1", department: department);
            store.Execute("UPDATE Item SET SupplierID = @supplier WHERE ID = @shirt", new { supplier, shirt });
            store.Execute("INSERT INTO ItemClassComponent (ItemClassID, ItemID, Detail1) VALUES (@localClass, @shirt, 'S')", new { localClass, shirt });
            store.Execute("INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber) VALUES (@shirt, @supplier, 'R1'), (@shirt, @otherSupplier, 'R2')",
                new { shirt, supplier, otherSupplier });
            // Lower-case pant1 against HQ's PANT1: the expected Link shows that code matching
            // ignores case.
            int pant = Item(store, "pant1");
            int progress = 0;
            var worker = TestDb.Worker();
            worker.ProgressChanged += (s, e) => progress = e.ProgressPercentage;

            var bo = new boHQItemLinkWksh(TestDb.Context());
            bo.Open(TestDb.HQOpen);
            bo.Calculate(true, new rrTableQuery(bo.GetTable()), worker);

            Assert.Equal(100, progress);
            Assert.Equal(HQItemLinkAction.Add, Row(bo, "SHIRT1").Action);
            var link = Row(bo, "pant1");
            Assert.Equal(HQItemLinkAction.Link, link.Action);
            Assert.Equal(hqPant, link.HQID);
            // HqItem reports the HQ item's department as the store department whose HQID is 2, not
            // as HQ's own ID 2.
            Assert.Equal(department, link.HqItem.DepartmentID);

            // Commit returns 0 here. ACodeTakenBeforeCommitComesBackDuplicateAndValidateRefusesIt
            // gets 1 when one row is found duplicate.
            Assert.Equal(0, bo.Commit(0, TestDb.Worker()));

            var created = hq.QueryFirstOrDefault<dorItem>("SELECT * FROM Item WHERE ItemLookupCode = 'SHIRT1'");
            Assert.Equal(2, created.DepartmentID);
            Assert.Equal(1, created.SupplierID);
            Assert.Equal(2, hq.ExecuteScalar<int>("SELECT count(*) FROM ItemDynamic WHERE ItemID = @ID", created));
            Assert.Equal(hqClass, hq.ExecuteScalar<int>("SELECT ItemClassID FROM ItemClassComponent WHERE ItemID = @ID", created));
            Assert.Equal("R1", hq.ExecuteScalar<string>("SELECT string_agg(ReorderNumber, ',') FROM SupplierList WHERE ItemID = @ID", created));
            // In ID order, SHIRT1 comes before pant1. Both now hold HQ IDs: the first the newly
            // created item's, the second the linked item's.
            Assert.Equal(new[] { created.ID, hqPant }, store.Query<int>("SELECT HQID FROM Item ORDER BY ID"));
            // Expects one worksheet of style 250 and status 2, tied to store 1. ExecuteScalar
            // reads only the first row of the join.
            Assert.Equal("250 2 1", hq.ExecuteScalar<string>("SELECT w.Style || ' ' || w.Status || ' ' || s.StoreID FROM Worksheet w JOIN Worksheet_Store s ON s.WorksheetID = w.ID"));
            // Again only the first entry is read, and it must belong to the created item; the
            // linked pant1 is not expected first.
            Assert.Equal(created.ID, hq.ExecuteScalar<int>("SELECT ItemID FROM WorksheetEntry"));
            Assert.Empty(bo.List);
        }

        [Fact]
        public void ClassWorksheetLinksAndUploadsClasses()
        {
            hq.Execute("INSERT INTO Department DEFAULT VALUES; INSERT INTO Department DEFAULT VALUES");
            // HQ already has class CLB and an item TAKEN. The store class TAKEN below is therefore
            // expected to get a blank HQ code, because HQ uses that code for an item.
            int hqLinked = Class(hq, "CLB");
            Item(hq, "TAKEN");
            int department = TestDb.Insert(store, "INSERT INTO Department (HQID) VALUES (2)");
            int added = Class(store, "CLA", department);
            int linked = Class(store, "clb");
            Class(store, "TAKEN");
            // A display order on CLA. It is expected to be copied to HQ under the new class ID,
            // and the store row's HQID is expected to be set to the copy's ID.
            int order = TestDb.Insert(store, "INSERT INTO MatrixAttributeDisplayOrder (ItemClassID, Attribute, DisplayOrder) VALUES (@added, 'Blue', 4)", new { added });

            var bo = Worksheet(false);
            Assert.Equal(HQItemLinkAction.Add, Row(bo, "CLA").Action);
            Assert.Equal(hqLinked, Row(bo, "clb").HQID);
            Assert.Equal(string.Empty, Row(bo, "TAKEN").HQItemLookupCode);
            // Commit takes 1 here and 0 in the item test, and again returns 0.
            Assert.Equal(0, bo.Commit(1, TestDb.Worker()));

            var created = hq.QueryFirstOrDefault<dorItemClass>("SELECT * FROM ItemClass WHERE ItemLookupCode = 'CLA'");
            Assert.Equal(2, created.DepartmentID);
            var copied = hq.QueryFirstOrDefault<dorMatrixAttributeDisplayOrder>("SELECT * FROM MatrixAttributeDisplayOrder");
            Assert.Equal(new object[] { created.ID, "Blue", 4 }, new object[] { copied.ItemClassID, copied.Attribute, copied.DisplayOrder });
            Assert.Equal(copied.ID, store.ExecuteScalar<int>("SELECT HQID FROM MatrixAttributeDisplayOrder WHERE ID = @order", new { order }));
            // Store classes in ID order: CLA is created, clb is linked, and TAKEN stays at 0
            // because its HQ code was blank.
            Assert.Equal(new[] { created.ID, hqLinked, 0 }, store.Query<int>("SELECT HQID FROM ItemClass ORDER BY ID"));
        }

        [Fact]
        public void OpenRefusesAnInvalidOrInaccessibleDatabaseAndKeepsTheOldOne()
        {
            var bo = new boHQItemLinkWksh(TestDb.Context());
            // Three semicolon-separated fields are refused as invalid; the accepted form, used
            // below, is host;database;user;password. Assert.Throws<Exception> matches the exact
            // type, so these errors must be plain Exception, unlike the ValidationException of the
            // other tests.
            Assert.Equal(ResFashionTextOf("ERR_HQLINK_INVALID"), Assert.Throws<Exception>(() => bo.Open("localhost;db;user")).Message);
            Assert.Throws<Exception>(() => bo.Open(""));
            bo.Open(TestDb.HQOpen);
            string access = ResFashionTextOf("ERR_HQLINK_ACCESS");
            // A wrong password, an unknown database and the store database all give the same
            // access error.
            Assert.Equal(access, Assert.Throws<Exception>(() => bo.Open(string.Join(";", "localhost", TestDb.HQName, TestDb.User, "wrong"))).Message);
            Assert.Equal(access, Assert.Throws<Exception>(() => bo.Open(string.Join(";", "localhost", "nosuchdb", TestDb.User, TestDb.Password))).Message);
            Assert.Equal(access, Assert.Throws<Exception>(() => bo.Open(string.Join(";", "localhost", TestDb.StoreName, TestDb.User, TestDb.Password))).Message);

            // KEPT exists only in the store. An Add therefore shows the worksheet still compares
            // against the HQ database opened before the failed attempts.
            Item(store, "KEPT");
            bo.Calculate(true, new rrTableQuery(bo.GetTable()), TestDb.Worker());
            Assert.Equal(HQItemLinkAction.Add, Row(bo, "KEPT").Action);
        }

        private static string ResFashionTextOf(string key)
        {
            return MELDADEX.Fashion.Common.ResFashionText.Text(key);
        }

        [Fact]
        public void RowsWithAnUnlinkedParentOrTagAlongAreIgnored()
        {
            int parent = Item(store, "HEAD");
            int tagAlong = Item(store, "TAG");
            Item(store, "CHILD", parent: parent);
            Item(store, "TAGGED", tagAlong: tagAlong);
            Item(store, "BOTH", parent: parent, tagAlong: tagAlong);

            var bo = new boHQItemLinkWksh(TestDb.Context());
            bo.Open(TestDb.HQOpen);
            var table = bo.GetTable();
            var filter = new rrFilterConditions(table);
            // LIKE is case-sensitive on PostgreSQL. '%T%' takes TAG, TAGGED and BOTH, the second
            // filter adds CHILD, and HEAD stays out of the worksheet.
            filter.AddFilter(new rrTableColumn("ItemLookupCode", null, rrTableColumnType.Physical), rrFilterComparisionOperator.Like, "%T%");
            filter.AddFilter(new rrTableColumn("ItemLookupCode", null, rrTableColumnType.Physical), rrFilterComparisionOperator.Like, "CHILD");
            var query = new rrTableQuery(table);
            // true joins the two conditions with OR. With AND, a row would have to match both
            // patterns, and no code does.
            query.SystFilters = filter.GetSqlConditions(true);
            bo.Calculate(true, query, TestDb.Worker());

            // The parent is outside the worksheet and unlinked; the tag-along is in it and added.
            var child = Row(bo, "CHILD");
            Assert.Equal(new object[] { HQItemLinkAction.Ignore, HQItemLinkReference.Component, "" },
                new object[] { child.Action, child.Reference, child.HQItemLookupCode });
            Assert.Equal(HQItemLinkAction.Add, Row(bo, "TAGGED").Action);
            // BOTH's Component reference comes from its parent HEAD, even though its tag-along TAG
            // is added.
            Assert.Equal(HQItemLinkReference.Component, Row(bo, "BOTH").Reference);

            // An ignored tag-along in the worksheet ignores the rows that it tags along with.
            store.Execute("UPDATE Item SET TagAlongItem = (SELECT ID FROM Item WHERE ItemLookupCode = 'CHILD') WHERE ItemLookupCode = 'TAGGED'");
            bo.Calculate(true, query, TestDb.Worker());
            var tagged = Row(bo, "TAGGED");
            Assert.Equal(new object[] { HQItemLinkAction.Ignore, HQItemLinkReference.InCollection, "TAGGED" },
                new object[] { tagged.Action, tagged.Reference, tagged.HQItemLookupCode });
        }

        [Fact]
        public void ACodeTakenInHQOrRepeatedGetsABlankHQCode()
        {
            // HQ has a class named TAKEN, and the store repeats TWICE. In ID order, TAKEN gets a
            // blank code and None, the first TWICE keeps its code and Add, and the second TWICE is
            // blanked to None.
            Class(hq, "TAKEN");
            Item(store, "TAKEN");
            Item(store, "TWICE");
            Item(store, "TWICE");

            var bo = Worksheet();
            Assert.Equal(new[] { "", "TWICE", "" }, bo.List.OrderBy(r => r.ID).Select(r => r.HQItemLookupCode));
            Assert.Equal(new[] { HQItemLinkAction.None, HQItemLinkAction.Add, HQItemLinkAction.None }, bo.List.OrderBy(r => r.ID).Select(r => r.Action));
        }

        [Fact]
        public void EditingAnHQCodeLinksAndMovesDependents()
        {
            // HQPARENT sits in HQ department 1. One store department has HQID 1 and another has
            // HQID 0, so the expected HQDepartmentID must come from the HQID match.
            int hqItem = Item(hq, "HQPARENT", department: 1);
            Class(hq, "HQCLASS");
            int department = TestDb.Insert(store, "INSERT INTO Department (HQID) VALUES (1)");
            store.Execute("INSERT INTO Department (HQID) VALUES (0)");
            int parent = Item(store, "PARENT");
            Item(store, "CHILD", parent: parent);
            Item(store, "OTHER");
            var bo = Worksheet();
            var row = Row(bo, "PARENT");
            var child = Row(bo, "CHILD");

            // Lower case again: the HQ code is matched without regard to case, and the row turns
            // Linked with HQPARENT's ID.
            row.HQItemLookupCode = "hqparent";
            Assert.Equal(new object[] { HQItemLinkAction.Linked, hqItem, department },
                new object[] { row.Action, row.HQID, row.HQDepartmentID });

            // Each of these is refused: OTHER is the HQ code another row holds, HQPARENT is
            // already linked by PARENT, and HQCLASS is a class code in HQ.
            Assert.Throws<ValidationException>(() => row.HQItemLookupCode = "OTHER");
            Assert.Throws<ValidationException>(() => Row(bo, "OTHER").HQItemLookupCode = "HQPARENT");
            Assert.Throws<ValidationException>(() => row.HQItemLookupCode = "HQCLASS");

            // A blank HQ code makes the row and its child NewFromStore, and the child is still
            // referenced as a component.
            row.HQItemLookupCode = "";
            Assert.Equal(new object[] { HQItemLinkAction.NewFromStore, HQItemLinkAction.NewFromStore, HQItemLinkReference.Component },
                new object[] { row.Action, child.Action, child.Reference });
            // A code unknown to HQ makes both rows NewFromHQ, and the child no longer has a
            // reference.
            row.HQItemLookupCode = "NEWCODE";
            Assert.Equal(new object[] { HQItemLinkAction.NewFromHQ, HQItemLinkAction.NewFromHQ, HQItemLinkReference.None },
                new object[] { row.Action, child.Action, child.Reference });

            // The store code is checked as well: OTHER repeats another store row and HQCLASS
            // repeats a code in HQ. The accepted PARENT2 is carried into the HQ code while the
            // action stays NewFromHQ.
            Assert.Throws<ValidationException>(() => row.ItemLookupCode = "OTHER");
            row.ItemLookupCode = "PARENT2";
            Assert.Throws<ValidationException>(() => row.ItemLookupCode = "HQCLASS");
            Assert.Equal(new object[] { "PARENT2", HQItemLinkAction.NewFromHQ }, new object[] { row.HQItemLookupCode, row.Action });

            // Linking takes the action of the lookup: HQ has no OTHER, so it is added.
            var other = Row(bo, "OTHER");
            other.Action = HQItemLinkAction.Linked;
            Assert.Equal(new object[] { HQItemLinkAction.NewFromHQ, 0 }, new object[] { other.Action, other.HQID });
        }

        [Fact]
        public void ACodeTakenBeforeCommitComesBackDuplicateAndValidateRefusesIt()
        {
            Item(store, "FIRST");
            Item(store, "SECOND");
            var bo = Worksheet();
            // SECOND is created in HQ only after Calculate, so the worksheet still plans to add
            // it.
            Item(hq, "SECOND");

            // Commit returns 1 for the one row it found duplicate and writes nothing. HQ keeps
            // only its own SECOND, and no store item gets an HQ ID, FIRST included.
            Assert.Equal(1, bo.Commit(0, TestDb.Worker()));
            Assert.True(Row(bo, "SECOND").Duplicate);
            Assert.False(Row(bo, "FIRST").Duplicate);
            Assert.Equal(1, hq.ExecuteScalar<int>("SELECT count(*) FROM Item"));
            Assert.Equal(0, store.ExecuteScalar<int>("SELECT max(HQID) FROM Item"));
            // Validate rejects the worksheet while a row is duplicate; giving that row a new HQ
            // code clears the error.
            Assert.Throws<ValidationException>(() => bo.Validate());

            Row(bo, "SECOND").HQItemLookupCode = "SECOND2";
            bo.Validate();
        }

        [Fact]
        public void ABlankAddRowStopsTheCommit()
        {
            Item(store, "FIRST");
            Item(store, "SECOND");
            var bo = Worksheet();
            // A blank HQ code forced to Add. Commit is expected to refuse with a message naming
            // the row's code, and no item reaches HQ.
            Row(bo, "SECOND").HQItemLookupCode = "";
            Row(bo, "SECOND").Action = HQItemLinkAction.Add;

            var ex = Assert.Throws<ValidationException>(() => bo.Commit(0, TestDb.Worker()));
            Assert.Contains("SECOND", ex.Message);
            Assert.Equal(0, hq.ExecuteScalar<int>("SELECT count(*) FROM Item"));
        }
    }
}
