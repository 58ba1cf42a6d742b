/*
 * End-to-end tests, one per register model or job type. Each writes a receipt or command job as
 * JSON in a fresh current folder and runs it through CasaDeMarcat.TiparesteBonJSON. Each then
 * checks both the returned text and what reached the register: a command file, the FPcore journal,
 * or the requests recorded by the shared Simulator. File-based registers are answered by Raspunde
 * tasks started before the call, so the program finds its answer file while it waits.
 */
using System;
using System.IO;
using System.Linq;
using DraveVex;
using FoPrintCsarp;
using Newtonsoft.Json.Linq;
using Xunit;
using static FoPrint.Tests.Ajutor;

namespace FoPrint.Tests
{
    // Un test pe job: bonul JSON trece prin CasaDeMarcat ca in Program.Main
    public class BonuriTests
    {
        [Fact]
        public void SedPrint_ScrieFisierulDeComenziInCale()
        {
            string dir = DirTemp();
            Directory.CreateDirectory("Bonuri");
            // One line of 2 x 5.00 = 10.00 with a 1.00 discount, paid 9.00 by card and 0 in cash.
            string bon = Scrie(dir, Bon("SedPrint", "", "Bonuri", "0", "9.00", Linie("Paine", "2", "5.00", "10.00", "1.00")));

            string rez = new CasaDeMarcat("").TiparesteBonJSON(bon);

            Assert.StartsWith("OK", rez);
            Assert.DoesNotContain("INCOMPLETA", rez);
            string[] linii = File.ReadAllLines(Directory.GetFiles("Bonuri", "BF*.bon").Single());
            // The command file must hold exactly these four lines in this order: header with the
            // customer code, the product at 5.00 x 2.000, the 1.00 discount, and the 9.00 card
            // payment.
            Assert.Equal(new[] { "BF;1;1;1;I;RO123456;;;", "P;Paine;19%;5.00;2.000;0;0;1;buc;", "D;4;1.00;", "MP;CARD;9.00;" }, linii);
        }

        [Fact]
        public void FiscalNet_RaspunsulBONOKEsteCititCaSucces()
        {
            string dir = DirTemp();
            Directory.CreateDirectory("Bonuri");
            Directory.CreateDirectory("Raspuns");
            string bon = Scrie(dir, Bon("FiscalNet", "", Path.Combine(dir, "Bonuri"), "10.00", "0", Linie("Paine", "2", "5.00", "10.00")));
            // The fake register waits for a BF*.txt file in Bonuri and writes "BONOK=1 NR=17" to
            // the same name under Raspuns, where the program reads its answer.
            var casa = Raspunde(Path.Combine(dir, "Bonuri"), "BF*.txt", null, t => "BONOK=1 NR=17");

            string rez = new CasaDeMarcat("").TiparesteBonJSON(bon);

            casa.Wait();
            Assert.Contains("Raspuns casa 1 : OK  NR=17", rez);
            Assert.DoesNotContain("INCOMPLETA", rez);
            // Amounts here are integers: price 5.00 becomes 500, quantity 2 becomes 2000, and the
            // 10.00 payment becomes 1000.
            Assert.Equal(new[] { "CF^RO123456", "S^Paine^500^2000^buc^1^1", "P^0^1000" },
                File.ReadAllLines(Directory.GetFiles("Bonuri", "BF*.txt").Single()));
        }

        [Fact]
        public void DaisyExpertSX_DEFANSWFaraEroriEsteSucces()
        {
            string dir = DirTemp();
            string bon = Scrie(dir, Bon("DaisyExpertSX", "", dir, "10.00", "0", Linie("Paine", "2", "5.00", "10.00")));
            // The fake register copies the command file back unchanged as DEFANSW.TXT, and the
            // program must take that answer as success.
            var casa = Raspunde(dir, "*DEFEXEC.TXT", Path.Combine(dir, "DEFANSW.TXT"), t => t);

            string rez = new CasaDeMarcat("").TiparesteBonJSON(bon);

            casa.Wait();
            Assert.EndsWith("Raspuns casa 1 : OK", rez);
            // The product name is expected in upper case, with price 5.00, quantity 2 and the
            // customer code on its own line before the total.
            Assert.Equal(new[] { "P,1,______,_,__;PAINE;;;;;", "E,1,______,_,__;;5.00;2;;;1;0;;0;", "39,1,______,_,__;RO123456;", "T,1,______,_,__;0;;;" },
                File.ReadAllLines(Path.Combine(dir, "DEFEXEC.TXT")));
        }

