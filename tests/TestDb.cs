/*
 * Supplies the tests' two databases: connection strings built from environment settings with
 * defaults, Store and HQ scopes, and a client BusinessContext carrying a stored descriptor. Reset
 * empties both databases before every test. Because all tests share these databases, parallel test
 * runs are disabled.
 */
using System;
using System.ComponentModel;
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.RMS.DB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELDADEX.Fashion.Tests
{
    /// <summary>The store and HQ databases of stubs/setup-db, emptied before each test.</summary>
    public static class TestDb
    {
        /// <summary>
        /// An environment variable, when set, overrides its default.
        /// </summary>
        static string Setting(string name, string value) { return Environment.GetEnvironmentVariable(name) ?? value; }

        public static readonly string User = Setting("FASHION_DB_USER", "fashion");
        public static readonly string Password = Setting("FASHION_DB_PASSWORD", "fashion");
        public static readonly string StoreName = Setting("FASHION_DB_STORE", "fashion_store");
        public static readonly string HQName = Setting("FASHION_DB_HQ", "fashion_hq");

        public static string Connection(string db, string password = null)
        {
            // A null password falls back to the configured one.
            return string.Format("Data Source=localhost;Initial Catalog={0};User ID={1};Password={2}", db, User, password ?? Password);
        }

        /// <summary>The HQ database as Open takes it.</summary>
        public static string HQOpen { get { return string.Join(";", "localhost", HQName, User, Password); } }

        /// <summary>
        /// Each read builds a new SqlDatabase, so scopes are not shared between reads.
        /// </summary>
        public static SqlDatabaseScope Store { get { return new SqlDatabase(Connection(StoreName), "Store").DefaultScope; } }
        public static SqlDatabaseScope HQ { get { return new SqlDatabase(Connection(HQName), "HQ").DefaultScope; } }

        public static BusinessContext Context(string db = null, bool hq = false)
        {
            // A null database name means the store database.
            var ctx = new BusinessContext(ContextTypeEnum.Client, new SqlDatabase(Connection(db ?? StoreName), "Store"));
            // The descriptor's HQ flag is what switches the matrix to worksheet updates.
            ctx.Storage.Write(new DescriptorRms { Number = 3, HQ = hq });
            return ctx;
        }

        public static void Reset()
        {
            const string tables = "Store, Department, Category, ItemTax, Supplier, ItemMessage, Schedule, QuantityDiscount, Item," +
                " ItemDynamic, ItemClass, ItemClassComponent, SupplierList, MatrixAttributeDisplayOrder, Worksheet, Worksheet_Store, WorksheetEntry";
            foreach (var scope in new[] { Store, HQ })
            {
                // RESTART IDENTITY resets the ID sequences, so inserted IDs start again at 1 in
                // each test.
                scope.Execute("TRUNCATE " + tables + " RESTART IDENTITY");
                // Two price decimals and four cost decimals are the rounding defaults the tests
                // assume.
                scope.Execute("UPDATE Configuration SET StoreID = 1, PriceDecimals = 2, CostDecimals = 4");
            }
        }

        public static int Insert(SqlDatabaseScope scope, string sql, object param = null)
        {
            // The statement must be an INSERT that accepts a RETURNING ID clause, and the new
            // row's ID is returned.
            return scope.ExecuteScalar<int>(sql + " RETURNING ID", param);
        }

        public static BackgroundWorker Worker()
        {
            return new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        }
    }
}
