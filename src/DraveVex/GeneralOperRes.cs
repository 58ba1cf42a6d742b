/*
 * Holds eight decimals: OpNo and NoCustomers, then the count and amount pairs of GeneralDailyRes
 * spelled out in full names.
 */
namespace DraveVex
{
    public class GeneralOperRes
    {
        public decimal OpNo { get; set; }
        public decimal NoCustomers { get; set; }
        public decimal NoDiscounts { get; set; }
        public decimal AmountDiscounts { get; set; }
        public decimal NoAdditions { get; set; }
        public decimal AmountAdditions { get; set; }
        public decimal NoVoids { get; set; }
        public decimal AmountVoids { get; set; }
    }
}
