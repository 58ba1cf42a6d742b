/*
 * Groups values about a current receipt as plain get/set properties: two strings, five decimal
 * subtotals, a decimal change amount and eight option enum values. It has no logic.
 */
using DraveVex;

namespace DraveVex
{
    public class CurrentRecInfoRes
    {
        /// <summary>
        /// ParamOpenRec and NoSales are typed as strings, not numbers, so a caller needing a number
        /// must parse them.
        /// </summary>
        public string ParamOpenRec { get; set; }
        public string NoSales { get; set; }
        /// <summary>
        /// There is one subtotal per suffix, GA to GE, five in all.
        /// </summary>
        public decimal SubtotalAmountVATGA { get; set; }
        public decimal SubtotalAmountVATGB { get; set; }
        public decimal SubtotalAmountVATGC { get; set; }
        public decimal SubtotalAmountVATGD { get; set; }
        public decimal SubtotalAmountVATGE { get; set; }
        public OptionParamForbiddenVoid OptionParamForbiddenVoid { get; set; }
        public OptionParamVATinReceipt OptionParamVATinReceipt { get; set; }
        public OptionParamDetailedReceipt OptionParamDetailedReceipt { get; set; }
        public OptionParamInitiatedPayment OptionParamInitiatedPayment { get; set; }
        public OptionParamFinalizedPayment OptionParamFinalizedPayment { get; set; }
        public OptionFlagPowerDown OptionFlagPowerDown { get; set; }
        public OptionParamClientReceipt OptionParamClientReceipt { get; set; }
        public decimal ChangeAmount { get; set; }
        public OptionChangeType OptionChangeType { get; set; }
    }
}
