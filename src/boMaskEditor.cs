/*
 * Edits a formatting mask made of a literal prefix and a series of '%'-marked tokens, each
 * optionally followed by '{length}', literal suffix text and padding spaces. The constructor loads
 * the token set for the code or text variant, parses the given mask into borMaskEditor rows, then
 * rebuilds the mask text and preview. Row edits, Add, Delete, Swap and the Prefix setter all end
 * in NotifyChanged, which rebuilds Mask and Preview and raises PropertyChanged. In code mode, Add
 * allows at most one N token and caps K and M tokens by the dimension count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;

using MELDADEX.Fashion.Common;

namespace MELDADEX.Fashion.BO
{
    public class boMaskEditor : INotifyPropertyChanged
    {
        internal const char TokenSeparator = '%';
        internal const char OpenBrace = '{';
        internal const char CloseBrace = '}';
        internal const char Space = ' ';
        private const string DelMask = "N";
        private const string NameMask = "M";
        private const string CodeMask = "K";
        private const byte MaxTextTokens = 3;
        private List<rrMaskTokenBase> tokenList;
        private BindingList<borMaskEditor> entries;
        private string prefix;
        private string maskText;
        private string preview;
        private bool isCode;
        private byte maskType;
        private byte matrixType;
        private byte dimLimit;

        public boMaskEditor(string mask, bool code, byte type, byte matrix, byte dimcount)
        {
            tokenList = new List<rrMaskTokenBase>();
            entries = new BindingList<borMaskEditor>();

            isCode = code;
            maskType = type;
            matrixType = matrix;
            // Clamps the requested dimension count to 1..3: zero or anything above MaxTextTokens
            // becomes 3, so dimcount 5 gives 3 and dimcount 2 stays 2.
            dimLimit = dimcount == 0 || dimcount > MaxTextTokens ? MaxTextTokens : dimcount;

            rrMaskTokenBase[] tokens = null;

            // Code and text masks draw on different token sets. The factory may return null, in
            // which case Tokens is empty and ParseMask matches no token.
            if(code)
                tokens = rrMaskFactory.GetCodeMasks(type, matrix);
            else
                tokens = rrMaskFactory.GetTextMasks(type, matrix);

            if(tokens != null)
                tokenList.AddRange(tokens);

            // ParseMask must set the prefix and entries before ReformatMask builds the text from
            // them.
            ParseMask(mask, tokens);
            ReformatMask();
        }

        public ReadOnlyCollection<rrMaskTokenBase> Tokens
        {
            get
            {
                return tokenList.AsReadOnly();
            }
        }

        public IBindingList List
        {
            get
            {
                return entries;
            }
        }

        public string FullMask
        {
            get
            {
                return prefix + maskText;
            }
        }

        public string Mask
        {
            get
            {
                return maskText;
            }
        }

        public string Preview
        {
            get
            {
                return preview;
            }
        }

        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                prefix = value;
                // NotifyChanged rebuilds the preview, which begins with the prefix.
                NotifyChanged();
            }
        }

        public int Add(rrMaskTokenBase token)
        {
            if(token == null)
                return -1;

            rrMaskEntry entry;

            // These limits apply only to code masks; text masks accept any token any number of
            // times.
            if(isCode)
            {
                // Only one delete token is allowed.
                if(token.Mask == DelMask)
                    foreach(borMaskEditor item in entries)
                        if(item.Mask == DelMask)
                            return -1;

                // Name and code marks are limited to the dimension count.
                if(token.Mask == CodeMask || token.Mask == NameMask)
                {
                    byte count = 0;

                    foreach(borMaskEditor item in entries)
                        if(item.Mask == CodeMask || item.Mask == NameMask)
                            count++;

                    if(count >= DimCount)
                        return -1;
                }
            }

            entry = new rrMaskEntry(token);

            // Text entries start with one trailing space, which AppendSuffix writes after the
            // token in both mask and preview.
            if(!isCode)
                entry.Spaces = 1;

            entries.Add(new borMaskEditor(this, entry));
            ReformatMask(); // Change both qualifier and preview.
            NotifyChanged();
            // Returns the new row's index, which is the last one, or -1 when the token is null or
            // rejected by a code-mask limit.
            return entries.Count - 1;
        }

        public int Delete(borMaskEditor bor)
        {
            if(bor == null)
                return -1;

            int index = entries.IndexOf(bor);
            
            if(index < 0)
                return -1;

            entries.RemoveAt(index);
            ReformatMask(); // Change both qualifier and preview.
            NotifyChanged();
            // Returns the index the row occupied, or -1 when the row is null or not in the list.
            return index;
        }

        public int Swap(borMaskEditor bor, bool up)
        {
            if(bor == null)
                return -1;

            int index = entries.IndexOf(bor);
            
            if(index < 0)
                return -1;

            int newIndex = index;

            if(up)
                newIndex--;
            else
                newIndex++;

            // Moving the first row up or the last row down is refused. With three rows, moving
            // index 2 down targets 3 and returns -1.
            if(newIndex < 0 || newIndex >= entries.Count)
                return -1;

            borMaskEditor item = entries[newIndex];
            entries[index] = item;
            entries[newIndex] = bor;

            ReformatMask(); // Change both qualifier and preview.
            NotifyChanged();
            return newIndex;
        }

        /// <summary>
        /// Rebuilds Mask from every row, and Preview from the prefix plus each row's preview text
        /// and suffix. Every row reaches the mask text, but in code mode some previews are dropped
        /// or repeated.
        /// </summary>
        private void ReformatMask()
        {
            var maskBuilder = new StringBuilder();
            var prevBuilder = new StringBuilder(prefix);
            bool hasDelete = false;
            byte pairCount = 0;
            byte pairIndex = 0;
            byte pairLimit = 0;

            // pairLimit is the number of K/M previews to show: DimCount clamped to dimLimit.
            // pairCount is how many K or M rows exist. Both stay 0 for text masks or when DimCount
            // is 0.
            if(isCode)
            {
                pairLimit = DimCount;

                if(pairLimit > 0)
                {
                    if(pairLimit > dimLimit)
                        pairLimit = dimLimit;

                    foreach(borMaskEditor item in entries)
                        if(item.Mask == CodeMask || item.Mask == NameMask)
                            pairCount++;
                }
            }

            foreach(borMaskEditor item in entries)
            {
                bool skip = false;

                if(isCode)
                {
                    // Only the first N row contributes a preview; later N rows still keep their
                    // mask text and suffix.
                    if(item.Mask == DelMask)
                    {
                        if(hasDelete)
                            skip = true;
                        else
                            hasDelete = true;
                    }

                    if(item.Mask == CodeMask || item.Mask == NameMask)
                    {
                        pairIndex++;

                        // K and M rows past pairLimit are left out of the preview. The last K/M
                        // row repeats its preview once per unfilled slot. For example, with
                        // pairLimit 3 and one K row, pairIndex 1 equals pairCount 1, so two
                        // padding previews are added and then its own, three in all. With
                        // pairLimit 0, every K/M row is skipped.
                        if(pairIndex > pairLimit)
                            skip = true;
                        else
                            if(pairIndex == pairCount)
                            {
                                int pad = 0;

                                while(pad < pairLimit - pairIndex)
                                {
                                    item.AppendPreview(prevBuilder);
                                    pad++;
                                }
                            }
                    }
                }

                item.AppendMask(maskBuilder);
                item.AppendSuffix(maskBuilder);

                // A skipped row loses only its token preview; its suffix and spaces are still
                // appended below.
                if(!skip)
                    item.AppendPreview(prevBuilder);

                item.AppendSuffix(prevBuilder);
            }

            // Trailing spaces are trimmed from both strings, so the padding of the last row never
            // shows in Mask or Preview.
            maskText = maskBuilder.ToString().TrimEnd();
            preview = prevBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// Splits on '%'. The first part is the prefix; each later part is matched against a token
        /// mask, optionally followed by '{n}' and then literal text. For example, "AB%K{3}-%N "
        /// with tokens K and N gives prefix "AB", a K row with Length 3 and Suffix "-", and an N
        /// row with an empty Suffix and Spaces 1.
        /// </summary>
        private void ParseMask(string mask, rrMaskTokenBase[] tokens)
        {
            entries.Clear();
            prefix = string.Empty;

            if(string.IsNullOrEmpty(mask))
                return;

            // Split tokens by '%'.
            // First is prefix, others are '%' + token + '{'len'}' + any trailing padding spaces

            var parts = mask.Split(new char[] { TokenSeparator });

            if(parts == null || parts.Length < 1)
                return;

            var parsed = new List<rrMaskEntry>();
            
            prefix = parts[0]; // The prefix.

            for(int i = 1; i < parts.Length; i++)
            {
                string next = parts[i];
                rrMaskTokenBase found = null;

                // The longest token marker shall be applied.
                // e.g. if there are "E" and "ED" markers, "ED" shall be selected.
                foreach(rrMaskTokenBase token in tokens ?? new rrMaskTokenBase[0])
                    if(next.StartsWith(token.Mask))
                        if(found == null)
                            found = token;
                        else
                            if(token.Mask.Length > found.Mask.Length)
                                found = token;

                // An unmatched part is literal text. The '%' removed by Split is restored, and the
                // text is appended to the previous row's suffix, or to the prefix if no row exists
                // yet.
                if(found == null)
                {
                    if(parsed.Count > 0)
                    {
                        rrMaskEntry last = parsed[parsed.Count - 1];
                        last.Suffix = last.Suffix + TokenSeparator + next;
                    }
                    else
                        prefix = prefix + TokenSeparator + next;

                    continue;
                }

                var entry = new rrMaskEntry(found);
                string rest = next.Substring(found.Mask.Length);

                // Parse the trailing length.
                if(rest.StartsWith(OpenBrace.ToString()))
                {
                    int close = rest.IndexOf(CloseBrace.ToString());

                    // A missing '}', or a length that does not parse as a byte such as {300},
                    // leaves the brace text in the suffix and Length as the rrMaskEntry
                    // constructor set it.
                    if(close > 0)
                    {
                        byte size;

                        if(byte.TryParse(rest.Substring(1, close - 1), out size))
                        {
                            entry.Length = size;
                            rest = rest.Substring(close + 1);
                        }
                    }
                }

                entry.Suffix = rest;
                parsed.Add(entry);
            }

            // Turn trailing spaces of each suffix into a space count.
            foreach(rrMaskEntry entry in parsed)
            {
                // Each trailing space adds one to Spaces, so suffix "- " becomes "-" with Spaces
                // 1; AppendSuffix writes the spaces back.
                while(entry.Suffix.EndsWith(Space.ToString()))
                {
                    entry.Spaces += 1;
                    entry.Suffix = entry.Suffix.Remove(entry.Suffix.Length - 1);
                }
            }

            // Put at least one space after the last item in text mask
            if(!isCode && parsed.Count > 0 && parsed[parsed.Count - 1].Spaces == 0)
                parsed[parsed.Count - 1].Spaces = 1;

            foreach(rrMaskEntry entry in parsed)
            {
                entries.Add(new borMaskEditor(this, entry));
            }
        }

        private byte DimCount
        {
            get
            {
                // Only mask type 0 has dimensions: matrix type 1 allows three K/M tokens and
                // matrix type 3 allows one. Any other combination gives 0, which makes Add reject
                // every K and M token.
                if(maskType != 0)
                    return 0;

                switch(matrixType)
                {
                    case 1:
                        return MaxTextTokens;
                    case 3:
                        return 1;
                }

                return 0;
            }
        }

        internal void NotifyChanged()
        {
            ReformatMask();

            // A null property name signals that all properties may have changed, which covers
            // Mask, FullMask, Preview and Prefix at once.
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// One editable row of the mask editor, wrapping a single rrMaskEntry. Setters write straight
    /// into the entry and raise their own PropertyChanged with the field name. They then call the
    /// owner's NotifyChanged so the mask text and preview are rebuilt.
    /// </summary>
    public class borMaskEditor : INotifyPropertyChanged
    {
        public static class Field
        {
            public const string Mask = "Mask";
            public const string Description = "Description";
            public const string Length = "Length";
            public const string Suffix = "Suffix";
            public const string Spaces = "Spaces";
            public const string Preview = "Preview";
        }

        private boMaskEditor owner;
        private rrMaskEntry maskEntry;

        internal borMaskEditor(boMaskEditor parent, rrMaskEntry entry)
        {
            if(parent == null)
                throw new ArgumentNullException("parent");

            if(entry == null)
                throw new ArgumentNullException("entry");

            owner = parent;
            maskEntry = entry;
        }

        public string Mask
        {
            get
            {
                return maskEntry.Token.Mask;
            }
        }

        public string Description
        {
            get
            {
                return maskEntry.Token.Description;
            }
        }

        public byte Length
        {
            get
            {
                return maskEntry.Length;
            }
            set
            {
                maskEntry.Length = value;
                NotifyChange(Field.Length);
            }
        }

        public string Suffix
        {
            get
            {
                return maskEntry.Suffix;
            }
            set
            {
                maskEntry.Suffix = value;
                NotifyChange(Field.Suffix);
            }
        }

        public byte Spaces
        {
            get
            {
                return maskEntry.Spaces;
            }
            set
            {
                maskEntry.Spaces = value;
                NotifyChange(Field.Spaces);
            }
        }

        public string Preview
        {
            get
            {
                return maskEntry.Preview;
            }
            set
            {
                maskEntry.Preview = value;
                NotifyChange(Field.Preview);
            }
        }

        /// <summary>
        /// Writes '%' and the token mask, plus '{n}' when Length is not zero; K with Length 3 gives
        /// "%K{3}". This is the same form ParseMask reads.
        /// </summary>
        internal void AppendMask(StringBuilder builder)
        {
            builder.AppendFormat("{0}{1}", boMaskEditor.TokenSeparator, Mask);

            if(Length <= 0)
                return;

            builder.AppendFormat("{0}{1}{2}", boMaskEditor.OpenBrace, Length, boMaskEditor.CloseBrace);
        }

        internal void AppendPreview(StringBuilder builder)
        {
            builder.Append(maskEntry.Token.Format(Preview, Length));
        }

        /// <summary>
        /// Writes the literal suffix followed by Spaces space characters, so Suffix "-" with Spaces
        /// 2 gives "-  ".
        /// </summary>
        internal void AppendSuffix(StringBuilder builder)
        {
            if(!string.IsNullOrEmpty(this.Suffix))
                builder.Append(this.Suffix);

            if(Spaces > 0)
                builder.Append(string.Empty.PadRight(Spaces, boMaskEditor.Space));
        }

        private void NotifyChange(string fieldName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(fieldName));

            // The owner is notified after this row's listeners, so the rebuilt Mask and Preview
            // are announced last.
            owner.NotifyChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
