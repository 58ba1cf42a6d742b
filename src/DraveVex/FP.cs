/*
 * Drives a fiscal receipt device by sending named commands through the inherited Do call, and most
 * methods turn the outcome into a string: "OK" on success, otherwise text that HandleException
 * builds. All failures share the err field, which HandleException writes and each method copies
 * into its result straight away, before another call can reset it. A receipt is opened by
 * _DeschideBonFiscal, filled by _VanzareProdus and _Discount, and closed by _InchideBon. A failing
 * item line or discount cancels it through _AnuleazaBonDeschis.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Threading;

namespace DraveVex
{	
	/// <summary>
	/// The receipt and report methods catch only SException, so any other exception from Do reaches
	/// the caller; the connection methods also catch Exception.
	/// </summary>
	public class FP : FPcore
	{
		const string address = "http://LocalHost:4444/";	

		/// <summary>
		/// These operator fields are sent with OpenFiscReceipt, OpenSpecialFiscDocument and RA_PO,
		/// and ParolaOperator is also the password for TCP settings. Set them before opening a
		/// receipt.
		/// </summary>
		public string ParolaOperator = "0";
		public decimal IdUOperator = 1;
		/// <summary>
		/// Holds the text of the latest failure. HandleException fills it, and each public method
		/// copies it into its result before making another call.
		/// </summary>
		private string err = "";

		public FP()
		{
			VersionDef = 1806151532;
			ServerAddress = address;
		}

		private void showMsg(SException sx)
		{
			err = sx.ToString();
		}

		private void showMsg(string sx)
		{
			err = sx;
		}

		/// <summary>
		/// Turns an exception into text in err. An SException gets a message chosen by ErrType plus
		/// the first two lines of its ToString(). Any other exception that has a newline keeps its
		/// first line. Two known texts are prefixed with "OK : ".
		/// </summary>
		private void HandleException(Exception x)
		{
			if (x is SException)
			{
				SException sx = (SException)x;
                switch (sx.ErrType)
                {
                    case SErrorType.Err_Device_OK:
                        showMsg("");
                        break;
                    case SErrorType.portError:
                        showMsg("Casa de marcat nu raspunde !" +
                                        "\nProbleme intre versiunea driverului si casa de marcat !");
                        break;
                    case SErrorType.server_can_not_connect_to_RBP:
                        showMsg(sx);
                        break;
                    case SErrorType.noFPConnection:
                        showMsg("Casa de marcat nu raspunde !" +
                                        "\nConexiunea cu serverul casei de marcat nu se poate realiza !");
                        break;
                    case SErrorType.device_not_open:
                        showMsg(sx);
                        break;
                    case SErrorType.errWrongPass:
                        showMsg("Casa de marcat nu raspunde !" +
                                        "\nParola gresita la conexiunea in retea !");
                        break;
                    case SErrorType.not_connected_to_device:
                        showMsg(sx);
                        break;
                    case SErrorType.noNRCFPConnection:
                        showMsg("Casa de marcat nu raspunde !" +
                                        "\nVerificati daca este deschisa si/sau conectata corect la calculator !");
                        break;
					// STE1 picks the first message line and STE2 the second, each compared with
					// the byte value of a character. Example: STE1 '4' with STE2 '1' gives the
					// open fiscal receipt text followed by "\nComanda invalida.". A code that is
					// not listed adds nothing.
					case SErrorType.status_operation_result:
						string msg = "";
                        if (sx.STE1 == (byte)'0')
                            msg = "Comanda OK.";
                        else if (sx.STE1 == (byte)'1')
                            msg = "Casa de marcat nu are hartie pentru printare !";
                        else if (sx.STE1 == (byte)'2')
                            msg = "Eroare : Registers overflow";
                        else if (sx.STE1 == (byte)'3')
                            msg = "Eroare : Clock failure or incorrect date&time";
                        else if (sx.STE1 == (byte)'4')
                            msg = "Eroare : Exista bon fiscal deschis";
                        else if (sx.STE1 == (byte)'5')
                            msg = "Eroare : Payment residue account";
                        else if (sx.STE1 == (byte)'6')
                            msg = "Eroare : Exista bon nefiscal deschis";
                        else if (sx.STE1 == (byte)'7')
                            msg = "Eroare : Registered payment but receipt is not closed";
                        else if (sx.STE1 == (byte)'8')
                            msg = "Eroare : Memorie fiscala eronata";
                        else if (sx.STE1 == (byte)'9')
                            msg = "Eroare : Parola incorecta";
                        else if (sx.STE1 == (byte)':')
                            msg = "Eroare : Lipsa display";
                        else if (sx.STE1 == (byte)';')
                            msg = "Eroare : Trebuie scos Raportul Z (zilnic)";
                        else if (sx.STE1 == (byte)'<')
                            msg = "Eroare : Overheated printer thermal head";
                        else if (sx.STE1 == (byte)'=')
                            msg = "Eroare : Interrupt power supply in fiscal receipt (one time until status is read)";
                        else if (sx.STE1 == (byte)'>')
                            msg = "Eroare : Overflow EJ";
                        else if (sx.STE1 == (byte)'?')
                            msg = "Eroare : Insufficient conditions";

                        if (sx.STE2 == (byte)'0')
                            msg += ("\nOK.");
                        else if (sx.STE2 == (byte)'1')
                            msg += ("\nComanda invalida.");
                        else if (sx.STE2 == (byte)'2')
                            msg += ("\nComanda gresita.");
                        else if (sx.STE2 == (byte)'3')
                            msg += ("\nTrebuie scos Raportul Z (zilnic).");
                        else if (sx.STE2 == (byte)'4')
                            msg += ("\nSintaxa gresita");
                        else if (sx.STE2 == (byte)'5')
                            msg += ("\nInput registers overflow.");
                        else if (sx.STE2 == (byte)'6')
                            msg += ("\nZero input registers.");
                        else if (sx.STE2 == (byte)'7')
                            msg += ("\nUnavailable transaction for correction.");
                        else if (sx.STE2 == (byte)'8')
                            msg += ("\nInsufficient amount on hand.");
                        else if (sx.STE2 == (byte)':')
                            msg += ("\nNo acces.");
                        showMsg(msg);
						break;
					default:
						showMsg(sx);
                        break;
				}
                // Keeps ToString() up to its second newline. Example: "A\nB\nC" gives i = 1, then
                // 3, so "A\nB" is appended. With fewer than two newlines the second search returns
                // -1 and the whole text is appended.
                int i = sx.ToString().IndexOf('\n');
                i = sx.ToString().IndexOf('\n', i + 1);
                if (i > 0)
                    err = err + "\n" + sx.ToString().Substring(0, i);
                else
                    err = err + "\n" + sx.ToString();
                // server version
                if (err.IndexOf("Server definitions are newer than yours") >= 0)
                    err = "OK : " + err;
			}
			else
			{
                int i = x.ToString().IndexOf('\n');
                i = x.ToString().IndexOf('\n', i);
                if (i > 0)
                    err = x.ToString().Substring(0, i + 1);
                else
                    x.ToString();
                // Exception.ToString() starts with the full type name, so this matches only a
                // FormatException with that exact message at the very start of err.
                if (err.IndexOf("System.FormatException: Input string was not in a correct format") == 0)
                    err = "OK : " + err;
            }
		}

		//------------------------------------


		public string _DateDespreCasa()
		{
			// Sends DirectCommand "b" and then "d", and joins their string results with a newline.
			// The first result is prefixed "TVA: " and has each ';' shown as two spaces. On
			// failure the text gathered so far is kept and err is appended to it.
			string ret = "";
			try
			{
				err = "";
				string data = CreateRes<string>(Do("DirectCommand", new { Input = "b" }));
				ret += "TVA: " + data.Replace(";", "  ");
                
                data = CreateRes<string>(Do("DirectCommand", new { Input = "d" }));
                ret += "\n"+data;
            } catch (SException serr)
			{
				HandleException(serr);
				ret += err ;			
			}
			return ret;
		}

		/// <summary>
		/// Prints text with PrintText in pieces of at most 35 characters, one command per piece,
		/// and stops after 10 pieces across all lines. Example: an 80-character line goes out as
		/// 35, 35 and 10 characters. Blank lines are dropped by the split. A failure does not stop
		/// later pieces, and the result is the err of the last failing piece.
		/// </summary>
		public string _TiparesteTextPublicitar(string text)
		{
			string ret = "OK";
			char[] delimitatori = { '\n' };
			int MaxLen = 35;
			string rem = text;
			// k counts pieces for the whole call, not per line, so the limit of 10 spans all
			// lines.
			int k = 0;
			string[] linii = text.Split(delimitatori, StringSplitOptions.RemoveEmptyEntries);
			for (int a = 0; a < linii.Length; a++)
			{
				rem = linii[a];
				while (rem.Length > 0 && k < 10)
				{
					k++;
					string s = rem;
					if (rem.Length > MaxLen)
						s = rem.Substring(0, MaxLen);

					try
					{
                        err = "";                        
                        Do("PrintText", new { Text = s });
					}
					catch (SException serr)
					{						
						HandleException(serr);
						ret = err;
					}
					if (rem == s)
						rem = "";
					else
					{						
						rem = rem.Substring(s.Length, rem.Length - s.Length);
					}
				}
			}
			return ret;
		}

		//
		public string _VanzareProdus(string numeprodus, string um, decimal pret, decimal cantitate, string dep, string ctva, decimal total, decimal dis)
		{
			// A negative price with a positive quantity becomes a printed name plus a discount of
			// total. Any other sign combination is normalised and sent as one sale line. A zero
			// quantity or price returns early and sends no command.
			string ret = "OK";

            // The price correction is sent as a discount, so negative.
            decimal discCorectie = 0 - dis;
            int nrdep = 0;
			// ------------------------------------
			OptionVATClass CTVA = OptionVATClass.VAT_class_A;
			if (ctva == "2") CTVA = OptionVATClass.VAT_class_B;
			else if (ctva == "3") CTVA = OptionVATClass.VAT_class_C;
			else if (ctva == "4") CTVA = OptionVATClass.VAT_class_D;
			else if (ctva == "5") CTVA = OptionVATClass.VAT_class_E;
			else if (ctva == "6") CTVA = OptionVATClass.Alte_taxe;
            // A department that is not numeric leaves nrdep at 0.
            try
            {
                nrdep = System.Convert.ToInt32(dep);

            } catch { }
			// The name and unit are cut to 32 and 3 characters before the checks below, so a null
			// name or unit throws here.
			if (numeprodus.Length > 32) numeprodus = numeprodus.Substring(0, 32);
			if (um.Length > 3) um = um.Substring(0,3);
			// placeholder 0x in nume
			numeprodus = numeprodus.Replace("0x", "Ox");
			// Returns before any command, so nothing is printed and the open receipt is left
			// untouched.
			if (cantitate == 0 || pret == 0) return "OK zero catintate/pret";
            if (pret < 0 && cantitate < 0)
            {
                pret = 0 - pret;
                cantitate = 0 - cantitate;
            }
            // The item name is printed as plain text first and that result is discarded. The
            // discount uses total, not pret, and _Discount makes it negative.
            if (pret < 0 && cantitate > 0)
            {
                _TiparesteTextPublicitar(numeprodus);
                ret = _Discount(total, ctva);
            }
            else
            {                
                // A return line: price 10 with quantity -2 is sent as price -10 and quantity 2, so
                // the quantity sent is always positive.
                if (cantitate < 0 && pret > 0)
                {
                    cantitate = 0-cantitate;
                    pret = 0-pret;
                }
                // --------                
                try
                {
                    err = "";
                    Do("SaleOrCorrectionPLUwithVATdefinitionBelongingToDEP_1", new { NamePLU = numeprodus + "`" + um, OptionVATClass = CTVA, Price = pret, Quantity = cantitate,
                                DepNo = nrdep, DiscAddP = 0m, DiscAddV=discCorectie, DiscNamed = 0m, Category = 0m, NamePLUextension = "", AdditionalNamePLU = "" });
                }
                catch (SException serr)
                {                    
                    HandleException(serr);
                    // ret takes err before _AnuleazaBonDeschis runs, because that call clears err
                    // and may overwrite it.
                    ret = err;
                    _AnuleazaBonDeschis();
                }
            }
			return ret;
		}

		//
		public string _AnuleazaBonDeschis()
		{
			// Cancels the open fiscal receipt with CancelFiscReceipt. It is also called after a
			// failed sale line or discount.
			string ret = "OK";
			try
			{
				err = "";
				Do("CancelFiscReceipt");
			}
			catch (SException serr)
			{				
				HandleException(serr);
				ret = err;
			}
			return ret;
		}

		/// <summary>
		/// Sends RA_PO with the operator fields, the given amount and empty text. The sign of suma
		/// is passed through unchanged.
		/// </summary>
		public string _NumerarSertar(decimal suma)
		{
			string ret = "OK";
			try
			{
				err = "";
				Do("RA_PO", new { Number = IdUOperator, Password = ParolaOperator, Amount = suma, Text="" });
			}
			catch (SException serr)
			{				
				HandleException(serr);
				ret = err;
			}
			return ret;
		}


		/// <summary>
		/// Prints the daily report with zeroing. _RaportX sends the same command with Not_zeroing.
		/// </summary>
		public string _RaportZ()
		{
			string ret = "OK";
			try
			{
				err = "";
				Do("PrintDailyReport", new { OptionZeroing = OptionZeroing.Zeroing } );
			}
			catch (SException serr)
			{				
				HandleException(serr);
				ret = err;
			}
			return ret;
		}

        public string _CopieBon()
        {
            string ret = "OK";
            try
            {
                err = "";
                Do("PrintDuplicate");
            }
            catch (SException serr)
            {
                HandleException(serr);
                ret = err;
            }
            return ret;
        }

        public string _RaportX()
        {
            string ret = "OK";
            try
            {
                err = "";
                Do("PrintDailyReport", new { OptionZeroing = OptionZeroing.Not_zeroing } );
            }
            catch (SException serr)
            {                
                HandleException(serr);
                ret = err;
            }
            return ret;
        }

        //
		public string _Discount(decimal disc, string ctva)
        {
			// Sends a value discount on the subtotal for one VAT class. It is printed but not
			// shown on the display.
			string ret = "OK";
			// ------------------------------------
			if (disc > 0) disc = 0 - disc;
			// Any positive amount was negated above, so 5 and -5 both go out as -5. Zero returns
			// without a command and without the pause below.
			if (disc == 0) return "OK - zero";
			OptionVATClass CTVA = OptionVATClass.VAT_class_A;
			if (ctva == "2") CTVA = OptionVATClass.VAT_class_B;
			else if (ctva == "3") CTVA = OptionVATClass.VAT_class_C;
			else if (ctva == "4") CTVA = OptionVATClass.VAT_class_D;
			else if (ctva == "5") CTVA = OptionVATClass.VAT_class_E;
			else if (ctva == "6") CTVA = OptionVATClass.Alte_taxe;
			try
			{
                err = "";
                Do("SubtotalWithSpecifiedVAT_", new {OptionPrint = OptionPrint.Yes, OptionDisplay = OptionDisplay.No,
                    DiscAddV = disc, OptionVATClass = CTVA});
            }
            catch (SException serr)
            {
				// The receipt is cancelled before HandleException runs, so err ends up holding the
				// discount failure; HandleException overwrites whatever the cancel left there.
				_AnuleazaBonDeschis();
				HandleException(serr);
				ret = err;
			}
			// -----------------
			System.Threading.Thread.Sleep(500);
			return ret;
        }

		/// <summary>
		/// Registers card, tichet, cec and altap payments in that order, each only when it is above
		/// zero and with its mod string as the payment type. Then CashPayCloseReceipt closes the
		/// receipt. Errors from every step are concatenated, and an empty result becomes "OK".
		/// </summary>
		public string _InchideBon(decimal cash, string modcash, decimal card, string modcard, decimal tichet, string modtichet, decimal cec, string modcec, decimal altap, string modaltap)
		{
			string ret = "";
			// card
			if (card > 0)
			{
				try
				{
					err = "";
					Do("Payment", new { OptionPaymentType = modcard, Amount = card });
				}
				catch (SException serr)
				{					
					HandleException(serr);
					ret += err;
				}
			}
			// tichet
			if (tichet > 0)
			{
				try
				{
					err = "";
					Do("Payment", new { OptionPaymentType = modtichet, Amount = tichet });
				}
				catch (SException serr)
				{					
					HandleException(serr);
					ret += err;
				}
			}
			// cec
			if (cec > 0)
			{
				try
				{
					err = "";
					Do("Payment", new { OptionPaymentType = modcec, Amount = cec });
				}
				catch (SException serr)
				{					
					HandleException(serr);
					ret += err;
				}
			}
			// alta plata
			if (altap > 0)
			{
				try
				{
					err = "";
					Do("Payment", new { OptionPaymentType = modaltap, Amount = altap });
				}
				catch (SException serr)
				{
					HandleException(serr);
					ret += err;
				}
			}
			// cash si inchis
			try
			{
				err = "";
                // A failed close is retried once. If the retry works, the result is prefixed "OK "
                // and still carries the first failure's text. If the retry fails too, the retry
                // error comes before the first error.
                Do("CashPayCloseReceipt");
            }
            catch (SException serr)
            {
                try
                {
                    err = "";
                    Do("CashPayCloseReceipt");
                    ret = "OK " + ret;
                }
                catch (SException serr2)
                {
                    HandleException(serr2);
                    ret += err;
                }
                HandleException(serr);
				ret += err;
			}
			if (ret == "") ret = "OK";
			return ret;
		}

        /// <summary>
        /// Opens a plain fiscal receipt when both client and cif are empty. If either one is given,
        /// it opens OpenSpecialFiscDocument with the customer fields. A null client or cif throws
        /// at the length check.
        /// </summary>
        public string _DeschideBonFiscal(string client, string cif, string nrreg, string adresa, string judet)
        {
            string ret = "OK";
            if (client.Length == 0 && cif.Length == 0)
            {
                try
                {
                    err = "";
                    Do("OpenFiscReceipt", new { OperNum = IdUOperator, OperPass = ParolaOperator });
                }
                catch (SException serr)
                {
                    HandleException(serr);
                    ret = err;
                }
            }
            else
            {
            	try
				{
					err = "";
                    string inceputadresa = "";
                    string restadresa = "-";
                    // An address over 30 characters is split: a 45-character address sends its
                    // first 30 characters as Address and its last 15 as InvFree1. Otherwise
                    // InvFree1 is "-".
                    if(adresa.Length > 30)
                    {
                        inceputadresa = adresa.Substring(0, 30);
                        // The part of the address after 30 characters goes to InvFree1.
                        restadresa = adresa.Substring(30, adresa.Length - 30);
                    } else
                        inceputadresa = adresa;

					// The county and registration number get their "Jud: " and "Nr Reg: " prefixes
					// even when empty.
					Do("OpenSpecialFiscDocument", new { 
                        Number = IdUOperator, 
                        Password = ParolaOperator,
                        CustomerVATNo = cif,
                        InvRecipient = client,
                        InvFree1 = restadresa,
                        InvFree2 = "Jud: " + judet,
                        InvFree3 = "Nr Reg: " + nrreg,                        
                        InvFree4 = "-",
                        Address = inceputadresa
					});
				}
				catch (SException serr)
				{					
					HandleException(serr);
					ret = err;
				}
            }
            return ret;
        }

        //
        // COMMS
        //
        public string _DeschideConexiune(string ComSauIp, string BaudRateSauPort)
        {
            // Parses the port or baud text: "9600" becomes 9600, and text that cannot be parsed
            // leaves 0, which is still passed on.
            int baudport = 0;
            try
            {
                baudport = System.Convert.ToInt32(BaudRateSauPort);
            } catch { }
            return _DeschideConexiune(ComSauIp, baudport);
        }
        
		/// <summary>
		/// Treats ComSauIp as a TCP host when it has a '.' after its first character, and otherwise
		/// as a serial port name such as "COM3". A setup exception returns err; on success the
		/// result comes from VerificaStatus.
		/// </summary>
		public string _DeschideConexiune(string ComSauIp, int BaudRateSauPort)
		{
			err = "OK";
			try
			{
				// tcp ?
				if (ComSauIp.IndexOf('.') > 0)
				{
                    ServerSetDeviceTcpSettings(ComSauIp, BaudRateSauPort, ParolaOperator);
                }
				else // com
				{
					ServerSetDeviceSerialPortSettings(ComSauIp, BaudRateSauPort);
				}
			}
			catch (SException sex) {
				HandleException(sex);
				return err;
            } catch (Exception eex)
            {
                HandleException(eex);
                return err;
            }
			err = VerificaStatus();
			return err;
		}
		
		/// <summary>
		/// Closes the device connection and, for a TCP host, restarts the server. Each step has its
		/// own try, so a failed close still lets the restart run. Failures only land in err,
		/// because the method returns nothing.
		/// </summary>
		public void _InchideConexiune(string ComSauIp, int BaudRateSauPort)
		{
			try
			{
				ServerCloseDeviceConnection();
			}
			catch (Exception ex) {
				HandleException(ex);
			}
			try {
				if (ComSauIp.IndexOf('.') > 0)
				{
					ServerRestart();
				}                
			} catch (Exception ex) {
				HandleException(ex);
			}
		}

		/// <summary>
		/// Starts from "OK : Casa conectata !" and appends a warning for each of the two status
		/// flags it checks. On any exception the result is err, with the
		/// ClientCanNotParseResponseXML text prefixed "OK ... " so that case still begins with OK.
		/// </summary>
		private string VerificaStatus()
		{
			string ret = "OK : Casa conectata !";
			try
			{
                StatusRes s = CreateRes<StatusRes>(Do("ReadStatus"));
                if (s.Blocking_after_24_hours == true)
					ret += "\nCasa de marcat blocata !\nTrebuie sa scoatreti Raportul Z (zilnic) pentru a functiona casa de marcat !\n\n";
				if (s.Printer_not_ready_or_no_paper)
					ret += "\nCasa de marcat blocata !\nLipsa hartie !\n\n";
			}
			catch (Exception x)
			{
				HandleException(x);
                ret = err.Replace("SException: ErrCode: 106 - ClientCanNotParseResponseXML", "OK ... SException: ErrCode: 106 - ClientCanNotParseResponseXML");
			}
			return ret;
		}
	}
}
