using System;

namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// A worksheet row with the local item and the HQ item that it was calculated from.
    /// </summary>
    [Serializable]
    public class doaHQItemLink
    {
        public doaHQItemLink(dorHQItemLink rec)
        {
            REC = rec;
        }

        public dorHQItemLink REC { get; set; }
        public dorItemHQLink Item { get; set; }
        public dorItemHQLink ItemHQ { get; set; }
    }
}
