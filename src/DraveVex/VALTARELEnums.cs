/*
 * Named integer codes for option settings. Most values fall in the printable ASCII range, so
 * casting one to char gives a single character; for example, 48 gives '0' and 49 gives '1'. None
 * of the enums is used in this file. Several enums share the same underlying values, so converting
 * between them by number keeps the meaning.
 */
namespace DraveVex
{
    /// <summary>
    /// Has the same members and values as OptionDecimalPointPosition, so a numeric cast between the
    /// two keeps each member.
    /// </summary>
    public enum DecPoint : int
    {
        fractions = 50,
        whole_numbers = 48
    }

    /// <summary>
    /// The first seven values are the characters '0' to '6'. CODE_93 and CODE_128 then jump to 0x48
    /// and 0x49 ('H' and 'I'), so the values do not form one continuous range.
    /// </summary>
    public enum OptionCodeType : int
    {

        UPC_A = 0x30,

        UPC_E = 0x31,

        EAN_13 = 0x32,

        EAN_8 = 0x33,
        CODE_39 = 0x34,
        ITF = 0x35,
        CODABAR = 0x36,
        CODE_93 = 0x48,
        CODE_128 = 0x49
    }

    public enum OptionAutoCut : int
    {
        No = 48,
        Yes = 49
    }

    public enum OptionAutoOpenDrawer : int
    {
        No = 48,
        Yes = 49
    }

    public enum OptionChangeType : int
    {
        Change_In_Cash = 48,
        Same_As_The_payment = 49,
        Change_In_Currency = 50
    }

    public enum OptionDecimalPointPosition : int
    {
        fractions = 50,
        whole_numbers = 48
    }


    /// <summary>
    /// Each single_transaction variant is exactly 4 above its plain counterpart, and 51 is unused.
    /// For example, Free_price_disabled 48 + 4 = 52.
    /// </summary>
    public enum OptionDep : int
    {

        Free_price_disabled = 48,

        Free_price_enabled = 49,

        Limited_price = 50,

        Free_price_disabledsingle_transaction = 52,

        Free_price_enablesingle_transaction = 53,

        Limited_pricesingle_transaction = 54
    }

    public enum OptionDisplay : int
    {
        No = 48,

        Yes = 49
    }

    public enum OptionEnableCurrency : int
    {
        No = 48,

        Yes = 49
    }

    public enum OptionExternalDispManagement : int
    {
        Auto = 48,

        Manuel = 49
    }

    public enum OptionFlagPowerDown : int
    {
        no_power_down = 48,

        power_down = 49
    }

    public enum OptionFooterLine : int
    {
        /// <summary>
        /// Footer lines are numbered from the character '1' (49), not '0'. Footer_3 is therefore
        /// 51.
        /// </summary>
        Footer_1 = 49,

        Footer_2 = 50,

        Footer_3 = 51
    }

    public enum OptionHeaderLine : int
    {
        /// <summary>
        /// Header_n has the value 48 + n. For example, Header_8 = 56 ('8').
        /// </summary>
        Header_1 = 49,

        Header_2 = 50,

        Header_3 = 51,

        Header_4 = 52,

        Header_5 = 53,

        Header_6 = 54,

        Header_7 = 55,

        Header_8 = 56
    }

    public enum OptionParamClientReceipt : int
    {
        invoice_client_receipt = 49,

        standard_receipt = 48
    }

    public enum OptionParamDetailedReceipt : int
    {
        brief = 48,

        detailed_format = 49
    }

    public enum OptionParamFinalizedPayment : int
    {
        /// <summary>
        /// Here 48 means finalized and 49 means not finalized. This is the reverse of the Yes=49
        /// pattern used by other enums, so do not assume 48 always means "off".
        /// </summary>
        finalized_payment = 48,

        not_finalized_payment = 49
    }

    public enum OptionParamForbiddenVoid : int
    {
        allowed = 48,

        forbidden = 49
    }


    public enum OptionParamInitiatedPayment : int
    {
        initiated_payment = 48,

        not_initiated_payment = 49
    }

