/*
 * Wraps one item data record for editing inside a boICWItemList. Editable properties write through
 * to the record and call RegisterChange with the property name. Price and cost setters round the
 * value first, using the list's RoundPrice or the cost rounding setting. Delete, Update and Resync
 * hand this row back to the owning list, which carries out the operation.
 */
using System.ComponentModel;

using MELDADEX.APP.BO;
using MELDADEX.Fashion.DB;

using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.Fashion.BO
{
    public class borICWItem : borBase<dorICWItemBase>, IRecordDelete, IRecordUpdate, IRecordResync
    {
        /// <summary>
        /// The owning list, set once in the constructor. It supplies the binding list, the rounding
        /// rules and the Delete, Update and Resync operations.
        /// </summary>
        private boICWItemList list;

        #region Framework methods

        /// <summary>
        /// A null parent is rejected before RecordInit, so list is never null afterwards.
        /// </summary>
        internal borICWItem(boICWItemList parent, dorICWItemBase rec)
        {
            if(parent == null)
                throw new System.ArgumentNullException("parent");

            list = parent;
            RecordInit(rec);
        }

        internal boICWItemList ItemList
        {
            get
            {
                return list;
            }
        }

        /// <summary>
        /// The base class gets the owning list's binding list as the collection this row belongs
        /// to.
        /// </summary>
        protected override IBindingList RecordList
        {
            get
            {
                return list.List;
            }
        }

        #endregion

        #region Public properties

        /// Unique ID of the record. Zero means new or invalid record.
        /// 
        public override int ID
        {
            get
            {
                return REC.ID;
            }
        }

        /// <summary>
        /// Lookup code for the item. It can be UPC code, stock number, etc.
        /// </summary>
        ///
        public string ItemLookupCode
        {
            // The lookup code has no setter here, and neither do ItemType, DepartmentID and
            // CategoryID.
            get
            {
                return REC.ItemLookupCode;
            }
        }

        public string Description
        {
            get
            {
                return REC.Description;
            }
            set
            {
                REC.Description = value;
                RegisterChange("Description");
            }
        }

        /// <summary>
        /// The three sub-descriptions are independent text fields, each registered under its own
        /// name.
        /// </summary>
        public string SubDescription1
        {
            get
            {
                return REC.SubDescription1;
            }
            set
            {
                REC.SubDescription1 = value;
                RegisterChange("SubDescription1");
            }
        }

        public string SubDescription2
        {
            get
            {
                return REC.SubDescription2;
            }
            set
            {
                REC.SubDescription2 = value;
                RegisterChange("SubDescription2");
            }
        }

        public string SubDescription3
        {
            get
            {
                return REC.SubDescription3;
            }
            set
            {
                REC.SubDescription3 = value;
                RegisterChange("SubDescription3");
            }
        }

        public string BinLocation
        {
            get
            {
                return REC.BinLocation;
            }
            set
            {
                REC.BinLocation = value;
                RegisterChange("BinLocation");
            }
        }

        public ItemType ItemType
        {
            get
            {
                return REC.ItemType;
            }
        }

        public bool Inactive
        {
            get
            {
                return REC.Inactive;
            }
            set
            {
                REC.Inactive = value;
                RegisterChange("Inactive");
            }
        }

        public string ExtendedDescription
        {
            get
            {
                return REC.ExtendedDescription;
            }
            set
            {
                REC.ExtendedDescription = value;
                RegisterChange("ExtendedDescription");
            }
        }

        public int DepartmentID
        {
            get
            {
                return REC.DepartmentID;
            }
        }

        public int CategoryID
        {
            get
            {
                return REC.CategoryID;
            }
        }

        public decimal Price
        {
            get
            {
                return REC.Price;
            }
            set
            {
                // The value is rounded before storage through the list's RoundPrice. That uses a
                // PriceRound handler if one is set; otherwise it applies Math.Round to the
                // configured price digits, which rounds half to even, so 10.125 with 2 digits
                // becomes 10.12.
                REC.Price = ItemList.RoundPrice(value);
                // Listeners are told that Profit changed before Price itself is registered; the
                // Cost setter does the same.
                NotifyChanges("Profit");
                RegisterChange("Price");
            }
        }

        public decimal PriceA
        {
            get
            {
                return REC.PriceA;
            }
            set
            {
                // PriceA, PriceB and PriceC use the same RoundPrice as Price but do not raise
                // Profit.
                REC.PriceA = ItemList.RoundPrice(value);
                RegisterChange("PriceA");
            }
        }

        public decimal PriceB
        {
            get
            {
                return REC.PriceB;
            }
            set
            {
                REC.PriceB = ItemList.RoundPrice(value);
                RegisterChange("PriceB");
            }
        }

        public decimal PriceC
        {
            get
            {
                return REC.PriceC;
            }
            set
            {
                REC.PriceC = ItemList.RoundPrice(value);
                RegisterChange("PriceC");
            }
        }

        public decimal Cost
        {
            get
            {
                return REC.Cost;
            }
            set
            {
                // Cost applies Math.Round with the cost rounding digits directly; the list's
                // PriceRound handler does not apply to it.
                REC.Cost = System.Math.Round(value, (int)ItemList.ContextHelper.Core.Settings.General.Rounding.Cost);
                NotifyChanges("Profit");
                RegisterChange("Cost");
            }
        }

        public decimal ReplacementCost
        {
            get
            {
                return REC.ReplacementCost;
            }
            set
            {
                // The rounded value is stored in both ReplacementCost and Cost, so 4.5678 with 2
                // cost digits sets both to 4.57. Only ReplacementCost is registered, and Profit is
                // not raised.
                REC.ReplacementCost = REC.Cost = System.Math.Round(value, (int)ItemList.ContextHelper.Core.Settings.General.Rounding.Cost);
                RegisterChange("ReplacementCost");
            }
        }

        /// <summary>
        /// ReorderPoint, RestockLevel and Weight are stored as given, with no rounding.
        /// </summary>
        public double ReorderPoint
        {
            get
            {
                return REC.ReorderPoint;
            }
            set
            {
                REC.ReorderPoint = value;
                RegisterChange("ReorderPoint");
            }
        }

        public double RestockLevel
        {
            get
            {
                return REC.RestockLevel;
            }
            set
            {
                REC.RestockLevel = value;
                RegisterChange("RestockLevel");
            }
        }

        public double Weight
        {
            get
            {
                return REC.Weight;
            }
            set
            {
                REC.Weight = value;
                RegisterChange("Weight");
            }
        }

        /// <summary>
        /// Item class fields are read-only here. aoICWItem deletes the class along with the item
        /// when ItemClassID is not zero.
        /// </summary>
        public int ItemClassID
        {
            get
            {
                return REC.ItemClassID;
            }
        }

        public string ItemClassCode
        {
            get
            {
                return REC.ItemClassCode;
            }
        }

        public string ItemClassDetail1
        {
            get
            {
                return REC.ItemClassDetail1;
            }
        }

        public string ItemClassDetail2
        {
            get
            {
                return REC.ItemClassDetail2;
            }
        }

        public string ItemClassDetail3
        {
            get
            {
                return REC.ItemClassDetail3;
            }
        }

        #endregion

        // Public methods.

        #region IRecordDelete Members

        public void Delete()
        {
            // Deletion is carried out by the owning list, which receives this row.
            list.Delete(this);
        }

        #endregion

        #region IRecordUpdate Members

        public void Update()
        {
            // Saving also goes through the owning list.
            list.Update(this);
        }

        #endregion

        #region IRecordResync Members

        public bool Resync()
        {
            // Returns the owning list's result for resynchronizing this row.
            return list.Resync(this);
        }

        #endregion
    }
}
