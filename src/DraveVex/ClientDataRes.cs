/*
 * Holds one customer record as nine get/set properties: two decimals and seven strings, four of
 * them numbered free lines. It has no logic or validation.
 */
namespace DraveVex
{
    public class ClientDataRes
    {
        public decimal CustomerNum { get; set; }
        public string CustomerVatN { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddr { get; set; }
        public string FreeLine1 { get; set; }
        public string FreeLine2 { get; set; }
        public string FreeLine3 { get; set; }
        public string FreeLine4 { get; set; }
        public decimal CustTurn { get; set; }
    }
}
