/*
 * Drives a networked fiscal cash register through the DatecsDUDELibrary objects FDevice and
 * FCommand. These objects are reached without any instance field, so the connection settings
 * written by the constructor are not held per CasaAccord object. StatusCasa, RaportZ and RaportX
 * first detect the device at IP and abort with a "NOK" text if it does not answer. A receipt is
 * built by calling DeschideBonFiscal, then VanzareProdus per line (which may call
 * TiparesteTextPublicitar and Discount), then InchideBon with the payments. Each method returns a
 * status string, and the receipt methods append the device's error details through Result.
 */
using System;
using System.Windows.Forms;
using DatecsDUDELibrary;

namespace DraveVex
{
    /// <summary>
    /// Result holder with ten payment amounts, indexed 0 to 9, plus a NoRA value.
    /// </summary>
    public class DailyRARes
    {
        public decimal AmntPmnt0 { get; set; }

        public decimal AmntPmnt1 { get; set; }

        public decimal AmntPmnt2 { get; set; }

        public decimal AmntPmnt3 { get; set; }

        public decimal AmntPmnt4 { get; set; }

        public decimal AmntPmnt5 { get; set; }

        public decimal AmntPmnt6 { get; set; }

        public decimal AmntPmnt7 { get; set; }

        public decimal AmntPmnt8 { get; set; }

        public decimal AmntPmnt9 { get; set; }

        public decimal NoRA { get; set; }
    }

    public class PLU4Res
    {
        public decimal PLUNo { get; set; }
        public decimal Category { get; set; }

    }

    /// <summary>
    /// Same shape as DailyRARes, with NoPO in place of NoRA.
    /// </summary>
    public class DailyPORes
    {
        public decimal AmntPmnt0 { get; set; }

        public decimal AmntPmnt1 { get; set; }

        public decimal AmntPmnt2 { get; set; }

        public decimal AmntPmnt3 { get; set; }

        public decimal AmntPmnt4 { get; set; }

        public decimal AmntPmnt5 { get; set; }

        public decimal AmntPmnt6 { get; set; }

        public decimal AmntPmnt7 { get; set; }

        public decimal AmntPmnt8 { get; set; }

        public decimal AmntPmnt9 { get; set; }

        public decimal NoPO { get; set; }
    }

    public class AlteTaxeRes
    {
        public string Number { get; set; }

        public string Name { get; set; }
    }

    public class CasaAccord
    {
        public string IP = "";

        public string last_err = "";

        /// <summary>
        /// Pause in milliseconds before each receipt command. A negative sale line waits three
        /// times, once in VanzareProdus and once each in TiparesteTextPublicitar and Discount.
        /// </summary>
        public int sleep = 80;

        public CasaAccord(string ip)
        {
            IP = ip;
            FDevice.IPAddress = ip;
            FDevice.Username = "admin";
            FDevice.Password = "<DEVICE_PASSWORD>";
            FDevice.XMLPath = @"d:\xml";
            FDevice.SaveXML = true;
            FDevice.Creator = 1;
            // This general timeout is separate from DetectTimeOut, which each check method sets
            // again before calling Detect.
            FDevice.Timeout = 30000;
        }

        /// <summary>
        /// Detects the device with a 5 second limit, then sends Status. The reply is judged only by
        /// nLastError, and last_err is overwritten on every call.
        /// </summary>
        public string StatusCasa()
        {
            string result = "OK";
            FDevice.DetectTimeOut = 5000;
            bool resdet = FDevice.Detect(IP);

            if (resdet == false)
            {
                last_err = " - Nu se detecteaza casa la ip-ul : " + IP;
                result = "NOK" + last_err;
                return result;
            }

            FCommand.Clear();
            FCommand.ClearError();

            FCommand.Status();


            last_err = "Status casa : " + FDevice.nLastError.ToString() + " - " + FDevice.sLastError.ToString() + "\n";
            // Only these two codes give "NOK". Any other code, including other non-zero errors, is
            // reported as "OK -" followed by the code and message.
            if (FDevice.nLastError == 2 || FDevice.nLastError == 14)
                result = "NOK - " + last_err;
            else
                result = "OK - " + last_err;

            return result;
        }

        public string RaportZ()
        {
            string result = "OK";
            FDevice.DetectTimeOut = 2000;
            bool resdet = FDevice.Detect(IP);

            if (resdet == false)
            {
                last_err = " - Nu se detecteaza casa la ip-ul : " + IP;
                result = "NOK" + last_err;
                return result;
            }

            FCommand.Clear();
            FCommand.ClearError();

            // On failure the return is "N" + "OK", which reads "NOK", followed by the code and the
            // message, for example "NOK 5 - text". On success it is "OK Succes : True".
            bool res = FCommand.ZReport();

            if (res)
                return result + " Succes : " + res.ToString();
            else
                return "N" + result + " " + FDevice.nLastError.ToString() + " - " + FDevice.sLastError.ToString();
        }

