/*
 * Checks the receipt rules of CasaDeMarcat and the device drivers behind it. Each test writes a
 * JSON receipt to a temp folder and prints it with TiparesteBonJSON. It then compares exact text
 * in the returned message, the device journal FPcore.Jurnal, or the command file the driver wrote.
 * Tests that call one driver method directly read fisierbon through Linii instead. The Accord
 * tests construct CasaAccord with an address, then call the static FCommand methods and inspect
 * the requests or the listener's replies.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using DraveVex;
using FoPrintCsarp;
using Newtonsoft.Json.Linq;
using Xunit;
using static FoPrint.Tests.Ajutor;

namespace FoPrint.Tests
{
    // Regulile si ramurile de eroare pe care se sprijina joburile
    public class RegulaTests
    {
        /// <summary>
        /// Splits the buffered command text into lines and drops empty ones, so a trailing newline
        /// adds no entry.
        /// </summary>
        static string[] Linii(CasaDeMarcat c)
        {
            return c.fisierbon.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void TiparesteBonJSON_FisierLipsaGolInvalidSauFaraConfigurare()
        {
            // Covers four failures in turn: a missing file, an empty file, broken JSON, and a
            // configuration without "parametrii". Each one returns its own NOK text, and none may
            // leave a BF* receipt file in the folder.
            string dir = DirTemp();
            CasaDeMarcat casa = new CasaDeMarcat("");
            File.WriteAllText("gol.json", "");
            File.WriteAllText("rau.json", "{ \"tip\": ");
            JObject b = Bon("SedPrint", "", dir, "5.00", "0", Linie("Paine", "1", "5.00", "5.00"));
            ((JObject)b["DateConfigurare"]).Remove("parametrii");

            Assert.StartsWith("NOK : Nu exista fisierul bonului in : ", casa.TiparesteBonJSON(Path.Combine(dir, "lipsa.json")));
            Assert.Equal("NOK Fisier bon gol !", casa.TiparesteBonJSON(Path.Combine(dir, "gol.json")));
            Assert.Equal("NOK Fisier invalid JSON !", casa.TiparesteBonJSON(Path.Combine(dir, "rau.json")));
            Assert.Equal("NOK\r\nDate invalide JSON", casa.TiparesteBonJSON(Scrie(dir, b)));
            Assert.Empty(Directory.GetFiles(dir, "BF*"));
        }

        [Fact]
        public void TiparesteBonJSON_CantitateIlizibilaSauTotalNegativAnuleazaBonul()
        {
            string dir = DirTemp();
            // "doi" is not a number. The receipt is opened on the device and then cancelled, with
            // no sale sent in between.
            string rez = new CasaDeMarcat("").TiparesteBonJSON(Scrie(dir, Bon("TremolM20", "COM1", "", "5.00", "0", Linie("Paine", "doi", "5.00", "10.00"))));
            Assert.Contains("Nu se pot citi produsele din factura (cantitate invalida) !!!", rez);
            Assert.Equal(new[] { "ReadStatus", "OpenSpecialFiscDocument", "CancelFiscReceipt" }, Jurnal(FPcore.Jurnal).Select(l => l.Split(' ')[0]));

            dir = DirTemp();
            // After the 5.00 sale, the -8.00 line would bring the total to -3.00. The journal
            // shows it is refused before reaching the device: one sale, then cancellation.
            rez = new CasaDeMarcat("").TiparesteBonJSON(Scrie(dir, Bon("TremolM20", "COM1", "", "0", "0",
                Linie("Paine", "1", "5.00", "5.00"), Linie("Retur", "1", "-8.00", "-8.00"), Linie("Apa", "1", "3.00", "3.00"))));
            Assert.Contains("Valoarea bonului fiscal trebuie sa fie tot timpul pozitiva (>0)  !!!", rez);
            Assert.EndsWith("PRINTARE INCOMPLETA !!!", rez);
            Assert.Equal(new[] { "ReadStatus", "OpenSpecialFiscDocument", "SaleOrCorrectionPLUwithVATdefinitionBelongingToDEP_1", "CancelFiscReceipt" },
                Jurnal(FPcore.Jurnal).Select(l => l.Split(' ')[0]));
        }

        [Fact]
        public void VanzareProdus_CorectiaDePretSiVanzareaCuSemneNegative()
        {
            CasaDeMarcat c = new CasaDeMarcat("FiscalNet");
            // 3.33 x 3 = 9.99 < 10.00: pretul creste la 3.34 si diferenta 0.02 iese ca discount CORECTIE
            Assert.Equal("OK", c.VanzareProdus("Lapte", "buc", 3.33m, 3m, "1", "1", 10.00m, "", 10.00m, "19%"));
            // A return is sold with both price and quantity negative, -2 x -3 = 6.00. It is still
            // written with absolute values, 200 and 3000.
            Assert.Equal("OK", c.VanzareProdus("Retur", "buc", -2m, -3m, "1", "1", 6.00m, "", 16.00m, "19%"));
            // Prices are written in hundredths and quantities in thousandths, so 3.34 becomes 334
            // and 3 becomes 3000. The 0.02 correction becomes DV^002 after the subtotal ST^.
            Assert.Equal(new[] { "S^Lapte^334^3000^buc^1^1", "TLCORECTIE", "ST^", "DV^002", "S^Retur^200^3000^buc^1^1" }, Linii(c));
        }

        [Fact]
        public void Eltrade_CantitateaCuPunctInOriceCultura()
        {
            System.Globalization.CultureInfo cultura = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under ro-RO the decimal separator is a comma, yet the Eltrade line must still read
            // 5.00 and 1.500. The finally block restores the culture so later tests run
            // unaffected.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ro-RO");
            try
            {
                CasaDeMarcat c = new CasaDeMarcat("Eltrade");
                Assert.Equal("OK", c.VanzareProdus("Lapte", "buc", 5m, 1.5m, "1", "1", 7.50m, "", 7.50m, "19%"));
                Assert.Equal(new[] { "%1^Lapte^5.00^1.500|buc^1" }, Linii(c));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = cultura; }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DaisyExpertSX_LiniileNegativeDevinUnSinguDiscountPeBon(bool reducereaPrima)
        {
            string dir = DirTemp();
            JObject[] linii = { Linie("Paine", "1", "10.00", "10.00"), Linie("Apa", "1", "20.00", "20.00"),
                Linie("Reducere1", "1", "-3.00", "-3.00"), Linie("Reducere2", "1", "-2.00", "-2.00") };
            // Moves Reducere1 to the front. The expected file is identical, so the discount line
            // does not depend on where the negative lines sit.
            if (reducereaPrima)
                linii = new[] { linii[2], linii[0], linii[1], linii[3] };
            string bon = Scrie(dir, Bon("DaisyExpertSX", "", dir, "25.00", "0", linii));
            // Raspunde is the simulated device reply task. Waiting on it before reading
            // DEFEXEC.TXT lets the exchange finish first.
            var casa = Raspunde(dir, "*DEFEXEC.TXT", Path.Combine(dir, "DEFANSW.TXT"), t => t);

            string rez = new CasaDeMarcat("").TiparesteBonJSON(bon);

            casa.Wait();
            Assert.EndsWith("Raspuns casa 1 : OK", rez);
            // The two negative lines, 3.00 + 2.00 = 5.00, become one DISCOUNT BON entry. It is a
            // subtotal plus a percentage, 5.00 / 30.00 = 16.67%.
            Assert.Equal(new[] { "P,1,______,_,__;PAINE;;;;;", "E,1,______,_,__;;10.00;1;;;1;0;;0;", "P,1,______,_,__;APA;;;;;", "E,1,______,_,__;;20.00;1;;;1;0;;0;",
                "P,1,______,_,__;DISCOUNT BON;;;;;", "T,1,______,_,__;0;;;;", "C,1,______,_,__;1;16.67;;;;", "39,1,______,_,__;RO123456;", "T,1,______,_,__;0;;;" },
                File.ReadAllLines(Path.Combine(dir, "DEFEXEC.TXT")));
        }

        [Fact]
        public void Discount_ProcentRotunjitInSusSiLiniaCorectieDiscount()
        {
            CasaDeMarcat c = new CasaDeMarcat("DaisyExpertSX");
            // 0.01 din 1000.00 da 0.00%: procentul urca la 0.01% (0.10) si 0.09 se scade ca vanzare libera
            c.Discount(-0.01m, "1", 999.99m);
            Assert.Equal(new[] { "T,1,______,_,__;0;;;;", "C,1,______,_,__;1;0.01;;;;", "P,1,______,_,__;CORECTIE DISCOUNT;;;;;", "E,1,______,_,__;;0.09;1;;;1;0;;;" }, Linii(c));
        }

        [Theory]
        [InlineData("FiscalNet", 35)]
        [InlineData("DaisyExpertSX", 27)]
        [InlineData("Incotex", 18)]
        public void TiparesteTextPublicitar_LatimeaRanduluiSiCelMult10Bucati(string model, int latime)
        {
            string text = string.Concat(Enumerable.Repeat("0123456789", 4));
            CasaDeMarcat c = new CasaDeMarcat(model);
            // The input is a 40-digit line followed by twelve "B" lines. The expected output
            // splits the long line by the model's row width and keeps only 10 rows in total.
            c.TiparesteTextPublicitar(text + "\n" + string.Join("\n", Enumerable.Repeat("B", 12)));
            string[] linii = Linii(c);
            Assert.Equal(10, linii.Length);
            // The non-digit bounds make each row hold exactly one width-sized chunk and not a
            // longer run of digits.
            Assert.Matches("\\D" + text.Substring(0, latime) + "(\\D|$)", linii[0]);
            // The second row holds the rest, min(width, 40 - width). That is 5 digits at width 35,
            // 13 at width 27, and 18 at width 18.
            Assert.Matches("\\D" + text.Substring(latime, Math.Min(latime, 40 - latime)) + "(\\D|$)", linii[1]);
        }

        [Fact]
        public void ServiciulPOS_BonRefuzatSeAnuleazaPendingSeRetrimitePlataFaraStareReusita()
        {
            // A refused receipt ("Success":false) must be followed by a second request asking the
            // queue to cancel id 7.
            using (Ascultator a = new Ascultator((cale, corp) => Encoding.UTF8.GetBytes(cale == "/fiscal/receipt" ? "{\"Success\":false,\"id\":\"7\"}" : "{\"Success\":true}")))
            {
                string rez = new ServiciuPosPayment().TrimiteBF("http://" + a.Adresa, "{}");
                Assert.StartsWith("NOK: Raspuns primit:{\"Success\":false,\"id\":\"7\"}\nAnulare bon id, raspuns primit:OK", rez);
                Assert.Equal("POST /fiscal/queue {\"action\": \"cancel\",\"id\": \"7\"}", a.Cereri[1]);
            }
            // A "pending" status must instead be followed by a retry of id 8 and an OK result.
            using (Ascultator a = new Ascultator((cale, corp) => Encoding.UTF8.GetBytes(cale == "/fiscal/receipt" ? "{\"status\":\"pending\",\"id\":\"8\"}" : "{\"Success\":true}")))
            {
                string rez = new ServiciuPosPayment().TrimiteBF("http://" + a.Adresa, "{}");
                Assert.StartsWith("OK: Raspuns primit:", rez);
                Assert.Equal("POST /fiscal/queue {\"action\": \"retry\",\"id\": \"8\"}", a.Cereri[1]);
            }
            // plata cu cardul reusita, fara camp de stare in raspuns
            using (Ascultator a = new Ascultator((cale, corp) => Encoding.UTF8.GetBytes("{\"Success\":true,\"Result\":0}")))
                Assert.Equal("OK: Status: Result:0", new ServiciuPosPayment("http://" + a.Adresa).TrimiteSumaPos(9m, "1"));
        }

        [Fact]
        public void FP_TexteleComenzilorRefuzate()
        {
            DirTemp();
            FP fp = new FP();
            Assert.StartsWith("OK : Casa conectata !", fp._DeschideConexiune("COM1", 9600));

            // Selling before any receipt is open is expected to return the device's accepted and
            // invalid replies.
            Assert.StartsWith("Comanda OK.\nComanda invalida.\n", fp._VanzareProdus("Paine", "buc", 5m, 1m, "1", "1", 5m, 0m));
            Assert.Equal("OK", fp._DeschideBonFiscal("Client", "RO1", "J1", "Str. Lunga 1", "B"));
            // A second open while a receipt is already open is refused with the device's "receipt
            // already open" error text.
            Assert.StartsWith("Eroare : Exista bon fiscal deschis\nOK.\n", fp._DeschideBonFiscal("", "", "", "", ""));
        }

        [Fact]
        public void TremolM20_BonRamasDeschisAnulatAdresaImpartitaCorectiaCaDiscount()
        {
            string dir = DirTemp();
            // un bon ramas deschis pe casa dintr-o conexiune anterioara
            FP altaConexiune = new FP();
            altaConexiune._DeschideConexiune("COM1", 9600);
            altaConexiune._DeschideBonFiscal("", "", "", "", "");
            JObject b = Bon("TremolM20", "COM1", "", "10.00", "0", Linie("Apa plata 2L", "3", "3.33", "10.00"));
            b["DateClient"]["adresa"] = "Strada Mihai Eminescu nr. 123, bl. A4, sc. 2, ap. 15";
            string bon = Scrie(dir, b);

            // The first print is refused, reported as incomplete, and its last journal entry is a
            // cancellation.
            string refuzat = new CasaDeMarcat("").TiparesteBonJSON(bon);
            Assert.Contains("Deschide bon fiscal : Eroare : Exista bon fiscal deschis", refuzat);
            Assert.EndsWith("PRINTARE INCOMPLETA !!!", refuzat);
            Assert.StartsWith("CancelFiscReceipt", Jurnal(FPcore.Jurnal).Last());

            // That cancellation clears the device, so the same file printed again completes.
            Assert.DoesNotContain("INCOMPLETA", new CasaDeMarcat("").TiparesteBonJSON(bon));
            string[] j = Jurnal(FPcore.Jurnal);
            string deschis = j.Single(l => l.StartsWith("OpenSpecialFiscDocument"));
            // The address is split after "nr. 123,". The first part goes to Address and the rest,
            // with its leading space, to InvFree1.
            Assert.Contains("\"InvFree1\":\" bl. A4, sc. 2, ap. 15\"", deschis);
            Assert.Contains("\"Address\":\"Strada Mihai Eminescu nr. 123,\"", deschis);
            // 3.33 x 3 = 9.99 falls short of 10.00, so the price rises to 3.34. The extra 0.02 is
            // sent as a value discount on the same sale.
            Assert.Contains("\"Price\":3.34,\"Quantity\":3.0,\"DepNo\":1,\"DiscAddP\":0.0,\"DiscAddV\":-0.02,", j.Single(l => l.StartsWith("SaleOrCorrection")));
        }

        [Fact]
        public void DiscountProcentual_DaisySiFisco_DiscountulLinieiSiCorectiaSeScad()
        {
            // The two lines total 9.00 + 10.00 = 19.00. With the 1.00 discount on Paine alba, the
            // receipt comes to 18.00.
            Func<string, string, JObject> bon = (casa, dir) => Bon(casa, "", dir, "18.00", "0",
                Linie("Paine alba", "2", "4.50", "9.00", "1.00", "9%"), Linie("Apa plata 2L", "3", "3.33", "10.00"));
            string d = DirTemp();
            var daisy = Raspunde(d, "*DEFEXEC.TXT", Path.Combine(d, "DEFANSW.TXT"), t => t);
            string rez = new CasaDeMarcat("").TiparesteBonJSON(Scrie(d, bon("DaisyExpertSX", d)));
            daisy.Wait();
            Assert.EndsWith("Raspuns casa 1 : OK", rez);
            // The 1.00 discount on the 9.00 line is printed as a percentage, 1.00 / 9.00 = 11.11%.
            Assert.Equal(new[] { "C,1,______,_,__;1;11.11;;;;" }, File.ReadAllLines(Path.Combine(d, "DEFEXEC.TXT")).Where(l => l.StartsWith("C,")));

            d = DirTemp();
            rez = new CasaDeMarcat("").TiparesteBonJSON(Scrie(d, bon("Fisco", d)));
            Assert.EndsWith("Raspuns casa 1 : OK", rez);
            Assert.DoesNotContain("INCOMPLETA", rez);
            string[] fisco = File.ReadAllLines(Directory.GetFiles(d, "BF*.bon").Single());
            // Fisco prints the same 11.11% and then a second 0.11% discount, with no CORECTIE
            // DISCOUNT sale.
            Assert.Equal(new[] { "C,1,______,_,__;1;11.11;;;;", "C,1,______,_,__;1;0.11;;;;" }, fisco.Where(l => l.StartsWith("C,")));
            Assert.DoesNotContain(fisco, l => l.Contains("CORECTIE DISCOUNT"));
        }

        [Fact]
        public void CasaAccord_NedetectataSauZiFiscalaDepasita()
        {
            DirTemp();
            // Nothing answers on port 1, so opening the Athlos connection must fail with the
            // detection message.
            Assert.Equal("NOK - Nu se detecteaza casa la ip-ul : 127.0.0.1:1", new CasaDeMarcat("Athlos").DeschideConexiune("127.0.0.1:1", 0, ""));

            // raspunsul casei simulate, cu ziua fiscala expirata ieri
            string tipBon = "0:NO_RCPT";
            HttpClient casa = new HttpClient();
            // The "/" path answers with a 401 text. Every other request is forwarded to the
            // simulator on 8081, and its reply is edited so the fiscal day expired yesterday and
            // the receipt type is tipBon.
            using (Ascultator a = new Ascultator((cale, corp) => cale == "/" ? Encoding.UTF8.GetBytes("401 Error #2: autentificare") : Encoding.UTF8.GetBytes(
                Regex.Replace(Regex.Replace(casa.PostAsync("http://127.0.0.1:8081/db_otf_xml.xml", new StringContent(corp)).Result.Content.ReadAsStringAsync().Result,
                    "<FiscalDayExpiryDateTime>.*?</FiscalDayExpiryDateTime>", "<FiscalDayExpiryDateTime>LU " + DateTime.Now.AddDays(-1).ToString("d/M/yyyy H:m", System.Globalization.CultureInfo.InvariantCulture) + "</FiscalDayExpiryDateTime>"),
                    "<CurrentReceiptType>.*?</CurrentReceiptType>", "<CurrentReceiptType>" + tipBon + "</CurrentReceiptType>"))))
            {
                Assert.Equal("OK - Status casa : 401 - 24H DEPASITE,TREBUIE SA SE EMITA *Z*!\n", new CasaDeMarcat("Athlos").DeschideConexiune(a.Adresa, 0, ""));
                // The lambda reads tipBon on each request, so changing it here alters the next
                // replies. With a fiscal receipt open, the same expired day reports status 0.
                tipBon = "1:FISCAL_RCPT";
                Assert.Equal("OK - Status casa : 0 - OK\n", new CasaDeMarcat("Athlos").DeschideConexiune(a.Adresa, 0, ""));
            }
        }

        [Fact]
        public void FMReportByXML_PrimulZSeScadeDinZero()
        {
            // Z report n holds eleven values of n * 100, so Z 1 gives 100 and Z 2 gives 200.
            Func<int, string> z = n => "<FMEM><T>28:GRAND TOTALA *Z*</T><N>" + n + "</N><H>h" + n + "</H>" + string.Concat(Enumerable.Repeat("<V>" + n * 100 + "</V>", 11)) + "</FMEM>";
            using (Ascultator a = new Ascultator((cale, corp) => Encoding.UTF8.GetBytes("<NET_TAX_DATABASE DeviceSerialNo=\"S1\">" +
                (corp.Contains("code=1&endcode=1&") ? z(1) : corp.Contains("code=1&endcode=2&") ? z(1) + z(2) : "") + "</NET_TAX_DATABASE>")))
            {
                // Constructing CasaAccord with the listener's address directs the later static
                // FCommand calls to it.
                new CasaAccord(a.Adresa);
                System.Collections.ArrayList r = FCommand.FMReportByXML("1", "2");
                Assert.Equal(28, r.Count);
                // Both differences come out as 100: Z 1 less zero (100 - 0) and Z 2 less Z 1 (200
                // - 100).
                Assert.Equal(100m, r[3]);
                Assert.Equal(100m, r[13]);
                Assert.Equal(2, r[15]);
                Assert.Equal(100m, r[17]);
            }
        }

        [Fact]
        public void ItemCancel_CerereaCereParametriiGenerali()
        {
            new CasaAccord("127.0.0.1:8081");
            FCommand.ItemCancel();
            Assert.EndsWith("&Do=&DB=gen_par&Sync=&makexmlotf=stat", Sim.Cereri.Last());
        }

        [Fact]
        public void ClientVATID_CompletareCuZerouriPanaLa10Cifre()
        {
            new CasaAccord("127.0.0.1:8081");
            // With false, "12345" is zero-padded to 10 digits after a leading 1. "1234567890" gets
            // only the 1, an 11-digit value sends an empty code, and with true "RO12" passes
            // through unchanged.
            FCommand.ClientVATID("12345", false);
            Assert.Contains("&code=10000012345&", Sim.Cereri.Last());
            FCommand.ClientVATID("1234567890", false);
            Assert.Contains("&code=11234567890&", Sim.Cereri.Last());
            FCommand.ClientVATID("12345678901", false);
            Assert.Contains("&code=&", Sim.Cereri.Last());
            FCommand.ClientVATID("RO12", true);
            Assert.Contains("&code=RO12&", Sim.Cereri.Last());
        }
    }
}
