/*
 * Tests the mask editor, which parses a mask string into a prefix and a list of token entries,
 * each with a length, suffix text and trailing spaces, and rebuilds Mask, FullMask and Preview
 * from them. Add, Delete and Swap edit the entry list and return an index, or -1 when refused. In
 * the first test every edit, including entry property changes, raises one PropertyChanged.
 */
using System.Collections.Generic;
using System.Linq;
using MELDADEX.Fashion.BO;
using Xunit;

namespace MELDADEX.Fashion.Tests
{
    public class MaskEditorTests
    {
        private static borMaskEditor[] Entries(boMaskEditor editor)
        {
            return editor.List.Cast<borMaskEditor>().ToArray();
        }

        private static int Add(boMaskEditor editor, string mask)
        {
            // Adds the offered token with the given mask letter, and Single fails the test if that
            // token is not offered.
            return editor.Add(editor.Tokens.Single(t => t.Mask == mask));
        }

        [Fact]
        public void AMaskIsParsedEditedAndRebuilt()
        {
            // The text before the first marker and the two trailing spaces are kept apart from the
            // entries: Mask drops both, and FullMask restores the prefix.
            var editor = new boMaskEditor("AB%K{3}-%M  ", true, 0, 1, 3);
            var entries = Entries(editor);
            Assert.Equal("AB", editor.Prefix);
            Assert.Equal(new object[] { "K", (byte)3, "-", (byte)0, "M", (byte)0, "", (byte)2 },
                new object[] { entries[0].Mask, entries[0].Length, entries[0].Suffix, entries[0].Spaces, entries[1].Mask, entries[1].Length, entries[1].Suffix, entries[1].Spaces });
            Assert.Equal("%K{3}-%M", editor.Mask);
            Assert.Equal("AB%K{3}-%M", editor.FullMask);
            Assert.Equal("ABBL-BlueBlue", editor.Preview);

            var changes = new List<string>();
            editor.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // A new entry is appended, so its index is 2.
            Assert.Equal(2, Add(editor, "N"));
            var number = Entries(editor)[2];
            number.Length = 3;
            entries[1].Spaces = 0;
            entries[1].Suffix = "/";
            entries[0].Preview = "RED";
            Assert.Equal("%K{3}-%M/%N{3}", editor.Mask);
            Assert.Equal("ABRED-BlueBlue/001", editor.Preview);

            // Delete returns the index of the removed entry, and its text leaves the mask with it.
            Assert.Equal(0, editor.Delete(entries[0]));
            Assert.Equal("%M/%N{3}", editor.Mask);
            // Six edits since subscribing give six notifications.
            Assert.Equal(6, changes.Count);
        }

        [Fact]
        public void ASecondNumberAndDimensionsOverTheCountAreRefused()
        {
            // With a number already present a second N is refused, M is refused as well here, and
            // C is accepted at index 2.
            var editor = new boMaskEditor("%N%K", true, 0, 3, 3);
            Assert.Equal(-1, Add(editor, "N"));
            Assert.Equal(-1, Add(editor, "M"));
            Assert.Equal(2, Add(editor, "C"));

            // With the fourth argument at 2 the K token is not offered at all.
            Assert.DoesNotContain(new boMaskEditor("", true, 0, 2, 3).Tokens, t => t.Mask == "K");
        }

        [Fact]
        public void ThePreviewRepeatsTheLastDimensionAndSkipsThoseOverTheLimit()
        {
            Assert.Equal("BLBLBL-", new boMaskEditor("%K-", true, 0, 1, 0).Preview);

            var editor = new boMaskEditor("%K{1}%M%K%N%N", true, 0, 1, 2);
            Assert.Equal("%K{1}%M%K%N%N", editor.Mask);
            Assert.Equal("BBlue1", editor.Preview);
        }

        [Fact]
        public void SwapMovesAnEntryButNotPastEitherEnd()
        {
            var editor = new boMaskEditor("%C-%N", true, 0, 0, 0);
            var entries = Entries(editor);
            // Moving the first entry up or the last down returns -1, while moving the first down
            // returns its new index 1 and carries its suffix along.
            Assert.Equal(-1, editor.Swap(entries[0], true));
            Assert.Equal(-1, editor.Swap(entries[1], false));
            Assert.Equal(1, editor.Swap(entries[0], false));
            Assert.Equal("%N%C-", editor.Mask);
            Assert.Equal("1STYLE-", editor.Preview);
        }

        [Fact]
        public void UnknownMarkersStayInTheText()
        {
            var editor = new boMaskEditor("X%Q1%C%Z", true, 0, 0, 0);
            // The unknown %Q marker stays in the prefix and %Z in the suffix, so FullMask gives
            // back the input unchanged.
            Assert.Equal("X%Q1", editor.Prefix);
            Assert.Equal("%Z", Entries(editor).Single().Suffix);
            Assert.Equal("X%Q1%C%Z", editor.FullMask);
        }

        [Fact]
        public void ATextMaskKeepsASpaceAfterItsEntries()
        {
            // With false as the second argument, the last parsed entry gets one space.
            var editor = new boMaskEditor("%D%M", false, 0, 1, 0);
            Assert.Equal(new byte[] { 0, 1 }, Entries(editor).Select(e => e.Spaces));
            Add(editor, "D");
            Add(editor, "M");
            // Entries added to this mask are separated by single spaces.
            Assert.Equal("%D%M %D %M", editor.Mask);
            Assert.Equal("ShirtBlue Shirt Blue", editor.Preview);
        }
    }
}
