/*
 * Holds three text lines, Line1 to Line3, as strings.
 */
using DraveVex;

namespace DraveVex
{
    public class ServiceWarningMessageRes
	{
		public string Line1 { get; set; }
		public string Line2 { get; set; }
		public string Line3 { get; set; }
	}
}