        [Fact]
        public void TremolM20_ComenzileAjungLaCasaInOrdine()
        {
            string dir = DirTemp();
            string bon = Scrie(dir, Bon("TremolM20", "COM1", "", "1.00", "9.00", Linie("Paine", "2", "5.00", "10.00")));

            string rez = new CasaDeMarcat("").TiparesteBonJSON(bon);

            Assert.DoesNotContain("INCOMPLETA", rez);
            string[] j = Jurnal(FPcore.Jurnal);
            // Only the command names, the first word of each journal line, are compared, so the
            // sequence must be exact, from the status read to the closing command.
            Assert.Equal(new[] { "ReadStatus", "OpenSpecialFiscDocument", "SaleOrCorrectionPLUwithVATdefinitionBelongingToDEP_1", "Payment", "CashPayCloseReceipt" },
                j.Select(l => l.Split(' ')[0]));
            Assert.Contains("\"CustomerVATNo\":\"RO123456\"", j[1]);
            // The product name carries its unit after a backquote.
            Assert.Contains("\"NamePLU\":\"Paine`buc\",\"OptionVATClass\":65,\"Price\":5.00,\"Quantity\":2.0", j[2]);
            Assert.Contains("{\"OptionPaymentType\":\"1\",\"Amount\":9.00}", j[3]);
        }

        [Fact]
        public void Athlos_VanzareComentariuDiscountSiPlata()
        {
            string dir = DirTemp();
            int inainte = Sim.Cereri.Count;
            // Three lines: Paine 2 x 5.00 with a 1.00 discount, a negative Reducere line of -2.00,
            // and Apa 3 x 3.33 with a total of 10.00.
            string bon = Scrie(dir, Bon("Athlos", "127.0.0.1:8081", "", "17.00", "0",
                Linie("Paine", "2", "5.00", "10.00", "1.00"), Linie("Reducere", "1", "-2.00", "-2.00"), Linie("Apa", "3", "3.33", "10.00")));

            string rez = new CasaDeMarcat("").TiparesteBonJSON(bon);

            Assert.StartsWith("OK", rez);
            Assert.EndsWith("Raspuns casa 1 : OK", rez);
            string[] cereri = Sim.Cereri.Skip(inainte).ToArray();
            // The first request is a bare GET of the root path, which the simulated register
            // answers with 401.
            Assert.Equal("GET / ", cereri[0]);
            Assert.Contains(cereri, c => c.Contains("order=plu&") && c.Contains("&Descr=Paine&VATCode=1&Quant=2,000&QuantDescr=buc&price=5,00&"));
            Assert.Contains(cereri, c => c.Contains("order=mod&Amount=1,00&"));
            // The negative line reaches the register as a comment followed by a mod of 2.00.
            Assert.Contains(cereri, c => c.Contains("Order=comment&Use=Extern&Descr=Reducere&"));
            Assert.Contains(cereri, c => c.Contains("order=mod&Amount=2,00&"));
            // 3 x 3.34 = 10.02: corectia 0,02 se scade imediat dupa vanzare
            int apa = Array.FindIndex(cereri, c => c.Contains("&Descr=Apa&VATCode=1&Quant=3,000&QuantDescr=buc&price=3,34&"));
            // The correction is expected exactly two requests after the Apa sale.
            Assert.Contains("order=mod&Amount=0,02&", cereri[apa + 2]);
            // The last request pays code 0 with amount 0. In the simulator an amount of 0 pays
            // whatever is left and closes the receipt, which the last status must show as
            // 0:NO_RCPT.
            Assert.Contains("Order=pay&Code=0&Amount=0&", cereri.Last());
            Assert.Contains("0:NO_RCPT", rez.Substring(rez.LastIndexOf("Inchide Bon")));
        }

