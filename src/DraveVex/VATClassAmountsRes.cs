/*
 * Holds six decimal amounts, AmntTaxGrA to AmntTaxGrF, one per lettered group, with no logic.
 */
namespace DraveVex
{
    public class VATClassAmountsRes
    {
        public decimal AmntTaxGrA { get; set; }
        public decimal AmntTaxGrB { get; set; }
        public decimal AmntTaxGrC { get; set; }
        public decimal AmntTaxGrD { get; set; }
        public decimal AmntTaxGrE { get; set; }
        public decimal AmntTaxGrF { get; set; }
    }
}
