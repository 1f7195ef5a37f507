using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.DB;

namespace MELDADEX.Fashion.BO
{
    /// <summary>
    /// Source code of a business entity.
    /// </summary>
    ///
    public class boICWItemList : boListEdit<borICWItem, dorICWItemBase, aoICWItem>
    {
        public readonly ContextHelper ContextHelper;
        
        /// <summary>
        /// Client application can set this to round prices up or down.
        /// </summary>
        ///
        public PriceRoundHandler PriceRound;

        /// <summary>
        /// Force all constructors of all parent objects to be called.
        /// </summary>
        ///
        public boICWItemList(IBusinessContext ctx): base(ctx)
        {
            ContextHelper = new ContextHelper(Context);
        }

        /// <summary>
        /// Flyweight for GetListTable.
        /// </summary>
        ///
        protected override rrTable GetTable()
        {
            // Blank schema for the ICW_Item table, keyed on ItemLookupCode.
            return TableSchema.Blank("ICW_Item", "ItemLookupCode");
        }

        /// <summary>
        /// Create a business object that wraps a data object.
        /// </summary>
        ///
        protected override borICWItem CreateRec(dorICWItemBase dor)
        {
            return new borICWItem(this, dor);
        }

        /// <summary>
        /// A PriceRound handler, when set, fully replaces the store setting. Otherwise the price is
        /// rounded to the configured number of decimals using Math.Round's default to-even midpoint
        /// rule. With 2 decimals, 12.345 becomes 12.34 and 12.355 becomes 12.36.
        /// </summary>
        internal decimal RoundPrice(decimal d)
        {
            if (PriceRound != null)
                return PriceRound(d);
            else
                return System.Math.Round(d, (int)ContextHelper.Core.Settings.General.Rounding.Price);
        }
    }
}
