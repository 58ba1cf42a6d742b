/*
 * Tests the e-Factura transport code against a local HTTP listener, which records each request as
 * method, path and body. PostSubmitter sends GET or POST requests, or saves the response to a zip
 * file. eFactura.UnZipFiles then extracts that file. Each zip entry holds its own name, so an
 * extracted file can be traced back to its entry.
 */
using System.IO;
using System.Net;
using System.Text;
using FoPrintCsarp;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static FoPrint.Tests.Ajutor;

namespace FoPrint.Tests
{
    public class EFacturaTests
    {
        /// <summary>
        /// Builds the archive in memory. Each entry holds "&lt;r&gt;name&lt;/r&gt;" in UTF-8, so
        /// "9.xml" becomes "&lt;r&gt;9.xml&lt;/r&gt;".
        /// </summary>
        static byte[] Zip(params string[] intrari)
        {
            MemoryStream ms = new MemoryStream();
            // Disposing the ZipOutputStream writes the zip directory before ToArray is called.
            // ToArray still works on a closed MemoryStream.
            using (ZipOutputStream z = new ZipOutputStream(ms))
                foreach (string nume in intrari)
                {
                    z.PutNextEntry(new ZipEntry(nume));
                    byte[] b = Encoding.UTF8.GetBytes("<r>" + nume + "</r>");
                    z.Write(b, 0, b.Length);
                }
            return ms.ToArray();
        }

        [Fact]
        public void PostSubmitter_GetCuInterogareSiPostCuXMLCaCorp()
        {
            using (Ascultator a = new Ascultator((cale, corp) => Encoding.UTF8.GetBytes("<header ExecutionStatus=\"0\" index_incarcare=\"5\"/>")))
            {
                PostSubmitter get = new PostSubmitter { Url = "http://" + a.Adresa + "/stareMesaj", Type = PostSubmitter.PostTypeEnum.Get };
                // For a GET the items are expected in the query string, with the space in "5 6"
                // sent as "+" and an empty body.
                get.PostItems.Add("id_incarcare", "5 6");
                Assert.Equal("<header ExecutionStatus=\"0\" index_incarcare=\"5\"/>", get.Post());

                PostSubmitter post = new PostSubmitter { Url = "http://" + a.Adresa + "/upload?standard=UBL&cif=RO1", Type = PostSubmitter.PostTypeEnum.Post };
                // For a POST the value is expected as the raw body, not form-encoded, so "Ă" and
                // "&amp;" arrive unchanged.
                post.PostItems.Add("eFactura", "<Invoice>Ă&amp;</Invoice>");
                post.Post();

                Assert.Equal(new[] { "GET /stareMesaj?id_incarcare=5+6 ", "POST /upload?standard=UBL&cif=RO1 <Invoice>Ă&amp;</Invoice>" }, a.Cereri);
            }
            // A 500 status must come out of Post as a WebException, not as a returned string.
            using (Ascultator a = new Ascultator((cale, corp) => new byte[0], 500))
                Assert.Throws<WebException>(() => new PostSubmitter { Url = "http://" + a.Adresa + "/descarcare" }.Post());
        }

        [Fact]
        public void Descarcare_ZipSalvatSiDezarhivat()
        {
            string dir = DirTemp();
            using (Ascultator a = new Ascultator((cale, corp) => Zip("9.xml", "semnatura_9.xml")))
            {
                PostSubmitter d = new PostSubmitter { Url = "http://" + a.Adresa + "/descarcare", salvare_filestream = Path.Combine(dir, "9.zip") };
                d.PostItems.Add("id", "9");
                d.Post();
            }
            eFactura.UnZipFiles(Path.Combine(dir, "9.zip"), Path.Combine(dir, "9"), "", false);

            Assert.Equal("<r>9.xml</r>", File.ReadAllText(Path.Combine(dir, "9", "9.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "9", "semnatura_9.xml")));
        }

        [Fact]
        public void UnZipFiles_NuScrieInAfaraFolderuluiSiNiciIni()
        {
            string dir = DirTemp();
            File.WriteAllBytes("r.zip", Zip("../afara.xml", "setari.ini", "bun.xml"));

            // Only bun.xml may be extracted, because "../afara.xml" points outside the target
            // folder and "setari.ini" is an ini file. With the last argument true, the archive
            // itself must be gone afterwards.
            eFactura.UnZipFiles(Path.Combine(dir, "r.zip"), Path.Combine(dir, "r"), "", true);

            Assert.Equal(new[] { Path.Combine(dir, "r", "bun.xml") }, Directory.GetFiles(Path.Combine(dir, "r"), "*", SearchOption.AllDirectories));
            Assert.False(File.Exists(Path.Combine(dir, "afara.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "r.zip")));
        }
    }
}
