/*
 * Command-line entry point that picks one of two jobs from the ';'-separated parameters. In the
 * "efacturasend" job it downloads an XML e-invoice and passes it to eFactura.TrimiteFacturaXML.
 * Otherwise it downloads a receipt file from an accepted host and sends it to a fiscal printer.
 * That happens in one of three ways: the DatecsDUDE library over LAN or COM, CasaDeMarcat in
 * "json" mode, or launching the external driver executables listed in the parameters. The contents
 * of conf.txt, read first, decide whether success messages appear. Errors are mostly shown in
 * message boxes rather than rethrown.
 */
using FoPrintCs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using DatecsDUDELibrary;
using System.Runtime.InteropServices;

namespace FoPrintCsarp
{
    class Program
    {
        static void Main(string[] args)
        {
            // Holds the raw text of conf.txt. Later code compares it by exact string equality with
            // "False" to decide whether success popups are shown; any other content silences them.
            string printSucces = "";
            
            if (System.IO.File.Exists("C:\\quadatix-online\\conf.txt"))
            {
                printSucces = System.IO.File.ReadAllText("C:\\quadatix-online\\conf.txt");
            }
            else
            {
                System.IO.Directory.CreateDirectory("C:\\quadatix-online");
                // The first run creates the config with "False", so success popups are shown by
                // default.
                System.IO.File.WriteAllText("C:\\\\quadatix-online\\\\conf.txt", "False");
                printSucces = "False";
            }
            

                // With no arguments the program exits without doing anything.
                if (args.Length > 0)
            {
                // print efactura
                if (args[0].IndexOf("efacturasend") > 0)
                {
                    string parametri = "";
                    // Rejoins every argument with a leading space, so a parameter string that the
                    // shell split on spaces is reassembled before splitting on ';'. The first part
                    // therefore starts with a space.
                    for(int i=0;i<args.Length;i++)
                        parametri= parametri+" "+args[i].ToString();

                    List<string> aParams = new List<string>();
                    aParams.AddRange(parametri.Split(';'));
                    // Positions used below: [1] XML file name, [2] base URL, [3] token, [4] cui,
                    // [6] invoice id. The check requires at least seven parts because index 6 is
                    // read.
                    if (aParams.Count >= 7)
                    {
                        // This modal box shows the part count and the first seven parts. The
                        // download waits until the user dismisses it.
                        System.Windows.Forms.MessageBox.Show(aParams.Count.ToString() + "\n" + aParams[0].ToString() + "\n" + aParams[1].ToString() + "\n" + aParams[2].ToString() + "\n" + aParams[3].ToString() + "\n" + aParams[4].ToString() + "\n" + aParams[5].ToString() + "\n" + aParams[6].ToString());

                        string fnamePathxml = aParams[1];
                        string solicitaFactura = aParams[2];
                        string token = aParams[3];
                        string cui = aParams[4];
                        string idfactura = aParams[6];

                        string dirFactura = "C:\\\\quadatix-online\\eFactura";
                        // The download target is C:\quadatix-online\eFactura\XML combined with the
                        // requested file name.
                        string fromFilefn = System.IO.Path.Combine(dirFactura+"\\XML", fnamePathxml);
                        try
                        {
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // This assignment replaces the one just above it, so the combined flag
                            // set is what is in effect for the WebClient requests.
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                            System.Net.WebClient woc = new WebClient();
                            try
                            {
                                if (!System.IO.Directory.Exists(System.IO.Path.Combine(dirFactura+"\\XML")))
                                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dirFactura + "\\XML"));
                            }
                            catch { }
                            try
                            {
                                // The old copy is deleted first. If the download then fails, no
                                // earlier file remains to pass the existence check below and be
                                // submitted again. Delete errors are ignored.
                                System.IO.File.Delete(fromFilefn);
                            }
                            catch { }
                            woc.DownloadFile(solicitaFactura + "/" + fnamePathxml, fromFilefn);
                            woc.Dispose();
                        }
                        catch (Exception e)
                        {
                            e.GetBaseException();
                            // A failed download is only reported. Execution continues to the
                            // existence check, which skips submission if no file was written.
                            System.Windows.Forms.MessageBox.Show(solicitaFactura + "/" + fnamePathxml + "\n" + e.ToString());
                        }

                        
                        // Submission happens only when the file exists. The whole XML text is read
                        // and passed with the invoice id and cui, and the returned string is shown
                        // to the user.
                        if (System.IO.File.Exists(fromFilefn))
                        {

                            System.IO.StreamReader sr = new System.IO.StreamReader(fromFilefn);
                            string xmlfile = sr.ReadToEnd();
                            sr.Close();
                            eFactura ef = new eFactura();
                            string rs = ef.TrimiteFacturaXML(true, xmlfile, idfactura, "", cui);
                            System.Windows.Forms.MessageBox.Show(rs);
                        }
                        

                    }
                }
                else
                {
                    // print fo
                    List<string> aParams = new List<string>();
                    // Unlike the e-invoice branch, only args[0] is split here. All ';' parameters
                    // must arrive in one argument, and any further arguments are ignored.
                    aParams.AddRange(args[0].Split(';'));

                

                    
                    // Layout: [1] receipt file name, [2] driver folder (with %20 and %5C decoded),
                    // [3] base URL, [4] driver spec (%7C decoded to '|'), [5] port spec, [6] baud,
                    // [7] print path. Positions [8] and [9] are read later by the DatecsDUDE path.
                    if (aParams.Count >= 6)
                    {
                        string fn = aParams[1];
                        string bonPath = aParams[2].Replace("%20"," ").Replace("%5C","\\");
                        string solicitaBon = aParams[3];
                        string driverNoPrint = aParams[4].Replace("%7C", "|");// ["DudeService.Setup.2011.exe", "DudeService.exe"]
                        // The string "false" marks an absent optional parameter throughout this
                        // branch.
                        string portCom = "false";
                        string portBaud = "false";
                        string CalePrint = "false";

                        // This condition is already guaranteed by the enclosing check, so portCom
                        // is always taken from position 5.
                        if (aParams.Count >= 6)
                            portCom = aParams[5].Replace("%7C", "|");

                        if (aParams.Count >= 7)
                            portBaud = aParams[6]; 

                        if (aParams.Count >= 8)
                            CalePrint = aParams[7];

                        string paramsCMD = "";

                        string fromFile = System.IO.Path.Combine(bonPath, fn);

                        // paramsCMD is used only when launching an external driver. It includes
                        // only the leading optional values that are not "false". For example, fn
                        // "b.txt", port "COM3", baud "9600" and print "false" give "b.txt COM3
                        // 9600".
                        if (portCom != "false" && portBaud != "false" && CalePrint != "false")
                        {
                            paramsCMD = fn + " " + portCom + " " + portBaud + " " + CalePrint;
                        }
                        else if (portCom != "false" && portBaud != "false")
                        {
                            paramsCMD = fn + " " + portCom + " " + portBaud;
                        }
                        else if (portCom != "false")
                        {
                            paramsCMD = fn + " " + portCom;
                        }
                        else
                        {
                            paramsCMD = fn;
                        }

                        // The driver folder must exist. A path containing "Program Files" is
                        // rejected; the match is case-sensitive, so other casings pass.
                        if (System.IO.Directory.Exists(bonPath) == false)
                        {
                            System.Windows.Forms.MessageBox.Show("Folderul Driver-ului nu exista." + System.Environment.NewLine + " Verificati configurarea Casei de Marcat" + System.Environment.NewLine + bonPath,
                                "Quadatix-Online Printare Bon", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        else if (bonPath.IndexOf("Program Files") >= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Driverul Casei de marcat nu functioneaza din \"Program Files\"" + System.Environment.NewLine + "Mutati driverul in C:\\",
                                "Quadatix-Online Printare Bon", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        else
                        {
                            string fromFilefn = solicitaBon + "/" + fn;
                            string tohistory = "C:\\\\quadatix-online\\Bonuri";



                            try
                            {
                                // The download happens only when the second-to-last dot label of
                                // the authority is an accepted name. For example,
                                // "app.quadatix-online.ro" splits into [app, quadatix-online, ro]
                                // and index 1 matches. A single-label host gives index -1, which
                                // throws and is reported by the catch below. Any other host skips
                                // the download silently.
                                Uri uri = new Uri(fromFilefn);
                                List<string> hostParts = new List<string>();
                                hostParts.AddRange(uri.Authority.Split('.'));

                                if (hostParts[(hostParts.Count - 2)] == "quadatix-online" || hostParts[(hostParts.Count - 2)] == "partner-demo")
                                {
                                    ServicePointManager.Expect100Continue = true;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                                    System.Net.WebClient woc = new WebClient();

                                    // In "json" mode the file goes into a year_month subfolder of
                                    // the history folder. The month is not zero-padded, so month
                                    // three gives the suffix "_3". Only in this mode is tohistory
                                    // extended; otherwise it stays the base folder.
                                    if (driverNoPrint.ToLower() == "json")
                                    {
                                        if (System.IO.Directory.Exists(tohistory) == false)
                                        {
                                            try
                                            {
                                                System.IO.Directory.CreateDirectory(tohistory);
                                            }
                                            catch { }
                                        }

                                        tohistory = tohistory + "\\\\" + System.DateTime.Now.Year.ToString() + "_" + System.DateTime.Now.Month.ToString();
                                        if (System.IO.Directory.Exists(tohistory) == false)
                                        {
                                            try
                                            {
                                                System.IO.Directory.CreateDirectory(tohistory);
                                            }
                                            catch { }
                                        }

                                        try
                                        {
                                            System.IO.File.Delete(System.IO.Path.Combine(tohistory, fn));
                                        }
                                        catch { }
                                        
                                        

                                        woc.DownloadFile(fromFilefn, System.IO.Path.Combine(tohistory, fn));
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // As in the e-invoice branch, the old file is deleted
                                            // first so that a failed download leaves no previous
                                            // receipt in the driver folder.
                                            System.IO.File.Delete(System.IO.Path.Combine(bonPath, fn));
                                        }
                                        catch { }
                                        
                                        
                                        woc.DownloadFile(fromFilefn, System.IO.Path.Combine(bonPath, fn));
                                    }

                                    woc.Dispose();

                                }

                            }
                            catch (Exception e)
                            {
                                e.GetBaseException();
                                System.Windows.Forms.MessageBox.Show(fromFilefn + "\n" + e.ToString());
                            }


                            // check if it exists 
                            if ((driverNoPrint != "false") &&
                                (System.IO.File.Exists(System.IO.Path.Combine(bonPath, fn))
                                    || System.IO.File.Exists(System.IO.Path.Combine(tohistory, fn))))
                            {
                                if (driverNoPrint == "DatecsDUDE")
                                {
                                    try
                                    {
                                        // Running processes named "dude" or "WerFault" are killed
                                        // before the library connects. Failures such as denied
                                        // access are ignored.
                                        Process[] pList = Process.GetProcesses();
                                        foreach (Process p in pList)
                                        {
                                            if (p.ProcessName == "dude"
                                                || p.ProcessName == "WerFault")
                                            {
                                                p.Kill();
                                            }
                                        }
                                    }
                                    catch { }

                                    // comPort -1 and ipLan "null" act as "not set" markers.
                                    // baudRate 115200 and lanRate 3999 are defaults that the
                                    // parameters may replace.
                                    bool succesOpen = false;
                                    string ipLan = "null";
                                    int comPort = -1;
                                    int baudRate = 115200;
                                    int lanRate = 3999;

                                    // Without a port spec, position [8] decides the transport. A
                                    // value containing "COM" or with no '.' is a COM port: "3"
                                    // parses directly, and "COM5" parses after dropping three
                                    // characters to give 5. Anything with a dot and no "COM" is
                                    // taken as a LAN address.
                                    if (portCom == "false")
                                    {
                                        if (aParams.Count >= 9)
                                        {
                                            if (aParams[8].IndexOf("COM") >= 0
                                                || (aParams[8].IndexOf(".") < 0))
                                            {
                                                // int.TryParse sets its output to 0 on failure. An
                                                // unparsable value here leaves comPort at 0, not -1,
                                                // which still passes the comPort >= 0 test below.
                                                if (int.TryParse(aParams[8], out comPort) == false && aParams[8].Length >= 3)
                                                    int.TryParse(aParams[8].Substring(3, aParams[8].Length - 3), out comPort);
                                            }
                                            else
                                                ipLan = aParams[8];
                                        }

                                        if (aParams.Count >= 10)
                                        {
                                            // The same number from position [9] becomes both the
                                            // baud rate and the LAN port. A failed parse sets both
                                            // to 0, which disables both explicit connection
                                            // branches and falls through to GetCOMConfig.
                                            int.TryParse(aParams[9], out baudRate);
                                            int.TryParse(aParams[9], out lanRate);
                                        }
                                            
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The expected format is "COMn|baud|ip|lanport", for
                                            // example "COM4|9600|null|0" gives COM 4 at 9600 with
                                            // no LAN. A missing part throws inside the try, and
                                            // values assigned before the failing index are kept.
                                            string tr = portCom.Split('|')[0];
                                            comPort = -1;
                                            if (tr.IndexOf("COM") >= 0)
                                                int.TryParse(tr.Substring(3, tr.Length - 3), out comPort);
                                            int.TryParse( portCom.Split('|')[1], out baudRate);
                                            ipLan = portCom.Split('|')[2];
                                            int.TryParse(portCom.Split('|')[3], out lanRate);
                                        }
                                        catch
                                        {
                                        }

                                    }
                                        


                                    try
                                    {
                                        
                                        // Priority is LAN first, then an explicit COM port, then
                                        // the port and baud the library reports itself. LAN wins
                                        // whenever an address is set and the port is positive.
                                        if (ipLan != "null" && lanRate > 0)
                                        {
                                            DUDEService.SetLANAddress(ipLan);
                                            DUDEService.SetLANPort(lanRate);
                                            succesOpen = DUDEService.OpenLANConnection();
                                        }
                                        else
                                        if (comPort >= 0 && baudRate > 0)
                                        {
                                            DUDEService.SetCOMPort(comPort);
                                            DUDEService.SetBaudRate(baudRate);
                                            succesOpen = DUDEService.OpenCOMConnection();
                                        }
                                        else
                                        {
                                            // The reply is read as "port:baud", for example
                                            // "3:115200". A reply without ':' throws, and the
                                            // outer catch reports it as a missing driver.
                                            string comConfig = DUDEService.GetCOMConfig();
                                            int.TryParse(comConfig.Split(':')[0], out comPort);
                                            int.TryParse(comConfig.Split(':')[1], out baudRate);
                                            if (comPort >= 0 && baudRate > 0)
                                            {
                                                DUDEService.SetCOMPort(comPort);
                                                DUDEService.SetBaudRate(baudRate);
                                                succesOpen = DUDEService.OpenCOMConnection();
                                            }
                                        }
                                        

                                        if (succesOpen)
                                        {
                                            bool isRaportANAF = false;
                                            string bonFile = "";
                                            // The default export folder carries a timestamp, so
                                            // each report run gets its own folder. dt1 and dt2 are
                                            // placeholders that stay unused unless the receipt is
                                            // a report request.
                                            string exportRaportPath = @"c:/quadatix-online/RaportAnaf/" + System.DateTime.Now.ToString(@"yyyy-MM-dd_HHmmss");
                                            DateTime dt1 = new DateTime(1900, 1, 1, 0,0,0);
                                            DateTime dt2 = new DateTime(1900, 1, 1, 23, 59, 59);

                                            try
                                            {
                                                System.IO.StreamReader sr = new System.IO.StreamReader(System.IO.Path.Combine(bonPath, fn));
                                                bonFile = sr.ReadToEnd();
                                                sr.Close();
                                                // Fields are split on either a bracketed tab
                                                // character or the bracketed literal text
                                                // backslash-t, because the first separator holds a
                                                // real tab and the second an escaped backslash
                                                // followed by t.
                                                string[] linie = bonFile.Split(new string[] { "[\t]", "[\\t]" }, StringSplitOptions.None);
                                             
                                                if (linie.Length > 2)
                                                {

                                                    // A first field of "194,1" requests a report instead
                                                    // of a receipt. Fields [1] and [2] are read by
                                                    // position: day at 0–1, month at 3–4, year at 6–9,
                                                    // as in dd.MM.yyyy. The start is set to 00:00:00 and
                                                    // the end to 23:59:59, so both whole days are
                                                    // covered.
                                                    if (linie[0] == "194,1")
                                                    {

                                                        try
                                                        {
                                                            dt1 = new DateTime(Convert.ToInt32(linie[1].Substring(6, 4)), Convert.ToInt32(linie[1].Substring(3, 2)), Convert.ToInt32(linie[1].Substring(0, 2)), 0, 0, 0);
                                                            dt2 = new DateTime(Convert.ToInt32(linie[2].Substring(6, 4)), Convert.ToInt32(linie[2].Substring(3, 2)), Convert.ToInt32(linie[2].Substring(0, 2)), 23, 59, 59);
                                                            try
                                                            {
                                                                // Field [3] is optional. It replaces the export
                                                                // folder only if it names an existing directory, and
                                                                // a missing field throws into the empty catch.
                                                                if (linie[3].Length > 0)
                                                                    if (System.IO.Directory.Exists(linie[3]))
                                                                        exportRaportPath = linie[3];
                                                            }
                                                            catch  { }
                                                            try
                                                            {
                                                                if (!System.IO.Directory.Exists(exportRaportPath))
                                                                    System.IO.Directory.CreateDirectory(exportRaportPath);
                                                            }
                                                            catch { }
                                                                MessageBox.Show("Se va genera raportul ANAF\npentru perioada  " + dt1.ToString("dd-MM-yyyy HH:mm:ss") + "   si   " + dt2.ToString("dd-MM-yyyy HH:mm:ss") + "\nin directorul " + exportRaportPath, "Raport ANAF");
                                                                // This flag is set only after both dates parse. A
                                                                // malformed date, or a failed file read, leaves it
                                                                // false, so the same file is sent to PrintBonFile as
                                                                // an ordinary receipt.
                                                                isRaportANAF = true;
                                                        }
                                                        catch { }
                                                        
                                                    }
                                                }
                                                
                                            }
                                            catch
                                            {

                                            }

                                            

                                            // Print instant Raport
                                            if(isRaportANAF)
                                            {
                                                try
                                                {
                                                    DUDEService.DownloadANAFFilesByDate(dt1.ToString("dd-MM-yyyy HH:mm:ss"), dt2.ToString("dd-MM-yyyy HH:mm:ss"), false, exportRaportPath, true);
                                                }
                                                catch { }
                                                // The library is polled every 500 ms while it
                                                // reports a running command. Setting i to 400 ends
                                                // the loop early, and the wait is capped at 400 ×
                                                // 0.5 s = 200 s before the server is stopped.
                                                for (int i = 0; i < 400; i++)
                                                {
                                                    System.Threading.Thread.Sleep(500);
                                                    if (!DUDEService.IsInCommand())
                                                        i = 400;
                                                }
                                                DUDEService.StopCOMServer();
                                                if (printSucces == "False")
                                                {
                                                    AutoClosingMessageBox.Show("Raportul a fost creeat!",
                                                                              "Quadatix-Online Printare Bon", 5000);
                                                }


                                            }
                                            else
                                            {
                                                // A false return from PrintBonFile is treated as
                                                // invalid receipt syntax. Both outcomes wait up to
                                                // 40 × 0.5 s = 20 s for the command to finish and
                                                // then stop the COM server.
                                                if (DUDEService.PrintBonFile(System.IO.Path.Combine(bonPath, fn)))
                                                {
                                                    for (int i = 0; i < 40; i++)
                                                    {
                                                        System.Threading.Thread.Sleep(500);
                                                        if (!DUDEService.IsInCommand())
                                                            i = 40;
                                                    }
                                                    DUDEService.StopCOMServer();
                                                    if (printSucces == "False")
                                                    {
                                                        AutoClosingMessageBox.Show("Bonul a fost trimis!",
                                                                                  "Quadatix-Online Printare Bon", 5000);
                                                    }
                                                }
                                                else
                                                {
                                                    for (int i = 0; i < 40; i++)
                                                    {
                                                        System.Threading.Thread.Sleep(500);
                                                        if (!DUDEService.IsInCommand())
                                                            i = 40;
                                                    }
                                                    DUDEService.StopCOMServer();
                                                    MessageBox.Show("Bonul nu are o sintaxa valida.", "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                            }

                                        }
                                        else
                                            MessageBox.Show("Casa de marcat nu este conectata. Verificati conexiunea si porturile COM.", "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    catch (Exception e)
                                    {
                                        e.GetBaseException();
                                        // The server is stopped on any exception, so the
                                        // connection is released before the error appears. The
                                        // message includes the exception text and stack trace.
                                        try { DUDEService.StopCOMServer(); } catch { }
                                        MessageBox.Show("Driverul casei de marcat(DUDE) nu este instalat." + e.Message + e.StackTrace, "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }

                                }
                                
                                else if(driverNoPrint.ToLower()=="json")
                                {

                                    try
                                    {
                                        // In "json" mode the file in the history folder is
                                        // printed. The response, prefixed by a blank line, is then
                                        // passed to ScrieRaspunsFisier for the same path.
                                        CasaDeMarcat casaMarcat = new CasaDeMarcat("");
                                        string raspuns = casaMarcat.TiparesteBonJSON(System.IO.Path.Combine(tohistory, fn));

                                        casaMarcat.ScrieRaspunsFisier(System.IO.Path.Combine(tohistory, fn), "\r\n\r\n" + raspuns);

                                        

                                        if (printSucces == "False")
                                        {
                                            // Success requires the response to start with "OK" and
                                            // not contain "PRINTARE INCOMPLETA". Both the success
                                            // popup and the failure popup appear only when
                                            // conf.txt holds "False"; exceptions are always shown.
                                            if (raspuns.IndexOf("OK") == 0 && raspuns.IndexOf("PRINTARE INCOMPLETA") < 0)
                                            {
                                                AutoClosingMessageBox.Show("Bonul a fost trimis!",
                                                                          "Quadatix-Online Printare Bon", 5000);
                                            }
                                            else
                                            {
                                                MessageBox.Show("Nu se poate printa bonul fiscal !!!.", "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show(e.ToString(), "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }

                                }
                                else
                                {
                                    List<string> driverList = new List<string>();
                                    // The driver spec lists one or two executable names separated
                                    // by '|'. The first is started in the driver folder with
                                    // paramsCMD, and Process.Start does not wait for it to finish.
                                    driverList.AddRange(driverNoPrint.Split('|'));

                                    try
                                    {
                                        System.IO.Directory.SetCurrentDirectory(bonPath);
                                        System.Diagnostics.Process.Start(System.IO.Path.Combine(bonPath, driverList[0]), paramsCMD);
                                    }
                                    catch (Exception e)
                                    {
                                        e.GetBaseException();
                                        MessageBox.Show("Nu se poate rula driverul case de marcat." + System.Environment.NewLine + System.IO.Path.Combine(bonPath, driverList[0]), "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    // A second executable, if listed and present, is started
                                    // without arguments. Right after starting it, an error-styled
                                    // box naming it is shown.
                                    if (driverList.Count > 1 && System.IO.File.Exists(System.IO.Path.Combine(bonPath, driverList[1])))
                                    {
                                        System.IO.Directory.SetCurrentDirectory(bonPath);
                                        System.Diagnostics.Process.Start(System.IO.Path.Combine(bonPath, driverList[1]));
                                        MessageBox.Show("Nu se poate rula driverul case de marcat." + System.Environment.NewLine + System.IO.Path.Combine(bonPath, driverList[1]), "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }

                                    // This popup depends only on conf.txt, not on whether either
                                    // launch succeeded.
                                    if (printSucces == "False")
                                    {
                                        AutoClosingMessageBox.Show("Bonul a fost trimis!",
                                                                  "Quadatix-Online Printare Bon", 5000);
                                    }
                                }
                            }
                            
                        }
                    }
                    else if (aParams.Count > 1 && aParams[1] == "test")
                    {
                        MessageBox.Show("Aplicatia functioneaza corect!", "Quadatix-Online Printare Bon", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                
            }
        }
    }
}
