namespace MELDADEX.Fashion.Common
{
    /// <summary>
    /// A token placed in a mask, with its length, suffix, trailing spaces and preview sample.
    /// </summary>
    public class rrMaskEntry
    {
        private string _suffix = string.Empty;

        public rrMaskEntry(rrMaskTokenBase token)
        {
            Token = token;
            Preview = token.Sample;
        }

        public rrMaskTokenBase Token { get; private set; }
        public byte Length { get; set; }
        public byte Spaces { get; set; }
        public string Preview { get; set; }

        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value ?? string.Empty; }
        }
    }
}
