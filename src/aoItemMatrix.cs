/*
 * Loads an item class with its component rows and the items linked to it, and saves edited items
 * back. Get decodes the key to a class id, reads the class and its components, and runs a filtered
 * item query. The param value "I" picks whether the items fill Item or ItemBase. Post saves only
 * for "I", inside one transaction. At HQ with a positive key, SaveWorksheets updates each item and
 * also groups flagged items into one worksheet per style; otherwise SaveItems only updates each
 * item.
 */
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.Common;
using MELDADEX.Fashion.DB;
using MELDADEX.RMS.BO;
using MELDADEX.RMS.DB;
using System;
using System.Collections.Generic;

namespace MELDADEX.Fashion.BO
{
    public class aoItemMatrix : aoBase, IActionGet, IActionPost
    {
        public aoItemMatrix(ISessionContext ctx)
            : base(ctx)
        {
        }

        #region IActionGet Members

        public object Get(string key, string param)
        {
            // The decoded id is the item class id used for the class read, the component read and
            // the item filter below.
            int id = ParamEncoder.DecodeKey(key);
            SqlDatabaseScope scope = DefaultScope;

            // Get ItemClass:
            dorItemClass rec = DataAccess<doItemClass>().Get(scope, id);
            // An unknown class yields null rather than an empty matrix, so callers must check for
            // null.
            if (rec == null) return null;
            doaItemMatrix doa = new doaItemMatrix(rec);

            // Get ItemClassComponent:
            doa.Component = DataAccess<doItemClassComponent>().Select(scope, id);

            // Create query:
            rrTable tbl = TableSchema.Blank("Item");
            // The column carries only a relation, ItemClassID reached through ItemClassComponent
            // by ItemID, so the Equal filter compares that related value with the class id.
            rrTableColumn col = new rrTableColumn(null, null, rrTableColumnType.Physical);
            col.AddRelation("ItemClassID",
                new rrTableRelation("ItemClassComponent", "ItemID"));
            rrFilterConditions con = new rrFilterConditions(tbl);
            con.AddFilter(col, rrFilterComparisionOperator.Equal, id);
            rrTableQuery qry = new rrTableQuery(tbl);
            qry.SystFilters = con.GetSqlConditions(false);

            // Get Item:
            if (param == "I")
                doa.Item = doItem.Select(scope, qry, ItemUpdateMode, true);
            else
                doa.ItemBase = doItem.Select(scope, qry, ItemUpdateMode);

            return doa;
        }

        #endregion

        #region IActionPost Members

        public object Post(object rec, string key, string param)
        {
            if (rec == null)
                throw new ArgumentNullException("record");

            doaItemMatrix doa = (doaItemMatrix)rec;
            // The save runs in this one scope, and Commit is reached only if the save returns
            // without throwing. With a param other than "I" it commits with nothing written.
            using (SqlDatabaseScope scope = BeginTran())
            {
                // Save item:
                if (param == "I")
                {
                    int id = ParamEncoder.DecodeKey(key);
                    // A key decoding to 0 or less, or a non-HQ database, means plain updates with
                    // no worksheets. The decoded id is passed on and sets the worksheet status.
                    if (id > 0 && IsHQ)
                        this.SaveWorksheets(scope, doa, id);
                    else
                        this.SaveItems(scope, doa);
                }
                scope.Commit();
            }

            return doa;
        }

        // Update Items:
        void SaveItems(SqlDatabaseScope scope, doaItemMatrix rec)
        {
            // REC is checked here as well so both save methods skip the same input.
            if (rec.Item == null || rec.REC == null) return;

            aoItem ao = new aoItem(Context);
            foreach (dorItem item in rec.Item)
            {
                // Both flags are false here, the same call SaveWorksheets makes, so both paths
                // update items alike.
                ao.Update(scope, item, false, false);
            }
        }

