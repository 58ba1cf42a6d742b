/*
 * Holds thirty-six bool flags, one per property. FP.VerificaStatus builds one with CreateRes from
 * the result of Do("ReadStatus") and reads only two of them.
 */
using DraveVex;

namespace DraveVex
{
    /// <summary>
    /// Each flag defaults to false, so an instance that nothing fills reports no condition.
    /// </summary>
    public class StatusRes
    {
        public bool FM_Read_only { get; set; }
        public bool Power_down_in_opened_fiscal_receipt { get; set; }
        public bool Printer_not_ready_or_overheated { get; set; }
        public bool Incorrect_time { get; set; }
        public bool Incorrect_date { get; set; }
        public bool RAM_reset { get; set; }
        public bool Date_and_time_hardware_error { get; set; }
        /// <summary>
        /// VerificaStatus appends a no-paper warning to its result when this is true.
        /// Printer_not_ready_or_overheated above is a separate flag that it does not read.
        /// </summary>
        public bool Printer_not_ready_or_no_paper { get; set; }
        public bool Reports_registers_overflow { get; set; }
        /// <summary>
        /// VerificaStatus appends a warning that a Z report is needed when this is true.
        /// </summary>
        public bool Blocking_after_24_hours { get; set; }
        public bool Non_zero_daily_report { get; set; }
        public bool Non_zero_article_report { get; set; }
        public bool Non_zero_operator_report { get; set; }
        public bool Non_printed_copy { get; set; }
        public bool Opened_Non_fiscal_Receipt { get; set; }
        /// <summary>
        /// Opened_Fiscal_Receipt and Opened_Non_fiscal_Receipt are not read by FP.
        /// </summary>
        public bool Opened_Fiscal_Receipt { get; set; }
        public bool Standard_Cash_Receipt { get; set; }
        public bool VAT_included_in_the_receipt { get; set; }
        public bool EJ_near_full { get; set; }
        public bool EJ_full { get; set; }
        public bool No_FM_module { get; set; }
        public bool FM_error { get; set; }
        public bool FM_full { get; set; }
        public bool FM_near_full { get; set; }
        public bool Decimal_point { get; set; }
        public bool FM_fiscalized { get; set; }
        public bool FM_produced { get; set; }
        public bool Printer_automatic_cutting { get; set; }
        public bool External_Display_Management { get; set; }
        public bool Drawer_automatic_opening { get; set; }
        public bool Customer_logo_included_in_the_receipt { get; set; }
        public bool Service_jumper { get; set; }
        public bool No_Sec_IC { get; set; }
        public bool No_certificates { get; set; }
        public bool No_SD_card_response { get; set; }
        public bool Wrong_SD_card { get; set; }
    }
}
