/*
 * Pairs a VAT number string with its registration type enum.
 */
using DraveVex;

namespace DraveVex
{
    public class CustomerVATNoRes
	{
		public string CustomerVATNo { get; set; }
		public OptionTypeVATregistration OptionTypeVATregistration { get; set; }
	}
}
