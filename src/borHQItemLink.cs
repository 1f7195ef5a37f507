/*
 * Wraps one head-office link record on a worksheet, pairing a store item with the head-office item
 * found for its lookup code and choosing the link action. The constructor adds the record's
 * head-office code to the worksheet's lookup index and adds the item's parent and tag-along IDs to
 * the worksheet's parent index. Setting either code looks up the head-office item, picks Linked,
 * NewFromHQ or NewFromStore, and keeps the lookup index in step. When an item moves between
 * store-only and linked, that change is pushed to rows naming it as parent or tag-along. The
 * HQ-prefixed properties read the currently matched head-office item.
 */
using System;
using System.Collections.Generic;
using MELDADEX.APP.BO;
using MELDADEX.APP.DB;
using MELDADEX.APP.Core;
using MELDADEX.APP.Core.Shared.Contracts;
using ResT = MELDADEX.APP.Common.ResAppText;
using MELDADEX.RMS.Common;
using MELDADEX.Fashion.DB;


namespace MELDADEX.Fashion.BO
{
    public class borHQItemLink : borBase<dorHQItemLink>, IComparable<borHQItemLink>
    {
        private boHQItemLinkWksh _worksheet;
        private dorItemHQLink _item;
        /// <summary>
        /// Set only in the constructor and exposed through HqItem, so it keeps the head-office item
        /// as loaded even after a relink.
        /// </summary>
        private dorItemHQLink _loadedHQItem;
        /// <summary>
        /// The currently matched head-office item, replaced on each lookup and null when none
        /// matched or the action is NewFromHQ.
        /// </summary>
        private dorItemHQLink _HQItem;

        internal borHQItemLink(boHQItemLinkWksh parent, doaHQItemLink doa)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            if (doa == null || doa.REC == null || doa.Item == null)
                throw new ArgumentNullException("item");

            _worksheet = parent;

            _item = doa.Item;
            _loadedHQItem = doa.ItemHQ;
            _HQItem = doa.ItemHQ;

            dorHQItemLink record = doa.REC;

            if (!string.IsNullOrEmpty(record.HQItemLookupCode))
                _worksheet.LookupIndex[record.HQItemLookupCode] = record.ID;

            // The parent index is keyed by the IDs of items that others point to. SetLink(bool)
            // checks for this item's ID in it before scanning every row for children.
            if (_item.ParentItem != 0)
                _worksheet.ParentIndex[_item.ParentItem] = null;

            if (_item.TagAlongItem != 0)
                _worksheet.ParentIndex[_item.TagAlongItem] = null;

            RecordInit(record);
        }

        public dorItemHQLink HqItem { get { return _loadedHQItem; } }

        internal boHQItemLinkWksh Worksheet { get { return _worksheet; } }

        public override int ID { get { return this.REC.ID; } }

        public string ItemLookupCode
        {
            get { return this.REC.ItemLookupCode; }
            set
            {
                if (value == this.REC.ItemLookupCode)
                    return;

                // A code that is already used elsewhere is still allowed when it matches the store
                // item's own loaded code, ignoring case.
                if (_worksheet.IsDuplicateItemLookupCode(value) && value.ToLower() != _item.ItemLookupCode.ToLower())
                    throw new ValidationException(ResT.ValueDuplicate(rhItem.Field.ItemLookupCode));

                // Clearing the code first makes the next assignment run in full when the new value
                // equals the current head-office code, so the link is re-evaluated and the index
                // entry is refreshed. Any other value is checked before the link changes.
                if (value == this.HQItemLookupCode)
                    this.HQItemLookupCode = null;
                this.HQItemLookupCode = value;
                this.REC.ItemLookupCode = value;
            }
        }

        public int HQID { get { return this.REC.HQID; } }

