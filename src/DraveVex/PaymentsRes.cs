/*
 * Holds ten name strings, NamePaym0 to NamePaym9, and one decimal ExRate. String here is the same
 * type as string.
 */
using System;

namespace DraveVex
{
    public class PaymentsRes
	{
		public String NamePaym0 { get; set; }
		public String NamePaym1 { get; set; }
		public String NamePaym2 { get; set; }
		public String NamePaym3 { get; set; }
		public String NamePaym4 { get; set; }
		public String NamePaym5 { get; set; }
		public String NamePaym6 { get; set; }
		public String NamePaym7 { get; set; }
		public String NamePaym8 { get; set; }
		public String NamePaym9 { get; set; }
		public decimal ExRate { get; set; }
	}
}
