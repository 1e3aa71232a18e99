/*
 * Text plus coloured index ranges over it. The range list starts empty rather than null, and each
 * range defaults to black.
 */
using System.Collections.Generic;
using System.Drawing;

namespace NormeTix.LocalModels
{
    public class StyledString
    {
        public string String { get; set; }

        public List<ColouredRange> ColouredRanges { get; set; } = new List<ColouredRange>();

        public class ColouredRange
        {
            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public Color Colour { get; set; } = NormeTix.Colour.Black;
        }
    }
}