        public string HQItemLookupCode
        {
            get { return this.REC.HQItemLookupCode; }
            set
            {
                if (value == this.REC.HQItemLookupCode)
                    return;

                dorItemHQLink hq = null;
                HQItemLinkAction action = this.REC.Action;

                if (!string.IsNullOrEmpty(value))
                {
                    int id;
                    // TryGetValue leaves id at 0 when the code is absent. A nonzero id for another
                    // record means that row already claims the code.
                    _worksheet.LookupIndex.TryGetValue(value, out id);

                    if (id != 0 && id != this.REC.ID)
                        throw new ValidationException(ResT.ValueDuplicate(rhItem.Field.ItemLookupCode));

                    dorItemHQLink found = _worksheet.GetItemLinkByKey(value, _worksheet.ItemMode);

                    // A code with no lookup result is rejected.
                    if (found == null)
                        throw new ValidationException(ResT.ValueDuplicate(rhItem.Field.ItemLookupCode));

                    // A found entry with ID 0 gives NewFromHQ and leaves hq null. A nonzero ID
                    // links to that existing head-office item.
                    if (found.ID != 0)
                    {
                        hq = found;
                        action = HQItemLinkAction.Linked;
                    }
                    else
                        action = HQItemLinkAction.NewFromHQ;

                    // A component or in-collection row is forced to NewFromStore, but hq is kept.
                    // HQID below still takes the found item's ID.
                    if (Reference != HQItemLinkReference.None)
                        action = HQItemLinkAction.NewFromStore;
                }
                else
                {
                    action = HQItemLinkAction.NewFromStore;
                }

                // Only the move into or out of NewFromStore counts. A change from Linked to
                // NewFromHQ does not touch dependent rows.
                bool wasLinked = this.REC.Action != HQItemLinkAction.NewFromStore;
                bool isLinked = action != HQItemLinkAction.NewFromStore;

                if (wasLinked != isLinked)
                    SetLink(isLinked);

                this._HQItem = hq;

                this.REC.Action = action;
                this.REC.HQID = hq == null ? 0 : hq.ID;

                // The old code is removed from the index before the new one is stored under this
                // record's ID, so each code maps to one record.
                if (!string.IsNullOrEmpty(this.REC.HQItemLookupCode))
                    _worksheet.LookupIndex.Remove(this.REC.HQItemLookupCode);

                this.REC.HQItemLookupCode = value;
                // Any code change clears the duplicate mark set by MarkDuplicate.
                this.REC.SetParam((int)dorHQItemLink.Param.Duplicate, false);

                if (!string.IsNullOrEmpty(this.REC.HQItemLookupCode))
                    _worksheet.LookupIndex[this.REC.HQItemLookupCode] = this.REC.ID;

                RegisterChange(null);
            }
        }

        public bool Duplicate { get { return REC.GetParam((int)dorHQItemLink.Param.Duplicate); } }
        public HQItemLinkReference Reference
        {
            get
            {
                // Component is checked first, so a row flagged both ways reports Component.
                if (REC.GetParam((int)dorHQItemLink.Param.Component)) return HQItemLinkReference.Component;
                if (REC.GetParam((int)dorHQItemLink.Param.InCollection)) return HQItemLinkReference.InCollection;

                return HQItemLinkReference.None;
            }
        }

        public HQItemLinkAction Action
        {
            get { return this.REC.Action; }
            set
            { 
                // Every assignment resets LinkBroken. Only NewFromHQ sets it again.
                this.REC.LinkBroken = false;

                switch (value)
                {
                    case HQItemLinkAction.Linked:
                        // Setting null and then the store code forces a new lookup, even if the
                        // head-office code already matches. The lookup sets the action.
                        if (HQItemLookupCode == this.REC.ItemLookupCode)
                            HQItemLookupCode = null;
                        HQItemLookupCode = this.REC.ItemLookupCode;
                        // Returns before the final assignment because the lookup has already set
                        // the action, which may not be Linked, for example NewFromStore for a
                        // component row.
                        return;

                    case HQItemLinkAction.NewFromHQ:
                        // Choosing NewFromHQ drops the matched head-office item, so the
                        // HQ-prefixed properties fall back to null, zero or false.
                        this._HQItem = null;
                        this.REC.LinkBroken = true;
                        break;
                }

                this.REC.Action = value;
            }
        }

