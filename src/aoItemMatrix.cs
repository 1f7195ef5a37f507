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
    /// <summary>
    /// Loads and saves the items of one style's size-and-colour grid. Changes are either written
    /// directly or turned into worksheets, depending on the head-office setting.
    /// </summary>
    public class aoItemMatrix : aoBase, IActionGet, IActionPost
    {
        public aoItemMatrix(ISessionContext ctx)
            : base(ctx)
        {
        }

        #region IActionGet Members

        public object Get(string key, string param)
        {
            // The decoded key is the item class ID. The same ID filters the component and item
            // queries below.
            int id = ParamEncoder.DecodeKey(key);
            SqlDatabaseScope scope = DefaultScope;

            // Get ItemClass:
            dorItemClass rec = DataAccess<doItemClass>().Get(scope, id);
            // A class that doesn't exist yields null rather than an empty grid.
            if (rec == null) return null;
            doaItemMatrix doa = new doaItemMatrix(rec);

            // Get ItemClassComponent:
            doa.Component = DataAccess<doItemClassComponent>().Select(scope, id);

            // Create query:
            rrTable tbl = TableSchema.Blank("Item");
            // Selects items whose ID appears as ItemID in ItemClassComponent rows for this class.
            rrTableColumn col = new rrTableColumn(null, null, rrTableColumnType.Physical);
            col.AddRelation("ItemClassID",
                new rrTableRelation("ItemClassComponent", "ItemID"));
            rrFilterConditions con = new rrFilterConditions(tbl);
            con.AddFilter(col, rrFilterComparisionOperator.Equal, id);
            rrTableQuery qry = new rrTableQuery(tbl);
            qry.SystFilters = con.GetSqlConditions(false);

            // Get Item:
            if (param == "I")
                doa.Item = doItem.Select(scope, qry, _tsku, true);
            else
                doa.ItemBase = doItem.Select(scope, qry, _tsku);

            return doa;
        }

        #endregion

        #region IActionPost Members

        /// <summary>
        /// All updates and worksheets share one transaction. An exception before Commit leaves
        /// nothing saved.
        /// </summary>
        public object Post(object rec, string key, string param)
        {
            if (rec == null)
                throw new ArgumentNullException("record");

            doaItemMatrix doa = (doaItemMatrix)rec;
            using (SqlDatabaseScope scope = BeginTran())
            {
                // Save item:
                if (param == "I")
                {
                    int id = ParamEncoder.DecodeKey(key);
                    // Worksheets are created only when the key decodes to a positive value and the
                    // HQ flag is set. The decoded value becomes the worksheet status.
                    if (id > 0 && _sync)
                        this.SaveWorksheet(scope, doa, id);
                    else
                        this.SaveWorksheet(scope, doa);
                }
                scope.Commit();
            }

            return doa;
        }

        // Update Items:
        void SaveWorksheet(SqlDatabaseScope scope, doaItemMatrix rec)
        {
            // REC is checked here as well so both overloads skip the same input.
            if (rec.Item == null || rec.REC == null) return;

            aoItem ao = new aoItem(Context);
            foreach (dorItem item in rec.Item)
            {
                ao.Update(scope, item, false, false);
            }
        }

        // Create Worksheets:
        void SaveWorksheet(SqlDatabaseScope scope, doaItemMatrix rec, int status)
        {
            // REC supplies the lookup code in the worksheet title, so nothing is saved without it.
            if (rec.Item == null || rec.REC == null) return;

            List<dorItem> sl = new List<dorItem>();
            List<dorItem> cl = new List<dorItem>();
            List<dorItem> pl = new List<dorItem>();
            List<dorItem> bl = new List<dorItem>();
            List<dorItem> rl = new List<dorItem>();
            List<dorItem> tl = new List<dorItem>();
            List<dorItem> xl = new List<dorItem>();
            aoItem item = new aoItem(Context);
            foreach (dorItem rec1 in rec.Item)
            {
                // Both dates must be set because the sale entry reads them with .Value. A flagged
                // item missing either date gets no sale entry but is still updated.
                if (rec1.GetParam(20) && rec1.SaleStartDate != null)
                    if (rec1.SaleEndDate != null) sl.Add(rec1);
                if (rec1.GetParam(16)) cl.Add(rec1);
                if (rec1.GetParam(17)) pl.Add(rec1);
                if (rec1.GetParam(18)) bl.Add(rec1);
                if (rec1.GetParam(19)) rl.Add(rec1);
                if (rec1.GetParam(22)) tl.Add(rec1);
                if (rec1.GetParam(23)) xl.Add(rec1);
                // Every item is updated whether or not any flag is set.
                item.Update(scope, rec1, false, false);
            }

            doWorksheet ds = DataAccess<doWorksheet>();
            // One record is inserted once per non-empty list, with only Style changed. All
            // worksheets therefore share status, dates and title, and each style's entries use the
            // wt.ID read after its own Insert.
            dorWorksheet wt = new dorWorksheet();
            // A status of 1 stays 1; any other value, such as an ID of 57, becomes 2.
            wt.Status = (status == 1) ? 1 : 2;
            wt.EffectiveDate = DateTime.Now;
            wt.Title = ResFashionText.Text("TXT_WORKSHEET") + " - " + rec.REC.ItemLookupCode;
            wt.FromDate = DateTime.Today;
            if (sl.Count > 0)
            {
                wt.Style = 301;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item1 in sl)
                    ds.CreateEntry301(scope, wt.ID, item1.ID, item1.SalePrice, item1.SaleStartDate.Value, item1.SaleEndDate.Value);
            }
            if (cl.Count > 0)
            {
                wt.Style = 302;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item2 in cl)
                    ds.CreateEntry302(scope, wt.ID, item2.ID, item2.Cost);
            }
            if (pl.Count > 0)
            {
                wt.Style = 304;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item3 in pl)
                    ds.CreateEntry304(scope, wt.ID, item3.ID, item3.Price);
            }
            if (bl.Count > 0)
            {
                wt.Style = 305;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item4 in bl)
                    ds.CreateEntry305(scope, wt.ID, item4.ID, item4.PriceA, item4.PriceB, item4.PriceC);
            }
            if (rl.Count > 0)
            {
                wt.Style = 306;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item5 in rl)
                    ds.CreateEntry306(scope, wt.ID, item5.ID, item5.PriceLowerBound, item5.PriceUpperBound);
            }
            if (tl.Count > 0)
            {
                wt.Style = 308;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item6 in tl)
                    ds.CreateEntry308(scope, wt.ID, item6.ID, item6.ReorderPoint, item6.RestockLevel);
            }
            if (xl.Count > 0)
            {
                wt.Style = 320;
                ds.Insert(scope, wt);
                ds.CreateStore(scope, wt.ID, 0);
                foreach (dorItem item7 in xl)
                    ds.CreateEntry320(scope, wt.ID, item7.ID, item7.TaxID);
            }
        }

        int _tsku
        {
            get
            {
                // A descriptor Number below 3 selects 0; 3 or more selects 1.
                return ((BusinessContext)Context).Storage.Read<DescriptorRms>().Number < 3 ?
                   0 : 1;
            }
        }
        bool _sync
        {
            get
            {
                return ((BusinessContext)Context).Storage.Read<DescriptorRms>().HQ;
            }
        }

        #endregion
    }
}
