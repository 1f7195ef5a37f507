using System;
using MELDADEX.RMS.DB;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// An item class with its components and its variant items.
    /// </summary>
    [Serializable]
    public class doaItemMatrix
    {
        public doaItemMatrix(dorItemClass rec)
        {
            REC = rec;
        }

        public dorItemClass REC { get; set; }
        public dorItemClassComponentBase[] Component { get; set; }
        public dorItem[] Item { get; set; }
        public dorItemBase[] ItemBase { get; set; }
    }
}
