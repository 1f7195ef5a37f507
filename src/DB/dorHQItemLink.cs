using System;
using MELDADEX.APP.DB;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// One row of the HQ item link worksheet.
    /// </summary>
    [Serializable]
    public class dorHQItemLink : dorBase
    {
        /// <summary>
        /// Flags of the row. The worksheet sets Component and InCollection for an unlinked parent and
        /// tag-along item; the row names them ParentItem and TagAlongItem.
        /// </summary>
        public enum Param
        {
            Duplicate = 1,
            Component = 2,
            ParentItem = 2,
            InCollection = 3,
            TagAlongItem = 3
        }

        public int ID { get; set; }
        public int HQID { get; set; }
        public string ItemLookupCode { get; set; }
        public string HQItemLookupCode { get; set; }
        public HQItemLinkAction Action { get; set; }
        public int Rank { get; set; }
        public bool LinkBroken { get; set; }

        /// <summary>
        /// Lowest rank first, so parents reach HQ before their children.
        /// </summary>
        public static int CompareByRank(dorHQItemLink x, dorHQItemLink y)
        {
            return x.Rank.CompareTo(y.Rank);
        }
    }
}
