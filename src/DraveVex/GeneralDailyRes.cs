/*
 * Holds seven decimals: NoCust, plus No count and Amnt amount pairs for discounts, additions and
 * voids.
 */
namespace DraveVex
{
    public class GeneralDailyRes
    {
        public decimal NoCust { get; set; }
        public decimal NoDisc { get; set; }
        public decimal AmntDisc { get; set; }
        public decimal NoAdd { get; set; }
        public decimal AmntAdd { get; set; }
        public decimal NoVoid { get; set; }
        public decimal AmntVoid { get; set; }
    }
}
