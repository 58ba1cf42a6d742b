/*
 * Holds VATNo and FMnumber strings plus a registration type enum.
 */
using DraveVex;

namespace DraveVex
{
    public class VATNumberRes
	{
		public string VATNo { get; set; }
		public string FMnumber { get; set; }
		public OptionTypeVATregistration OptionTypeVATregistration { get; set; }
	}
}
