/*
 * Talks JSON over HTTP to a card-terminal and fiscal-printer service and reports each outcome to
 * the caller as a text message, mostly prefixed "OK" or "NOK". VerificaPOS pings the service,
 * TrimiteSumaPos posts a card purchase and TrimiteBF posts fiscal documents. When a receipt is
 * pending or fails, TrimiteBF follows up with a queue request by calling itself once. Each call
 * creates its own HttpClient, blocks on the async result and disposes the client afterwards. The
 * nested classes are the Json.NET shapes of the responses.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace FoPrintCsarp
{
    public class ServiciuPosPayment
    {
        /// <summary>
        /// Base URL of the service with no path; empty means the built-in local default. Keep it
        /// non-null, because VerificaPOS and TrimiteSumaPos both read its Length before their try
        /// blocks.
        /// </summary>
        public String GlobalLinkPOS = "";
        public ServiciuPosPayment()
        {
        }
        public ServiciuPosPayment(String link)
        {
            GlobalLinkPOS = link;
        }
        /// <summary>
        /// Returns the three-line status text only when the /ping body deserializes with Pong true;
        /// a parsed Pong of false leaves the initial "NOK".
        /// </summary>
        public String VerificaPOS()
        {
            String url = "http://localhost:8080";
            if (GlobalLinkPOS.Length > 0) url = GlobalLinkPOS;
            String result = "NOK";
            try
            {
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                // GetResult blocks the calling thread until the response arrives; connection
                // failures land in the outer catch as "NOK: NoService!".
                var response = httpClient.GetAsync(url + "/ping").GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    String resultString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    try
                    {
                        // A body of "null" deserializes to null, so reading Pong throws and the
                        // inner catch reports the raw body instead.
                        PosPaymentStatus posResult = JsonConvert.DeserializeObject<PosPaymentStatus>(resultString);
                        if (posResult.Pong)
                            result = "Serviciu: OK" + "\n" + "Dispozitiv: " + posResult.Provider + "\n" + "Conectat: "+ posResult.Connected.ToString();
                    }
                    catch (Exception)
                    {
                        result = "Eroare citire raspuns: " + resultString;
                    }
                }
                else
                {
                    result = "NOK: Statuscode:false";
                }
                // Disposal errors are ignored so they cannot replace the result already computed.
                try { response.Dispose(); httpClient.Dispose(); } catch { };
            }
            catch (Exception)
            {
                result = "NOK: NoService!";
            }
            return result;
        }

        /// <summary>
        /// Sends the amount to /purchase as a whole number of hundredths and returns "OK: ..." only
        /// when the response's Success is true; a missing Success counts as failure.
        /// </summary>
        public String TrimiteSumaPos(decimal suma, string reference)
        {
            String url = "http://localhost:8080";
            if (GlobalLinkPOS.Length > 0) url = GlobalLinkPOS;
            url += "/purchase";
            String result = "NOK";
            try
            {
                // The amount becomes hundredths by formatting it with two decimals and deleting
                // both separators, which works whether the current culture uses a dot or a comma:
                // 12.5 gives "12.50" and then 1250, and 1234.567 rounds to "1234.57" and gives
                // 123457.
                String jsonToSend = "{ \"amount\" : " + suma.ToString("0.00").Replace(",","").Replace(".","")+", \"reference\" : \""+ reference + "\"}";
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                var content = new System.Net.Http.StringContent(jsonToSend, Encoding.UTF8, "application/json");
                var response = httpClient.PostAsync(url, content).GetAwaiter().GetResult();
                
                // The HTTP status code is not checked and any body is parsed. A non-JSON or null
                // body ends in the "eroare decodare" message below.
                try
                {
                    string responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    PosPaymentResponse posResult = JsonConvert.DeserializeObject<PosPaymentResponse>(responseString);
                    if (posResult.Success.GetValueOrDefault())
                    {
                        result = "OK: Status:" + posResult.Status + " Result:" + posResult.Result.ToString();
                    }
                    else
                    {
                        string Status = "";
                        string Result = "";
                        string ErrorMessage = "";
                        // Each field is read in its own try, so a null Status or ErrorMessage
                        // leaves only that part empty and the other parts are still reported.
                        try { if (posResult.Status != null) Status = posResult.Status.ToString();  } catch { };
                        try { Result = posResult.Result.ToString(); } catch { };
                        try { ErrorMessage = posResult.ErrorMessage.ToString(); } catch { };
                        result = "NOK: Status:" + Status + " Result:" + Result + " Eroare:" + ErrorMessage;
                    }

                }
                catch
                {
                    result = "NOK: eroare decodare raspuns!";
                }
                try { response.Dispose(); content.Dispose(); httpClient.Dispose(); } catch { };
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, is returned to the caller.
                result = "NOK: NoService: " + e.ToString();
            }
            return result;
        }
        /// <summary>
        /// Posts a fiscal JSON document to link plus /fiscal/.... A text prefix on fisierjson
        /// chooses the endpoint and is stripped before sending; without a known prefix the whole
        /// string goes to /fiscal/receipt.
        /// </summary>
        public String TrimiteBF(String link, String fisierjson)
        {
            link += "/fiscal/receipt";
            String result = "NOK";
            try
            {
                // Each prefix maps to an endpoint and a cut length: "fiscalreport" 12 to report,
                // "fiscalcash-movement" 19 to cash-movement, "fiscalcancel" 12 to cancel,
                // "fiscalqueue" 11 to queue. For example, "fiscalcancel{...}" posts "{...}" to
                // link/fiscal/cancel.
                if (fisierjson.IndexOf("fiscalreport")==0)
                {
                    try { fisierjson = fisierjson.Substring(12, fisierjson.Length-12); } catch {  }
                    link = link.Replace("receipt", "report");
                } else
                if (fisierjson.IndexOf("fiscalcash-movement") == 0)
                {
                    try { fisierjson = fisierjson.Substring(19, fisierjson.Length - 19); } catch { }
                    link = link.Replace("receipt", "cash-movement");
                } else
                if (fisierjson.IndexOf("fiscalcancel") == 0)
                {
                    try { fisierjson = fisierjson.Substring(12, fisierjson.Length - 12); } catch { }
                    link = link.Replace("receipt", "cancel");
                }else 
                if (fisierjson.IndexOf("fiscalqueue") == 0)
                {
                    try { fisierjson = fisierjson.Substring(11, fisierjson.Length - 11); } catch { }
                    link = link.Replace("receipt", "queue");
                }
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                var content = new System.Net.Http.StringContent(fisierjson, Encoding.UTF8, "application/json");
                var response = httpClient.PostAsync(link, content).GetAwaiter().GetResult();
                String responseString = "";
                try
                {
                    responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    FiscalResponse posResult = JsonConvert.DeserializeObject<FiscalResponse>(responseString);
                    // Success true gives "OK: Status:True". A null or false Success falls to the
                    // branches below, which separate a reply without the field from an explicit
                    // failure.
                    if (posResult.Success.GetValueOrDefault())
                    {
                        result = "OK: Status:" + posResult.Success.ToString();
                    }
                    else
                    {
                        if (posResult.Success== null)
                        {
                            // Only the receipt endpoint gets follow-ups. The nested call passes
                            // the base link, so it re-appends /fiscal/receipt and its
                            // "fiscalqueue" prefix turns that into /fiscal/queue. There this check
                            // fails, so recursion stops after one level.
                            if (link.IndexOf("/fiscal/receipt") > 0)
                            {
                                if (posResult.status == "pending")
                                {
                                    // fac un retry !!!
                                    string rezq =TrimiteBF(link.Replace("/fiscal/receipt", ""), "fiscalqueue{\"action\": \"retry\",\"id\": \"" + posResult.id + "\"}");
                                    // The overall prefix follows the retry: OK only if the nested
                                    // queue result starts with "OK", with both raw responses kept
                                    // in the message.
                                    if (rezq.IndexOf("OK")==0)
                                        result = "OK: Raspuns primit:" + responseString + "\nRetrimite bon id, raspuns primit:" + rezq;
                                    else
                                        result = "NOK: Raspuns primit:" + responseString + "\nRetrimite bon id, raspuns primit:" + rezq;
                                }
                                else result = "NOK: Raspuns primit:" + responseString;
                            } else
                            {
                                result = "NOK: Raspuns primit:" + responseString;
                            }
                        }
                        else
                        {
                            // anulez bonul  ?
                            if (posResult.Success == false)
                            {
                                // A failed receipt with a non-empty id triggers a queue cancel for
                                // that id. The result stays NOK and has the cancel response
                                // appended.
                                if (link.IndexOf("/fiscal/receipt") > 0)
                                {
                                    if (posResult.id != null)
                                    {
                                        if (posResult.id.Length>0)
                                        {                                            
                                            result = "NOK: Raspuns primit:" + responseString + "\nAnulare bon id, raspuns primit:" + TrimiteBF(link.Replace("/fiscal/receipt", ""), "fiscalqueue{\"action\": \"cancel\",\"id\": \"" + posResult.id + "\"}");
                                        }
                                        else result = "NOK: Raspuns primit:" + responseString;
                                    }
                                    else result = "NOK: Raspuns primit:" + responseString;
                                }
                                else
                                {
                                    result = "NOK: Raspuns primit:" + responseString;
                                }
                            }
                        }
                    }

                }
                catch (Exception ex2)
                {
                    // Also reached when the body deserializes to null, since reading Success then
                    // throws; the raw body is appended for diagnosis.
                    result = "NOK: eroare decodare raspuns!\n" + ex2.ToString() + "\n\n" + responseString;
                }
                try { response.Dispose(); content.Dispose(); httpClient.Dispose(); } catch { };
            }
            catch (Exception e)
            {
                // A refused connection gets a message naming the unreachable link. IndexOf > 0
                // works here because e.ToString() starts with the exception type name.
                if (e.ToString().IndexOf("Unable to connect to the remote server")>0)
                    result = "NOK: NoService: Nu este instalat driverul POSTerminal! Nu avem raspuns: "+link;
                else
                    result = "NOK: NoService: " + e.ToString();
            }
            return result;
        }
        /// <summary>
        /// Fiscal service answer. Success is nullable so a reply lacking it can be told apart from
        /// an explicit false; Json.NET matches the lowercase names case-insensitively.
        /// </summary>
        public class FiscalResponse
        {
            public bool? Success { get; set; }
            public string id { get; set; }
            public string status { get; set; }
            public string message { get; set; }
            public FiscalResponse()
            {
            }
        }
        /// <summary>
        /// Purchase answer; TrimiteSumaPos reads only Success, Status, Result and ErrorMessage, and
        /// int fields absent from the JSON stay 0.
        /// </summary>
        public class PosPaymentResponse
        {
            public bool? Success { get; set; }
            public string Status { get; set; }
            public int Result { get; set; }
            public int ErrorCode { get; set; }
            public string ErrorMessage { get; set; }
            public string Reference { get; set; }
            public string DeclineCode { get; set; }
            public string DeclineReason { get; set; }
            public string Rrn { get; set; }
            public string AuthID { get; set; }
            public int Amount { get; set; }
            public string MaskedPAN { get; set; }
            public string CardScheme { get; set; }
            public string Cardholder { get; set; }
            public string ProviderRef { get; set; }
            public string MerchantID { get; set; }
            public string TerminalID { get; set; }
            public string Aid { get; set; }
            public string Stan { get; set; }
            public string BatchNum { get; set; }
            public string ReceiptNumber { get; set; }
            public string HostRRN { get; set; }
            public string HostAuthID { get; set; }
            public int HostCode { get; set; }
            public int Tip { get; set; }
            public int Cashback { get; set; }
            public string Currency { get; set; }
            public string TransDate { get; set; }
            public string TransTime { get; set; }
            public int PayInterface { get; set; }
            public PosPaymentResponse()
            {
            }
        }

        /// <summary>
        /// Ping answer; VerificaPOS shows Provider and Connected when Pong is true.
        /// </summary>
        public class PosPaymentStatus
        {
            public bool Pong { get; set; }
            public string ServerVersion { get; set; }
            public string AppName { get; set; }
            public string Provider { get; set; }
            public bool Connected { get; set; }
            public bool TerminalReady { get; set; }
            public TerminalInfo Terminal { get; set; }
            public string Timestamp { get; set; }

            public PosPaymentStatus()
            {
            }
        }

        public class TerminalInfo
        {
            public string Model { get; set; }
            public string Serial { get; set; }
            public string Firmware { get; set; }
            public string TerminalID { get; set; }

            public TerminalInfo()
            {
            }
        }


    }
}
