using System.Linq;

namespace MELDADEX.Fashion.Common
{
    /// <summary>
    /// A token of a code or text mask: its marker after '%', its description and a sample.
    /// </summary>
    public class rrMaskTokenBase
    {
        public rrMaskTokenBase(string mask, string description, string sample)
        {
            Mask = mask;
            Description = description;
            Sample = sample;
        }

        public string Mask { get; private set; }
        public string Description { get; private set; }
        public string Sample { get; private set; }

        /// <summary>
        /// The token's text for a sample: a number is padded with zeros to the length, and any text is
        /// cut to it; a length of 0 leaves the sample as it is.
        /// </summary>
        public string Format(string preview, byte length)
        {
            string text = preview ?? string.Empty;
            if (length == 0)
                return text;
            if (text.Length > 0 && text.All(char.IsDigit))
                text = text.PadLeft(length, '0');
            return text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
