/*
 * Holds one row of the view ICW_Item as doICWItem reads it: the item's own columns plus the item
 * class it belongs to, with that class's code and detail values. The @ parameters in doICWItem's
 * Update and delete statements are named after these properties.
 */
using System;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.DB;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// A row of the view ICW_Item: an item with its class membership.
    /// </summary>
    [Serializable]
    public class dorICWItemBase : dorBase
    {
        public int ID { get; set; }
        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
        public string SubDescription1 { get; set; }
        public string SubDescription2 { get; set; }
        public string SubDescription3 { get; set; }
        public string BinLocation { get; set; }
        public ItemType ItemType { get; set; }
        public bool Inactive { get; set; }
        public string ExtendedDescription { get; set; }
        public int DepartmentID { get; set; }
        public int CategoryID { get; set; }
        public decimal Price { get; set; }
        public decimal PriceA { get; set; }
        public decimal PriceB { get; set; }
        public decimal PriceC { get; set; }
        public decimal Cost { get; set; }
        public decimal ReplacementCost { get; set; }
        public double ReorderPoint { get; set; }
        public double RestockLevel { get; set; }
        public double Weight { get; set; }
        /// <summary>
        /// DeleteClass uses this together with ID to remove just this membership, and Select
        /// filters on the view's column of this name when given a key other than 0.
        /// </summary>
        public int ItemClassID { get; set; }
        public string ItemClassCode { get; set; }
        public string ItemClassDetail1 { get; set; }
        public string ItemClassDetail2 { get; set; }
        public string ItemClassDetail3 { get; set; }
    }
}
