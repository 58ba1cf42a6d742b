/*
 * Holds the settings and results for one fiscal device as static members, with nested classes of
 * string and integer codes, and offers two checks on the device. Detect probes a host over plain
 * HTTP and recognises the device only by a specific error reply. IsReady sends a status request
 * through FCommand.ExecutePost with its Timeout shortened for the call. Every field is static, so
 * all callers in the process share one configuration and one set of last results.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using Windows = System.Windows;
using IO = System.IO;

namespace DraveVex
{
    public class FDevice
    {
        /// <summary>
        /// Two-letter string codes for each weekday, kept as constants rather than an enum so they
        /// are used as plain strings.
        /// </summary>
        public class FDayName
        {
            public const string Monday = "LU";
            public const string Tuesday = "MA";
            public const string Wednesday = "MI";
            public const string Thursday = "JO";
            public const string Friday = "VI";
            public const string Saturday = "SA";
            public const string Sunday = "DU";
        }

        /// <summary>
        /// String codes for winter and summer time.
        /// </summary>
        public class FDayLightTime
        {
            public const string WinterTime = "IT";
            public const string SummerTime = "VT";
        }

        /// <summary>
        /// Receipt transaction kinds; each constant's value is the same text as its name.
        /// </summary>
        public class FSalesType
        {
            // Promet
            public const string Sale = "Sale";
            public const string Refund = "Refund";
        }

        /// <summary>
        /// Unit-of-measure codes; each value is the same text as its name.
        /// </summary>
        public class FUMType
        {
            // Vrste jedinica mere
            public const string Buc = "Buc";
            public const string Crt = "Crt";
            public const string Bax = "Bax";
            public const string Lt = "Lt";
            public const string Kg = "Kg";
            public const string M = "M";
            public const string M2 = "M2";
            public const string M3 = "M3";
        }

        /// <summary>
        /// Yes/No flag values kept as strings rather than booleans.
        /// </summary>
        public class FSingleItem
        {
            // Artikal na rauna
            public const string Yes = "Yes";
            public const string No = "No";
        }

        /// <summary>
        /// Backing fields for the connection properties below; those properties pass values through
        /// unchanged, with no validation or null checks.
        /// </summary>
        private static string MACAddressItem;
        private static string IPAddressItem;
        private static string UsernameItem;
        private static string PasswordItem;
        private static int TimeoutItem;
        private static string LicenceItem;
        private static string XMLPathItem;
        /// <summary>
        /// Public static state written and read across the program; a value set by one caller is
        /// seen by every other.
        /// </summary>
        public static decimal AmountFromCashIn;
        public static decimal AmountToCashOut;
        public static string[] BatStatus;
        public static int nBatStatus;
        public static string sBatStatus;
        public static string CIFNumber;
        public static string CurrentCLNTTaxRegCode;
        public static string CurrentCLRKCode;
        public static string CurrentCLNTCode;
        public static string CurrentDateTime;
        public static string CurrentReceiptType;
        public static string CUINumber;       
        public static string DeviceSerialNo;
        public static int DetectTimeOut;
        public static string EJMemID;
        public static string ExecuteString;
        public static string Exeption;
        public static string ExeptionWeb;
        public static string ExeptionWebBody;
        public static string FirmwareVersion;
        public static DateTime FiscalDayExpiryDateTime;
        public static string FiscalizationNo;
        public static string IdentificationNo;
        public static bool IsZReportOpen;
        public static string[] LastError;
        public static int nLastError;
        public static string sLastError;
        public static string LangCode;        
        public static string CurrentXactNo;
        public static int CurrentZNo;
        public static int DayFiscalRcptCnt;
        public static string DayAllRcptCnt;        
        public static bool DrawerClose;
        public static string ERCName;
        public static int ERCNo;
        public static string HTTPResponseCode;
        public static string HTTPResponseMsg;
        public static string ItemSalesVal;
        public static string ItemValDiscount;
        public static string ItemPerDiscount;
        public static string ItemDiscountVal;
        public static string LastOrderCreator;
        public static string LastOrderSeqNo;
        public static string LastXactNo;    
        public static decimal MaxPrice;
        public static decimal MaxQTY;
        public static string ReceiptDiscountVal;
        public static string ReceiptPerDiscount;
        public static string ReceiptRest;
        public static string ReceiptTotalSales;
        public static string ReceiptTotalPayments;
        public static string ReceiptRemainPayments;
        public static string ReceiptValDiscount;
        public static string ReferenceCurrency;        
        public static string SalesItemCounter;
        public static int SeqNo;
        public static string UseForAirport;
        public static bool ValRet;
        public static string XMLFile;
        public static bool SaveXML;

        public static string MACAddress
        {
            get { return MACAddressItem; }
            set { MACAddressItem = value; }
        }

        public static string IPAddress
        {
            get { return IPAddressItem; }
            set { IPAddressItem = value; }
        }

        public static string Username
        {
            get { return UsernameItem; }
            set { UsernameItem = value; }
        }

        public static string Password
        {
            get { return PasswordItem; }
            set { PasswordItem = value; }
        }

        /// <summary>
        /// IsReady reads this and replaces it for the duration of its call; its comment treats 1000
        /// as one second, so the unit is milliseconds.
        /// </summary>
        public static int Timeout
        {
            get { return TimeoutItem; }
            set { TimeoutItem = value; }
        }

        public static string Licence
        {
            get { return LicenceItem; }
            set { LicenceItem = value; }
        }

        public static string XMLPath
        {
            get { return XMLPathItem; }
            set { XMLPathItem = value; }
        }

        private static int CreatorItem;
        public static int Creator
        {
            get { return CreatorItem; }
            set { CreatorItem = value; }
        }

        /// <summary>
        /// Integer codes for output destinations; numbering starts at 2.
        /// </summary>
        public class OutPutStreamItem
        {
            public const int FlashMemory = 2;
            public const int ExternalSDCard = 3;
            public const int USBMemoryStick = 4;
            public const int EmailFile = 5;
        }
        /// <summary>
        /// Drawer control modes numbered 0 to 2.
        /// </summary>
        public class DrawerControlItem
        {
            public const int AutomaticalyOpen = 0;
            public const int ManualOpen = 1;
            public const int BothDrawers = 2;
        }

        /// <summary>
        /// Eight header slots allocated once; each entry stays null until assigned.
        /// </summary>
        public static string[] InitHeader = new string[8];

        /// <summary>
        /// Returns true only when the host answers with an HTTP error whose body begins with the
        /// expected marker text; any successful reply or failure without a body returns false.
        /// Exceptions other than WebException are not caught.
        /// </summary>
        public static bool Detect(string Host)
        {
            bool ret = false;

            string urlAddress = "http://" + Host + "/";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlAddress);
            // Redirects are not followed, so the reply checked is the host's own rather than a
            // redirect target's.
            request.AllowAutoRedirect = false;
            // DetectTimeOut is used as-is, so it must be set before calling.
            request.Timeout = DetectTimeOut;

            try
            {
                // A successful reply leaves ret false, because the device is recognised only
                // through the error path below.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();                
                response.Close();
            }
            catch (WebException ex)
            {
                HttpWebResponse response = (HttpWebResponse)ex.Response;
                // Failures with no response, such as a timeout or refused connection, leave ret
                // false.
                if (response != null)
                {
                    int Code = Convert.ToInt32(response.StatusCode);
                    String Desc = response.StatusDescription;
                    String StreamText = new IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    // Only the text before the first colon is compared; for a body of "401 Error
                    // #2: denied" the first element is "401 Error #2", so ret becomes true. A body
                    // without a colon is compared whole.
                    String[] ResChar1 = StreamText.Split(':');
                    if (ResChar1[0] == "401 Error #2")
                        ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Reports whether a status post completes without a WebException within one second.
        /// </summary>
        public static bool IsReady()
        {
            // ValRet is shared static state, so it is set true first and only the catch clears it;
            // its value stays readable after return.
            ValRet = true;
            // Saved so the caller's timeout is restored in finally, even when the post throws.
            int SaveTimeOut = Timeout;
            try
            {
                Timeout = 1000; // Podesi na 1s
                // The current method's name is passed as the first argument.
                FCommand.ExecutePost(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                                     "DB=gen_par&Sync=&makexmlotf=stat",
                                     false);
            }
            catch (WebException)
            {
                // Only a WebException means not ready; any other exception escapes the method,
                // after Timeout has been restored.
                ValRet = false;
            }
            finally
            {
                Timeout = SaveTimeOut; // Vrati na prethodnu vrednost
            }
            return ValRet;
        }
    }
}