        [Fact]
        public void POSTerminal_PlataCuCardulApoiBonulJSON()
        {
            string dir = DirTemp();
            int inainte = Sim.Cereri.Count;
            JObject b = Bon("POSTerminal", "", dir, "1.00", "9.00", Linie("Paine", "2", "5.00", "10.00"));
            // With "#POSTerminal" after other parameters, the job goes through the POS terminal
            // before the fiscal receipt is sent.
            b["DateConfigurare"]["parametrii"] = "x#POSTerminal";

            string rez = new CasaDeMarcat("").TiparesteBonJSON(Scrie(dir, b));

            Assert.Contains("Trimite bon : OK", rez);
            string[] cereri = Sim.Cereri.Skip(inainte).ToArray();
            // Exactly two requests: the card purchase, then the fiscal receipt.
            Assert.Equal(2, cereri.Length);
            // The 9.00 card total reaches /purchase as 900, in hundredths.
            Assert.StartsWith("POST /purchase { \"amount\" : 900,", cereri[0]);
            Assert.StartsWith("POST /fiscal/receipt ", cereri[1]);
            JObject trimis = JObject.Parse(cereri[1].Substring("POST /fiscal/receipt ".Length));
            Assert.Equal("RO123456", (string)trimis["buyerCUI"]);
            Assert.Equal("Paine", (string)trimis["receiptLines"][0]["name"]);
            Assert.Equal(5.00m, (decimal)trimis["receiptLines"][0]["price"]);
            Assert.Equal(2m, (decimal)trimis["receiptLines"][0]["quantity"]);
            Assert.Equal("CARD", (string)trimis["payments"][0]["type"]);
            Assert.Equal(9.00m, (decimal)trimis["payments"][0]["amount"]);
            // The 1.00 cash total is sent as a second payment, after the card.
            Assert.Equal("CASH", (string)trimis["payments"][1]["type"]);

            // marcajul terminalului POS la inceputul parametrilor
            inainte = Sim.Cereri.Count;
            b["DateConfigurare"]["parametrii"] = "POSTerminal";
            new CasaDeMarcat("").TiparesteBonJSON(Scrie(dir, b));
            // The second run checks that the marker also works when it stands alone at the start
            // of the parameters.
            Assert.StartsWith("POST /purchase { \"amount\" : 900,", Sim.Cereri[inainte]);
        }

        /// <summary>
        /// Cash in of 25 gives "+25.00", cash out of 10 gives "-10.00", and the X and Z reports
        /// take no amount.
        /// </summary>
        [Theory]
        [InlineData("introducere", "25", "+25.00")]
        [InlineData("scoatere", "10", "-10.00")]
        [InlineData("X", "", "X")]
        [InlineData("Z", "", "Z")]
        public void Comanda_NumerarSiRapoarte(string comanda, string suma, string linie)
        {
            string dir = DirTemp();
            // ServerTremol with cale set to the temp folder writes the command as a BF*.bon file
            // there.
            JObject c = new JObject { ["tip"] = "comanda", ["comanda"] = comanda, ["param1"] = suma, ["DateConfigurare"] = Configurare("ServerTremol", "", dir, "") };

            string rez = new CasaDeMarcat("").TiparesteBonJSON(Scrie(dir, c));

            Assert.EndsWith("Raspuns casa 1 : OK", rez);
            Assert.Equal(new[] { linie }, File.ReadAllLines(Directory.GetFiles(dir, "BF*.bon").Single()));
        }

        [Fact]
        public void VerificaPOS_RaspundeServiciulPornit()
        {
            // This relies on the simulator's /ping answer (Provider "Simulator", Connected true);
            // the expected lines are joined with \n.
            Assert.Equal("Serviciu: OK\nDispozitiv: Simulator\nConectat: True", new ServiciuPosPayment().VerificaPOS());
        }

        [Fact]
        public void TremolM20_DateDespreCasaSiCopieBon()
        {
            DirTemp();
            // The model is given to the constructor and the connection is opened directly, without
            // a job file.
            CasaDeMarcat casa = new CasaDeMarcat("TremolM20");
            casa.DeschideConexiune("COM1", 115200, "");

            Assert.Equal("TVA: {\"Input\":\"b\"}\n{\"Input\":\"d\"}", casa.DateDespreCasa());
            Assert.Equal("OK", casa.CopieUltimulBon());
            // A copy of the last receipt is journaled as PrintDuplicate with null arguments.
            Assert.Equal("PrintDuplicate null", Jurnal(FPcore.Jurnal).Last());
        }
    }
}
