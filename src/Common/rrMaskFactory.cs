using System.Collections.Generic;

namespace MELDADEX.Fashion.Common
{
    /// <summary>
    /// The tokens of the masks that build a class's variant item codes and descriptions. A dimension's
    /// code (K) and name (M) are offered where the mask type is 0 and the matrix has three dimensions
    /// (type 1) or one (type 3).
    /// </summary>
    public static class rrMaskFactory
    {
        public static rrMaskTokenBase[] GetCodeMasks(byte type, byte matrix)
        {
            var tokens = new List<rrMaskTokenBase>();
            tokens.Add(new rrMaskTokenBase("C", "Class code", "STYLE"));
            tokens.Add(new rrMaskTokenBase("N", "Number", "1"));
            AddDimensions(tokens, type, matrix);
            return tokens.ToArray();
        }

        public static rrMaskTokenBase[] GetTextMasks(byte type, byte matrix)
        {
            var tokens = new List<rrMaskTokenBase>();
            tokens.Add(new rrMaskTokenBase("D", "Class description", "Shirt"));
            AddDimensions(tokens, type, matrix);
            return tokens.ToArray();
        }

        private static void AddDimensions(List<rrMaskTokenBase> tokens, byte type, byte matrix)
        {
            if (type != 0 || (matrix != 1 && matrix != 3))
                return;
            tokens.Add(new rrMaskTokenBase("K", "Dimension code", "BL"));
            tokens.Add(new rrMaskTokenBase("M", "Dimension name", "Blue"));
        }
    }
}
