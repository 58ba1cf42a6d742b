/*
 * Holds fourteen properties of an item record. It shares PLUNo, PLUName, Price, the VAT class and
 * the turnover fields with PLU0Res, but uses typed options instead of a flag byte.
 */
using DraveVex;
using System;

namespace DraveVex
{
    public class PLU1Res
    {
        public decimal PLUNo { get; set; }
        public string PLUName { get; set; }
        public decimal Price { get; set; }
        public OptionPrice OptionPrice { get; set; }
        public OptionVATClass OptionVATClass { get; set; }
        public int BelongToDepNo { get; set; }
        public decimal AlteTaxNum { get; set; }
        public decimal AlteTaxValue { get; set; }
        public decimal TurnoverAmount { get; set; }
        public decimal SoldQuantity { get; set; }
        public decimal NoLastZ { get; set; }
        public DateTime LastZreportDate { get; set; }
        /// <summary>
        /// OptionSingleTr and AlteTaxTurnover have no counterpart in PLU0Res.
        /// </summary>
        public OptionSingleTr OptionSingleTr { get; set; }
        public decimal AlteTaxTurnover { get; set; }
    }
}
