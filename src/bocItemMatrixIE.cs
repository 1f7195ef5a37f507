/*
 * Builds the item rows of one matrix by pairing each dorItem with the class component whose ItemID
 * equals the item's ID, and holds them in the base collection. It also syncs rows from stored
 * data, packs them for saving, and writes change flags on changed rows for PrepareHQWksh.
 */
using MELDADEX.Fashion.DB;

using MELDADEX.APP.BO;
using MELDADEX.RMS.BO;
using MELDADEX.RMS.DB;
using MELDADEX.RMS.Common;

using System.Collections.Generic;


namespace MELDADEX.Fashion.BO
{
    public class bocItemMatrixIE : bocBase<borItemMatrixIE, dorItem>
    {
        #region Fields -----------------------------------------------------------

        private readonly boaItemMatrixIE _parent;

        #endregion

        #region Construction -----------------------------------------------------

        internal bocItemMatrixIE(boaItemMatrixIE parent, dorItemClassComponentBase[] comps, dorItem[] items)
        {
            _parent = parent;

            Dictionary<int, dorItemClassComponentBase> dicComps = new Dictionary<int, dorItemClassComponentBase>();
            if (comps != null)
            {
                // A duplicate ItemID among the components makes Dictionary.Add throw.
                foreach (dorItemClassComponentBase comp in comps)
                    dicComps.Add(comp.ItemID, comp);
            }

            if (items != null)
            {
                dorItemClassComponentBase comp;
                foreach (dorItem item in items)
                {
                    // TryGetValue leaves comp null when no component matches, so such items are
                    // skipped and the constructor still succeeds.
                    dicComps.TryGetValue(item.ID, out comp);
                    if (comp != null)
                        base.LoadItem(new borItemMatrixIE(this, item, comp));
                }
            }

            base.Load();
        }
        #endregion

        #region Properties -------------------------------------------------------

        public boaItemMatrixIE Matrix
        {
            get { return _parent; }
        }

        #endregion

        #region Methods ----------------------------------------------------------

        internal void SyncItems(dorItem[] records)
        {
            if (records != null)
            {
                foreach (dorItem record in records)
                    RecordSync(record, record.ID);
            }

            // Runs even when records is null.
            AcceptChanges();
        }

        internal dorItem[] PackItems()
        {
            return Pack(false);
        }

        public bool PrepareHQWksh()
        {
            bool ret = false;
            // The loop never breaks early, so every changed row gets its flags written even after
            // ret is already true.
            foreach (borItemMatrixIE item in _list.GetChanges())
            {
                if (item.ApplyChangeFlags())
                    ret = true;
            }
            return ret;
        }

        #endregion
    }
}
