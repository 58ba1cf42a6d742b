/*
 * Holds sixteen properties of one item record, among them AvailableQTY, Barcode and AlteTaxAmount,
 * which PLU1Res lacks.
 */
using DraveVex;
using System;

namespace DraveVex
{
    public class PLU0Res
    {
        public decimal PLUNo { get; set; }
        public string PLUName { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// FlagsPricePLU is a raw Byte here, where PLU1Res carries an OptionPrice enum instead.
        /// </summary>
        public Byte FlagsPricePLU { get; set; }
        public OptionVATClass OptionVATClass { get; set; }
        /// <summary>
        /// BelongToDepNo is an int, unlike the decimal numbers elsewhere in this class.
        /// </summary>
        public int BelongToDepNo { get; set; }
        public decimal AlteTaxNum { get; set; }
        public decimal AlteTaxValue { get; set; }
        public decimal TurnoverAmount { get; set; }
        public decimal SoldQuantity { get; set; }
        public decimal LastZrepNum { get; set; }
        public DateTime LastZreportDate { get; set; }
        public decimal AvailableQTY { get; set; }
        public string Barcode { get; set; }
        public decimal AlteTaxAmount { get; set; }
        public decimal Category { get; set; }
    }
}