        public string Description { get { return _item.Description; } }
        public string SubDescription1 { get { return _item.SubDescription1; } }
        public string SubDescription2 { get { return _item.SubDescription2; } }
        public string SubDescription3 { get { return _item.SubDescription3; } }
        public ItemType ItemType { get { return _item.ItemType; } }
        public Boolean Inactive { get { return _item.Inactive; } }
        public decimal Price { get { return _item.Price; } }
        public decimal Cost { get { return _item.Cost; } }
        public int DepartmentID { get { return _item.DepartmentID; } }
        public int CategoryID { get { return _item.CategoryID; } }

        /// <summary>
        /// Each head-office value is null, zero or false while no head-office item is matched.
        /// </summary>
        public string HQDescription { get { return _HQItem == null ? null : _HQItem.Description; } }
        public string HQSubDescription1 { get { return _HQItem == null ? null : _HQItem.SubDescription1; } }
        public string HQSubDescription2 { get { return _HQItem == null ? null : _HQItem.SubDescription2; } }
        public string HQSubDescription3 { get { return _HQItem == null ? null : _HQItem.SubDescription3; } }
        public ItemType HQItemType { get { return _HQItem == null ? 0 : _HQItem.ItemType; } }
        public Boolean HQInactive { get { return _HQItem == null ? false : _HQItem.Inactive; } }
        public decimal? HQPrice { get { return _HQItem == null ? (decimal?)null : _HQItem.Price; } }
        public decimal? HQCost { get { return _HQItem == null ? (decimal?)null : _HQItem.Cost; } }
        public int HQDepartmentID { get { return _HQItem == null ? 0 : _HQItem.DepartmentID; } }
        public int HQCategoryID { get { return _HQItem == null ? 0 : _HQItem.CategoryID; } }

        /// <summary>
        /// Runs on each rows whose parent or tag-along ID equals this record's ID. The dependent
        /// row's matching flag and action are updated for each reference.
        /// </summary>
        private void SetLink(bool linked)
        {
            if (!_worksheet.ParentIndex.ContainsKey(this.ID))
                return;

            foreach (borHQItemLink item in _worksheet)
            {
                if (item._item.ParentItem == this.REC.ID)
                    item.SetLink((int)dorHQItemLink.Param.ParentItem, linked);

                if (item._item.TagAlongItem == this.REC.ID)
                    item.SetLink((int)dorHQItemLink.Param.TagAlongItem, linked);
            }
        }

        private void SetLink(int param, bool linked)
        {
            // The flag is stored as the opposite of linked, so it is set when the referenced item
            // is store-only.
            this.REC.SetParam(param, !linked);

            // Recomputes the dependent row's action. A row with a head-office code and no
            // component or collection reference becomes Linked if a head-office item is matched,
            // or NewFromHQ if not. Otherwise it becomes NewFromStore.
            if (!string.IsNullOrEmpty(HQItemLookupCode) && Reference == HQItemLinkReference.None)
            {
                if (_HQItem == null)
                    this.REC.Action = HQItemLinkAction.NewFromHQ;
                else
                    this.REC.Action = HQItemLinkAction.Linked;
            }
            else
                this.REC.Action = HQItemLinkAction.NewFromStore;

            RegisterChange("Action");
        }

        internal void MarkDuplicate()
        {
            // Set by the worksheet. Cleared again whenever HQItemLookupCode changes.
            this.REC.SetParam((int)dorHQItemLink.Param.Duplicate, true);
            RegisterChange("Duplicate");
        }

        /// <summary>
        /// Sorting handler for IList
        /// </summary>
        public int CompareTo(borHQItemLink item)
        {
            // Orders rows by store lookup code using culture-sensitive comparison.
            return StringComparer.CurrentCulture.Compare(this.ItemLookupCode, item.ItemLookupCode);
        }
    }
}
