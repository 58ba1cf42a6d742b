// Stand-in (stubs/): the local POS-terminal fiscal service and the Athlos network register, which
// can't be had here. Both answer from their own state, on HttpListener; each request is printed on
// the console and kept in Cereri, so tests can read what was sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimulatorServicii
{
    public class Simulator
    {
        public List<string> Cereri = new List<string>();
        readonly List<HttpListener> ascultatori = new List<HttpListener>();
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        int idFiscal = 0;
        // starea casei Athlos
        bool bonDeschis = false;
        decimal totalVanzari = 0, totalPlati = 0, ultimaSuma = 0, rest = 0, numerarIntrodus = 0, numerarScos = 0;
        int nrTranzactie = 0, nrZ = 0, seqNo = 0;
        string codClient = "";

        public void Porneste(int portAthlos = 8081, int portPOS = 8080)
        {
            Asculta("http://localhost:" + portPOS + "/", RaspunsPOS);
            Asculta("http://127.0.0.1:" + portAthlos + "/", RaspunsAthlos);
        }

        public void Opreste()
        {
            foreach (HttpListener a in ascultatori)
                a.Close();
        }

        void Asculta(string prefix, Func<string, string, HttpListenerResponse, string> raspuns)
        {
            HttpListener a = new HttpListener();
            a.Prefixes.Add(prefix);
            a.Start();
            ascultatori.Add(a);
            new Thread(() =>
            {
                while (a.IsListening)
                {
                    HttpListenerContext c;
                    try { c = a.GetContext(); } catch { return; }
                    string corp = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string cerere = c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath + " " + corp;
                    Console.WriteLine(cerere);
                    string text;
                    lock (Cereri)
                    {
                        Cereri.Add(cerere);
                        text = raspuns(c.Request.Url.AbsolutePath, corp, c.Response);
                    }
                    byte[] b = Encoding.UTF8.GetBytes(text);
                    c.Response.ContentLength64 = b.Length;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        string RaspunsPOS(string cale, string corp, HttpListenerResponse r)
        {
            r.ContentType = "application/json";
            if (cale == "/ping")
                return JsonConvert.SerializeObject(new { Pong = true, Provider = "Simulator", Connected = true, TerminalReady = true });
            if (cale == "/purchase")
            {
                decimal suma = 0;
                try { suma = JObject.Parse(corp)["amount"].Value<decimal>(); } catch { }
                if (suma > 0)
                    return JsonConvert.SerializeObject(new { Success = true, Status = "Approved", Result = 0, Amount = (int)suma });
                return JsonConvert.SerializeObject(new { Success = false, Status = "Declined", Result = 1, ErrorMessage = "Suma refuzata: " + suma });
            }
            if (cale.StartsWith("/fiscal/"))
            {
                string id = (++idFiscal).ToString();
                try
                {
                    JToken.Parse(corp);
                    return JsonConvert.SerializeObject(new { Success = true, id = id });
                }
                catch (Exception e)
                {
                    return JsonConvert.SerializeObject(new { Success = false, id = id, message = e.Message });
                }
            }
            r.StatusCode = 404;
            return "";
        }

        static decimal Numar(string s)
        {
            decimal v = 0;
            decimal.TryParse(s.Replace(',', '.'), NumberStyles.Number, inv, out v);
            return v;
        }

        string RaspunsAthlos(string cale, string corp, HttpListenerResponse r)
        {
            if (cale != "/db_otf_xml.xml")
            {
                r.StatusCode = 401;
                return "401 Error #2: Autentificare necesara";
            }
            List<string> raspunsuri = new List<string>();
            string comanda = "", suma = "0", pret = "0", cant = "0", utilizare = "", actiune = "";
            // Perechile se citesc in ordine: fiecare "order" incepe o comanda noua, "ask" cere un raspuns
            foreach (string pereche in (corp + "&order=").Split('&'))
            {
                string[] kv = pereche.Split(new[] { '=' }, 2);
                string cheie = kv[0].ToLower();
                string val = kv.Length > 1 ? kv[1] : "";
                if (cheie == "order")
                {
                    Executa(comanda, suma, pret, cant, utilizare, actiune);
                    comanda = val.ToLower(); suma = "0"; pret = "0"; cant = "0"; utilizare = ""; actiune = "";
                }
                else if (cheie == "amount") suma = val;
                else if (cheie == "price") pret = val;
                else if (cheie == "quant") cant = val;
                else if (cheie == "use") utilizare = val.ToLower();
                else if (cheie == "action") actiune = val.ToLower();
                else if (cheie == "code" && actiune == "set_clnt_tax_reg_code") codClient = val;
                else if (cheie == "ask") raspunsuri.Add(Raspuns(val.ToLower()));
            }
            StringBuilder x = new StringBuilder("<NET_TAX_DATABASE DeviceSerialNo=\"SIM00001\"><DB_ANSWER>");
            for (int i = 0; i < raspunsuri.Count; i++)
                x.Append("<ANSW" + (i + 1) + ">" + raspunsuri[i] + "</ANSW" + (i + 1) + ">");
            x.Append("</DB_ANSWER><GEN_PAR>");
            string[,] campuri = {
                { "CurrentCLRKCode", "1" }, { "CurrentCLNTCode", "0" }, { "CurrentDateTime", DateTime.Now.ToString("d/M/yyyy H:m", inv) },
                { "CurrentReceiptType", bonDeschis ? "1:FISCAL_RCPT" : "0:NO_RCPT" }, { "CurrentXactNo", nrTranzactie.ToString() },
                { "CurrentZNo", nrZ.ToString() }, { "DayFiscalRcptCnt", "0" }, { "DayAllRcptCnt", "0" },
                { "CurrentCLNTTaxRegCode", codClient }, { "DrawerSensorIsHigh", "1:CLOSED" }, { "LastOrderCreator", "1" },
                { "LastOrderSeqNo", (seqNo++).ToString() }, { "LastError", "0:OK" }, { "LastXactNo", nrTranzactie.ToString() },
                { "ReceiptTotalSales", totalVanzari.ToString("0.00", inv) }, { "ReceiptTotalPayments", totalPlati.ToString("0.00", inv) },
                { "SalesItemCounter", nrTranzactie.ToString() },
                { "FiscalDayExpiryDateTime", "LU " + DateTime.Now.AddDays(1).ToString("d/M/yyyy H:m", inv) },
                { "LCD_Front_Line1", rest > 0 ? "REST" : "TOTAL" }, { "LCD_Front_Line2", (rest > 0 ? rest : totalVanzari).ToString("0.00", inv) } };
            for (int i = 0; i < campuri.GetLength(0); i++)
                x.Append("<" + campuri[i, 0] + ">" + campuri[i, 1] + "</" + campuri[i, 0] + ">");
            x.Append("</GEN_PAR><PAY><AmountFromCashIn>" + numerarIntrodus.ToString("0.00", inv) + "</AmountFromCashIn><AmountToCashOut>"
                + numerarScos.ToString("0.00", inv) + "</AmountToCashOut></PAY></NET_TAX_DATABASE>");
            r.ContentType = "text/xml";
            return x.ToString();
        }

        void Executa(string comanda, string suma, string pret, string cant, string utilizare, string actiune)
        {
            if (comanda == "plu")
            {
                ultimaSuma = Math.Round(Numar(pret) * Numar(cant), 2);
                totalVanzari += ultimaSuma;
                bonDeschis = true;
                rest = 0;
                nrTranzactie++;
            }
            else if (comanda == "mod")
            {
                ultimaSuma = -Numar(suma);
                totalVanzari += ultimaSuma;
            }
            else if (comanda == "pay" && utilizare == "cashin")
                numerarIntrodus += Numar(suma);
            else if (comanda == "pay" && utilizare == "cashout")
                numerarScos += Numar(suma);
            else if (comanda == "pay" && bonDeschis)
            {
                // suma 0 inseamna plata restului de plata
                decimal plata = Numar(suma) == 0 ? totalVanzari - totalPlati : Numar(suma);
                totalPlati += plata;
                if (totalPlati >= totalVanzari)
                {
                    rest = totalPlati - totalVanzari;
                    bonDeschis = false;
                    totalVanzari = 0;
                    totalPlati = 0;
                    codClient = "";
                }
            }
            else if (comanda == "cmd" && actiune == "force_z")
                nrZ++;
        }

        string Raspuns(string intrebare)
        {
            if (intrebare == "amount") return ultimaSuma.ToString("0.00", inv);
            if (intrebare == "totamount") return totalVanzari.ToString("0.00", inv);
            if (intrebare == "batchargestatus") return "0:OK";
            if (intrebare == "cashpointname") return "CASA:1";
            if (intrebare == "fiscalizationno") return "SIM00001";
            if (intrebare == "version") return "1.0";
            if (intrebare == "macaddr") return "00:00:00:00:00:01";
            return "";
        }
    }
}
