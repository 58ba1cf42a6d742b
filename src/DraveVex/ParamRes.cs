/*
 * Holds a decimal NoPOS and six option enum settings, one property each. It has no logic and no
 * defaults beyond the type defaults.
 */
using DraveVex;

namespace DraveVex
{
    public class ParamRes
	{
		public decimal NoPOS { get; set; }
		public OptionPrintLogo OptionPrintLogo { get; set; }
		public OptionAutoOpenDrawer OptionAutoOpenDrawer { get; set; }
		public OptionAutoCut OptionAutoCut { get; set; }
		public OptionExternalDispManagement OptionExternalDispManagement { get; set; }
		public OptionEnableCurrency OptionEnableCurrency { get; set; }
		public OptionUSBHost OptionUSBHost { get; set; }
	}
}