    public enum OptionParamVATinReceipt : int
    {
        with_printing = 48,

        without_printing = 49
    }

    public enum OptionPaymentType : int
    {
        /// <summary>
        /// Payment_n equals 48 + n. This covers the character digits '0' to '9', so Payment_9 is
        /// 57.
        /// </summary>
        Payment_0 = 48,

        Payment_1 = 49,

        Payment_2 = 50,

        Payment_3 = 51,

        Payment_4 = 52,

        Payment_5 = 53,

        Payment_6 = 54,

        Payment_7 = 55,

        Payment_8 = 56,

        Payment_9 = 57
    }

    public enum OptionPrice : int
    {
        Free_price_is_disable_valid_only_programmed_price = 48,

        Free_price_is_enable = 49,

        Limited_price = 50
    }

    public enum OptionPrint : int
    {
        No = 48,

        Yes = 49
    }

    public enum OptionPrintLogo : int
    {
        No = 48,

        Yes = 49
    }

    /// <summary>
    /// Has the same values as OptionQtyType, and the two differ only in member names.
    /// </summary>
    public enum OptionQTY : int
    {
        Availability_of_PLU_stock_is_not_monitored = 48,

        Disable_Negative_Quantity = 49,

        Enable_Negative_Quantity = 50
    }

    public enum OptionQtyType : int
    {
        for_availability_of_PLU_stock_is_not_monitored = 48,

        for_disable_negative_quantity = 49,

        for_enable_negative_quantity = 50
    }

    /// <summary>
    /// These values are wider than one byte, unlike the single-character codes elsewhere. Keep them
    /// exactly as written.
    /// </summary>
    public enum OptionRcpXmlStorage : int
    {
        Storage_in_External_USB_Flash_memory = 0x784A,

        Storage_in_External_SD_card_memory = 0x584A
    }

    public enum OptionRepStorage : int
    {

        /// <summary>
        /// Like OptionRcpXmlStorage, these are multi-byte values. Each differs from the next only
        /// in the high byte (0x31, 0x32, 0x34).
        /// </summary>
        Printing = 0x314A,

        Storage_in_External_USB_Flash_memory = 0x324A,

        Storage_in_External_SD_card_memory = 0x344A
    }

    public enum OptionSign : int
    {
        /// <summary>
        /// 43 is '+' and 45 is '-', so the sign of the entry is carried as a single character.
        /// </summary>
        Sale = 43,

        Correction = 45
    }

    /// <summary>
    /// Has the same values and member names as OptionTransaction.
    /// </summary>
    public enum OptionSingleTr : int
    {
        Inactive_default_value = 48,

        Active_Single_transaction_in_receipt = 49
    }

    public enum OptionStorage : int
    {
        /// <summary>
        /// Only the even codes 50 and 52 are defined, and there is no member for 48 or 51.
        /// </summary>
        Storage_in_External_USB_Flash_memory = 50,

        Storage_in_External_SD_card_memory = 52
    }

    public enum OptionTransaction : int
    {
        Inactive_default_value = 48,

        Active_Single_transaction_in_receipt = 49
    }

    public enum OptionType : int
    {
        Over_transaction_sum = 48,

        Over_subtotal = 49,

        Defined_from_the_device = 50
    }

    public enum OptionTypeVATregistration : int
    {
        No = 48,

        Yes = 49
    }

    public enum OptionUSBHost : int
    {
        No = 48,

        Yes = 49
    }

    public enum OptionVATClass : int
    {
        /// <summary>
        /// 65 to 69 are 'A' to 'E'. Alte_taxe is declared first but uses 70 ('F'), which comes
        /// after VAT_class_E.
        /// </summary>
        Alte_taxe = 70,

        VAT_class_A = 65,

        VAT_class_B = 66,

        VAT_class_C = 67,

        VAT_class_D = 68,

        VAT_class_E = 69
    }

    public enum OptionZeroing : int
    {
        /// <summary>
        /// 90 is 'Z' and 88 is 'X', so these two are not the '0'/'1' pair used elsewhere.
        /// </summary>
        Zeroing = 90,

        Not_zeroing = 88
    }
}
