/*
 * Pairs a header line selector enum with that line's text.
 */
using DraveVex;

namespace DraveVex
{
    public class HeaderRes
	{
		public OptionHeaderLine OptionHeaderLine { get; set; }
		public string HeaderText { get; set; }
	}
}
