/*
 * Holds a decimal Number with Name and Password strings.
 */
namespace DraveVex
{
    public class OperatorNamePasswordRes
	{
		public decimal Number { get; set; }
		public string Name { get; set; }
		public string Password { get; set; }
	}
}
