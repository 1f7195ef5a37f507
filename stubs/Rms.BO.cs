// Stand-in for the retail module's business layer (MELDADEX.RMS.BO): its context helper with the store's
// settings, the item action object and the base of item-editing rows.
using System;
using MELDADEX.APP.BO;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;
using MELDADEX.RMS.DB;

namespace MELDADEX.RMS.BO
{
    public class RmsRounding
    {
        public byte Price { get; set; }
        public byte Cost { get; set; }
    }

    public class RmsGeneral
    {
        public RmsRounding Rounding { get; set; }
    }

    public class RmsStore
    {
        public int ID { get; set; }
    }

    public class RmsSettings
    {
        public RmsStore Store { get; set; }
        public RmsGeneral General { get; set; }
    }

    public class ContextHelper : bcoBase
    {
        private class Configuration
        {
            public int StoreID { get; set; }
            public byte PriceDecimals { get; set; }
            public byte CostDecimals { get; set; }
        }

        public ContextHelper(IBusinessContext ctx) : base(ctx) { }

        /// <summary>The store's settings, read from the store database's Configuration row.</summary>
        public RmsSettings Settings
        {
            get
            {
                var cfg = ((IDatabaseContext)Context).Database.DefaultScope.QueryFirstOrDefault<Configuration>(
                    "SELECT StoreID, PriceDecimals, CostDecimals FROM Configuration ORDER BY ID LIMIT 1");
                return new RmsSettings
                {
                    Store = new RmsStore { ID = cfg.StoreID },
                    General = new RmsGeneral { Rounding = new RmsRounding { Price = cfg.PriceDecimals, Cost = cfg.CostDecimals } }
                };
            }
        }
    }

    public class aoItem : aoBase
    {
        public aoItem(ISessionContext ctx) : base(ctx) { }

        public void Update(SqlDatabaseScope scope, dorItem item, bool quantities, bool prices)
        {
            new doItem().Update(scope, item, DateTime.Now, quantities, prices, 0);
        }
    }

    public enum xRecordBuildMode { None, UpdateItem }

    /// <summary>
    /// An item row that keeps its record as loaded in xREC and rounds the amounts that its setters take
    /// through RoundAmount with the store's decimals.
    /// </summary>
    public abstract class borItemEditBase : borBase<dorItem>
    {
        protected abstract ContextHelper CH { get; }

        protected abstract xRecordBuildMode xRecordMode { get; }

        protected dorItem xREC { get; private set; }

        protected virtual decimal RoundAmount(decimal value, byte decimals) { return Math.Round(value, decimals); }

        protected override void RecordInit(dorItem rec)
        {
            base.RecordInit(rec);
            xREC = xRecordMode == xRecordBuildMode.None ? null : (dorItem)ObjectEncoder.Clone(rec);
        }

        public override int ID { get { return REC.ID; } }
        public string ItemLookupCode { get { return REC.ItemLookupCode; } }
        public string Description { get { return REC.Description; } }

        private decimal RoundPrice(decimal value) { return RoundAmount(value, CH.Settings.General.Rounding.Price); }

        private decimal RoundCost(decimal value) { return RoundAmount(value, CH.Settings.General.Rounding.Cost); }

        private void Set(Action<dorItem> set, string name)
        {
            set(REC);
            RegisterChange(name);
        }

        public decimal Cost { get { return REC.Cost; } set { Set(r => r.Cost = RoundCost(value), "Cost"); } }
        public decimal Price { get { return REC.Price; } set { Set(r => r.Price = RoundPrice(value), "Price"); } }
        public decimal PriceA { get { return REC.PriceA; } set { Set(r => r.PriceA = RoundPrice(value), "PriceA"); } }
        public decimal PriceB { get { return REC.PriceB; } set { Set(r => r.PriceB = RoundPrice(value), "PriceB"); } }
        public decimal PriceC { get { return REC.PriceC; } set { Set(r => r.PriceC = RoundPrice(value), "PriceC"); } }
        public decimal PriceLowerBound { get { return REC.PriceLowerBound; } set { Set(r => r.PriceLowerBound = RoundPrice(value), "PriceLowerBound"); } }
        public decimal PriceUpperBound { get { return REC.PriceUpperBound; } set { Set(r => r.PriceUpperBound = RoundPrice(value), "PriceUpperBound"); } }
        public decimal SalePrice { get { return REC.SalePrice; } set { Set(r => r.SalePrice = RoundPrice(value), "SalePrice"); } }
        public DateTime? SaleStartDate { get { return REC.SaleStartDate; } set { Set(r => r.SaleStartDate = value, "SaleStartDate"); } }
        public DateTime? SaleEndDate { get { return REC.SaleEndDate; } set { Set(r => r.SaleEndDate = value, "SaleEndDate"); } }
        public double ReorderPoint { get { return REC.ReorderPoint; } set { Set(r => r.ReorderPoint = value, "ReorderPoint"); } }
        public double RestockLevel { get { return REC.RestockLevel; } set { Set(r => r.RestockLevel = value, "RestockLevel"); } }
        public int TaxID { get { return REC.TaxID; } set { Set(r => r.TaxID = value, "TaxID"); } }
    }
}

namespace MELDADEX.RMS.Common
{
    public static class rhItem
    {
        public static class Field
        {
            public const string ItemLookupCode = "ItemLookupCode";
        }
    }
}
