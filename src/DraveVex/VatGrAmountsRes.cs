/*
 * Holds ten decimals named AmntPmnt0 to AmntPmnt9, the same names and types as DailyRecAmountsRes.
 */
namespace DraveVex
{
    public class VatGrAmountsRes
	{
		public decimal AmntPmnt0 { get; set; }
		public decimal AmntPmnt1 { get; set; }
		public decimal AmntPmnt2 { get; set; }
		public decimal AmntPmnt3 { get; set; }
		public decimal AmntPmnt4 { get; set; }
		public decimal AmntPmnt5 { get; set; }
		public decimal AmntPmnt6 { get; set; }
		public decimal AmntPmnt7 { get; set; }
		public decimal AmntPmnt8 { get; set; }
		public decimal AmntPmnt9 { get; set; }
	}
}
