/*
 * Pairs a footer line selector enum with that line's text.
 */
using DraveVex;

namespace DraveVex
{
    public class FooterRes
    {
        public OptionFooterLine OptionFooterLine { get; set; }
		public string FooterText { get; set; }
    }
}
