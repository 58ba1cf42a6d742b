/*
 * Holds OpNo and ten decimal amounts, AmountPayment0 to AmountPayment9. These are the same eleven
 * properties as OperCountersRes, without the trailing decimal found in OperPORes and OperRARes.
 */
namespace DraveVex
{					
    public class OperRecAmountsRes
    {
        public decimal OpNo { get; set; }
        public decimal AmountPayment0 { get; set; }
        public decimal AmountPayment1 { get; set; }
        public decimal AmountPayment2 { get; set; }
        public decimal AmountPayment3 { get; set; }
        public decimal AmountPayment4 { get; set; }
        public decimal AmountPayment5 { get; set; }
        public decimal AmountPayment6 { get; set; }
        public decimal AmountPayment7 { get; set; }
        public decimal AmountPayment8 { get; set; }
        public decimal AmountPayment9 { get; set; }
    }
}
