/*
 * Drives a fiscal receipt device over HTTP. Almost every public method builds a form-style command
 * string and posts it through ExecutePost to the device's db_otf_xml.xml address. Most of them
 * then pass the XML reply to GenParXMLAnalyser, which copies the device's general parameters into
 * static FDevice fields. All state is shared through FDevice: most commands first set ValRet to
 * true and clear Exeption, and any failure sets ValRet false and appends a line to a log beside
 * the executable. Commands that send SeqNo read it from FDevice, and most then increment it, so
 * calls must run one at a time and in receipt order.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Xml;
using Newtonsoft.Json;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Threading;

namespace DraveVex
{
    public class FCommand
    {
        /// <summary>
        /// The version details are read once, from the entry assembly's file, when the class is
        /// first used. The three name fields below are then taken from them in declaration order,
        /// so each initializer depends on the one before it.
        /// </summary>
        static FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
        static string CompanyName = versionInfo.CompanyName.ToString();
        static string ProductName = versionInfo.ProductName.ToString();
        static string ProductVersion = versionInfo.ProductVersion.ToString();
        /// <summary>
        /// Both log paths below are built from the application base directory, so log lines are
        /// written beside the executable whatever the working directory is.
        /// </summary>
        static string ConfigPath = AppDomain.CurrentDomain.BaseDirectory.ToString();
        /// <summary>
        /// ewEvents receives the request failures caught as WebException in ExecutePost, together
        /// with any response body. exEvents receives every other exception caught in this class.
        /// Each entry opens the file in append mode, writes one line and closes it again.
        /// </summary>
        static string ewEvents = ConfigPath + "\\ewEvents.txt";
        static string exEvents = ConfigPath + "\\exEvents.txt";
        #region First
        public static string ExecutePost(object sender, string RequestData, bool IsReciept = false)
        {
            string DBURL = "http://" + FDevice.IPAddress + "/db_otf_xml.xml";
            // Encoding.ASCII turns each non-ASCII character into '?', so text reaches the device
            // intact only if it was URL-encoded first. A null RequestData throws here, before the
            // try, so the exception goes to the caller's catch instead of being logged by this
            // method.
            byte[] RequestBytes = Encoding.ASCII.GetBytes(RequestData);
            string Response = null;
            // Both web error fields are cleared on each call, so afterwards they describe only
            // this request. The general Exeption field is cleared by the callers instead.
            FDevice.ExeptionWeb = null;
            FDevice.ExeptionWebBody = null;

            // ExecuteString keeps the exact command text even when the request fails, so the last
            // attempted command can be inspected after an error.
            FDevice.ExecuteString = RequestData;

            // ServicePointManager.Expect100Continue is a process-wide setting, so turning it off
            // here affects every later web request in the application. With it off, the body is
            // sent straight after the headers instead of waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
            try
            {
                WebRequest requestWEB = WebRequest.Create(DBURL);
                // The credential is the Base64 of the ASCII text "Username:Password". For example,
                // the pair a and b gives "a:b", which encodes to YTpi.
                string Credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(FDevice.Username + ":" + FDevice.Password));
                requestWEB.PreAuthenticate = true;
                requestWEB.Method = "POST";
                requestWEB.ContentType = " application / json; charset = UTF - 8";
                // ContentLength must equal the number of bytes written at the stream write below.
                // Both come from RequestBytes, so changing the body without changing this would
                // break the request.
                requestWEB.ContentLength = RequestBytes.Length;
                // Because the Authorization header is set directly, the credentials go with the
                // first request rather than after an authentication challenge.
                requestWEB.Headers[HttpRequestHeader.Authorization] = "Basic " + Credentials;
                // FDevice.Timeout is in milliseconds; BufferClear lowers it for a single call.
                // When it expires, a WebException with status Timeout is raised, and no response
                // body is read for it.
                requestWEB.Timeout = FDevice.Timeout;
                using (Stream RequestStream = requestWEB.GetRequestStream())
                {
                    RequestStream.Write(RequestBytes, 0, RequestBytes.Length);
                }
                // GetResponse also throws WebException when the device answers with an HTTP error
                // status. That case lands in the first catch with ex.Response set.
                WebResponse wr = requestWEB.GetResponse();
                StreamReader sr = new StreamReader(wr.GetResponseStream());
                Response = sr.ReadToEnd();
                wr.Close();
                // XMLFile is set before any XML parsing. A reply that later fails to load as XML
                // is therefore still kept here, along with the raw text.
                FDevice.XMLFile = Response;

                // In this class only SaleItem passes true, so Response.xml only ever holds a sale
                // item reply.
                if (IsReciept == true)
                {
                    if (FDevice.SaveXML == true)
                    {
                        // The reply is parsed again here only so it can be saved. A non-XML reply
                        // throws in LoadXml and goes to the general catch. Response is already
                        // assigned by then, so the text is still returned while ValRet is false.
                        XmlDocument xmlfile = new XmlDocument();
                        xmlfile.LoadXml(Response);
                        xmlfile.PreserveWhitespace = true;

                        // The file is opened with append set to false, so each saved reply
                        // overwrites the previous one, written in UTF-8.
                        using (TextWriter tw = new StreamWriter(FDevice.XMLPath + "\\Response.xml", false, Encoding.UTF8))
                        {
                            xmlfile.Save(tw);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // A timeout has no response to read. For other failures where the device did
                // answer, its body is kept in ExeptionWebBody so the device's own error text is
                // available to callers and to the log.
                if (ex.Status != WebExceptionStatus.Timeout && ex.Response != null)
                {
                    FDevice.ExeptionWebBody = new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                }
                // GetCurrentMethod here always names ExecutePost, so the message reads like "From:
                // Cash, In: ExecutePost/" followed by the exception message.
                FDevice.ExeptionWeb = "From: " + sender.ToString() + ", In: " + MethodBase.GetCurrentMethod().Name.ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(ewEvents, true))
                {
                    // Each entry is a local timestamp, the message, then a new line with the
                    // tab-indented response body, which is empty when the device sent none.
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.ExeptionWeb + "\r\n\t" + FDevice.ExeptionWebBody);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                // Frame 0 of the exception's trace is where it was thrown, which can be inside a
                // library method. GetFileLineNumber returns 0 when no symbol information is
                // available, so the logged LineNo can be 0.
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = "From: " + sender.ToString() + ", In: " + MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            // The result is null when the request failed before or while reading the reply. A
            // reply that arrived but failed to save is still returned.
            return Response;
        }

        /// <summary>
        /// Loads a reply that contains GEN_PAR and copies its values into FDevice. BatRow is the N
        /// of the DB_ANSWER/ANSWN node that holds the battery status, and 0 skips that read. Values
        /// are read in a fixed order, and the first missing node or unparsable number jumps to the
        /// catch. Fields read before that point hold new values; later ones keep their old values.
        /// The catch sets ValRet false and logs, and nothing is thrown to the caller.
        /// </summary>
        static void GenParXMLAnalyser(object sender, string DataString, int BatRow)
        {
            XmlDocument xmlfile = new XmlDocument();
            try
            {
                xmlfile.LoadXml(DataString);
                // The right BatRow follows the order of the ask= items in the request. SaleItem
                // asks for Amount and then BatChargeStatus, so it passes 2. The discount methods
                // ask for two values before the battery and pass 3.
                if (BatRow > 0)
                {
                    try
                    {
                        // A missing ANSW node is swallowed here: the battery status keeps its
                        // earlier values and the general parameters are still read.
                        FDevice.BatStatus = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW" + BatRow.ToString().Trim()).InnerText.Split(':');
                        // The battery text is split at every ':'. The first part becomes
                        // nBatStatus and the second becomes sBatStatus. Text with no ':' updates
                        // nBatStatus and then fails on index 1, inside the inner catch, so
                        // sBatStatus keeps its old value.
                        FDevice.nBatStatus = int.Parse(FDevice.BatStatus[0]);
                        FDevice.sBatStatus = FDevice.BatStatus[1];
                    }
                    catch
                    {

                    }
                }
                // DeviceSerialNo is read from an attribute of the root NET_TAX_DATABASE element. A
                // reply without that root stops the analysis here, before any GEN_PAR value is
                // copied.
                FDevice.DeviceSerialNo = xmlfile.SelectSingleNode("/NET_TAX_DATABASE/@DeviceSerialNo").InnerText;
                FDevice.CurrentCLRKCode = xmlfile.SelectSingleNode("//GEN_PAR/CurrentCLRKCode").InnerText;
                FDevice.CurrentCLNTCode = xmlfile.SelectSingleNode("//GEN_PAR/CurrentCLNTCode").InnerText;
                FDevice.CurrentDateTime = xmlfile.SelectSingleNode("//GEN_PAR/CurrentDateTime").InnerText;
                // Replace makes a single pass over non-overlapping pairs, so two spaces become one
                // but three spaces become two.
                FDevice.CurrentDateTime = FDevice.CurrentDateTime.Replace("  "," ");
                FDevice.CurrentReceiptType = xmlfile.SelectSingleNode("//GEN_PAR/CurrentReceiptType").InnerText;
                FDevice.CurrentXactNo = xmlfile.SelectSingleNode("//GEN_PAR/CurrentXactNo").InnerText;
                // CurrentZNo is stored as one more than the number in the reply; for example, a
                // reply of 41 stores 42. int.Parse uses the current thread culture.
                FDevice.CurrentZNo = int.Parse(xmlfile.SelectSingleNode("//GEN_PAR/CurrentZNo").InnerText) + 1;
                FDevice.DayFiscalRcptCnt = int.Parse(xmlfile.SelectSingleNode("//GEN_PAR/DayFiscalRcptCnt").InnerText);
                FDevice.DayAllRcptCnt = xmlfile.SelectSingleNode("//GEN_PAR/DayAllRcptCnt").InnerText;
                FDevice.DayFiscalRcptCnt = int.Parse(xmlfile.SelectSingleNode("//GEN_PAR/DayFiscalRcptCnt").InnerText);
                FDevice.CurrentCLNTTaxRegCode = xmlfile.SelectSingleNode("//GEN_PAR/CurrentCLNTTaxRegCode").InnerText;
                try
                {
                    // DrawerClose is true only when the text before the first ':' is exactly "1".
                    // Any other value gives false, and so does a missing node, through the catch.
                    string[] Drawer = xmlfile.SelectSingleNode("//GEN_PAR/DrawerSensorIsHigh").InnerText.Split(':');
                    if (Drawer[0] == "1")
                    {
                        FDevice.DrawerClose = true;
                    }
                    else
                    {
                        FDevice.DrawerClose = false;
                    }
                }
                catch
                {
                    FDevice.DrawerClose = false;
                }
                FDevice.LastOrderCreator = xmlfile.SelectSingleNode("//GEN_PAR/LastOrderCreator").InnerText;
                FDevice.LastOrderSeqNo = xmlfile.SelectSingleNode("//GEN_PAR/LastOrderSeqNo").InnerText;
                // LastError is split at every ':', so sLastError holds only the segment after the
                // first colon. For example, "5:A:B" gives nLastError 5 and sLastError "A". Text
                // with no colon fails on index 1 and ends the analysis.
                FDevice.LastError = xmlfile.SelectSingleNode("//GEN_PAR/LastError").InnerText.Split(':');
                FDevice.nLastError = int.Parse(FDevice.LastError[0]);
                FDevice.sLastError = FDevice.LastError[1];
                FDevice.LastXactNo = xmlfile.SelectSingleNode("//GEN_PAR/LastXactNo").InnerText;
                FDevice.ReceiptTotalSales = xmlfile.SelectSingleNode("//GEN_PAR/ReceiptTotalSales").InnerText;
                FDevice.ReceiptTotalPayments = xmlfile.SelectSingleNode("//GEN_PAR/ReceiptTotalPayments").InnerText;
                // Remaining payments is total sales minus total payments; for example, 100.50 −
                // 40.00 gives 60.50. decimal.Parse uses the current thread culture.
                // FMEMXMLAnalyser may have changed that culture to LangCode, and it stays changed
                // for the thread.
                FDevice.ReceiptRemainPayments = (decimal.Parse(FDevice.ReceiptTotalSales) - decimal.Parse(FDevice.ReceiptTotalPayments)).ToString();
                FDevice.SalesItemCounter = xmlfile.SelectSingleNode("//GEN_PAR/SalesItemCounter").InnerText;

                // The fiscal-day flag is false when the expiry text contains the fixed text tested
                // here and true otherwise. The same text is still parsed below in both cases.
                if (xmlfile.SelectSingleNode("//GEN_PAR/FiscalDayExpiryDateTime").InnerText.Contains("0/0/1995"))
                    FDevice.IsZReportOpen = false;
                else
                    FDevice.IsZReportOpen = true;
                // The first three characters are dropped and every space removed, so the rest must
                // match d/M/yyyyH:m. Text shorter than three characters throws here and ends the
                // analysis.
                string ExpiryText = xmlfile.SelectSingleNode("//GEN_PAR/FiscalDayExpiryDateTime").InnerText.Substring(3).Replace(" ", "");
                string ExpiryFormat = "d/M/yyyyH:m";
                // The TryParseExact result is not checked. On failure it stores DateTime.MinValue
                // in FiscalDayExpiryDateTime, so the next check treats the expiry as already past.
                DateTime.TryParseExact(ExpiryText, ExpiryFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out FDevice.FiscalDayExpiryDateTime);
                // The non-short-circuit & evaluates both sides. The override applies only when the
                // current receipt type is exactly "0:NO_RCPT" and the parsed expiry is earlier
                // than the local clock.
                if (DateTime.Now > FDevice.FiscalDayExpiryDateTime & FDevice.CurrentReceiptType == "0:NO_RCPT")
                {
                    // This replaces the device's LastError read a few lines above in the same
                    // call. Callers therefore see nLastError 401 with this text even when the
                    // device reported another error or none.
                    FDevice.LastError = "401:24H DEPASITE,TREBUIE SA SE EMITA *Z*!".Split(':');
                    FDevice.nLastError = int.Parse(FDevice.LastError[0]);
                    FDevice.sLastError = FDevice.LastError[1];
                }
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = "From: " + sender.ToString() + ", In: " + MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
        }
        #endregion
        #region Gen
        /// <summary>
        /// Returns true for every even number, including 0. Negative odd numbers give a remainder
        /// of -1 and so return false. The only caller passes a string length, so the argument is
        /// never negative.
        /// </summary>
        static bool IsNumberEven(int Number)
        {
            bool IsEven;
            if (Number % 2 == 0)
                IsEven = true;
            else
                IsEven = false;
            return IsEven;
        }

        /// <summary>
        /// Sends DoBufferClr with the request timeout lowered to 1000 ms for this call only. The
        /// reply is not parsed, so the result is false only when ExecutePost reports a request
        /// failure.
        /// </summary>
        public static bool BufferClear()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                int timeout = FDevice.Timeout;
                FDevice.Timeout = 1000;
                // ExecutePost handles request failures itself, so the restore on the next line
                // still runs after a failed or timed-out request.
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "DoBufferClr", false);
                FDevice.Timeout = timeout;
            }
            catch (Exception ex)
            {
                // This catch only sees exceptions thrown outside ExecutePost's own handling. The
                // message begins with this method's name, for example "BufferClear/LineNo:",
                // followed by the line number and the exception text.
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Posts a pay order with the given payment code and amount, unencoded, tagged with Creator
        /// and the current SeqNo. The reply is analysed with the battery status at ANSW1, the only
        /// ask in the request.
        /// </summary>
        public static bool Card(string sCard, string sCode)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=pay&Code=" + sCode + "&Amount=" + sCard + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&ask=BatChargeStatus&Sync=&makexmlotf=stat");
                // SeqNo advances even when the request failed, because ExecutePost returns instead
                // of throwing. The next command therefore carries the next number either way.
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends the same pay request as Card. It then parses the reply a second time to set
        /// ReceiptRest.
        /// </summary>
        public static bool Cash(string sCash, string sCode)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=pay&Code=" + sCode + "&Amount=" + sCash + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&ask=BatChargeStatus&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);

                xmlfile.LoadXml(DataString);
                // When the first front-display line contains "REST", ReceiptRest becomes the
                // second line's text, and otherwise "0". A missing display node throws into the
                // catch, which leaves ReceiptRest unchanged.
                if (xmlfile.SelectSingleNode("//GEN_PAR/LCD_Front_Line1").InnerText.Contains("REST"))
                {
                    FDevice.ReceiptRest = xmlfile.SelectSingleNode("//GEN_PAR/LCD_Front_Line2").InnerText;
                }
                else
                {
                    FDevice.ReceiptRest = "0";
                }
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Switches the active cashier by code. The request carries no Creator or SeqNo, so the
        /// sequence counter is not touched.
        /// </summary>
        public static bool CashierChange(string sCashier)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=set_clrk&Code=" + sCashier + "&do=&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Writes a CLRK record from the template Code=0 under NewCode. The description is sent as
        /// given, without the cleaning and encoding ItemComment applies. The reply is not parsed
        /// and is only kept in FDevice.XMLFile.
        /// </summary>
        public static bool CashierNewOrEdit(string sCode, string sDescription)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Sync=&Db=CLRK&Code=0&NewCode=" + sCode + "&Copy=&Descr=" + sDescription + "&Store=&Makexmlotf=All-Descr");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Requests cashier records with codes 0 to 59999 in All-Descr form. The list itself is
        /// only kept as raw text in FDevice.XMLFile. The analyser runs with BatRow 0, so no battery
        /// read is tried.
        /// </summary>
        public static bool Cashiers()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Sync=&Db=CLRK&Code=0&EndCode=59999&Makexmlotf=All-Descr");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// One request holds two orders: a CashIn payment of the given amount, then End_Rcpt. The
        /// reply is read from the pay database. No SeqNo is sent or advanced.
        /// </summary>
        public static bool CashIn(string sAmount)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=Pay&Use=CashIn&Code=1&Amount=" + sAmount + "&Do=&Order=cmd&Action=End_Rcpt&Do=&db=pay&sync&makexmlotf=stat");

                xmlfile.LoadXml(DataString);
                // Both totals are converted with Convert.ToDecimal in the current thread culture.
                // A missing PAY node throws into the catch, and neither total is then updated.
                FDevice.AmountFromCashIn = Convert.ToDecimal(xmlfile.SelectSingleNode("//PAY/AmountFromCashIn").InnerText);
                FDevice.AmountToCashOut = Convert.ToDecimal(xmlfile.SelectSingleNode("//PAY/AmountToCashOut").InnerText);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Mirrors CashIn with Use=CashOut and reads the same two PAY totals. After either method
        /// both totals reflect the device's latest reply.
        /// </summary>
        public static bool CashOut(string sAmount)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=Pay&Use=CashOut&Code=1&Amount=" + sAmount + "&Do=&Order=cmd&Action=End_Rcpt&Do=&db=pay&sync&makexmlotf=stat");

                xmlfile.LoadXml(DataString);
                FDevice.AmountFromCashIn = Convert.ToDecimal(xmlfile.SelectSingleNode("//PAY/AmountFromCashIn").InnerText);
                FDevice.AmountToCashOut = Convert.ToDecimal(xmlfile.SelectSingleNode("//PAY/AmountToCashOut").InnerText);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Clear, Feeder, Lock, ModeON and ModeOFF differ only in the kbch value sent (8, 10, 14,
        /// 15 and 17) and in whether BatChargeStatus is asked. Only Clear asks for it, but all of
        /// them pass BatRow 1. A missing ANSW1 leaves the battery fields unchanged.
        /// </summary>
        public static bool Clear()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "kbch=8&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Clears device errors and reads the general parameters back. No battery answer is
        /// requested, so the BatRow 1 read fails silently and leaves the battery values as they
        /// were.
        /// </summary>
        public static bool ClearError()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=Clr_Errors&do=&db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets the customer tax code on the device. With CountryFlag false the ID is normalised to
        /// "1" followed by ten digits. With CountryFlag true the ID is sent unchanged.
        /// </summary>
        public static bool ClientVATID(string sVATID, bool CountryFlag)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            string DataString;
            string CUI = null;
            // The pad count is 10 minus the length, which is negative for IDs longer than ten
            // characters. Math.Max keeps it at 0, because new string with a negative count throws.
            int DigitsToAdd = 10 - sVATID.Length;
            string DigitsToAddPad = new string('0', Math.Max(DigitsToAdd, 0));
            // With CountryFlag false: a 10-character ID becomes "1" plus the ID. A shorter one is
            // zero-padded, so "12345" becomes "10000012345". A longer one leaves CUI null, so
            // code= is sent empty.
            if (!CountryFlag)
            {
                if (sVATID.Length == 10)
                {
                    CUI = "1" + sVATID;
                }
                else if (sVATID.Length < 10)
                {
                    CUI = "1" + DigitsToAddPad + sVATID;
                }
            }
            else
            {
                CUI = sVATID;
            }
            try
            {
                // This request uses lowercase seqno. SeqNo is advanced after the call, whether or
                // not it succeeded.
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=set_clnt_tax_reg_code&code=" + CUI + "&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=" + FDevice.SeqNo.ToString().Trim() + "&do=&db=gen_par&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// In a single request, clears errors and then releases the current Creator with
        /// clr_creator. It then analyses the general parameters with BatRow 1.
        /// </summary>
        public static bool CreatorClear()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=Clr_Errors&do=&order=cmd&action=clr_creator&creator=" + FDevice.Creator.ToString().Trim() + "&do=&db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets the auto-cutter option with the given code followed by a literal ':'; for example,
        /// "1" is sent as useautocutter=1:. The reply is not parsed.
        /// </summary>
        public static bool CutterAuto(string Code)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&useautocutter=" + Code + ":&sync=&makexmlotf=stat");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends the drawer-control code as its decimal text plus ':'. The reply is analysed with
        /// BatRow 0, so no battery read is tried.
        /// </summary>
        public static bool DrawerControl(int Code)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&DrawerControl=" + Code.ToString() + ":&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends Open_Drawer for the current Creator. The overload below adds an explicit Code
        /// field. Both analyse the reply with BatRow 1, though no battery status is asked.
        /// </summary>
        public static bool DrawerOpen()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=Open_Drawer&creator=" + FDevice.Creator.ToString().Trim() + "&do=&db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Identical to the parameterless DrawerOpen except for the Code field, which is inserted
        /// unencoded before creator.
        /// </summary>
        public static bool DrawerOpen(string Code)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=Open_Drawer&Code=" + Code + "&creator=" + FDevice.Creator.ToString().Trim() + "&do=&db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Unlike the other commands, this neither resets ValRet and Exeption nor returns a result.
        /// A failure shows only as ValRet false and ExeptionWeb set by ExecutePost. Otherwise
        /// ValRet keeps whatever an earlier call left in it.
        /// </summary>
        public static void EmptyReportDir()
        {
            string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "EmptyReportDir=");
        }

        /// <summary>
        /// Sets DeclaredEncodingCharset to the given text and reads the general parameters with the
        /// battery status at ANSW1.
        /// </summary>
        public static bool EncodingCharset(string ISO)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&DeclaredEncodingCharset=" + ISO + "&ask=BatChargeStatus&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends kbch=10 and reads the general parameters back. No battery answer is asked, so the
        /// BatRow 1 read is skipped silently.
        /// </summary>
        public static bool Feeder()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "kbch=10&db=gen_par&sync&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Requests a fiscal-memory report by date range. Both Z numbers are set to 0 and the two
        /// date strings are inserted as given. The reply is analysed like any general-parameter
        /// reply.
        /// </summary>
        public static bool FMReportByDate(string sDateFrom, string sDateTo)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "StartingZNo=0&EndingZNo=0&StartingDateTime=" + sDateFrom + "&EndingDateTime=" + sDateTo + "&FMEMReportContentType=3:&kbch=29&db=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Returns per-Z differences of the cumulative fiscal-memory totals from sNoOrDateFrom to
        /// sNoOrDateTo. The result is a flat list of 14 entries per Z record. The method fetches
        /// the first record alone to learn its Z number, then the record before it as a baseline,
        /// then the whole range, and subtracts. For example, asking for 5 to 7 reads Z 5, then Z 4
        /// as the baseline, then Z 5 to 7, giving three groups.
        /// </summary>
        public static ArrayList FMReportByXML(string sNoOrDateFrom, string sNoOrDateTo)
        {
            string PreData;
            string PreData1;
            string DataString;
            ArrayList PreArray = new ArrayList();
            ArrayList MyArray = new ArrayList();

            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                // code and endcode are both set to the start value, so this reply holds only the
                // first record of the range.
                PreData = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=fmem&code=" + sNoOrDateFrom + "&endcode=" + sNoOrDateFrom + "&makexmlotf=stat");

                // FMEMXMLFirstAnalyser parses the same PreData here twice and once more below, and
                // each call returns the same number. If PreData has no Z-total record it returns
                // 0, and the baseline request then asks for code -1.
                PreData1 = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=fmem&code=" + (FMEMXMLFirstAnalyser(PreData) - 1).ToString() + "&endcode=" + (FMEMXMLFirstAnalyser(PreData) - 1).ToString() + "&makexmlotf=stat");

                // The baseline keeps cumulative values, not differences. FMEMXMLAnalyser reads
                // only entries 3 to 13 of it, that is, the first Z record's totals.
                PreArray = FMEMXMLRecalcAnalyser(PreData1);
                // No record comes before Z 1: its baseline totals are 0.
                if (FMEMXMLFirstAnalyser(PreData) == 1)
                    PreArray.AddRange(new object[] { "", 0, "", 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m });

                // If the baseline has fewer than 14 entries, FMEMXMLAnalyser throws while reading
                // it, before its own try. The exception is caught below, and MyArray stays the
                // empty list created at the start.
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=fmem&code=" + sNoOrDateFrom + "&endcode=" + sNoOrDateTo + "&makexmlotf=stat");

                MyArray = FMEMXMLAnalyser(DataString, PreArray);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            // After any failure the list is empty or holds only what FMEMXMLAnalyser added before
            // its own catch. Callers should check ValRet as well as the list length.
            return MyArray;
        }

        /// <summary>
        /// Returns the Z number, the second child, of the first FMEM element when that element's
        /// first child text is the Z-total label. The loop breaks after the first element whatever
        /// it holds. A first element of another kind, an empty reply or a parse failure all give 0;
        /// the parse failure is also logged. The call also refreshes FDevice.DeviceSerialNo.
        /// </summary>
        static int FMEMXMLFirstAnalyser(string DataString)
        {
            XmlDocument xmlfile = new XmlDocument();
            int ZNo = 0;
            try
            {
                xmlfile.LoadXml(DataString);
                FDevice.DeviceSerialNo = xmlfile.SelectSingleNode("/NET_TAX_DATABASE/@DeviceSerialNo").InnerText;
                XmlNodeList nodes = xmlfile.GetElementsByTagName("FMEM");
                foreach (XmlNode Z in nodes)
                {
                    // ChildNodes[1] is the position that the parsers below also read as the Z
                    // number. A non-numeric value there throws into the catch, and 0 is returned.
                    if (Z.FirstChild.InnerText == "28:GRAND TOTALA *Z*")
                        ZNo = Convert.ToInt32(Z.ChildNodes[1].InnerText);
                    break;
                }
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return ZNo;
        }
        /// <summary>
        /// For every FMEM element whose first child matches the Z-total label, appends 14 values in
        /// a fixed order: two texts and an int, then eleven decimals. If a value fails to convert
        /// partway through, the entries already added stay in the list. Its length can then differ
        /// from a multiple of 14.
        /// </summary>
        static ArrayList FMEMXMLRecalcAnalyser(string DataString)
        {
            XmlDocument xmlfile = new XmlDocument();
            ArrayList ReturnArray = new ArrayList();
            try
            {
                xmlfile.LoadXml(DataString);
                FDevice.DeviceSerialNo = xmlfile.SelectSingleNode("/NET_TAX_DATABASE/@DeviceSerialNo").InnerText;
                XmlNodeList nodes = xmlfile.GetElementsByTagName("FMEM");
                foreach (XmlNode Z in nodes)
                {
                    if (Z.FirstChild.InnerText == "28:GRAND TOTALA *Z*")
                    {
                        // ChildNodes[0] is the same node as the FirstChild tested just above. The
                        // first stored entry is therefore always the matched label text.
                        ReturnArray.Add(Z.ChildNodes[0].InnerText);  //Datetime
                        ReturnArray.Add(Convert.ToInt32(Z.ChildNodes[1].InnerText));  //ZNo
                        ReturnArray.Add(Z.ChildNodes[2].InnerText); //Hash
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[3].InnerText));  //BufLocalSalesA
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[4].InnerText));  //BufLocalSalesB
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[5].InnerText));  //BufLocalSalesC
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[6].InnerText));  //BufLocalSalesD
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[7].InnerText));  //BufLocalCredit_notesA
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[8].InnerText));  //BufLocalCredit_notesB
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[9].InnerText));  //BufLocalCredit_notesC
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[10].InnerText));  //BufLocalCredit_notesD
                        // The two receipt counts are stored as decimals too, so FMEMXMLAnalyser
                        // can subtract them the same way as the amounts.
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[11].InnerText));  //BufFiscalReceiptsCount
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[12].InnerText));  //BufTotalReceiptsCount
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[13].InnerText));  //BufTotalPerceptions
                    }
                }
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return ReturnArray;
        }

        /// <summary>
        /// Turns each cumulative total in the reply into the difference from the record before it,
        /// starting from the baseline totals in MyArray. After each record the running baselines
        /// move to that record's values. Each difference is therefore relative to the record just
        /// before it in reply order. The Z number and the texts are copied unchanged.
        /// </summary>
        static ArrayList FMEMXMLAnalyser(string DataString, ArrayList MyArray)
        {
            XmlDocument xmlfile = new XmlDocument();
            ArrayList ReturnArray = new ArrayList();
            if (!string.IsNullOrEmpty(FDevice.LangCode))
            {
                // The culture is set on the calling thread and stays after this method returns.
                // Later decimal and int parsing on that thread, including in GenParXMLAnalyser,
                // uses LangCode's number format.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(FDevice.LangCode);
            }
            // These reads run outside the try, so a baseline shorter than 14 entries or a
            // non-decimal value throws to the caller. ToString and Parse both use the culture set
            // just above, so the baseline decimals survive the conversion to text and back.
            decimal BufLocalSalesAbefore = decimal.Parse(MyArray[3].ToString());
            decimal BufLocalSalesBbefore = decimal.Parse(MyArray[4].ToString());
            decimal BufLocalSalesCbefore = decimal.Parse(MyArray[5].ToString());
            decimal BufLocalSalesDbefore = decimal.Parse(MyArray[6].ToString());
            decimal BufLocalCredit_notesAbefore = decimal.Parse(MyArray[7].ToString());
            decimal BufLocalCredit_notesBbefore = decimal.Parse(MyArray[8].ToString());
            decimal BufLocalCredit_notesCbefore = decimal.Parse(MyArray[9].ToString());
            decimal BufLocalCredit_notesDbefore = decimal.Parse(MyArray[10].ToString());
            decimal BufFiscalReceiptsCountbefore = decimal.Parse(MyArray[11].ToString());
            decimal BufTotalReceiptsCountbefore = decimal.Parse(MyArray[12].ToString());
            decimal BufTotalPerceptionsbefore = decimal.Parse(MyArray[13].ToString());

            try
            {
                xmlfile.LoadXml(DataString);
                FDevice.DeviceSerialNo = xmlfile.SelectSingleNode("/NET_TAX_DATABASE/@DeviceSerialNo").InnerText;
                XmlNodeList nodes = xmlfile.GetElementsByTagName("FMEM");
                foreach (XmlNode Z in nodes)
                {
                    if (Z.FirstChild.InnerText == "28:GRAND TOTALA *Z*")
                    {
                        ReturnArray.Add(Z.ChildNodes[0].InnerText);  //Datetime
                        // The Z number and the text entries are not differenced, only copied. Each
                        // group still has 14 entries, in the same order as the baseline list.
                        ReturnArray.Add(Convert.ToInt32(Z.ChildNodes[1].InnerText));  //ZNo

                        ReturnArray.Add(Z.ChildNodes[2].InnerText); //Hash
                        // Example: with a baseline of 1000 and a Z 5 value of 1250, the entry is
                        // 250 and the baseline becomes 1250. A Z 6 value of 1400 then gives 150.
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[3].InnerText) - BufLocalSalesAbefore);  //BufLocalSalesA
                        BufLocalSalesAbefore = Convert.ToDecimal(Z.ChildNodes[3].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[4].InnerText) - BufLocalSalesBbefore);  //BufLocalSalesB
                        BufLocalSalesBbefore = Convert.ToDecimal(Z.ChildNodes[4].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[5].InnerText) - BufLocalSalesCbefore);  //BufLocalSalesC
                        BufLocalSalesCbefore = Convert.ToDecimal(Z.ChildNodes[5].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[6].InnerText) - BufLocalSalesDbefore);  //BufLocalSalesD
                        BufLocalSalesDbefore = Convert.ToDecimal(Z.ChildNodes[6].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[7].InnerText) - BufLocalCredit_notesAbefore);  //BufLocalCredit_notesA
                        BufLocalCredit_notesAbefore = Convert.ToDecimal(Z.ChildNodes[7].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[8].InnerText) - BufLocalCredit_notesBbefore);  //BufLocalCredit_notesB
                        BufLocalCredit_notesBbefore = Convert.ToDecimal(Z.ChildNodes[8].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[9].InnerText) - BufLocalCredit_notesCbefore);  //BufLocalCredit_notesC
                        BufLocalCredit_notesCbefore = Convert.ToDecimal(Z.ChildNodes[9].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[10].InnerText) - BufLocalCredit_notesDbefore);  //BufLocalCredit_notesD
                        BufLocalCredit_notesDbefore = Convert.ToDecimal(Z.ChildNodes[10].InnerText);

                        // The receipt counts are differenced the same way, so they give the
                        // receipts per Z report. For example, cumulative counts of 300 and then
                        // 320 give 20.
                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[11].InnerText) - BufFiscalReceiptsCountbefore);  //BufFiscalReceiptsCount
                        BufFiscalReceiptsCountbefore = Convert.ToDecimal(Z.ChildNodes[11].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[12].InnerText) - BufTotalReceiptsCountbefore);  //BufTotalReceiptsCount
                        BufTotalReceiptsCountbefore = Convert.ToDecimal(Z.ChildNodes[12].InnerText);

                        ReturnArray.Add(Convert.ToDecimal(Z.ChildNodes[13].InnerText) - BufTotalPerceptionsbefore);  //BufTotalPerceptions
                        BufTotalPerceptionsbefore = Convert.ToDecimal(Z.ChildNodes[13].InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return ReturnArray;
        }
        /// <summary>
        /// Requests a fiscal-memory report between two Z numbers, inserted as given, with the date
        /// fields left out. It then analyses the general parameters.
        /// </summary>
        public static bool FMReportByNumber(string sNumberFrom, string sNumberTo)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "StartingZNo=" + sNumberFrom + "&EndingZNo=" + sNumberTo + "&FMEMReportContentType=3:&Kbch=29&DB=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Writes one footer line, line_N of titles record code 2, then reads the general
        /// parameters back. Errors are cleared first in the same request. Line is inserted as its
        /// number; for example, 3 writes line_3. No range check is made here.
        /// </summary>
        public static bool Footer(string sFooter, int Line)
        {
            string Line_String = Line.ToString().Trim();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            // After these replacements the text contains none of |, ^, ~ or `. Each one becomes a
            // space, so the text keeps its length before URL encoding.
            sFooter = sFooter.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            string DataString;
            string sFooter_URLEncoded = System.Web.HttpUtility.UrlEncode(sFooter);
            try
            {
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&db=titles&code=2&line_" + Line_String + "=" + sFooter_URLEncoded + "&store=&sync=&db=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        public static bool GetInitTitle(string sCode)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=titles&code=" + sCode + "&sync=&makexmlotf=stat");
                xmlfile.LoadXml(DataString);
                // Each Line_N goes to slot N-1, so Line_1 fills InitHeader[0].
                FDevice.InitHeader[0] = xmlfile.SelectSingleNode("//TITLES/Line_1").InnerText;
                FDevice.InitHeader[1] = xmlfile.SelectSingleNode("//TITLES/Line_2").InnerText;
                FDevice.InitHeader[2] = xmlfile.SelectSingleNode("//TITLES/Line_3").InnerText;
                FDevice.InitHeader[3] = xmlfile.SelectSingleNode("//TITLES/Line_4").InnerText;
                FDevice.InitHeader[4] = xmlfile.SelectSingleNode("//TITLES/Line_5").InnerText;
                FDevice.InitHeader[5] = xmlfile.SelectSingleNode("//TITLES/Line_6").InnerText;
                FDevice.InitHeader[6] = xmlfile.SelectSingleNode("//TITLES/Line_7").InnerText;
                FDevice.InitHeader[7] = xmlfile.SelectSingleNode("//TITLES/Line_8").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Six asks are sent and answered as ANSW1 to ANSW6 in the same order. Reordering the ask
        /// items would shift every assignment below.
        /// </summary>
        public static bool GetMemID()
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&ask=NewEJMemID&ask=IdentificationNo&ask=CUINumber&ask=CIFNumber&ask=UseForAirport&ask=ReferenceCurrency&sync=&makexmlotf=stat");
                xmlfile.LoadXml(DataString);
                FDevice.EJMemID = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.IdentificationNo = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
                FDevice.CUINumber = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW3").InnerText;
                FDevice.CIFNumber = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW4").InnerText;
                // Only the part before the first ':' of the fifth answer is kept as UseForAirport.
                string[] Airport = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW5").InnerText.Split(':');
                FDevice.UseForAirport = Airport[0];
                FDevice.ReferenceCurrency = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW6").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends a status command to the Pay database. The reply is not parsed here and is only
        /// kept in FDevice.XMLFile.
        /// </summary>
        public static bool GetPay()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=status&do=&db=Pay&sync=&makexmlotf=stat");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Works like Footer but writes titles record code 1, with the same cleaning, encoding and
        /// error clearing in one request.
        /// </summary>
        public static bool Header(string sHeader, int Line)
        {
            string Line_String = Line.ToString().Trim();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            sHeader = sHeader.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            string DataString;
            string sHeader_URLEncoded = System.Web.HttpUtility.UrlEncode(sHeader);
            try
            {
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&db=titles&code=1&line_" + Line_String + "=" + sHeader_URLEncoded + "&store=&sync=&db=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Voids the transaction numbered by FDevice.LastXactNo, which GenParXMLAnalyser sets from
        /// each analysed reply. It targets whatever the last analysed reply reported. The overload
        /// below takes the number explicitly.
        /// </summary>
        public static bool ItemCancel()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=Void_Xact&Code=" + FDevice.LastXactNo.ToString().Trim() + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Same void command with the caller's transaction number. SeqNo advances after the call,
        /// as in the parameterless version.
        /// </summary>
        public static bool ItemCancel(string XactNo)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=Void_Xact&Code=" + XactNo.ToString().Trim() + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Prints an Extern comment line. The text is cleaned of the four special characters and
        /// URL-encoded, so non-ASCII text survives the ASCII request encoding. The request matches
        /// NonFiscalLineComment except for the casing of some keys.
        /// </summary>
        public static bool ItemComment(string sDescription)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            sDescription = sDescription.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            string DataString;
            string sDescription_URLEncoded = System.Web.HttpUtility.UrlEncode(sDescription);
            try
            {
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=comment&Use=Extern&Descr=" + sDescription_URLEncoded + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Unlike ItemComment, the text is URL-encoded but not cleaned here.
        /// </summary>
        public static bool ItemCommentEnd(string sDescription)
        {
            // Sends a comment with use=End. The request asks for MACAddr on an empty db and the
            // reply is not analysed. SeqNo is sent without Trim and advanced after the call.
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=comment&use=End&descr=" + System.Web.HttpUtility.UrlEncode(sDescription) + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString() + "&do=&sync=&db=&ask=MACAddr&makexmlotf=stat");
                FDevice.SeqNo++;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Same request shape as ItemCommentEnd with use=start. The text is URL-encoded but not
        /// cleaned of the four special characters.
        /// </summary>
        public static bool ItemCommentStart(string sDescription)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=comment&use=start&descr=" + System.Web.HttpUtility.UrlEncode(sDescription) + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString() + "&do=&sync=&db=&ask=MACAddr&makexmlotf=stat");
                FDevice.SeqNo++;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Applies a value modifier with a modifier code, then reads ANSW1 (Amount) into
        /// ItemDiscountVal and ANSW2 (TotAmount) into ItemValDiscount. The battery status follows
        /// as ANSW3, hence BatRow 3.
        /// </summary>
        public static bool ItemDiscountAvanceValue(string sAmount, string sCode)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                // Code appears twice in this request. The first belongs to the mod order; the
                // empty Code= after DB=xact belongs to the xact query.
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=mod&Code=" + sCode + "&Amount=" + sAmount + "&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=" + FDevice.SeqNo.ToString().Trim() + "&do=&sync=&DB=xact&Code=&Ask=Amount&Ask=TotAmount&DB=gen_par&Ask=BatChargeStatus&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                FDevice.ItemDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ItemValDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Same value modifier without a modifier code or a battery ask. The BatRow 3 read finds no
        /// third answer and leaves the battery values unchanged.
        /// </summary>
        public static bool ItemDiscountInValue(string sAmount)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=mod&Amount=" + sAmount + "&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=" + FDevice.SeqNo.ToString().Trim() + "&do=&sync=&DB=xact&Code=&Ask=Amount&Ask=TotAmount&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                FDevice.ItemDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ItemValDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Adds Use=On_Xact with OnXact set to the given transaction number, so the modifier
        /// targets that transaction instead of the current one.
        /// </summary>
        public static bool ItemDiscountInValue(string sAmount, int XactNo)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=mod&Amount=" + sAmount + "&Use=On_Xact&OnXact=" + XactNo.ToString().Trim() + "&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=" + FDevice.SeqNo.ToString().Trim() + "&do=&sync=&DB=xact&Code=&Ask=Amount&Ask=TotAmount&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                FDevice.ItemDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ItemValDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Percentage modifier. Here ANSW1 is the percentage, stored in ItemPerDiscount, and ANSW2
        /// is TotAmount, stored in ItemDiscountVal. This mapping differs from the value methods
        /// above.
        /// </summary>
        public static bool ItemDiscountPercentage(string sAmount)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=mod&Percentage=" + sAmount + "&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=" + FDevice.SeqNo.ToString().Trim() + "&do=&sync=&DB=xact&Code=&Ask=Percentage&Ask=TotAmount&sync=&db=gen_par&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                // ItemDiscountVal receives TotAmount here, but the value methods fill it from
                // Amount. Its meaning depends on which method ran last.
                FDevice.ItemPerDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ItemDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Percentage modifier on the given transaction number, with the same answer mapping as the
        /// overload above.
        /// </summary>
        public static bool ItemDiscountPercentage(string sAmount, int XactNo)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=mod&Percentage=" + sAmount + "&Use=On_Xact&OnXact=" + XactNo.ToString().Trim() + "&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=" + FDevice.SeqNo.ToString().Trim() + "&do=&Sync=&DB=xact&Code=&Ask=Percentage&Ask=TotAmount&db=gen_par&sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                FDevice.ItemPerDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ItemDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends kbch=14 and analyses the general parameters.
        /// </summary>
        public static bool Lock()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "kbch=14&db=gen_par&sync&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Shows Msg on the device display. The text is inserted unencoded and uncleaned, and the
        /// reply is not analysed.
        /// </summary>
        public static bool MessageShow(string Msg)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&action=Display_Message&DisplayStr=" + Msg + "&do=&makexmlotf=stat");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Reads the PLU record with code 10001 in full output and stores its MaxPrice and
        /// MaxQuant. Both are converted in the current thread culture.
        /// </summary>
        public static bool MaxValuesCtrl()
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=plu&code=10001&makexmlotf=full");
                xmlfile.LoadXml(DataString);
                FDevice.MaxPrice = Convert.ToDecimal(xmlfile.SelectSingleNode("//PLU/MaxPrice").InnerText);
                FDevice.MaxQTY = Convert.ToDecimal(xmlfile.SelectSingleNode("//PLU/MaxQuant").InnerText);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Sends kbch=17 and analyses the general parameters.
        /// </summary>
        public static bool ModeOFF()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "kbch=17&db=gen_par&sync&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Sends kbch=15 and analyses the general parameters.
        /// </summary>
        public static bool ModeON()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "kbch=15&db=gen_par&sync&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Ends the current receipt with end_rcpt and reads the general parameters.
        /// </summary>
        public static bool NonFiscalLineClose()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=end_rcpt&Do=&DB=gen_par&makexmlotf=stat");
                // SeqNo is advanced here even though this request carries no SeqNo.
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Prints an Extern comment with the same cleaning and encoding as ItemComment, then
        /// advances SeqNo.
        /// </summary>
        public static bool NonFiscalLineComment(string sDescription)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            sDescription = sDescription.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            string DataString;
            string sDescription_URLEncoded = System.Web.HttpUtility.UrlEncode(sDescription);
            try
            {
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=comment&use=Extern&descr=" + sDescription_URLEncoded + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Requests a journal export for a date range with JournalReportType=4: and
        /// OutputDiskStream set to Output plus ':'. The reply is analysed with BatRow 1, though no
        /// battery status is asked.
        /// </summary>
        public static bool PKCS7ByDate(string sDateFrom, string sDateTo, string Output)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&StartingZNo=0&EndingZNo=0&StartingDateTime=" + sDateFrom + "&EndingDateTime=" + sDateTo + "&JournalReportType=4:&OutputDiskStream=" + Output + ":&kbch=29&db=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Same export as PKCS7ByDate, but it asks for BatChargeStatus, so BatRow 1 finds it. It
        /// also sends sync=long.
        /// </summary>
        public static bool PKCS7ByDateR2(string sDateFrom, string sDateTo, string Output)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&StartingZNo=0&EndingZNo=0&StartingDateTime=" + sDateFrom + "&EndingDateTime=" + sDateTo + "&JournalReportType=4:&OutputDiskStream=" + Output + ":&kbch=29&db=gen_par&Ask=BatChargeStatus&sync=long&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Journal export by Z number range, with the same report type and output field as the date
        /// variants.
        /// </summary>
        public static bool PKCS7ByNumber(string sNumberFrom, string sNumberTo, string Output)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                // A literal 0 is placed before each number; for example, "12" is sent as
                // StartingZNo=012.
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&StartingZNo=0" + sNumberFrom + "&EndingZNo=0" + sNumberTo + "&JournalReportType=4:&OutputDiskStream=" + Output + ":&kbch=29&db=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends FullDel to the plu database. The reply is not parsed.
        /// </summary>
        public static bool PLUDeleteAll()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=plu&FullDel=&makexmlotf=stat");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Creates a PLU under NewCode from Code=0 using copywithoutstore, with description, VAT
        /// code and Price1 inserted unencoded. The reply is not parsed.
        /// </summary>
        public static bool PLUImport(string NewCode, string Descr, string VATID, string Price1)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=plu&Code=0&NewCode=" + NewCode + "&copywithoutstore=&Descr=" + Descr + "&VATCode=" + VATID + "&Price1=" + Price1 + "&store=");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Creates a PLU from Code=0 using copy=. VATCode and OnlyAsTemplateForExtern each get a
        /// trailing ':', and no price is sent.
        /// </summary>
        public static bool PLUInitial(string NewCode, string Descr, string VATID, string TempExt)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=plu&Code=0&NewCode=" + NewCode + "&copy=&Descr=" + Descr + "&VATCode=" + VATID + ":&OnlyAsTemplateForExtern=" + TempExt + ":&store=");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Writes the description, VAT code and price directly to the existing record Code; no copy
        /// step is involved.
        /// </summary>
        public static bool PLUUpdate(string Code, string Descr, string VATID, string Price1)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=plu&Code=" + Code + "&Descr=" + Descr + "&VATCode=" + VATID + "&Price1=" + Price1 + "&store=");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets acceptedIP1 to the given address and reads the general parameters with the battery
        /// status at ANSW1.
        /// </summary>
        public static bool PrivateMode(string sIPAddress)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "acceptedIP1=" + sIPAddress + "&db=gen_par&Ask=BatChargeStatus&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Same request as PrivateMode with acceptedIP1 fixed to 0.0.0.0.
        /// </summary>
        public static bool PublicMode()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "acceptedIP1=0.0.0.0&db=gen_par&Ask=BatChargeStatus&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sells one item as an extern PLU line, advances SeqNo, and stores ANSW1 (Amount) in
        /// ItemSalesVal. Type goes into use=, and UM also decides the singleitem flag.
        /// </summary>
        public static bool SaleItem(string Type, string Description, string Code, string UM, string Price, string QTY, string VATCode)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            string DataString;
            string singleitem;
            // singleitem is "No" only for the exact, case-sensitive units Buc, Crt and Bax. Any
            // other UM, including "buc", an empty string or null, gives "Yes".
            if (UM == "Buc")
                singleitem = "No";
            else if (UM == "Crt")
                singleitem = "No";
            else if (UM == "Bax")
                singleitem = "No";
            else
                singleitem = "Yes";
            // Only the description is cleaned and URL-encoded. Code, UM, Price, QTY and VATCode
            // are inserted exactly as given.
            Description = Description.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            string Description_URLEncoded = System.Web.HttpUtility.UrlEncode(Description);
            string DataPrepend = "order=plu&extern=yes&use=" + Type + "&singleitem=" + singleitem + "&Code=" + Code + "&Descr=" + Description_URLEncoded + "&VATCode=" + VATCode + "&Quant=" + QTY + "&QuantDescr=" + UM + "&price=" + Price + "&creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&do=";

            try
            {
                // Passing true makes this the only command whose reply can be saved as
                // Response.xml. The ask order, Amount then BatChargeStatus, puts the battery
                // status at ANSW2, which matches BatRow 2.
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, DataPrepend + "&sync=&db=xact&code=&ask=Amount&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat", true);
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 2);
                xmlfile.LoadXml(DataString);
                FDevice.ItemSalesVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets CashPointName without a makexmlotf field. The reply is analysed with BatRow 0.
        /// </summary>
        public static bool SetCashPointName(string Name)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Db=gen_par&CashPointName=" + Name);
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends CUI, CIF, the airport flag with ':' appended, the currency and the service
        /// password. NewFiscalizationNo is taken from FDevice.IdentificationNo, which GetMemID
        /// fills from ANSW2. GetMemID therefore has to run first for the stored value to be sent.
        /// </summary>
        public static bool SetCUI(string CUI, string CIF, string AirPort, string Currency, string SrvPwd)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                // Every value is inserted unencoded, including the service password.
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&ServicePassword=" + SrvPwd + "&CUINumber=" + CUI + "&CIFNumber=" + CIF + "&UseForAirport=" + AirPort + ":&ReferenceCurrency=" + Currency + "&NewFiscalizationNo=" + FDevice.IdentificationNo + "&Db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// CurrentDateTime is the four parts joined by single spaces; for example, "A", "B", "C"
        /// and "D" give "A B C D". The text is sent unencoded, and the reply is analysed with
        /// BatRow 0.
        /// </summary>
        public static bool SetDateTime(string ServicePsw, string Day, string Dated, string summertime, string Time)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&ServicePassword=" + ServicePsw + "&CurrentDateTime=" + Day + " " + Dated + " " + summertime + " " + Time);
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets NewEJMemID after clearing errors, in one request with the service password, and
        /// analyses with BatRow 0.
        /// </summary>
        public static bool SetEJMemID(string EJMemID, string SrvPwd)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&ServicePassword=" + SrvPwd + "&NewEJMemID=" + EJMemID + "&Db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// A null header argument throws at these Replace calls, which run before the try. The
        /// exception then reaches the caller instead of being logged.
        /// </summary>
        public static bool SetInitTitle(string sHeader01, string sHeader02, string sHeader03, string sHeader04, string sHeader05, string sHeader06, string sHeader07, string sHeader08, string ServicePassword, int Action)
        {
            string Action_String = Action.ToString().Trim();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            sHeader01 = sHeader01.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader02 = sHeader02.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader03 = sHeader03.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader04 = sHeader04.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader05 = sHeader05.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader06 = sHeader06.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader07 = sHeader07.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            sHeader08 = sHeader08.Replace("|", " ").Replace("^", " ").Replace("~", " ").Replace("`", " ");
            try
            {
                // Writes all eight lines to titles record code 3, cleaned but not URL-encoded,
                // unlike Header and Footer. It then sends the service password and
                // HeaderChangeAction with ':'. The reply is not analysed.
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&db=titles&code=3&line_1=" + sHeader01 + "&line_2=" + sHeader02 + "&line_3=" + sHeader03 + "&line_4=" + sHeader04 + "&line_5=" + sHeader05 + "&line_6=" + sHeader06 + "&line_7=" + sHeader07 + "&line_8=" + sHeader08 + "&Store&db=Gen_Par&ServicePassword=" + ServicePassword + "&HeaderChangeAction=" + Action_String + ":&db=Titles&Code=3&sync=&makexmlotf=stat");
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        public static bool SetNewTicket()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&order=cmd&action=status&creator=" + FDevice.Creator.ToString().Trim() + "&seqno=1&do=&db=titles&code=2&line_7=&line_8=&store=&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat");
                // SeqNo is set to 3 whatever it held before, so the next sequenced command in the
                // new receipt sends 3.
                FDevice.SeqNo = 3;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets NewIdentificationNo after clearing errors, together with the service password, and
        /// analyses with BatRow 0.
        /// </summary>
        public static bool SetNUI(string NUI, string SrvPwd)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=clr_errors&creator=" + FDevice.Creator.ToString().Trim() + "&do=&ServicePassword=" + SrvPwd + "&NewIdentificationNo=" + NUI + "&Db=gen_par&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// The key name is built from the letter; for example, sLetter "B" and sRate "9" give
        /// NewVATBRate=9% with VATChangeAction=2:.
        /// </summary>
        public static bool SetVATRate(string sRate, string sLetter)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "NewVAT" + sLetter + "Rate=" + sRate + "%&VATChangeAction=2:&db=vat&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sets all four VAT rates in one request, each followed by a literal %, and analyses with
        /// BatRow 0.
        /// </summary>
        public static bool SetVATRates(string sRateA, string sRateB, string sRateC, string sRateD)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "NewVATARate=" + sRateA + "%&NewVATBRate=" + sRateB + "%&NewVATCRate=" + sRateC + "%&NewVATDRate=" + sRateD + "%&VATChangeAction=2:&sync=&db=vat&sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Asks for five values, answered as ANSW1 to ANSW5 in ask order, and then runs the
        /// general-parameter analysis. The battery status is read twice: here from ANSW2, and again
        /// by the analyser with BatRow 2.
        /// </summary>
        public static bool Status()
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&ask=CashPointName&ask=BatChargeStatus&ask=FiscalizationNo&ask=Version&ask=MACAddr&sync=&makexmlotf=stat");
                xmlfile.LoadXml(DataString);
                // The inner try lets GenParXMLAnalyser still run after a failure reading these
                // answers. Both failures can be logged, and the later message overwrites Exeption.
                try
                {
                    string[] strERC = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText.Split(':');
                    try
                    {
                        // ERCNo is the second ':'-separated part of ANSW1 as an int. It is 0 when
                        // that part is missing or not numeric; for example, "X:17" gives 17 and
                        // "X" gives 0.
                        FDevice.ERCNo = int.Parse(strERC[1]);
                    }
                    catch (Exception)
                    {

                        FDevice.ERCNo = 0;
                    }

                    // ERCName keeps the whole ANSW1 text, including the number part. StatusNoWait
                    // does not set it.
                    FDevice.ERCName = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                    string[] Drawer = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText.Split(':');
                    FDevice.nBatStatus = int.Parse(Drawer[0]);
                    FDevice.sBatStatus = Drawer[1];
                    FDevice.FiscalizationNo = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW3").InnerText;
                    FDevice.FirmwareVersion = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW4").InnerText;
                    FDevice.MACAddress = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW5").InnerText;
                }
                catch (Exception ex)
                {
                    StackTrace trace = new StackTrace(ex, true);
                    StackFrame frame = trace.GetFrame(0);
                    FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                    FDevice.ValRet = false;
                    using (StreamWriter sw = new StreamWriter(exEvents, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                        sw.Close();
                    }
                }
                // Only runs if the reply loaded as XML above. A load failure skips the analysis
                // and goes to the outer catch.
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 2);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Sends the same asks as Status without sync=, and it reads the same fields except
        /// ERCName.
        /// </summary>
        public static bool StatusNoWait()
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "db=gen_par&ask=CashPointName&ask=BatChargeStatus&ask=FiscalizationNo&ask=Version&ask=MACAddr&makexmlotf=stat");
                xmlfile.LoadXml(DataString);
                try
                {
                    string[] strERC = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText.Split(':');
                    try
                    {
                        FDevice.ERCNo = int.Parse(strERC[1]);
                    }
                    catch (Exception)
                    {

                        FDevice.ERCNo = 0;
                    }
                    string[] Drawer = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText.Split(':');
                    FDevice.nBatStatus = int.Parse(Drawer[0]);
                    FDevice.sBatStatus = Drawer[1];
                    FDevice.FiscalizationNo = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW3").InnerText;
                    FDevice.FirmwareVersion = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW4").InnerText;
                    FDevice.MACAddress = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW5").InnerText;
                }
                catch (Exception ex)
                {
                    StackTrace trace = new StackTrace(ex, true);
                    StackFrame frame = trace.GetFrame(0);
                    FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                    FDevice.ValRet = false;
                    using (StreamWriter sw = new StreamWriter(exEvents, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                        sw.Close();
                    }
                }
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 2);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Sends Print_Subtotal and analyses the general parameters with BatRow 1.
        /// </summary>
        public static bool SubTotalPrint()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&action=Print_Subtotal&do=&db=gen_par&sync&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Sends Show_Subtotal without selecting a database. The reply is still analysed, so the
        /// fields it sets depend on what the device returns.
        /// </summary>
        public static bool SubTotalShow()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "order=cmd&action=Show_Subtotal&do=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        public static bool TicketBarCode(long CodeBar, string BarCode, bool HumanRead)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            string DataString;
            string Barcode128Prefix;
            string Barcode128NoPrefix;
            string prePrint = null;
            // For code 93 the whole BarCode goes inside the markup unchanged, with no even-length
            // handling.
            if (CodeBar == 93)
            {
                if (HumanRead)
                    prePrint = "db=titles&code=2&line_7=`[9" + BarCode + "]&line_8=" + BarCode + "&store=&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat";
                else
                    prePrint = "db=titles&code=2&line_7=`[9" + BarCode + "]&line_8=&store=&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat";
            }
            else if (CodeBar == 128)
            {
                // For code 128 the digits are printed in code set C, which packs digit pairs. When
                // IsNumberEven returns true the whole code goes after {C. Otherwise the first
                // character is placed before {C. For example, "12345" becomes `[11{C2345].
                if (IsNumberEven(BarCode.Length))
                {
                    // A null prefix concatenates as an empty string; for example, "1234" becomes
                    // `[1{C1234].
                    Barcode128Prefix = null;
                    Barcode128NoPrefix = BarCode;
                }
                else
                {
                    Barcode128Prefix = BarCode.Substring(0, 1);
                    Barcode128NoPrefix = BarCode.Substring(1, BarCode.Length - 1);
                }
                if (HumanRead)
                    prePrint = "db=titles&code=2&line_7=`[1" + Barcode128Prefix + "{C" + Barcode128NoPrefix + "]&line_8=" + BarCode + "&store=&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat";
                else
                    prePrint = "db=titles&code=2&line_7=`[1" + Barcode128Prefix + "{C" + Barcode128NoPrefix + "]&line_8=&store=&db=gen_par&ask=BatChargeStatus&sync=&makexmlotf=stat";
            }
            try
            {
                // The reply asks for the battery status at ANSW1, which matches the BatRow 1
                // analysis on the next line.
                DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, prePrint);
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Voids the whole receipt using the current SeqNo. This method does not advance SeqNo.
        /// </summary>
        public static bool TicketCancel()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=Void_Rcpt&Creator=" + FDevice.Creator.ToString().Trim() + "&Seqno=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&Sync=&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Prints the subtotal first in the same request, then applies a value modifier to the
        /// receipt. ANSW1 (Amount) is stored in ReceiptDiscountVal and ANSW2 (TotAmount) in
        /// ReceiptValDiscount. There is no battery ask, so the BatRow 3 read finds nothing.
        /// </summary>
        public static bool TicketDiscountInValue(string sAmount)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=Print_Subtotal&Do=&Order=mod&Amount=" + sAmount + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&Sync=&DB=xact&Code=&Ask=Amount&Ask=TotAmount&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                FDevice.ReceiptDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ReceiptValDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        /// <summary>
        /// Percentage version. ANSW1 is the percentage, stored in ReceiptPerDiscount, and ANSW2 is
        /// TotAmount, stored in ReceiptDiscountVal.
        /// </summary>
        public static bool TicketDiscountPercentage(string sAmount)
        {
            XmlDocument xmlfile = new XmlDocument();
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=Print_Subtotal&Do=&Order=mod&Percentage=" + sAmount + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&Sync=&DB=xact&Code=&Ask=Percentage&Ask=TotAmount&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 3);

                xmlfile.LoadXml(DataString);
                FDevice.ReceiptPerDiscount = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW1").InnerText;
                FDevice.ReceiptDiscountVal = xmlfile.SelectSingleNode("//DB_ANSWER/ANSW2").InnerText;
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends the same pay order as Card and Cash, but without a battery ask, so the BatRow 1
        /// read finds nothing. SeqNo is advanced.
        /// </summary>
        public static bool Voucher(string sVoucher, string sCode)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=pay&Code=" + sCode + "&Amount=" + sVoucher + "&Creator=" + FDevice.Creator.ToString().Trim() + "&SeqNo=" + FDevice.SeqNo.ToString().Trim() + "&Do=&DB=gen_par&Sync=&makexmlotf=stat");
                FDevice.SeqNo++;
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Clears errors, then sends ReportDBaseType=50: with Kbch=29, and analyses with BatRow 1.
        /// </summary>
        public static bool XReport()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=clr_errors&Do=&ReportDBaseType=50:&Kbch=29&DB=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Clears errors and sends force_z. The analysis then refreshes CurrentZNo, IsZReportOpen
        /// and the expiry check from the reply, with no battery read.
        /// </summary>
        public static bool ZReport()
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "Order=cmd&Action=clr_errors&Do=&Order=cmd&Action=force_z&Do=&DB=gen_par&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 0);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }

        /// <summary>
        /// Sends ZNo as decimal text with ':' in ReportNotUsedSinceZ, along with the fixed report
        /// options. It asks for the battery status at ANSW1, which matches BatRow 1.
        /// </summary>
        public static bool ZReportCopy(int ZNo)
        {
            FDevice.ValRet = true;
            FDevice.Exeption = null;
            try
            {
                string DataString = ExecutePost(MethodBase.GetCurrentMethod().Name, "ReportDBaseType=60:&ReportFilterType=1:&ReportGroupingType=1:&ReportContentType=0:&ReportTotalsOnly=1:&ReportNotUsedSinceZ=" + ZNo.ToString() + ":&OutputStream=1:&Kbch=29&DB=gen_par&Ask=BatChargeStatus&makexmlotf=stat");
                GenParXMLAnalyser(MethodBase.GetCurrentMethod().Name, DataString, 1);
            }
            catch (Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                StackFrame frame = trace.GetFrame(0);
                FDevice.Exeption = MethodBase.GetCurrentMethod().Name.ToString() + "/LineNo:" + frame.GetFileLineNumber().ToString() + "/" + ex.Message;
                FDevice.ValRet = false;
                using (StreamWriter sw = new StreamWriter(exEvents, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + FDevice.Exeption);
                    sw.Close();
                }
            }
            return FDevice.ValRet;
        }
        #endregion
    }
}
