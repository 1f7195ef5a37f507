using System;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.DB;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// An item or item class as the link worksheet compares it, locally or in HQ.
    /// </summary>
    [Serializable]
    public class dorItemHQLink : dorBase
    {
        public int ID { get; set; }
        public int HQID { get; set; }
        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
        public string SubDescription1 { get; set; }
        public string SubDescription2 { get; set; }
        public string SubDescription3 { get; set; }
        public ItemType ItemType { get; set; }
        public bool Inactive { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public int DepartmentID { get; set; }
        public int CategoryID { get; set; }
        public int ParentItem { get; set; }
        public int TagAlongItem { get; set; }
    }

    /// <summary>
    /// An item's class component, whose HQID is its class's HQID.
    /// </summary>
    [Serializable]
    public class dorItemClassComponentHQ : MELDADEX.RMS.DB.dorItemClassComponentBase
    {
    }

    /// <summary>
    /// An item's supplier entry, whose HQID is its supplier's HQID.
    /// </summary>
    [Serializable]
    public class dorSupplierListHQ : MELDADEX.RMS.DB.dorSupplierList
    {
    }
}