        public string RaportX()
        {
            string result = "OK";
            FDevice.DetectTimeOut = 2000;
            bool resdet = FDevice.Detect(IP);

            if (resdet == false)
            {
                last_err = " - Nu se detecteaza casa la ip-ul : " + IP;
                result = "NOK" + last_err;
                return result;
            }

            FCommand.Clear();
            FCommand.ClearError();

            bool res = FCommand.XReport();

            if (res)
                return result + " Succes : " + res.ToString();
            else
                return "N" + result + " " + FDevice.nLastError.ToString() + " - " + FDevice.sLastError.ToString();
        }

        /// <summary>
        /// Only cif is sent to the device. The method returns "OK" whatever the device replies, and
        /// an empty cif sends nothing.
        /// </summary>
        public string DeschideBonFiscal(string client, string cif, string nrreg, string adresa, string judet)
        {
            string result = "OK";

            if (cif.Length > 0)
            {
                // Replace removes "RO" anywhere in the text, not only at the start. For example, "
                // ro 12 34" becomes "RO1234" and then "1234". The value is then cut to at most 10
                // characters.
                cif = cif.ToUpper().Replace(" ", ""); cif = cif.Replace("RO", "");
                if (cif.Length > 10)
                    cif = cif.Substring(0, 10);

                FCommand.ClientVATID(cif, true);
            }       

            return result;
        }

        public string VanzareProdus(string numeprodus, string um, decimal pret, decimal cantitate, string dep, string ctva, decimal total, decimal dis, string idprodus)
        {
            string result = "OK";

            // A zero quantity or price returns before any device call, so the line is silently
            // skipped.
            if (cantitate == Decimal.Zero || pret == Decimal.Zero)
                return "OK zero catintate/pret";

            // When both values are negative, the signs cancel. For example, price -5 and quantity
            // -2 become 5 and 2 and go through the normal sale branch.
            if (pret < Decimal.Zero && cantitate < Decimal.Zero)
            {
                pret = Decimal.Zero - pret;
                cantitate = Decimal.Zero - cantitate;
            }
            System.Threading.Thread.Sleep(sleep);

            // A negative price or a negative quantity is not sold. The product name is printed as
            // a comment, and total is taken off as a value discount.
            if (pret < Decimal.Zero && cantitate > Decimal.Zero)
            {
                TiparesteTextPublicitar(numeprodus);
                result = result + "\n" + Discount(total, ctva);
            }
            else if (cantitate < Decimal.Zero)
            {
                TiparesteTextPublicitar(numeprodus);
                result = result + "\n" + Discount(total, ctva);
            }
            else
            {
                FCommand.Clear();
                // The formats give two price decimals and three quantity decimals. Replace makes
                // the separator a comma even when the current culture yields a dot, for example
                // 12.5 becomes "12,50" and 2 becomes "2,000".
                FCommand.SaleItem("sale", numeprodus, idprodus, um, pret.ToString("0.00").Replace(".", ","), cantitate.ToString("0.000").Replace(".", ","), ctva);

                // A positive per-line discount is applied right after the sale item, against the
                // subtotal.
                if (dis > decimal.Zero)
                    result = result + "\n" + Discount(dis, ctva);
            }

            return result + Result();
        }

        public string TiparesteTextPublicitar(string text)
        {
            string result = "OK";
            System.Threading.Thread.Sleep(sleep);

            FCommand.ItemComment(text);

            return result + Result();
        }

        public string Discount(decimal discount, string ctva)
        {
            string result = "OK";

            // Only the absolute value is sent, so -3.5 and 3.5 both become "3,50".
            if (discount < Decimal.Zero)
                discount = Decimal.Zero - discount;

            System.Threading.Thread.Sleep(sleep);

            // The subtotal is printed before the discount is given in value.
            FCommand.SubTotalPrint();

            FCommand.ItemDiscountInValue(discount.ToString("0.00").Replace(".", ","));

            return result + Result();
        }

        public string InchideBon(decimal cash, string modcash, decimal card, string modcard, decimal tichet, string modtichet, decimal cec, string modcec, decimal altap, string modaltap)
        {
            System.Threading.Thread.Sleep(sleep);

            string result = "OK";

            // Payments are sent in this order: card, tichet, cec and other. Each is sent only when
            // its amount is above zero.
            if (card > decimal.Zero)
                FCommand.Cash(card.ToString("0.00").Replace(".", ","), modcard);

            if (tichet > decimal.Zero)
                FCommand.Cash(tichet.ToString("0.00").Replace(".", ","), modtichet);

            if (cec > decimal.Zero)
                FCommand.Cash(cec.ToString("0.00").Replace(".", ","), modcec);

            if (altap > decimal.Zero)
                FCommand.Cash(altap.ToString("0.00").Replace(".", ","), modaltap);

            // Cash is sent last, and its amount is passed as "0" rather than the cash value.
            if (cash > decimal.Zero)
                FCommand.Cash("0", modcash);


            return result + Result();
        }

        /// <summary>
        /// Builds four lines, each starting with a newline: the library exception, the web
        /// exception, "code:message" and the current receipt type. Callers append it to their own
        /// status text.
        /// </summary>
        private string Result()
        {
            string result = "";

            result = result + "\n" + FDevice.Exeption;
            result = result + "\n" + FDevice.ExeptionWeb;
            result = result + "\n" + FDevice.nLastError.ToString() + ":" + FDevice.sLastError;
            result = result + "\n" + FDevice.CurrentReceiptType;

            return result;
        }
    }
}
