/*
 * Holds six decimals, VATrateA to VATrateE and a sixth named AlteTaxeF, with no logic.
 */
namespace DraveVex
{
    public class VATratesRes
	{
		public decimal VATrateA { get; set; }
		public decimal VATrateB { get; set; }
		public decimal VATrateC { get; set; }
		public decimal VATrateD { get; set; }
		public decimal VATrateE { get; set; }
		public decimal AlteTaxeF { get; set; }
	}
}