        // Create Worksheets:
        void SaveWorksheets(SqlDatabaseScope scope, doaItemMatrix rec, int status)
        {
            if (rec.Item == null || rec.REC == null) return;

            // There is one list per worksheet style, and an item lands in every list whose
            // GetParam flag is set.
            List<dorItem> saleItems = new List<dorItem>();
            List<dorItem> costItems = new List<dorItem>();
            List<dorItem> priceItems = new List<dorItem>();
            List<dorItem> priceLevelItems = new List<dorItem>();
            List<dorItem> priceRangeItems = new List<dorItem>();
            List<dorItem> reorderItems = new List<dorItem>();
            List<dorItem> taxItems = new List<dorItem>();
            aoItem ao = new aoItem(Context);
            foreach (dorItem item in rec.Item)
            {
                // An item joins the sale list only with flag 20 set and both sale dates present,
                // which the Value reads in CreateEntry301 rely on.
                if (item.GetParam(20) && item.SaleStartDate != null)
                    if (item.SaleEndDate != null) saleItems.Add(item);
                if (item.GetParam(16)) costItems.Add(item);
                if (item.GetParam(17)) priceItems.Add(item);
                if (item.GetParam(18)) priceLevelItems.Add(item);
                if (item.GetParam(19)) priceRangeItems.Add(item);
                if (item.GetParam(22)) reorderItems.Add(item);
                if (item.GetParam(23)) taxItems.Add(item);
                // Every item is updated, whether or not it joined any list.
                ao.Update(scope, item, false, false);
            }

            doWorksheet ds = DataAccess<doWorksheet>();
            // One worksheet object is reused for every style; only Style changes before each
            // Insert, and each block reads wt.ID after its Insert.
            dorWorksheet wt = new dorWorksheet();
            // The decoded key is always above 0 here: a key of 1 gives status 1, and any larger
            // key gives 2.
            wt.Status = (status == 1) ? 1 : 2;
            wt.EffectiveDate = DateTime.Now;
            wt.Title = ResFashionText.Text("TXT_WORKSHEET") + " - " + rec.REC.ItemLookupCode;
            wt.FromDate = DateTime.Today;
            // A block runs only if its list is non-empty, so sale and cost flags together insert
            // two worksheets, 301 then 302.
            if (saleItems.Count > 0)
            {
                wt.Style = 301;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in saleItems)
                    ds.CreateEntry301(scope, wt.ID, item.ID, item.SalePrice, item.SaleStartDate.Value, item.SaleEndDate.Value);
            }
            if (costItems.Count > 0)
            {
                wt.Style = 302;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in costItems)
                    ds.CreateEntry302(scope, wt.ID, item.ID, item.Cost);
            }
            if (priceItems.Count > 0)
            {
                wt.Style = 304;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in priceItems)
                    ds.CreateEntry304(scope, wt.ID, item.ID, item.Price);
            }
            if (priceLevelItems.Count > 0)
            {
                wt.Style = 305;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in priceLevelItems)
                    ds.CreateEntry305(scope, wt.ID, item.ID, item.PriceA, item.PriceB, item.PriceC);
            }
            if (priceRangeItems.Count > 0)
            {
                wt.Style = 306;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in priceRangeItems)
                    ds.CreateEntry306(scope, wt.ID, item.ID, item.PriceLowerBound, item.PriceUpperBound);
            }
            if (reorderItems.Count > 0)
            {
                wt.Style = 308;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in reorderItems)
                    ds.CreateEntry308(scope, wt.ID, item.ID, item.ReorderPoint, item.RestockLevel);
            }
            if (taxItems.Count > 0)
            {
                wt.Style = 320;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item in taxItems)
                    ds.CreateEntry320(scope, wt.ID, item.ID, item.TaxID);
            }
        }

        int ItemUpdateMode
        {
            get
            {
                // The descriptor is read on each access: Number 2 gives 0, while 3 or more gives
                // 1.
                return ((BusinessContext)Context).Storage.Read<DescriptorRms>().Number < 3 ?
                   0 : 1;
            }
        }
        /// <summary>
        /// Post uses this to choose between creating worksheets and plain item updates.
        /// </summary>
        bool IsHQ
        {
            get
            {
                return ((BusinessContext)Context).Storage.Read<DescriptorRms>().HQ;
            }
        }

        #endregion
    }
}
