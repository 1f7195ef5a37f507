/*
 * Serializable request posted by the item link worksheet: Function is 1 for commit and 0 for fetch
 * and uniqueness checks.
 */
using System;

using MELDADEX.APP.DB;
using MELDADEX.Fashion.DB;

namespace MELDADEX.Fashion.BO
{
    [Serializable]
    public class datHQItemLink
    {
        public int StoreID { get; set; }
        public dorHQItemLink[] Item;
        public int Function { get; set; }
        public int Parameter { get; set; }
        public bool ItemMode { get; set; }
        public bool CheckUniqueItem { get; set; }
    }
}
