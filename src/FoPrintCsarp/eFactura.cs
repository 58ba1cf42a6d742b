/*
 * Uploads UBL invoice XML to an e-invoice REST service and later asks for an upload's state; when
 * the service returns a download id, it fetches, unpacks and reads the answer archive. Both calls
 * pick the test or production base URL from a flag and share one client certificate, chosen once
 * through the Windows certificate dialog and cached in a field. Requests go through PostSubmitter,
 * up to three tries in total while the reply contains "Pagina logout". Each call parses the XML
 * header reply into a short status, logs request and answer to a file under the application folder
 * and returns that status. The upload index the query needs appears only in that log, not in the
 * upload's return value.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Text;
using System.IO;
using System.Web.UI;
using System.Xml;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace FoPrintCsarp
{
    // Activare eFactura in Romania
    public class eFactura
    {
        /// <summary>
        /// Client certificate shared by both requests. Once chosen it is reused for the object's
        /// lifetime, so the picker appears only on a call that finds it null.
        /// </summary>
        X509Certificate2 certificat = null;
        public eFactura()
        {
        }

        /// <summary>
        /// Appends one entry to eFactura\eFactura.log beside the executable: a header line with
        /// time, type, invoice id, user, index and status, then the two texts, then a blank line.
        /// IO failures are swallowed.
        /// </summary>
        private void SalveazaLog(string idfac, string tip, string Raspuns, string RequestXML, string RaspunsXML, string user, string indexincarcare)
        {
            string dataOra = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                string folderfacturi = Application.StartupPath + "\\" + "eFactura";
                Directory.CreateDirectory(folderfacturi);
                File.AppendAllText(folderfacturi + "\\" + "eFactura.log", dataOra + " " + tip + " factura: " + idfac + " user: " + user +
                    " index: " + indexincarcare + " raspuns: " + Raspuns + "\r\n" + RequestXML + "\r\n" + RaspunsXML + "\r\n\r\n");
            }
            catch { }
        }

        /// <summary>
        /// Queries stareMesaj for upload indexincarcare and returns the "stare" value, an error
        /// text or an exception text. When a download id comes back, the zip is fetched and its XML
        /// contents go to the log only.
        /// </summary>
        public string CitesteRaspunsuriIndexIncarcare(String indexincarcare, Boolean test, string user, string idfac)
        {
            string result = "";
            string url = test ? "https://webserviceapl.anaf.ro/test/FCTEL/rest/" : "https://webserviceapl.anaf.ro/prod/FCTEL/rest/";
            Boolean s_incarcat = false;
            // ServicePointManager settings are process-wide and affect every later request in the
            // application.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            var postData = new PostSubmitter();
            try
            {

                if (certificat == null)
                {
                    X509Store certStore = new X509Store(StoreLocation.CurrentUser);
                    certStore.Open(OpenFlags.OpenExistingOnly);
                    // Shows the single-selection certificate picker; an empty selection returns
                    // the message below without logging.
                    X509Certificate2Collection col = X509Certificate2UI.SelectFromCollection(certStore.Certificates, null, null, X509SelectionFlag.SingleSelection);
                    if (col.Count > 0)
                        certificat = col[0];
                    else
                    {
                        return "Nu se gaseste semnatura digitala!";
                    }
                }


                postData.cert = certificat;
                postData.Url = url + "stareMesaj";
                postData.PostItems.Add("id_incarcare", indexincarcare);
                postData.Type = PostSubmitter.PostTypeEnum.Get;
                result = postData.Post();
                // The first post plus two retries give at most three tries. A reply still
                // containing the marker after that is reduced to "Pagina logout", which then fails
                // XML parsing below.
                if (result.IndexOf("Pagina logout") > 0)
                {
                    result = postData.Post();
                    if (result.IndexOf("Pagina logout") > 0)
                        result = postData.Post(); // a treia oara conform buna practica
                    if (result.IndexOf("Pagina logout") > 0)
                        result = "Pagina logout";
                }
                // Set only when no exception occurred, so exception text is returned and logged
                // but not parsed.
                s_incarcat = true;
            }
            catch (Exception e)
            {
                result = e.ToString();
            }
            var result2 = result;
            String indexDescarcare = "";
            string extraresults = "";
            if (s_incarcat)
            {
                #region Parse
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(result)));
                    XmlElement rootRsp = xdoc.DocumentElement;
                    // The expected reply is a header element. Its stare attribute becomes the
                    // returned status, and an id_descarcare attribute triggers the download.
                    if (rootRsp.Name == "header")
                    {
                        for (int i = 0; i < rootRsp.Attributes.Count; i++)
                        {
                            if (rootRsp.Attributes[i].Name == "stare") // stare mesaj xml
                                result2 = rootRsp.Attributes[i].Value.ToString(); 
                            else
                                if (rootRsp.Attributes[i].Name == "id_descarcare") // stare mesaj xml
                                indexDescarcare = rootRsp.Attributes[i].Value.ToString(); 
                        }
                        // daca s-a citit statusul si nu avem id-descarcare
                        if (indexDescarcare == "")
                        {
                            // With no download id, the first child's first attribute is reported
                            // as the error. A header without children throws here, and the stare
                            // value is kept.
                            try
                            {
                                if (rootRsp.FirstChild.Attributes.Count>0)
                                {
                                    extraresults = rootRsp.FirstChild.Attributes[0].Name+" = "+ rootRsp.FirstChild.Attributes[0].Value;
                                    result2 = "Eroare: " + rootRsp.FirstChild.Attributes[0].Value;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        result2 = "Nu este raspunsul asteptat!";
                    }
                }
                catch (Exception e)
                {
                    result2 = "Nu se poate parsa raspunsul primit!";
                }
                #endregion

                #region descarcare
                if (indexDescarcare != "")
                {
                    extraresults = "Id Descarcare = " + indexDescarcare;
                    try
                    {
                        string folderfacturi = Application.StartupPath + "\\" + "eFactura";
                        if (!Directory.Exists(folderfacturi))
                        {
                            try
                            {
                                Directory.CreateDirectory(folderfacturi);
                            }
                            catch { }
                        }
                        // If id.zip already exists, the first free name from id_0.zip to id_99.zip
                        // is used, and setting i to 100 ends the loop. With all 100 names taken,
                        // the name stays id.zip and the old file is deleted next.
                        string numefisier = folderfacturi + "\\" + indexDescarcare + ".zip";
                        if (System.IO.File.Exists(numefisier))
                        {
                            for (int i = 0; i < 100; i++)
                            {
                                if (!System.IO.File.Exists(numefisier.Replace(".zip", "_" + i.ToString() + ".zip")))
                                {
                                    numefisier = numefisier.Replace(".zip", "_" + i.ToString() + ".zip");
                                    i = 100;
                                }
                            }
                        }
                        try
                        {
                            if (System.IO.File.Exists(numefisier))
                                System.IO.File.Delete(numefisier);
                        }
                        catch
                        {
                        }

                        // A fresh PostSubmitter is used so the stareMesaj parameter is not sent
                        // again; afterwards the code checks whether the file named in
                        // salvare_filestream exists.
                        postData = new PostSubmitter();                        
                        postData.cert = certificat;
                        postData.Url = url + "descarcare";
                        postData.PostItems.Add("id", indexDescarcare);
                        postData.Type = PostSubmitter.PostTypeEnum.Get;
                        postData.salvare_filestream = numefisier;
                        var result3 = postData.Post();
                        // Same three-try rule, here also matching the marker at the very start of
                        // the reply.
                        if (result3.IndexOf("Pagina logout") >= 0)
                        {
                            result3 = postData.Post();
                            if (result3.IndexOf("Pagina logout") >= 0)
                                result3 = postData.Post(); // a treia oara conform buna practica
                            if (result3.IndexOf("Pagina logout") >= 0)
                                result3 = "Pagina logout";
                        }


                        if (result3 != "Pagina logout")
                        {
                            if (indexDescarcare == "")
                                extraresults = "\n" + result3;
                            else
                                extraresults += "\nRaspuns citit;";
                        }

                        if (System.IO.File.Exists(numefisier))
                        {
                            // Unpacks into a folder named like the zip without its extension and
                            // keeps the zip.
                            UnZipFiles(numefisier, numefisier.Replace(".zip", ""), "", false);
                        } else
                        {
                            extraresults += "\nNu se gaseste fisierul zip!";
                        }
                        // citesc fisierul unzipat 
                        try
                        {
                            // Every top-level XML file whose path lacks "semnatura" is appended to
                            // extraresults, which goes only to the log.
                            string[] filesString = Directory.GetFiles(numefisier.Replace(".zip", ""), "*.xml", SearchOption.TopDirectoryOnly);
                            for (int k = 0; k < filesString.Length; k++)
                            {
                                if (filesString[k].IndexOf("semnatura") == -1)
                                {
                                    try
                                    {
                                        StreamReader reader = new StreamReader(filesString[k].ToString());
                                        extraresults = extraresults + "\n\n"+ reader.ReadToEnd();
                                        reader.Close();
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch
                        {
                        }

                    }
                    catch
                    {
                    }
                }
                #endregion
            }

            // The raw reply is logged in the request column and the download details in the answer
            // column.
            if (test)
                SalveazaLog(idfac, "Raspuns factura IndexIncarcare Test", result2, result, extraresults, user, indexincarcare);
            else
                SalveazaLog(idfac, "Raspuns factura IndexIncarcare", result2, result, extraresults, user, indexincarcare);
            return result2;
        }


        /// <summary>
        /// Posts the invoice XML to upload for the given cui. Returns "OK" when ExecutionStatus is
        /// 0, otherwise that status, a parse message or exception text; the upload index is written
        /// only to the log.
        /// </summary>
        public string TrimiteFacturaXML( Boolean test, string xml, string idfac, string user,string cui)
        {
            Boolean s_incarcat = false;
            String result = "";
            string url = test ? "https://webserviceapl.anaf.ro/test/FCTEL/rest/" : "https://webserviceapl.anaf.ro/prod/FCTEL/rest/";
            try
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                if (certificat == null)
                {
                    X509Store certStore = new X509Store(StoreLocation.CurrentUser);
                    certStore.Open(OpenFlags.OpenExistingOnly);
                    X509Certificate2Collection col = X509Certificate2UI.SelectFromCollection(certStore.Certificates, null, null, X509SelectionFlag.SingleSelection);
                    if (col.Count > 0)
                        certificat = col[0];
                    else
                    {
                        return "Nu se gaseste semnatura digitala!";
                    }
                }
                
                var postData = new PostSubmitter();
                postData.cert = certificat;
                postData.Url = url + "upload?standard=UBL&cif=" + cui;
                postData.PostItems.Add("eFactura", xml);

                postData.Type = PostSubmitter.PostTypeEnum.Post;
                result = postData.Post();
                // Same up-to-three tries; here the final marker text is "Pagina Logout", which the
                // check below keeps out of parsing.
                if (result.IndexOf("Pagina logout") > 0)
                    result = postData.Post();
                if (result.IndexOf("Pagina logout") > 0)
                    result = postData.Post(); // a treia oara conform buna practica
                if (result.IndexOf("Pagina logout") > 0)
                    result = "Pagina Logout";
                s_incarcat = true;
            }
            catch (Exception e)
            {
                result = e.ToString();
            }

            String result2 = result;
            // Stays "0" in the log when the reply has no index_incarcare attribute or cannot be
            // parsed.
            String indexIncarcare = "0";
            if (s_incarcat && result != "Pagina Logout")
            {
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(result)));
                    XmlElement rootRsp = xdoc.DocumentElement;
                    if (rootRsp.Name == "header")
                    {
                        for (int i = 0; i < rootRsp.Attributes.Count; i++)
                        {
                            if (rootRsp.Attributes[i].Name == "index_incarcare" ) // index mesaj
                                indexIncarcare = rootRsp.Attributes[i].Value.ToString(); 
                            else if (rootRsp.Attributes[i].Name == "ExecutionStatus") // stare mesaj xml
                            {
                                // ExecutionStatus "0" becomes "OK"; any other value, e.g. "1", is
                                // returned as is.
                                if (rootRsp.Attributes[i].Value.ToString() == "0") // stare mesaj xml
                                    result2 = "OK"; 
                                else
                                    result2 = rootRsp.Attributes[i].Value.ToString();
                            }
                        }

                    }
                    else
                    {
                        result2 = "Nu este raspunsul asteptat!";
                    }
                }
                catch (Exception e)
                {
                    result2 = "Nu se poate parsa raspunsul primit!";
                }
            }
            if (test)
                SalveazaLog(idfac, "Trimitere Factura Test", result2, xml, result, user, indexIncarcare);
            else
                SalveazaLog(idfac, "Trimitere Factura", result2, xml, result, user, indexIncarcare);
            return result2;
        }

        // Dezarhiveaza arhiva zip in folderul dat
        public static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
        {
            // Reads the archive entry by entry from one stream; a password is set only when one is
            // given.
            var zipInputStream = new ZipInputStream(File.OpenRead(zipPathAndFile));
            if (password != null && password != String.Empty)
                zipInputStream.Password = password;

            ZipEntry theEntry;
            while ((theEntry = zipInputStream.GetNextEntry()) != null)
            {
                string directoryName = outputFolder;
                string fileName = Path.GetFileName(theEntry.Name);

                // create directory 
                if (directoryName != "")
                {
                    Directory.CreateDirectory(directoryName);
                }
                if (fileName != String.Empty)
                {
                    // Directory entries, which have an empty file name, and any entry whose name
                    // contains ".ini" are skipped.
                    if (theEntry.Name.IndexOf(".ini") < 0)
                    {
                        string outpath2 = outputFolder + Path.DirectorySeparatorChar + theEntry.Name;
                        // A space right after a backslash is dropped, so an entry "sub\ a.xml" is
                        // written as "sub\a.xml".
                        outpath2 = outpath2.Replace("\\ ", "\\");

                        // Both paths are resolved to full form, and entries that resolve outside
                        // outputFolder, such as "..\x.xml", are skipped.
                        string baseFull = Path.GetFullPath(outputFolder + Path.DirectorySeparatorChar);
                        outpath2 = Path.GetFullPath(outpath2);
                        if (!outpath2.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                            continue;

                        string dn = Path.GetDirectoryName(outpath2);
                        if (!Directory.Exists(dn))
                            Directory.CreateDirectory(dn);
                        // create file
                        FileStream streamWriter = File.Create(outpath2);

                        // Copies the current entry in 2048-byte chunks until Read returns 0 at the
                        // entry's end.
                        int size = 2048;
                        byte[] data = new byte[2048];
                        while (true)
                        {
                            size = zipInputStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }

                        streamWriter.Close();
                    }
                }
            }
            zipInputStream.Close();

            // The zip is deleted only on request, after the input stream is closed.
            if (deleteZipFile)
                File.Delete(zipPathAndFile);
        }

        /// <summary>
        /// Escapes &amp; first so the entities added later are not escaped again: "a&amp;b&lt;c"
        /// becomes "a&amp;#38;b&amp;lt;c". Line breaks are removed, and a null text throws inside
        /// the try and comes back as null.
        /// </summary>
        private string SpecialCaractereXML(string text)
        {
            try
            {
                return  text.Replace("&", "&#38;").
                    Replace("<", "&lt;").
                    Replace(">", "&gt;").Replace("'", "&#39;").
                    Replace("\n", "").Replace("\r", "");
            }
            catch
            {
                return text;
            }
        }

    }
}
