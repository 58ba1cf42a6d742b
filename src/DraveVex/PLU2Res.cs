/*
 * Pairs a decimal PLUNo with a decimal AvailQTY and an OptionQTY enum.
 */
using DraveVex;

namespace DraveVex
{
    public class PLU2Res
    {
        public decimal PLUNo { get; set; }
        public decimal AvailQTY { get; set; }
        public OptionQTY OptionQTY { get; set; }
    }
}
