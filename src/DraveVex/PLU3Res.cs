/*
 * Pairs a decimal PLUNo with a Barcode string, and nothing more.
 */
namespace DraveVex
{
    public class PLU3Res
    {
        public decimal PLUNo { get; set; }
        public string Barcode { get; set; }
    }
}
