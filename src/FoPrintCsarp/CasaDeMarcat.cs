/*
 * Turns a receipt or command described in a JSON file into fiscal cash-register output, choosing
 * the output format from the model name held in ModelCasa. TiparesteBonJSON drives the whole flow.
 * It opens the connection, opens the receipt, sells each line, applies discounts, closes with
 * payments, sends the result, polls RaspunsCasa for the answer and finally closes the connection.
 * Three exact model names hand each step to fp and ATHLOS hands it to ca; every other model
 * appends text lines to the shared StringBuilder fisierbon, which TrimiteBon writes into
 * DirectorBon or posts over HTTP. DeschideConexiune has to run first, because it sets DirectorBon
 * and creates ca. Most methods return text that starts with "OK" on success, and callers test only
 * that prefix.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices; 
using System.Text;
using DraveVex;
using System.Drawing.Printing; 
using System.Web;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FoPrintCsarp
{
    public class CasaDeMarcat
    {
        /// <summary>
        /// Created only for the three exact model names, in the constructor or in TiparesteBonJSON;
        /// for any other model it stays null, so only those branches touch it.
        /// </summary>
        public FP fp;
        /// <summary>
        /// Created by DeschideConexiune when the model contains ATHLOS, so every ATHLOS branch
        /// depends on that call having run first.
        /// </summary>
        public DraveVex.CasaAccord ca;
        /// <summary>
        /// Holds the model name with spaces removed. Methods compare ModelCasa.ToUpper() either for
        /// an exact match or by substring, and each else-if chain takes its first match, so a name
        /// containing two keys follows whichever key is tested first.
        /// </summary>
        public string ModelCasa = "";
        /// <summary>
        /// Set by DeschideConexiune. TrimiteBon writes its files here, joining the path with "/".
        /// </summary>
        public string DirectorBon = "";
        /// <summary>
        /// RaspunsCasa reports "ERR TimeOut" once more than this many seconds have passed since
        /// DataFisier, even if the answer file has not been read yet.
        /// </summary>
        public int nr_max_secunde_raspuns = 15;
        /// <summary>
        /// Set when TrimiteBon writes a file. Its far-past starting value means a RaspunsCasa call
        /// made before any send times out at once for the FISCALNET and DAISYEXPERTSX branches.
        /// </summary>
        public DateTime DataFisier = new DateTime(1900, 1, 1);
        /// <summary>
        /// Path of the last file written by TrimiteBon; it is set to empty when writing fails.
        /// </summary>
        public string NumeFisierBon = "";
        /// <summary>
        /// The answer file RaspunsCasa looks for. TrimiteBon derives it per model, for example
        /// replacing "Bonuri" with "Raspuns" in the FISCALNET file path, so
        /// ".../Bonuri/BF&lt;time&gt;.txt" becomes ".../Raspuns/BF&lt;time&gt;.txt".
        /// </summary>
        public string NumeFisierRaspuns = "";
        /// <summary>
        /// Command text shared by every build method; most branches append to it, while the
        /// DAISYEXPERTSX product definitions and the SERVERTREMOL/SERVERZIT client line are
        /// inserted at position 0. Only AnuleazaBonDeschis replaces it, and only for three model
        /// families.
        /// </summary>
        public StringBuilder fisierbon = new StringBuilder();
        public string ParolaOperator = "0";
        public decimal IdUOperator = decimal.One;

        /// <summary>
        /// DeschideConexiune clears it and returns it as its result; DeschideBonFiscal stores an
        /// unknown-model message here while still returning "OK".
        /// </summary>
        public string err = ""; // aici data erorile seriale
        /// <summary>
        /// Carries the client CIF from DeschideBonFiscal to InchideBon for DAISYEXPERTSX, where it
        /// is written just before the payment lines.
        /// </summary>
        public string val_aux = "";

        /// <summary>
        /// Incremented for each sale line in the ELTRADE and POSTERMINAL branches and never reset
        /// here, so the numbering keeps growing across receipts built on the same instance.
        /// </summary>
        public int nrpozitievanzarebon = 0;

        // Utilizare doar cu POSTerminal
        public string POSTerminalLink = "";

        /// <summary>
        /// Normalises the model name and, for the three names that use fp, creates fp with its
        /// operator defaults.
        /// </summary>
        public CasaDeMarcat(string modelcasa)
        {
            // Spaces are removed, so "SERVER ZIT" and "SERVERZIT" select the same branches.
            ModelCasa = modelcasa.Replace(" ", "");

            // This test is case-sensitive, so only an upper-case "POSTERMINAL" inside the name
            // collapses it to exactly "POSTERMINAL".
            if (ModelCasa.IndexOf("POSTERMINAL") >= 0)
                ModelCasa = "POSTERMINAL";
            
            // ToUpper makes the match case-insensitive, but the whole name has to equal one of the
            // three values.
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
            {
                fp = new FP();// este FP-ul dat ca dll
                ParolaOperator = "0";
                IdUOperator = 1;
            }

        }
        // ----------

        /// <summary>
        ///  Tiparire bon dintr-un fisier JSON
        /// </summary>
        /// <param name="calejson"> Calea catre fisier JSON</param>
        /// <returns></returns>
        public string TiparesteBonJSON(string calejson)
        {
            // Status starts with "OK" and each step appends a line to it. The caller gets the
            // whole log back, and a result that starts with "N" (from "NOK") or holds
            // "PRINTARE INCOMPLETA" marks a failure.
            string Status = "OK";
            // A missing file returns before any connection is opened, so there is nothing to
            // close.
            if (!System.IO.File.Exists(calejson))
                return "NOK : Nu exista fisierul bonului in : " + calejson;
            #region Citeste date din JSON

            string document = "";
            try
            {
                // The whole file is read into memory before parsing; any read error returns the
                // exception text after "NOK".
                System.IO.StreamReader objReader = new System.IO.StreamReader(calejson);
                document = objReader.ReadToEnd();
                objReader.Close();
            }
            catch (Exception exp)
            {
                return "NOK Eroare la cititre fisier bon : " + exp.ToString();
            }
            // A zero-length file is rejected here; text that is not JSON is rejected by the parse
            // below.
            if (document.Length == 0)
                return "NOK Fisier bon gol !";
       
            JObject jdoc = null;
            try
            {
               // Any parse failure is swallowed and reported as invalid JSON; no connection exists
               // yet.
               jdoc= JObject.Parse(document);
            } catch 
            {
                return "NOK Fisier invalid JSON !";
            }
            string configurare = "";
            string com = "";
            string br = "";
            string ldir = "";
            string cale = "";
            // Defaults to "bon". When "tip" is absent, the indexer yields null, ToString throws
            // and the catch leaves "bon" in place with a note added to Status.
            string tip = "bon";
            try
            {
                tip = jdoc["tip"].ToString();
            }
            catch { Status = Status + "\r\nDate invalide JSON - tip comanda"; }

            try
            {
                // Every one of these five keys is required. If any is missing the method returns
                // "N" + Status, so a log starting "OK" becomes "NOK...". ModelCasa from the file
                // replaces the constructor's value, with spaces removed but without the
                // POSTERMINAL collapsing.
                ModelCasa = jdoc["DateConfigurare"]["casa"].ToString().Replace(" ", "");
                br = jdoc["DateConfigurare"]["bound_rate"].ToString();
                com = jdoc["DateConfigurare"]["com"].ToString();
                ldir = jdoc["DateConfigurare"]["cale"].ToString();
                configurare = jdoc["DateConfigurare"]["parametrii"].ToString();
            }
            catch { return "N" + Status + "\r\nDate invalide JSON"; }

            // fp is created again because the model read from the file can differ from the one
            // given to the constructor.
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
               ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
            {
                fp = new FP();// este FP-ul dat ca dll
                ParolaOperator = "0";
                IdUOperator = 1;
            }

            // When "com" is empty, the "parametrii" string is split on '#'. Only exactly four
            // fields are used: if the first is "null" (any case) fields 2 and 3 give port and
            // rate, otherwise fields 0 and 1 do. Example: "null#x#COM3#9600" gives com "COM3" and
            // br "9600"; any other field count leaves com empty.
            if (com == "" && configurare.IndexOf("#") >= 0)
            {
                try
                {
                    string[] frag = configurare.Split('#');
                    if (frag.Length == 4)
                    {
                        if (frag[0].ToLower() == "null" )
                        {
                            com = frag[2];
                            br = frag[3];
                        }
                        else
                        {
                            com = frag[0];
                            br = frag[1];
                        }
                    }

                }
                catch { }
            }
            // Opens the connection; for file-based models this only checks DirectorBon, and for
            // ATHLOS it creates ca.
            string rezultat = DeschideConexiune(com, br, ldir);
            if (Status.IndexOf("OK") != 0)
            {
                return rezultat;
            }
            else
            {
                // The connection result is only logged here; nothing in the receipt path tests it.
                Status = Status + "\r\nDeschide conexiune : " + rezultat;

            }
            // Receipt path: the client, the payment modes and amounts, the optional card payment
            // on the POS terminal, and then the lines.
            if (tip == "bon")
            {
                string nume_client = "";
                string cif_client = "";
                string nrreg_client = "";
                string adresa_client = "";
                string judet_client = "";
                try
                {
                    // The keys are read in order, so when one is missing the fields read before it
                    // keep their values and the later ones stay empty.
                    nume_client = jdoc["DateClient"]["nume"].ToString();
                    cif_client = jdoc["DateClient"]["cod_fiscal"].ToString();
                    nrreg_client = jdoc["DateClient"]["nr_reg"].ToString();
                    adresa_client = jdoc["DateClient"]["adresa"].ToString();
                    judet_client = jdoc["DateClient"]["judet"].ToString();
                }
                catch { Status = Status + "\r\nDate invalide JSON : client"; }//Clientul poate nu exista
                // Card and voucher totals start empty and the others start at "0";
                // InchideBonValoriCuPunct later turns any value it cannot convert into 0.
                string total_cash = "0";
                string mod_cash = "0";
                string total_card = "";
                string mod_card = "";
                string total_tichet = "";
                string mod_tichet = "";
                string total_voucher = "0";
                string mod_voucher = "0";
                string total_alta_plata = "0";
                string mod_alta_plata = "0";
                
                try
                {
                    // configurari
                    mod_cash = jdoc["DateConfigurare"]["mod_cash"].ToString();
                    // The mod_* values are payment-mode codes that are copied verbatim into the
                    // register output by InchideBon.
                    mod_card = jdoc["DateConfigurare"]["mod_card"].ToString();
                    mod_tichet = jdoc["DateConfigurare"]["mod_tichet"].ToString();
                    mod_voucher = jdoc["DateConfigurare"]["mod_voucher"].ToString();
                    mod_alta_plata = jdoc["DateConfigurare"]["mod_alta_plata"].ToString();

                }
                catch { Status = Status + "\r\nDate invalide JSON : modalitati plata"; }

                try
                {
                    // Valori care se pun la modalitati
                    total_cash = jdoc["total"]["total_cash"].ToString();
                    // These are the amounts paid with each mode, as dot-decimal text.
                    total_card = jdoc["total"]["total_card"].ToString();
                    total_tichet = jdoc["total"]["total_tichet"].ToString();
                    total_voucher = jdoc["total"]["total_voucher"].ToString();
                    total_alta_plata = jdoc["total"]["total_alta_plata"].ToString();

                }
                catch { Status = Status + "\r\nDate invalide JSON : modalitati plata valori"; }

                // Terminal POS : pentru plata cardului geneream o comanda si trimitem suma catre placa
                if (configurare.IndexOf("POSTerminal") >= 0)
                {
                    // The card total is sent to the terminal before the receipt is opened. A
                    // result starting "NOK" asks the user whether to print anyway, and answering
                    // No returns "NOK " + Status. Any exception in this block is swallowed and
                    // printing goes on.
                    try
                    {
                        // Rounded to two decimals with en-US parsing, so "12.345" becomes 12.35;
                        // zero and negative amounts skip the terminal.
                        decimal valrulmare = Math.Round(ConvertUtil.ToDecimal(total_card, new CultureInfo("en-US")), 2, MidpointRounding.AwayFromZero);
                        if (valrulmare > 0)
                        {
                            string rezpos = TrimitePOSTerminalCard(valrulmare);
                            Status = Status + "\r\n"+"\r\nDetectat comanda POS: " + valrulmare.ToString("0.00")+" Rezultat:"+ rezpos+"\r\n";
                            if (rezpos.IndexOf("NOK") == 0)
                            {
                                DialogResult dres = MessageBox.Show("Doriti totusi sa tipariti bonul la casa de marcat?", "Placa cu cardul esuata!", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (dres == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // Se continua procesul normal
                                }
                                else
                                    return "NOK "+Status;
                            }
                        }
                    } catch
                    {

                    }
                }
                

                // Client data is sent only when the CIF is non-empty and is neither "-" nor
                // "false" (any case); otherwise all five fields go in as empty strings.
                if (cif_client != "" && cif_client != "-" && cif_client.ToLower() != "false")
                {
                    rezultat = DeschideBonFiscal(nume_client, cif_client, nrreg_client, adresa_client, judet_client);
                }
                else
                    rezultat = DeschideBonFiscal("", "", "", "", "");
                Status = Status + "\r\nDeschide bon fiscal : " + rezultat;
                if (rezultat.IndexOf("OK") != 0)
                {
                    // A refusal of the register ("Eroare : ...") cancels the receipt left open and
                    // closes the connection.
                    if (rezultat.IndexOf("Eroare : ")==0)// erori de comunicare nu de format
                    {
                        AnuleazaBonDeschis();
                        InchideConexiune(com);
                    }

                    // This failure return keeps Status's "OK" prefix, so callers must also look
                    // for the "PRINTARE INCOMPLETA" marker.
                    return Status + "\r\nPRINTARE INCOMPLETA !!!";
                }
                #region Discount la sfarsit
                // For these two families, all negative-price lines are first merged into a single
                // discount line that comes last.
                if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
                {
                    jdoc = ScoateDiscountLaSfarsit(jdoc);
                }
                #endregion
                // Running receipt value: each line adds val_tot minus its own discount. It is
                // passed on as the total after sale, which the percentage-discount branch of
                // Discount uses as its base.
                decimal vals = 0;
                bool GataBon = false;
                int nr = 0;
                // nr walks LiniiBon from index 0. The loop ends when the next index has no "nume"
                // or when a step fails; with three lines, indexes 0 to 2 are sold and the probe at
                // index 3 throws and stops the loop.
                while (!GataBon)
                {
                    string cod_produs = "";
                    decimal cant;
                    cant = 0;
                    decimal val_tot;
                    try
                    {
                        // en-US parsing, rounded to three decimals. A missing LiniiBon, an empty
                        // array or a bad quantity cancels the open receipt and leaves the loop.
                        cant = Math.Round(ConvertUtil.ToDecimal(jdoc["LiniiBon"][nr]["cantitate"].ToString(), new CultureInfo("en-US")), 3, MidpointRounding.AwayFromZero);
                    }
                    catch
                    {
                        Status = Status + "\r\nNu se pot citi produsele din factura (cantitate invalida) !!!";
                        AnuleazaBonDeschis();
                        InchideConexiune(com);
                        GataBon = true;
                        break;
                    }

                    string cota = "1";
                    // Zero-quantity lines are skipped whole, including the discount lines that
                    // ScoateDiscountLaSfarsit zeroed.
                    if (cant != 0)
                    {
                        decimal pret;
                        pret = 0;
                        try
                        {
                            // The unit price keeps four decimals and the line value two; a failure
                            // cancels the receipt just like a bad quantity does.
                            pret = Math.Round(ConvertUtil.ToDecimal(jdoc["LiniiBon"][nr]["pret_ctva"].ToString(), new CultureInfo("en-US")), 4, MidpointRounding.AwayFromZero);
                            val_tot = Math.Round(ConvertUtil.ToDecimal(jdoc["LiniiBon"][nr]["val_tot"].ToString(), new CultureInfo("en-US")), 2, MidpointRounding.AwayFromZero);
                        }
                        catch
                        {
                            Status = Status + "\r\nNu se pot citi produsele din factura (valoare invalida) !!!";
                            AnuleazaBonDeschis();
                            InchideConexiune(com);
                            GataBon = true;
                            break;
                        }
                        decimal discount = 0;
                        try
                        {
                            // The discount is optional; a missing or unreadable value leaves 0.
                            discount = Math.Round(ConvertUtil.ToDecimal(jdoc["LiniiBon"][nr]["discount"].ToString(), new CultureInfo("en-US")), 2, MidpointRounding.AwayFromZero);
                        }
                        catch { }
                        // Example: a line with val_tot 50 and discount 5 adds 45. When the running
                        // value falls below zero, the receipt is cancelled.
                        vals = vals + val_tot - discount;
                        if (vals < 0)
                        {
                            Status = Status + "\r\nValoarea bonului fiscal trebuie sa fie tot timpul pozitiva (>0)  !!!";
                            AnuleazaBonDeschis();
                            InchideConexiune(com);
                            GataBon = true;
                            break;
                        }

                        string nume = "";
                        string um = "";
                        try
                        {
                            // A missing name or unit returns "N" + Status at once, leaving the
                            // receipt open and the connection unclosed.
                            nume = jdoc["LiniiBon"][nr]["nume"].ToString();
                            um = jdoc["LiniiBon"][nr]["um"].ToString();
                        }
                        catch { return "N" + Status + "\r\nDate invalide JSON : produse"; }

                        // A blank or single-space unit falls back to "buc".
                        if (um == "" || um == " ")
                            um = "buc";

                        // Cod produs
                        try
                        {
                            // Optional; the DAISYEXPERTSX branch of VanzareProdus uses it to sell
                            // by product code.
                            cod_produs = jdoc["LiniiBon"][nr]["id_produs"].ToString();
                        }
                        catch { }
                        string dep = "0";
                        try
                        {
                            // Defaults to "0", which the sale branches map to "1" or, for
                            // DAISYEXPERTSX, to the VAT index.
                            dep = jdoc["LiniiBon"][nr]["departament"].ToString();
                        }
                        catch { }
                        string nume_cota_tva = "";
                        try
                        {
                            nume_cota_tva = jdoc["LiniiBon"][nr]["cota_tva"].ToString();
                        }
                        catch { }
                        // Setare cota finala
                        try
                        {
                            // The line's cota_tva is compared case-insensitively with cota_a to
                            // cota_f in DateConfigurare, and the first match gives "1" to "6"; for
                            // example, a match on cota_b gives "2". If a cota_x key is missing
                            // before the match, the exception leaves cota at "1".
                            if (jdoc["DateConfigurare"]["cota_a"].ToString().ToUpper() == jdoc["LiniiBon"][nr]["cota_tva"].ToString().ToUpper())
                                cota = "1";
                            else 
                            if (jdoc["DateConfigurare"]["cota_b"].ToString().ToUpper() == jdoc["LiniiBon"][nr]["cota_tva"].ToString().ToUpper())
                                cota = "2";
                            else 
                            if (jdoc["DateConfigurare"]["cota_c"].ToString().ToUpper() == jdoc["LiniiBon"][nr]["cota_tva"].ToString().ToUpper())
                                cota = "3";
                            else 
                            if (jdoc["DateConfigurare"]["cota_d"].ToString().ToUpper() == jdoc["LiniiBon"][nr]["cota_tva"].ToString().ToUpper())
                                cota = "4";
                            else 
                            if (jdoc["DateConfigurare"]["cota_e"].ToString().ToUpper() == jdoc["LiniiBon"][nr]["cota_tva"].ToString().ToUpper())
                                cota = "5";
                            else 
                            if (jdoc["DateConfigurare"]["cota_f"].ToString().ToUpper() == jdoc["LiniiBon"][nr]["cota_tva"].ToString().ToUpper())
                                cota = "6";
                        }
                        catch { }
                   

                    // sfarsit citire un produs   
                    rezultat = VanzareProdus(nume, um, pret  , cant , dep, cota, val_tot, cod_produs, vals, nume_cota_tva);
                        // Log entries are numbered from 1 for the reader, while nr counts from 0.
                        Status = Status + "\r\n" + (nr + 1).ToString() + " Vanzare : " + rezultat;
                        if (rezultat.IndexOf("OK") != 0)
                        {
                            Status = Status + "\r\nPRINTARE INCOMPLETA !!!";
                            GataBon = true;
                            break;
                        }
                        // The line's own discount goes out as a separate Discount call after the
                        // sale, with a running total that already has that discount subtracted.
                        if (discount != 0)
                        {
                            rezultat = Discount(discount, cota, vals);
                            Status = Status + "\r\nDiscount : " + rezultat;
                            if (rezultat.IndexOf("OK") != 0)
                            {
                                Status = Status + "\r\nPRINTARE INCOMPLETA !!!";
                                GataBon = true;
                                break;
                            }
                        }

                    }
                    // The probe below only tests whether the next line exists; its value is
                    // discarded.
                    nr = nr + 1;
                    try
                    {
                        jdoc["LiniiBon"][nr]["nume"].ToString();
                    }
                    catch { GataBon = true; break; }
                   
                }

                // Inchide bon
                rezultat = InchideBonValoriCuPunct(total_cash, mod_cash, total_card, mod_card, total_tichet, mod_tichet, total_voucher, mod_voucher, total_alta_plata, mod_alta_plata);
                // Closing runs after every exit from the loop, including the exits that cancelled
                // the receipt.
                Status = Status + "\r\nInchide Bon : " + rezultat;
                // The built text is sent only after a successful close; a failed close leaves
                // rezultat without "OK" and the log is marked incomplete.
                if (rezultat.IndexOf("OK") == 0)
                {
                    // For fp and ATHLOS models TrimiteBon writes nothing and returns "OK", because
                    // their commands were already handed over step by step.
                    rezultat = TrimiteBon();
                    Status = Status + "\r\nTrimite bon : " + rezultat;
                    if(rezultat.IndexOf("OK")==0)
                    {
                        // The response is polled once a second for up to 30 seconds. Setting i to
                        // 30 leaves the loop at the first non-empty answer. RaspunsCasa also has
                        // its own time limit, nr_max_secunde_raspuns, counted from when the file
                        // was written.
                        for (int i = 0; i < 30; i++)//
                        {
                            System.Threading.Thread.Sleep(1000);
                            rezultat = RaspunsCasa();
                            Status = Status + "\r\nRaspuns casa "+(i+1).ToString()+" : " + rezultat;
                            if (rezultat.Length > 0)
                                i = 30;
                        }
                    }
                }

                // Only the fp models do anything on close; the other models have no connection to
                // release.
                InchideConexiune(com);
                // rezultat here is the last step's result: the register's answer, the send result,
                // or the close result if the send never ran.
                if (rezultat.IndexOf("OK") == 0)
                {
                }
                else
                {
                    Status = Status + "\r\nPRINTARE INCOMPLETA !!!";
                }
                return Status;
            }
            else if (tip == "comanda")// Raport sau introducere/scoatere numerar
            {
                // Command path: "comanda" selects the action and param1 to param3 are optional.
                string com1 = "";
                string param1 = "";
                string param2 = "";
                string param3 = "";
                try
                {
                    com1 = jdoc["comanda"].ToString();
                }
                catch { Status = Status + "\r\nDate invalide JSON : comanda"; }
                try
                {
                    param1 = jdoc["param1"].ToString();
                }
                catch { }

                try
                {
                    param2 = jdoc["param2"].ToString();
                }
                catch { }
                try
                {
                    param3 = jdoc["param3"].ToString();
                }
                catch { }

                // Cash in or cash out. param1 is the amount, and "scoatere" negates it so that
                // NumerarSertar can choose the direction by sign; param1 "25.5" gives -25.50.
                if (com1 == "introducere" || com1 == "scoatere")
                {
                    try
                    {
                        decimal valMan;
                        valMan = 0;
                        valMan = Math.Round(ConvertUtil.ToDecimal(param1, new CultureInfo("en-US")), 2, MidpointRounding.AwayFromZero);
                        if (com1 == "scoatere")
                            valMan = 0 - valMan;
                        rezultat = NumerarSertar(valMan);
                    }
                    catch { rezultat = "NOK"; Status = Status + "\r\nDate invalide JSON : param1"; }

                }
                else if (com1 == "X")
                    rezultat = RaportX();
                else if (com1 == "Z")
                { rezultat = RaportZ(); }
                else if (com1 == "anaf")
                {
                }
                // An "anaf" or unknown command leaves rezultat as the connection result. For
                // file-based models that text starts with "OK", so the current fisierbon is sent
                // anyway.
                if (rezultat.IndexOf("OK") == 0)
                {
                    rezultat = TrimiteBon();
                    Status = Status + "\r\nTrimite bon : " + rezultat;
                    if (rezultat.IndexOf("OK") == 0)
                    {
                        // Same polling as the receipt path: up to 30 one-second waits, stopping at
                        // the first non-empty answer.
                        for (int i = 0; i < 30; i++)//
                        {
                            System.Threading.Thread.Sleep(1000);
                            rezultat = RaspunsCasa();
                            Status = Status + "\r\nRaspuns casa " + (i + 1).ToString() + " : " + rezultat;
                            if (rezultat.Length > 0)
                                i = 30;
                        }
                    }
                }

                InchideConexiune(com);
                if (rezultat.IndexOf("OK") == 0)
                {
                }
                else
                {
                    Status = Status + "\r\nPRINTARE INCOMPLETA !!!";
                }

                return Status;

            }
            #endregion
            // Reached for a "tip" that is neither "bon" nor "comanda"; the connection opened above
            // is not closed here.
            return Status;
        }

        /// <summary>
        /// Pentru cautare cat forte discountul
        /// </summary>
        /// <param name="bj"></param>
        /// <returns></returns>
        private JObject ScoateDiscountLaSfarsit(JObject bj)
        {
            // Merges every line with a negative price and positive quantity into the last such
            // line. Each new discount line zeroes the previous one, adds its val_tot to the
            // running sum, renames itself "DISCOUNT BON" and stores the sum in val_tot. Example:
            // discount lines at indexes 1 (-5) and 3 (-3) leave index 1 at quantity 0 and index 3
            // at "-8.00". The JObject passed in is changed in place and returned.
            bool GataBon = false;
            int nr = 0;
            decimal discount_bon = 0;
            int pozi_discount = -1;
            while (!GataBon)
            {
                
                // A missing or invalid quantity ends the scan and returns the document with the
                // merges made so far.
                decimal cant;
                cant = 0;
                decimal val_tot;
                try
                {
                    cant = Math.Round(ConvertUtil.ToDecimal(bj["LiniiBon"][nr]["cantitate"].ToString(), new CultureInfo("en-US")), 3, MidpointRounding.AwayFromZero);
                }
                catch
                {
                    return bj;
                }

                
                // Zero-quantity lines are ignored, just as in the selling loop.
                if (cant != 0)
                {
                    decimal pret;
                    pret = 0;
                    try
                    {
                        // pret only serves to detect discount lines; a value that fails to convert
                        // ends the scan.
                        pret = Math.Round(ConvertUtil.ToDecimal(bj["LiniiBon"][nr]["pret_ctva"].ToString(), new CultureInfo("en-US")), 4, MidpointRounding.AwayFromZero);
                        val_tot = Math.Round(ConvertUtil.ToDecimal(bj["LiniiBon"][nr]["val_tot"].ToString(), new CultureInfo("en-US")), 2, MidpointRounding.AwayFromZero);
                    }
                    catch
                    {
                        
                        return bj;
                    }
                    decimal discount = 0;
                    try
                    {
                        discount = Math.Round(ConvertUtil.ToDecimal(bj["LiniiBon"][nr]["discount"].ToString(), new CultureInfo("en-US")), 2, MidpointRounding.AwayFromZero);
                    }
                    catch { }

                    // AICI DETECTEAZA DISCOUNTUL
                    if (pret<0 && cant > 0)
                    {
                        // A discount line found earlier, at any index, is zeroed: its value is
                        // carried into this one.
                        if (pozi_discount >= 0)// Daca e deja nu mai adauga la articolul discount
                        {
                                try
                                {
                                    bj["LiniiBon"][pozi_discount]["cantitate"] = "0";
                                    bj["LiniiBon"][pozi_discount]["pret_ctva"] = "0";
                                    bj["LiniiBon"][pozi_discount]["val_tot"] = "0";
                                }
                                catch
                                {
                                    
                                    return bj;
                                }
                        }
                        try
                        {
                            // The rename happens only from the second discount line on, so a
                            // single discount line keeps its own name.
                            if (pozi_discount >= 0)
                            {
                                bj["LiniiBon"][nr]["nume"] = "DISCOUNT BON";
                            }
                            // The current val_tot is re-read without rounding and added to the sum
                            // carried from the earlier discount lines.
                            discount_bon = ConvertUtil.ToDecimal(bj["LiniiBon"][nr]["val_tot"].ToString(), new CultureInfo("en-US")) + discount_bon;                           
                            pozi_discount = nr;
                            // Written as invariant "0.00" text, so the selling loop's en-US parse
                            // reads it back unchanged; pret_ctva of this line is left as it was.
                            bj["LiniiBon"][nr]["val_tot"] = discount_bon.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", ".");
                        }
                        catch 
                        { }
                    }
                }
                // Same end test as the selling loop: the scan stops when the next index has no
                // "nume".
                nr = nr + 1;
                try
                {
                    bj["LiniiBon"][nr]["nume"].ToString();
                }
                catch { GataBon = true; break; }

            }

            
            return bj;
        }
        // -----------------------------
        public string DateDespreCasa()
        {
            // Only fp and ATHLOS models are queried; any other model gets "OK" without contacting
            // the device.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._DateDespreCasa();
            else
                if (ModelCasa.ToUpper() == "ATHLOS")
               return ca.StatusCasa();
            return rez;
        }
        // ----------

        public string TiparesteTextPublicitar(string text)
        {
            // Prints free text. fp and ATHLOS models forward it, while the file-based models cut
            // it into pieces and append one text command per piece in their own format.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._TiparesteTextPublicitar(text);
            else
                if (ModelCasa.ToUpper() == "ATHLOS")
            {
                return ca.TiparesteTextPublicitar(text);
            }
            else
                if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0 || ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0 ||
                ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0 ||
                ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0 || ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                // Splits on '\n' only. Pieces are 35 characters wide, 27 for DAISYEXPERTSX and 18
                // for INCOTEX, and INCOTEX also has its dots removed before the split.
                char[] separatori = new char[1] { '\n' };
                int latime = 35;
                string param = text;
                int nr_bucati = 0;
                if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
                    latime = 27;
                else
                    if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
                {
                    latime = 18;
                    text = text.Replace(".", "");
                }
                string[] fragmente = text.Split(separatori);
                for (int uu = 0; uu < fragmente.Length; uu++)
                {
                    // Each fragment has its own pieces, but all fragments share the limit of ten
                    // pieces.
                    param = fragmente[uu];
                    // Each fragment is cut into pieces of at most latime characters. nr_bucati is not
                    // reset between fragments, so at most 10 pieces in total are written for one
                    // call. Example: 80 characters at latime 35 give pieces of 35, 35 and 10.
                    while (param.Length > 0 && nr_bucati < 10)
                    {
                        nr_bucati++;
                        string p = param;
                        if (param.Length > latime)
                            p = param.Substring(0, latime);
                        try
                        {
                            // Each piece is uppercased. The POSTERMINAL line is a JSON object
                            // escaped by CurataPentruJsonManual, and its trailing comma is removed
                            // later by InchideBon.
                            if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
                                fisierbon.AppendLine("TL" + p.ToUpper());
                            else
                                if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
                                fisierbon.AppendLine("P,1,______,_,__;" + p.ToUpper() + ";;;;;");
                            else
                                    if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
                                fisierbon.AppendLine(":" + p.ToUpper());
                            else
                                        if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
                                fisierbon.AppendLine("{ \"lineType\": \"text\", \"text\": \""+CurataPentruJsonManual(p.ToUpper()) + "\" },");
                            else
                                            if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
                                fisierbon.AppendLine("2;" + p.ToUpper() + ";;;;;");
                            else
                                                if (ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
                                fisierbon.AppendLine("P,1,______,_,__;" + p.ToUpper() + ";");
                            else
                                                    if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
                                fisierbon.AppendLine("T|" + p.ToUpper() + ";");
                        }
                        catch (Exception exp)
                        {
                            // An exception's text replaces rez, so the caller sees a result that
                            // does not start with "OK"; the remaining pieces are still processed.
                            rez = exp.ToString();
                        }
                        // When the piece was the whole remainder the loop ends; otherwise the used
                        // prefix is dropped, so 80 characters become 45 and then 10.
                        if (param == p)
                            param = "";
                        else
                        {
                            param = param.Substring(p.Length, param.Length - p.Length);
                        }
                    }

                }
            }
            return rez;
        }

        /// <summary>
        /// Adds one sale line. It adjusts the price so that price times quantity matches the given
        /// total and then writes the line in the model's format. Discount lines (total below zero
        /// with a negative price) are turned into Discount calls instead. File-based models always
        /// return "OK".
        /// </summary>
        public string VanzareProdus(string numeprodus, string um, decimal pret, decimal cantitate, string dep, string ctva, decimal total,
            string idprodus, decimal total_bon_dupa_vanzare, string nume_cota_tva)
        {
            // A line with both price and quantity negative becomes positive in both, so -10 × -2
            // is sold as 10 × 2.
            if (pret < 0 && cantitate < 0)
            {
                pret = 0 - pret;
                cantitate = 0 - cantitate;
            }

            #region Calculeaza valoarea
            // The rounded product is compared with the line total. When it falls short, the price
            // is raised by 0.01 and the surplus becomes a positive correction that is later given
            // as a discount. Example: 2.4949 × 2 = 4.99 against 5.00 gives -0.01; the price
            // becomes 2.5049, 2.5049 × 2 = 5.01, and the correction is 0.01.
            decimal val_calculata = Math.Round(pret * cantitate, 2, MidpointRounding.AwayFromZero);
            decimal corectie;
            corectie = 0;

            if (val_calculata != total)
            {
                corectie = val_calculata - total;


                if (corectie < 0)
                {
                    pret = pret + 0.01m;
                    val_calculata = Math.Round(pret * cantitate, 2, MidpointRounding.AwayFromZero);
                    corectie = val_calculata - total;
                }
            }
            #endregion

            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._VanzareProdus(numeprodus, um, pret, cantitate, dep, ctva, total, corectie);
            else
                if (ModelCasa.ToUpper() == "ATHLOS")
            {
                // The Athlos path gets the original total and the correction, sent as a discount.
                return ca.VanzareProdus(numeprodus, um, pret, cantitate, dep, ctva, total, corectie, idprodus);
            }
            else
                if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                // A normal sale is written when the total is non-negative or the quantity is not
                // positive; a negative-price line with positive quantity goes to Discount with its
                // own total instead.
                if (total >= 0 || cantitate <= 0)
                {
                    if (dep == "0")
                        dep = "1";
                    // A negative quantity writes a "VS" line with the minus removed. Amounts lose
                    // their separator, so a price of 12.50 becomes "1250" and a quantity of 2
                    // becomes "2000".
                    if (cantitate < 0)
                        fisierbon.AppendLine("VS^" + numeprodus.Replace("^", "") + "^" + pret.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "") + "^" +
                            cantitate.ToString("0.000").Replace(",", "").Replace(".", "").Replace("-", "") + "^" + um.Replace("^", "") + "^" + ctva + "^" + dep);
                    else
                        fisierbon.AppendLine("S^" + numeprodus.Replace("^", "") + "^" + pret.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "") + "^" +
                            cantitate.ToString("0.000").Replace(",", "").Replace(".", "") + "^" + um.Replace("^", "") + "^" + ctva + "^" + dep);

                    // Corectie
                    if (corectie != 0)
                    {
                        // The correction is printed as a "CORECTIE" text line followed by a
                        // discount of that amount on the running total.
                        TiparesteTextPublicitar("CORECTIE");
                        Discount(corectie, ctva, total_bon_dupa_vanzare);
                    }
                }
                else
                    if (pret < 0 && cantitate > 0)
                    {
                    // The product name is printed as text and the line total goes through
                    // Discount, which takes its absolute value for this model.
                    TiparesteTextPublicitar(numeprodus);
                    Discount(total, ctva, total_bon_dupa_vanzare);
                    }
            }
            else
                    if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                if (total >= 0 || cantitate <= 0)
                {
                    // ELTRADE lines carry the position counter, price and quantity keep their dot,
                    // and the unit follows the quantity after '|'.
                    nrpozitievanzarebon = nrpozitievanzarebon + 1;
                    if (dep == "0")
                        dep = "1";
                    fisierbon.AppendLine("%" + nrpozitievanzarebon.ToString() + "^" + numeprodus.Replace("^", "") + "^" +
                        pret.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "")
                +"^" + cantitate.ToString("0.000", CultureInfo.InvariantCulture).Replace(",", "") + "|" + um.ToString() + "^" +ctva);
                                        
                    // Corectie
                    if (corectie != 0)
                    {
                        TiparesteTextPublicitar("CORECTIE");
                        Discount(corectie, ctva, total_bon_dupa_vanzare);
                    }
                }
                else
                    if (pret < 0 && cantitate > 0)
                    {
                    TiparesteTextPublicitar(numeprodus);
                    Discount(total, ctva, total_bon_dupa_vanzare);
                    }
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
            {
                if (total >= 0 || cantitate <= 0)
                {
                    // Each item becomes a JSON object ending in a comma inside the receiptLines
                    // array opened by DeschideBonFiscal; InchideBon removes the last comma.
                    nrpozitievanzarebon = nrpozitievanzarebon + 1;
                    // VAT index "1" to "7" maps to letters A to G, and any other value falls back
                    // to "A".
                    string tva_letter = "A";
                    if (ctva == "1")
                        tva_letter = "A";
                    else
                        if (ctva=="2")
                        tva_letter = "B";
                    else
                        if (ctva == "3")
                        tva_letter = "C";
                    else
                        if (ctva == "4")
                        tva_letter = "D";
                    else
                        if (ctva == "5")
                        tva_letter = "E";
                    else
                        if (ctva == "6")
                        tva_letter = "F";
                    else
                        if (ctva == "7")
                        tva_letter = "G";
               
                    // Name and unit are escaped for JSON, but dep is written unquoted, so it has
                    // to be numeric for the document to parse.
                    fisierbon.AppendLine("{ \"lineType\": \"item\", \"name\": \"" + CurataPentruJsonManual(numeprodus) + "\", \"price\": " + pret.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "")
                        + ", \"quantity\": " + cantitate.ToString("0.000", CultureInfo.InvariantCulture).Replace(",", "") + ", \"vatClass\": \"" + tva_letter + "\", \"unit\": \"" + CurataPentruJsonManual(um)
                        + "\" ,\"departament\": "+dep.ToString()+"},");
                    
                    // Corectie
                    if (corectie != 0)
                    {
                        TiparesteTextPublicitar("CORECTIE");
                        Discount(corectie, ctva, total_bon_dupa_vanzare);
                    }
                }
                else
                    if (pret < 0 && cantitate > 0)
                    {
                    TiparesteTextPublicitar(numeprodus);
                    Discount(total, ctva, total_bon_dupa_vanzare);
                }
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
            {
                // ';' is the field separator here, so it is removed from the name. The correction
                // is negated and written into the line itself instead of a separate discount.
                numeprodus = numeprodus.Replace(";", "");
                corectie = 0 - corectie;
                // A department of "0" is replaced by the VAT index.
                if (dep == "0")
                    dep = ctva;
                // Unlike most branches, every negative total goes to Discount here, whatever the
                // sign of the quantity.
                if (total >= 0)
                {
                    // Without a product id, the name is printed as a text line and an "E" line
                    // carries price and quantity. With an id, a "G" definition is put at the very
                    // start of the text and an "R" line sells by that id.
                    if (idprodus == "" || idprodus == "0")
                    {
                        TiparesteTextPublicitar(numeprodus);
                        fisierbon.AppendLine("E,1,______,_,__;" + ";" + pret.ToString().Replace(",", ".").Replace("-", "") +
                            ";" + cantitate.ToString().Replace(",", ".").Replace("-", "") + ";;;" + dep +
                            ";0;;" + corectie.ToString().Replace(",", ".") + ";");
                    }
                    else
                    {
                        try
                        {
                            // The id loses any '-' and is reduced modulo 30000, so "-45123"
                            // becomes 15123; an id that is not numeric stays as it was.
                            idprodus =
                                (Convert.ToInt32(idprodus.Replace("-", "")) % 30000).ToString();
                        }
                        catch { }
                        // Inserted at position 0 so the definition comes before every other
                        // command in the file, including the lines already written.
                        fisierbon.Insert(0, "G,1,______,_,__;" + idprodus + ";" + numeprodus + ";;" + pret.ToString().Replace(",", ".").Replace("-", "") + ";;"
                            + dep + ";;\r\n");
                        fisierbon.AppendLine("R,1,______,_,__;" + idprodus + ";" + cantitate.ToString().Replace(",", ".").Replace("-", "") + ";0;;" +
                            pret.ToString().Replace(",", ".").Replace("-", "") + ";" + corectie.ToString().Replace(",", ".") + ";");
                    }
                }
                else
                {
                    TiparesteTextPublicitar(numeprodus);
                    Discount(total, ctva, total_bon_dupa_vanzare);
                }
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
            {
                // ';' and '.' are removed and the name is cut to 18 characters.
                numeprodus = numeprodus.Replace(";", "").Replace(".", "");
                if (numeprodus.Length > 18)
                    numeprodus = numeprodus.Substring(0, 18);
                if (total >= 0)
                {
                    // "NEPLATITOR DE TVA" (any case) forces VAT index "7" whatever the matched
                    // cota was.
                    if (nume_cota_tva.ToUpper() == "NEPLATITOR DE TVA")
                        ctva = "7";
                    if (dep == "0")
                        dep = "1";
                    // Known unit names map to fixed codes, and any other unit gets "1".
                    string cod_um = "1";
                    if (um.ToLower() == "buc")
                        cod_um = "2";
                    else
                        if (um.ToLower() == "kg")
                        cod_um = "3";
                    else
                        if (um.ToLower() == "m")
                        cod_um = "4";
                    else
                        if (um.ToLower() == "l")
                        cod_um = "5";
                    else
                        if (um.ToLower() == "m2")
                        cod_um = "6";
                    else
                        if (um.ToLower() == "bax")
                        cod_um = "7";
                    else
                        if (um.ToLower() == "m3")
                        cod_um = "8";
                    // The price loses its separator (12.5 becomes "1250") while the quantity keeps
                    // a dot ("2.000").
                    fisierbon.AppendLine("1;" + numeprodus + ";" + cod_um + ";" + ctva + ";" + pret.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "") + ";" +
                        cantitate.ToString("0.000").Replace(",", ".") + ";;" + dep);
                }
                else
                {
                    TiparesteTextPublicitar(numeprodus);
                    Discount(total, ctva, total_bon_dupa_vanzare);
                }
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0)
            {
                if (total >= 0 || cantitate <= 0)
                {
                    if (dep == "0")
                        dep = "1";
                    // The tax field is the rate text. An empty text uses the VAT index instead,
                    // and text without '%' becomes "0%".
                    if (nume_cota_tva.Length == 0)
                        nume_cota_tva = ctva;
                    else
                        if (nume_cota_tva.IndexOf("%") == -1)
                        nume_cota_tva = "0%";
                    fisierbon.AppendLine("P;" + numeprodus.Replace(";", "") + ";" + nume_cota_tva.Replace(";", "") + ";" + pret.ToString("0.00", CultureInfo.InvariantCulture) + ";" +
                        cantitate.ToString("0.000") + ";0;0;" + dep + ";" + um.Replace(";", "") + ";");

                    // Corectie
                    if (corectie != 0)
                    {
                        TiparesteTextPublicitar("CORECTIE");
                        Discount(corectie, ctva, total_bon_dupa_vanzare);
                    }
                }
                else
                {
                    if (pret < 0 && cantitate > 0)
                    {
                        TiparesteTextPublicitar(numeprodus);
                        Discount(total, ctva, total_bon_dupa_vanzare);
                    }
                }
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
            {
                if (total >= 0 || cantitate <= 0)
                {
                    if (dep == "0")
                        dep = "1";
                    // A negative quantity is moved onto the price, so a return of 10 × -2 is
                    // written as -10 × 2.
                    if (cantitate < 0)
                    {
                        cantitate = 0 - cantitate;
                        pret = 0 - pret;
                    }
                    fisierbon.Append("S,1,______,_,__;" + numeprodus.Replace(";", "") + ";" + pret.ToString("0.00", CultureInfo.InvariantCulture) + ";" +
                        cantitate.ToString("0.000") + ";" + dep + ";1;" + ctva + ";0;0;");
                    // Only FISCO lines carry the unit field; DATECSOLD lines end without it.
                    if (ModelCasa.ToUpper().IndexOf("FISCO") >= 0)
                        fisierbon.Append(um.Replace(";", "") + ";");
                    fisierbon.AppendLine("");

                    // Corectie
                    if (corectie != 0)
                    {
                        TiparesteTextPublicitar("CORECTIE");
                        Discount(corectie, ctva, total_bon_dupa_vanzare);
                    }
                }
                else
                {
                    if (pret < 0 && cantitate > 0)
                    {
                        TiparesteTextPublicitar(numeprodus);
                        Discount(total, ctva, total_bon_dupa_vanzare);
                    }
                }
            }
            else
                                if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
            {
                if (total >= 0 || cantitate <= 0)
                {
                    // '|', '~' and '`' are removed from the name and it is cut to 32 characters. A
                    // unit of up to 3 characters is appended after '~', so "bucati" yields
                    // "Apa~buc".
                    numeprodus = numeprodus.Replace("|", "").Replace("~", "").Replace("`", "");
                    if (numeprodus.Length > 32)
                        numeprodus = numeprodus.Substring(0, 32);
                    if (um.Length > 3)
                        um = um.Substring(0, 3).Replace("|", "");
                    if (um.Length > 0)
                        numeprodus = numeprodus + "~" + um;

                    // Negated and written into the "V" sale line; the "S" line used for negative
                    // quantities carries no correction.
                    corectie = 0 - corectie;
                    if (cantitate >= 0)
                        fisierbon.AppendLine("V|" + numeprodus + "|" + ctva.ToString() + "|" + pret.ToString("0.00", CultureInfo.InvariantCulture) +
                            "|" + cantitate.ToString("0.000") + "|" + corectie.ToString("0.00", CultureInfo.InvariantCulture) + "|1|" + dep);
                    else
                        fisierbon.AppendLine("S|" + numeprodus + "|" + ctva.ToString() + "|" + pret.ToString("0.00", CultureInfo.InvariantCulture) +
                            "|" + cantitate.ToString("0.000").Replace("-", "") + "|" + dep);
                }
                else
                {
                    if (pret < 0 && cantitate > 0)
                    {
                        TiparesteTextPublicitar(numeprodus);
                        Discount(total, ctva, total_bon_dupa_vanzare);
                    }
                }
            }
            // Every file-based model ends here with "OK"; a model that matches no branch writes
            // nothing.
            return rez;
        }

        public string AnuleazaBonDeschis()
        {
            // FISCALNET and DAISYEXPERTSX drop the text built so far. POSTERMINAL replaces it with
            // a cancel command, which is only sent by a later TrimiteBon. fp models forward the
            // call, and all other models return a "NOK" message.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._AnuleazaBonDeschis();
            else
                if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0 ||
                ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
            {
                // pentru fiscalnet si daisy se sterge fisierul acumulat pana in momentul actual
                fisierbon = new StringBuilder();
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0 )
            {
                // The previous content is discarded, so only the cancel command remains to be
                // sent.
                fisierbon = new StringBuilder();
                fisierbon.AppendLine("fiscalcancel{}");
            }
            else {rez = "NOK: Nu exista comanda de anulat bon deschis pentru casa de marcat configurata!";}
            return rez;
        }


        public string NumerarSertar(decimal suma)
        {
            // Cash in or out: the sign of suma selects the direction. fp models forward the call;
            // SEDPRINT, INCOTEX and ATHLOS write nothing and return "OK".
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._NumerarSertar(suma);
            else
                if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                // Cents without separator, with the sign removed for "O^": 25.50 becomes "I^2550"
                // and -25.50 becomes "O^2550".
                if (suma >= 0)
                    fisierbon.AppendLine("I^" + suma.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
                else
                    fisierbon.AppendLine("O^" + suma.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "").Replace("-", ""));
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
            {
                string textul = "";
                if(suma>=0)
                    textul= "Alimentare numerar";
                else
                    textul= "Retragere numerar";

                // The amount loses its separator and sign, and only the text tells the direction;
                // "CASA01" is a fixed register id.
                fisierbon.AppendLine("fiscalcash-movement{\r\n\"idCasaMarcat\": \"CASA01\",\"amount\": "+ suma.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "").Replace("-", "") +",\"text\": \""+ textul + "\"}");
            }
            else
                    if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
            {
                // 0 = alimentare numerar, 1 = extragere numerar
                if (suma >= 0)
                    fisierbon.AppendLine("I,1,______,_,__;0;" + suma.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", ".") + ";;;;");
                else
                    fisierbon.AppendLine("I,1,______,_,__;1;" + suma.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", ".").Replace("-", "") + ";;;;");
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
            {
                // A positive amount gets an explicit "+" and a negative one keeps its "-": 25.5
                // becomes "+25.50" and -25.5 becomes "-25.50".
                if (suma >= 0)
                    fisierbon.AppendLine("+" + suma.ToString("0.00", CultureInfo.InvariantCulture));
                else
                    fisierbon.AppendLine(suma.ToString("0.00", CultureInfo.InvariantCulture));
            }
            else
                                if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                // Same sign rule with the "#R" prefix: "#R+25.50" or "#R-25.50".
                if (suma >= 0)
                    fisierbon.AppendLine("#R+" + suma.ToString("0.00", CultureInfo.InvariantCulture));
                else
                    fisierbon.AppendLine("#R" + suma.ToString("0.00", CultureInfo.InvariantCulture));
            }

            return rez;
        }

        public string CopieUltimulBon()
        {
            // Only fp models and an ELTRADE name matched exactly (not by substring) do anything;
            // every other model returns "OK" without writing.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._CopieBon();
            else
                if (ModelCasa.ToUpper() == "ELTRADE")
            {
                // Queued like the other commands, so a TrimiteBon call is needed for it to reach
                // the register.
                fisierbon.AppendLine("#C");
            }
            return rez;
        }

        public string RaportZ()
        {
            // fp and ATHLOS models run the report directly; file-based models queue it in
            // fisierbon, and the caller must then send it with TrimiteBon.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._RaportZ();
            else
                if (ModelCasa.ToUpper().IndexOf("ATHLOS") >= 0)
            {
                // ATHLOS is matched by substring here, while most other methods compare it
                // exactly.
                return ca.RaportZ();
            }
            else
                if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                fisierbon.AppendLine("Z^");
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
            {
                fisierbon.AppendLine("fiscalreport{\"idCasaMarcat\":\"CASA01\",\"type\":\"Z\"}");
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
            {
                fisierbon.AppendLine("Z,1,______,_,__;");
            }
            else
                                if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                fisierbon.AppendLine("#N");
            }
            else              
                    if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
            {
               fisierbon.AppendLine("Z");
            }

            return rez;
        }

        public string RaportX()
        {
            // Same pattern as RaportZ, with each model's X-report command.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._RaportX();
            else
                if (ModelCasa.ToUpper().IndexOf("ATHLOS") >= 0)
            {
                return ca.RaportX();
            }
            else
                if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                fisierbon.AppendLine("X^");
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
            {
                fisierbon.AppendLine("fiscalreport{\"idCasaMarcat\":\"CASA01\",\"type\":\"X\"}");
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
            {
                fisierbon.AppendLine("X,1,______,_,__;XZREPORT;2;;");
            }
            else
                                if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                fisierbon.AppendLine("#I");
            }
            else
                                if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
            {
                fisierbon.AppendLine("X");
            }
            return rez;
        }
        public string Discount(decimal disc, string ctva, decimal total_bon_dupa_vanzare)
        {
            // Applies a value discount on the receipt. Most file branches take the absolute value,
            // while SERVERTREMOL/SERVERZIT and POSTERMINAL write disc with the sign it was given.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._Discount(disc, ctva);
            else
                    if (ModelCasa.ToUpper() == "ATHLOS")
            {
                return ca.Discount(disc, ctva);
            }
            else
                if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                if (disc < 0)
                    disc = 0 - disc;
                // A subtotal line comes first, then the discount in cents without separator: 10.00
                // becomes "DV^1000".
                fisierbon.AppendLine("ST^");
                fisierbon.AppendLine("DV^" + disc.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
            }
            else
                    if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                if (disc < 0)
                    disc = 0 - disc;
                // The amount is always written after an explicit "-", for example "#S-10.00".
                fisierbon.AppendLine("#S-" + disc.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", ""));
            }
            else
                            if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
            {
                decimal procent_disc;
                procent_disc = 0;
                // disc is forced negative so the formulas below can rebuild the pre-discount base
                // as total minus disc.
                if (disc > 0)
                    disc = 0 - disc;
                try
                {
                    // Daisy, Fisco and Datecs-old take a percentage. The base is rebuilt as the
                    // total minus disc, disc being taken as negative. Example: total 90 and disc
                    // 10 give a base of 100 and 10.00%. A zero base leaves the percentage at 0.
                    procent_disc = Math.Round((-disc) / (total_bon_dupa_vanzare - (disc)) * 100, 2, MidpointRounding.AwayFromZero);
                }
                catch { }
                // The amount is recomputed from the rounded percentage, and when it falls short
                // the percentage gets 0.01 more. Example: total 290, disc -10, base 300: 3.33%
                // gives 9.99, which is short, so 3.34% gives 10.02. The 0.02 left over is printed
                // as "CORECTIE DISCOUNT" and sold back as an "E" line.
                decimal val_procent = Math.Round(procent_disc * (total_bon_dupa_vanzare - (disc)) /
                    100, 2, MidpointRounding.AwayFromZero);
                if (val_procent + disc < 0)
                {
                    procent_disc = procent_disc + 0.01m;
                    val_procent = Math.Round(procent_disc * (total_bon_dupa_vanzare - (disc)) /
                        100, 2, MidpointRounding.AwayFromZero);
                }
                fisierbon.AppendLine("T,1,______,_,__;0;;;;");
                fisierbon.AppendLine("C,1,______,_,__;1;" + procent_disc.ToString().Replace(",", ".") + ";;;;");
                // The remainder is never negative after the bump above, so the "E" line only adds
                // back what the percentage over-discounted.
                if (val_procent + disc != 0)
                {
                    TiparesteTextPublicitar("CORECTIE DISCOUNT");
                    fisierbon.AppendLine("E,1,______,_,__;;" + (val_procent + disc).ToString().Replace(",", ".").Replace("-", "") + ";1;;;1;0;;;");
                }
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0)
            {
                if (disc < 0)
                    disc = 0 - disc;
                // The absolute value is written with invariant two decimals.
                fisierbon.AppendLine("D;4;" + disc.ToString("0.00", CultureInfo.InvariantCulture).Replace("-", "") + ";");
            }
            else
                        if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
            {
                if (disc < 0)
                    disc = 0 - disc;
                fisierbon.AppendLine("8");
                // The amount loses its separator, so 10.00 is written as "1000".
                fisierbon.AppendLine("7;1;1;1;0;" + disc.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "") + ";1");
            }
            else
              if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
            {
                // disc is written with its sign and the current culture's default format, unlike
                // the invariant formatting used elsewhere.
                fisierbon.AppendLine("U|0|" + disc.ToString() + "|" + ctva.ToString());
            }
           else
                           if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
            {
                
                // subtotal cu discount in JSON
                fisierbon.AppendLine("{ \"lineType\": \"subtotal\", \"discount\": " + disc.ToString("0.00", CultureInfo.InvariantCulture) + ", \"discountIsPercent\": false },");
                
            }
            // Unknown models write nothing and return "OK".
            return rez;
        }

        public string TrimiteBon()
        {
            // Delivers the built fisierbon. File models write it into DirectorBon and record the
            // file names and time that RaspunsCasa uses; POSTERMINAL posts it to POSTerminalLink.
            // fp and ATHLOS models fall through to "OK" without writing.
            string rez = "OK";
            if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                string NumeFisierInchideBon = "";
                try
                {
                    // The name carries a timestamp to the second, so two sends within the same
                    // second reuse the same file name.
                    NumeFisierInchideBon = DirectorBon + "/BF" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                    System.IO.StreamWriter file = new System.IO.StreamWriter(NumeFisierInchideBon);
                    file.Write(fisierbon);
                    file.Close();
                    // Starts the timer that RaspunsCasa compares with nr_max_secunde_raspuns.
                    DataFisier = System.DateTime.Now;
                    NumeFisierBon = NumeFisierInchideBon;
                    NumeFisierRaspuns = NumeFisierInchideBon.Replace("Bonuri", "Raspuns");
                }
                catch (Exception exc)
                {
                    NumeFisierBon = "";
                    return "NOK\r\n" + exc.ToString();
                }
            }
            else
            if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0 )
            {
                // An empty POSTerminalLink falls back to a built-in default address; the service's
                // answer is returned as is.
                string link= POSTerminalLink;
                if (link.Length == 0)
                    link = "http://localhost:8080";
                ServiciuPosPayment transfer= new
                    ServiciuPosPayment();
                rez=  transfer.TrimiteBF(link, fisierbon.ToString());
            }           
            else
            if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
            {
                string NumeFisierInchideBon = "";
                try
                {
                    // Daisy always uses fixed file names. The old answer file is deleted first so
                    // RaspunsCasa cannot read a stale answer.
                    NumeFisierInchideBon = DirectorBon + "/DEFEXEC.TXT";
                    // StreamWriter creates or overwrites the fixed command file.
                    System.IO.StreamWriter file = new System.IO.StreamWriter(NumeFisierInchideBon);
                    file.Write(fisierbon);
                    file.Close();
                    DataFisier = System.DateTime.Now;
                    NumeFisierBon = DirectorBon + "/DEFEXEC.TXT";
                    NumeFisierRaspuns = DirectorBon + "/DEFANSW.TXT";
                    try
                    {
                        if (System.IO.File.Exists(NumeFisierRaspuns))
                            System.IO.File.Delete(NumeFisierRaspuns);
                    }
                    catch { }
                }
                catch (Exception exc)
                {
                    NumeFisierBon = "";
                    return "NOK\r\n" + exc.ToString();
                }
            }
            else
                if(ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0 ||
                ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0 || ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                string NumeFisierInchideBon = "";
                try
                {
                    // ".bon" files with a timestamp, except for INCOTEX, which uses an "ONLINE"
                    // prefix and ".txt".
                    NumeFisierInchideBon = DirectorBon + "/BF" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bon";
                    if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
                        NumeFisierInchideBon = DirectorBon + "/ONLINE" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

                    System.IO.StreamWriter file = new System.IO.StreamWriter(NumeFisierInchideBon);
                    file.Write(fisierbon);
                    file.Close();
                    DataFisier = System.DateTime.Now;
                    NumeFisierBon = NumeFisierInchideBon;
                    // SEDPRINT and FISCO look for the answer under "BonuriEmise" in place of
                    // "Bonuri"; the other models use the command file path itself.
                    if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0 ||
                        ModelCasa.ToUpper().IndexOf("FISCO") >= 0)
                        NumeFisierRaspuns = NumeFisierInchideBon.Replace("Bonuri", "BonuriEmise");
                    else
                        NumeFisierRaspuns = NumeFisierInchideBon;
                }
                catch (Exception exc)
                {
                    NumeFisierBon = "";
                    return "NOK\r\n" + exc.ToString();
                }

            }
            return rez;
        }
        // -----
        public string InchideBonValoriCuPunct(string cash, string modcash, string card, string modcard, string tichet, string modtichet, string cec, string modcec
            , string altap, string modaltap)
        {
            // Converts the five amounts with en-US rules, so "12.50" gives 12.50; any value that
            // fails to convert counts as 0. Then it calls InchideBon.
            string rez = "";
            #region Valori de total
            decimal val_cash;
            val_cash = 0;
            decimal val_card;
            val_card = 0;
            decimal val_tichet;
            val_tichet = 0;
            decimal val_cec;
            val_cec = 0;
            decimal val_altap;
            val_altap = 0;
            try 
            {
                val_cash = ConvertUtil.ToDecimal(cash, new CultureInfo("en-US"));
            }
            catch { }
            try 
            {
                val_card = ConvertUtil.ToDecimal(card, new CultureInfo("en-US"));
            }
            catch { }
            try 
            {
                val_tichet = ConvertUtil.ToDecimal(tichet, new CultureInfo("en-US"));
            }
            catch { }
            try 
            {
                val_cec = ConvertUtil.ToDecimal(cec, new CultureInfo("en-US"));
            }
            catch { }
            try 
            {
                val_altap = ConvertUtil.ToDecimal(altap, new CultureInfo("en-US"));
            }
            catch { }
            #endregion
            rez = InchideBon(val_cash, modcash, val_card, modcard, val_tichet, modtichet,val_cec, modcec, val_altap, modaltap);
            return rez;
        }
        public string TrimitePOS(decimal card)
        {
            // FISCALNET appends a POS line in cents and only for positive amounts. Every other
            // model posts the current fisierbon to the POS link, which is the same call TrimiteBon
            // makes for POSTERMINAL.
            string rez = "OK";
            if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
                if (card > 0)
                    fisierbon.AppendLine("POS^" + card.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
            }
            else
            {
                string link = POSTerminalLink;
                if (link.Length == 0)
                    link = "http://localhost:8080";
                ServiciuPosPayment transfer = new
                    ServiciuPosPayment();
                rez = transfer.TrimiteBF(link, fisierbon.ToString());
            }
            return rez;
        }

        public string TrimitePOSTerminalCard(decimal card)
        {
            // Sends only the amount, with an empty second argument, and returns the service's
            // answer unchanged; TiparesteBonJSON treats an answer starting "NOK" as a failed card
            // payment.
            string rez = "OK";
            ServiciuPosPayment transfer = new
                    ServiciuPosPayment();
            rez = transfer.TrimiteSumaPos(card, "");
            return rez;
        }


        public string InchideBon(decimal cash, string modcash, decimal card, string modcard, decimal tichet, string modtichet,
            decimal cec, string modcec, decimal altap, string modaltap)
        {
            // Writes the payment lines that close the receipt. File models return "OK Fisierul
            // creeat :" followed by the whole built text, and callers test only the "OK" prefix.
            // Most branches write only positive amounts.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._InchideBon(cash, modcash, card, modcard, tichet, modtichet,cec, modcec, altap, modaltap);
            else
                if (ModelCasa.ToUpper() == "ATHLOS")
            {
                return ca.InchideBon(cash, modcash, card, modcard, tichet, modtichet, cec, modcec, altap, modaltap);
            }
            else
               if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
            {
              
                // The order is card, voucher, ticket, other and cash last; amounts are in cents
                // without separator, for example "P^<mode>^3000".
                if (card > 0)
                    fisierbon.AppendLine("P^" + modcard + "^" + card.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
                if (cec > 0)
                    fisierbon.AppendLine("P^" + modcec + "^" + cec.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
                if (tichet > 0)
                    fisierbon.AppendLine("P^" + modtichet + "^" + tichet.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
                if (altap > 0)
                    fisierbon.AppendLine("P^" + modaltap + "^" + altap.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
                if (cash > 0)
                {
                    fisierbon.AppendLine("P^" + modcash + "^" + cash.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", ""));
                }

                

                rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();

            }// end FiscalNet
            else
                                    if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
            {
               
                // The CIF kept by DeschideBonFiscal is written before the payments, with spaces
                // removed; an empty value or "-" is skipped.
                if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
                {
                                        if (val_aux.Length > 0 && val_aux != "-")
                    {
                        fisierbon.AppendLine("39,1,______,_,__;" + val_aux.Replace(" ", "") + ";");
                    }

                }

                // A payment whose mode is the only non-zero one gets an empty amount field,
                // otherwise the amount is written with a dot. Card 30 alone gives an empty field,
                // while card 30 with cash 20 writes both amounts.
                if (card != 0)
                {
                    if (cash + tichet + cec+altap == 0)
                        fisierbon.AppendLine("T,1,______,_,__;" + modcard + ";;;");
                    else
                        fisierbon.AppendLine("T,1,______,_,__;" + modcard + ";" + card.ToString().Replace(",", ".") + ";;");
                }
                if (tichet != 0)
                {
                    if (cash + card + cec+altap == 0)
                        fisierbon.AppendLine("T,1,______,_,__;" + modtichet + ";;;");
                    else
                        fisierbon.AppendLine("T,1,______,_,__;" + modtichet + ";" + tichet.ToString().Replace(",", ".") + ";;");
                }
                if (cec != 0)
                {
                    if (cash + card + tichet+altap == 0)
                        fisierbon.AppendLine("T,1,______,_,__;" + modcec + ";;;");
                    else
                        fisierbon.AppendLine("T,1,______,_,__;" + modcec + ";" + cec.ToString().Replace(",", ".") + ";;");
                }
                if (altap != 0)
                {
                    if (cash + card + tichet + cec == 0)
                        fisierbon.AppendLine("T,1,______,_,__;" + modaltap + ";;;");
                    else
                        fisierbon.AppendLine("T,1,______,_,__;" + modaltap + ";" + altap.ToString().Replace(",", ".") + ";;");
                }
                // Cash is last, and cash alone also leaves the amount empty.
                if (cash != 0)
                {
                    if (card + tichet + cec+altap == 0)
                        fisierbon.AppendLine("T,1,______,_,__;" + modcash + ";;;");
                    else
                        fisierbon.AppendLine("T,1,______,_,__;" + modcash + ";" + cash.ToString().Replace(",", ".") + ";;");
                }

                rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();

            }// end daisy*fisco
            else

                            if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0)
            {
                // Payment names are fixed text here and the mod* codes are not used.
                if (card > 0)
                    fisierbon.AppendLine("MP;CARD;"+card.ToString("0.00", CultureInfo.InvariantCulture)+";");
                if (cec > 0)
                    fisierbon.AppendLine("MP;CREDIT;"+cec.ToString("0.00", CultureInfo.InvariantCulture)+";");
                if (tichet > 0)
                    fisierbon.AppendLine("MP;TICHETE_MASA;"+tichet.ToString("0.00", CultureInfo.InvariantCulture)+";");
                if (cash > 0)
                    fisierbon.AppendLine("MP;NUMERAR;"+cash.ToString("0.00", CultureInfo.InvariantCulture)+";");

                 rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();
            }
            else

                if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
            {

                // Cash comes first here; amounts are in cents without separator, followed by the
                // mode code.
                if (cash > 0)
                    fisierbon.AppendLine("5;" + cash.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "")
                        + ";" + modcash + ";1;0");
                if (card > 0)
                    fisierbon.AppendLine("5;" + card.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "")
                        + ";" + modcard + ";1;0");
                if (cec > 0)
                    fisierbon.AppendLine("5;" + cec.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "")
                        + ";" + modcec + ";1;0");
                if (tichet > 0)
                    fisierbon.AppendLine("5;" + tichet.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "")
                        + ";" + modtichet + ";1;0");
                if (altap > 0)
                    fisierbon.AppendLine("5;" + altap.ToString("0.00", CultureInfo.InvariantCulture).Replace(",", "").Replace(".", "")
                        + ";" + modaltap + ";1;0");
                rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();
            }
            else
                    if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
            {
                if (card > 0)
                    fisierbon.AppendLine("P|" + modcard + "|" + card.ToString("0.00", CultureInfo.InvariantCulture));
                if (cec > 0)
                    fisierbon.AppendLine("P|" + modcec + "|" + cec.ToString("0.00", CultureInfo.InvariantCulture));
                if (tichet > 0)
                    fisierbon.AppendLine("P|" + modtichet + "|" + tichet.ToString("0.00", CultureInfo.InvariantCulture));
                if (altap > 0)
                    fisierbon.AppendLine("P|" + modaltap + "|" + altap.ToString("0.00", CultureInfo.InvariantCulture));
                // Cash is written last with amount "0", after the exact non-cash amounts.
                if (cash > 0)
                    fisierbon.AppendLine("P|" + modcash+"|0");
                rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();

            }// end ServerTremol
                 else
                            if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                // Each payment becomes "#E" + mode + "^" + amount with a dot, cash last.
                if (card > 0)
                    fisierbon.AppendLine("#E"+ modcard + "^" + card.ToString("0.00", CultureInfo.InvariantCulture));
                if (cec > 0)
                    fisierbon.AppendLine("#E"+ modcec + "^" + cec.ToString("0.00", CultureInfo.InvariantCulture));
                if (tichet > 0)
                    fisierbon.AppendLine("#E"+ modtichet + "^" + tichet.ToString("0.00", CultureInfo.InvariantCulture));
                if (altap > 0)
                    fisierbon.AppendLine("#E"+ modaltap + "^" + altap.ToString("0.00", CultureInfo.InvariantCulture));
                if (cash > 0)
                    fisierbon.AppendLine("#E" + modcash + "^" + cash.ToString("0.00", CultureInfo.InvariantCulture));
                rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();

            }// end Eltrade
            else

                           if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0)
            {

                // se sterge virgula de dupa ultima linie din bon
                if (fisierbon.Length > 2)
                    fisierbon.Length = fisierbon.Length - 1 - Environment.NewLine.Length;
                // After the comma of the last item is cut, the receiptLines array opened by
                // DeschideBonFiscal is closed.
                fisierbon.AppendLine("");
                fisierbon.AppendLine("],");
                //Modalitati de plata
                fisierbon.AppendLine("\"payments\": [");
                // Card and cash use the fixed types "CARD" and "CASH", while the other three use
                // their mod* codes as type names.
                if (card > 0)
                    fisierbon.AppendLine("{ \"type\": \"CARD\", \"amount\": " + card.ToString("0.00", CultureInfo.InvariantCulture) + " },");
                if (cec > 0) 
                    fisierbon.AppendLine("{ \"type\": \"" + modcec + "\", \"amount\": " + cec.ToString("0.00", CultureInfo.InvariantCulture) + " },");
                if (tichet > 0) 
                    fisierbon.AppendLine("{ \"type\": \"" + modtichet + "\", \"amount\": " + tichet.ToString("0.00", CultureInfo.InvariantCulture) + " },");
                if (altap > 0)
                    fisierbon.AppendLine("{ \"type\": \"" + modaltap + "\", \"amount\": " + altap.ToString("0.00", CultureInfo.InvariantCulture) + " },");
                if (cash > 0)
                    fisierbon.AppendLine("{ \"type\": \"CASH\", \"amount\": " + cash.ToString("0.00", CultureInfo.InvariantCulture) + " },");

                // se sterge virgula de dupa ultima plata
                if (fisierbon.Length > 2)
                    fisierbon.Length = fisierbon.Length - 1 - Environment.NewLine.Length;
                
                // After the last payment's comma is cut, the payments array is closed.
                fisierbon.AppendLine("");
                fisierbon.AppendLine("]");

                // Closes the object opened by DeschideBonFiscal, so the buffer is one JSON
                // document only when DeschideBonFiscal started it.
                fisierbon.AppendLine("}"); // Close the order	

                rez = rez + " Fisierul creeat : \r\n" + fisierbon.ToString();
            }
            return rez;
        }

      
        public static string CurataPentruJsonManual(string input)
        {
            // Null or empty input gives "". The backslash is replaced first so that the
            // backslashes added by the later replacements are not doubled; a"b becomes a\"b.
            if (string.IsNullOrEmpty(input)) return "";

            return input
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("/", "\\/")
                .Replace("\b", "\\b")
                .Replace("\f", "\\f")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        /// <summary>
        ///  Verifica raspunsul de la casa de marcat
        /// </summary>
        /// <returns></returns>
        public string RaspunsCasa()
        {
            // Returns "" while no answer is available yet, which keeps the one-second polling in
            // TiparesteBonJSON going. fp, ATHLOS and POSTERMINAL models answer "OK" at once.
            string rez = "";
            if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0 || ModelCasa.ToUpper() == "ATHLOS" || 
                ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return "OK";
            else
               if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0 ||
                ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
            {
                try
                {
                    // The timeout is checked before the file, so an answer that arrives after
                    // nr_max_secunde_raspuns seconds is never read.
                    if ((System.DateTime.Now - DataFisier).TotalSeconds > nr_max_secunde_raspuns)
                        return "ERR TimeOut";//
                }
                catch (Exception exp)
                {
                    return "ERR TimeOut " + exp.ToString();
                }
                // No file yet leaves rez empty, which means the caller should keep waiting.
                if (System.IO.File.Exists(NumeFisierRaspuns))
                {
                    try
                    {
                        System.IO.StreamReader sr = new System.IO.StreamReader(NumeFisierRaspuns);
                        string raspuns = sr.ReadToEnd();
                        sr.Close();

                        if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
                        {
                            // The answer counts as OK only when it starts with "BONOK=1"; the rest
                            // of the file follows "OK " or "ERR " in the result.
                            if (raspuns.IndexOf("BONOK=1") == 0)
                            {
                                rez = "OK " + raspuns.Replace("BONOK=1", "");
                            }
                            else
                            {
                                rez = "ERR " + raspuns.Replace("BONOK=0", "");
                            }
                        }
                        else
                        if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 ||
                ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
                        {
                            try
                            {
                                // The answer counts as OK when it is at least as long as the
                                // command text and, from the first "R,1," found after position 0,
                                // contains no ",Er;". Anything else returns the whole answer as an
                                // error.
                                if (fisierbon.Length <= raspuns.Length)
                                {
                                    try
                                    {
                                        int pozitie = raspuns.IndexOf("R,1,");
                                        if (pozitie > 0)
                                            raspuns = raspuns.Substring(pozitie, raspuns.Length - pozitie);
                                    }
                                    catch { }
                                    if (raspuns.IndexOf(",Er;") < 0)
                                        return "OK";
                                }
                            }
                            catch { }
                            rez = "ERR Fisier raspuns : \r\n" + raspuns;

                        }
                        else
                                if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0)
                        {
                            try
                            {
                                if (fisierbon.Length == raspuns.Length)
                                {
                                    return "OK";
                                }

                            }
                            catch { }
                            rez = "ERR Fisier raspuns : \r\n" + raspuns;

                        }
                    }
                    catch (Exception exa)
                    {
                        rez = "ERR " + exa.ToString();
                    }
                }
            }
            else
                                if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0 ||
                ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0 || ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
            {
                // These models return "OK" at once without reading an answer.
                return "OK";
            }
            return rez;
        }
        // ---------
        public string DeschideBonFiscal(string client, string cif, string nrreg, string adresa, string judet)
        {
            // Starts the receipt and writes the client identification where the model has one.
            // File models always return "OK", even when the model is unknown, in which case only
            // err is set.
            string rez = "OK";
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                return this.fp._DeschideBonFiscal(client, cif, nrreg, adresa, judet);
            else
            {
                if (ModelCasa.ToUpper().IndexOf("ATHLOS") >= 0)
                {
                    // The result from ca is discarded, so ATHLOS also returns "OK" here.
                    ca.DeschideBonFiscal(client, cif, nrreg, adresa, judet);
                }
                else
                    if (ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0)
                {
                    if (cif.Length > 0)
                    {
                        fisierbon.AppendLine("CF^" + cif);
                    }
                }
                else
                        if (ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0)
                {
                    // The CIF is printed as an ordinary text line.
                    if (cif.Length > 0)
                    {
                        TiparesteTextPublicitar("Client : " + cif);
                    }
                }
                else
                            if (ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
                {
                    if (cif.Length > 0)
                    {
                        fisierbon.AppendLine("#LT" + cif);
                        // Client details are written only together with a CIF, and any field
                        // shorter than two characters is skipped.
                        if (client.Length > 1)
                            fisierbon.AppendLine("#LF" + client);
                        if (adresa.Length > 1)
                            fisierbon.AppendLine("#LA" + adresa);
                        if (judet.Length > 1)
                            fisierbon.AppendLine("#LW" + judet);
                    }
                }
                else
                                if (ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0)
                {
                    // CIF-ul se scrie la inchiderea bonului
                    val_aux = cif;

                }
                                else
                                    if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0 )
                {
                    // Opens the JSON object and its receiptLines array, which the sale and text
                    // lines fill and InchideBon closes.
                    fisierbon.AppendLine("{");
                    fisierbon.AppendLine("\"idCasaMarcat\": \"CASA01\",");
                    if (cif.Length > 0)
                        fisierbon.AppendLine("\"buyerCUI\": \"" + CurataPentruJsonManual(cif) + "\",");
                    fisierbon.AppendLine("\"receiptLines\": [");
                }
                else
                                if (ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0)
                {
                    // With a CIF, the header carries "I" and the CIF without ';'; without one the
                    // fields are left empty.
                    if (cif.Length > 0)
                        fisierbon.AppendLine("BF;1;1;1;I;" + cif.Replace(";", "") + ";;;");
                    else
                        fisierbon.AppendLine("BF;1;1;1;;;;;");
                }
                else
                                            if (ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0)
                {
                    if (cif.Length > 0)
                    {
                        // With a CIF, a client line comes first and the opening line gets a
                        // trailing "I".
                        fisierbon.AppendLine("40;" + client + ";" + cif + ";" + adresa.Replace(";", "") + ";");
                        fisierbon.AppendLine("0;1;0;1;I");
                    }
                    else
                        fisierbon.AppendLine("0;1;0;1");
                }
                else
                                                if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0)
                {
                    if (cif.Length > 0)
                    {
                        // CIF is cut to 15 characters and client and address to 30. The line is
                        // inserted at position 0 so it leads the file.
                        if (cif.Length > 15)
                            cif = cif.Substring(0, 15).Replace("|", "");
                        if (client.Length > 30)
                            client = client.Substring(0, 30).Replace("|", "");
                        if (adresa.Length > 30)
                            adresa = adresa.Substring(0, 30).Replace("|", "");
                        fisierbon.Insert(0, "C|" + cif.ToString() + "|" + client + "|" + adresa + "|" + nrreg + "|||\r\n");
                    }
                }
                else err = "NOK - Casa necunostcuta : " + ModelCasa;
            }
            return rez;
        }

        // ------

        public string DeschideConexiune(string ComSauIp, string BaudRateSauPort, string director)
        {
            // Converts the port or rate text; an empty or non-numeric value becomes 0, so "9600"
            // gives 9600 and "" gives 0.
            int baudport = 0;
            try
            {
                baudport = Convert.ToInt32(BaudRateSauPort);
            }
            catch { }
            return DeschideConexiune(ComSauIp, baudport, director);
        }

        public string DeschideConexiune(string ComSauIp, int BaudRateSauPort, string director)
        {
            // err is cleared and reused as the result, so an unknown model returns "".
            err = "";
            // DirectorBon is set for every model, because TrimiteBon builds all file paths from
            // it.
            DirectorBon = director;
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                err = this.fp._DeschideConexiune(ComSauIp, BaudRateSauPort);
            else
            if (ModelCasa.ToUpper().IndexOf("POSTERMINAL") >= 0 || ModelCasa.ToUpper().IndexOf("FISCALNET") >= 0 || 
                ModelCasa.ToUpper().IndexOf("DAISYEXPERTSX") >= 0 ||
                ModelCasa.ToUpper().IndexOf("SEDPRINT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("FISCO") >= 0 || ModelCasa.ToUpper().IndexOf("DATECSOLD") >= 0 ||
                ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0 ||
                ModelCasa.ToUpper().IndexOf("INCOTEX") >= 0 || ModelCasa.ToUpper().IndexOf("ELTRADE") >= 0)
               
            {
                try
                {
                    // File-based models only check that the directory exists; nothing is opened.
                    if (System.IO.Directory.Exists(DirectorBon))
                    {
                        err = "OK Directorul : " + DirectorBon;

                        // Se sterg fisierele .bon ramase in director
                        if (ModelCasa.ToUpper().IndexOf("SERVERTREMOL") >= 0 || ModelCasa.ToUpper().IndexOf("SERVERZIT") >= 0) {
                            try
                            {
                                // For SERVERTREMOL and SERVERZIT, leftover top-level "*.bon" files
                                // are deleted when the connection opens. A file that cannot be
                                // deleted is skipped without an error.
                                string[] files = System.IO.Directory.GetFiles(
                                DirectorBon, "*.bon", System.IO.SearchOption.TopDirectoryOnly);
                                foreach (string fisier in files)
                                {
                                    try
                                    {
                                        System.IO.File.Delete(fisier);
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }
                    }
                    else
                        err = "NOK Nu exista directorul : " + DirectorBon;
                }
                catch (Exception exp)
                {
                    // Any exception's text becomes the result, which does not start with "OK".
                    err = exp.ToString();
                }

            }
            else
            if(ModelCasa.ToUpper().IndexOf("ATHLOS") >= 0)
            {
                // ca is created from ComSauIp alone, and the rate or port is not passed.
                ca=  new DraveVex.CasaAccord( ComSauIp);
                // The status text from ca is the connection result.
                err= ca.StatusCasa();
            }
            return err;
        }

        public void InchideConexiune(string ComSauIp)
        {
            // Only fp models release anything; for other models this call does nothing.
            if (ModelCasa.ToUpper() == "TREMOLM20" || ModelCasa.ToUpper() == "ADPOSM" ||
                ModelCasa.ToUpper() == "ACTIVAGALAXYPLUS")
                this.fp._InchideConexiune(ComSauIp, 0);
        }



        public string ScrieRaspunsFisier(string file,string text)
        {
            // Appends text to a file that must already exist; a missing file or a write error
            // gives "NOK".
            string rez = "OK";

            if (!System.IO.File.Exists(file))
                return "NOK";
            try
            {
                System.IO.File.AppendAllText(file, text);

            }
            catch
            {
                return "NOK";
            }
            return rez;
        }
    }
}
