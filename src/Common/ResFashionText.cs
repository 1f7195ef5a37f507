/*
 * Looks up the module's texts by key in the embedded resources for the current UI culture, and
 * fills any arguments into the text with the current culture's formatting.
 */
using System.Globalization;
using System.Resources;

namespace MELDADEX.Fashion.Common
{
    /// <summary>
    /// The module's own texts, from ResFashionText.resx.
    /// </summary>
    public static class ResFashionText
    {
        private static readonly ResourceManager Resources =
            new ResourceManager("MELDADEX.Fashion.Common.ResFashionText", typeof(ResFashionText).Assembly);

        public static string Text(string key, params object[] args)
        {
            string text = Resources.GetString(key, CultureInfo.CurrentUICulture);
            // Without arguments the text is returned as stored, so braces in it are never read as
            // placeholders.
            if (args == null || args.Length == 0)
                return text;
            return string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
