using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SimulatorServicii;
using Xunit;

// FCommand, FDevice, FPcore and the current folder are process-wide: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FoPrint.Tests
{
    static class Ajutor
    {
        // serviciul POS pe localhost:8080 si casa Athlos pe 127.0.0.1:8081, pornite o data
        public static readonly Simulator Sim = Porneste();

        /// <summary>
        /// The field initializer runs this once, so every test shares the same listeners and the
        /// same growing Cereri list; tests slice that list from its count before the call.
        /// </summary>
        static Simulator Porneste()
        {
            Simulator s = new Simulator();
            s.Porneste(8081, 8080);
            return s;
        }

        /// <summary>Folder nou, facut folderul curent (jurnalele stand-in-urilor se scriu aici).</summary>
        public static string DirTemp()
        {
            string d = Path.Combine(Path.GetTempPath(), "foprint-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            Environment.CurrentDirectory = d;
            return d;
        }

        /// <summary>
        /// Every value is a string, as in the program's job files; the discount defaults to "0" and
        /// the VAT rate to "19%".
        /// </summary>
        public static JObject Linie(string nume, string cant, string pret, string valTot, string discount = "0", string cota = "19%")
        {
            return new JObject { ["nume"] = nume, ["um"] = "buc", ["cantitate"] = cant, ["pret_ctva"] = pret, ["val_tot"] = valTot,
                ["discount"] = discount, ["cota_tva"] = cota, ["departament"] = "1", ["id_produs"] = "0" };
        }

        /// <summary>
        /// Each receipt carries the same customer, with fiscal code RO123456, which several tests
        /// look for in what reaches the register.
        /// </summary>
        public static JObject Bon(string casa, string com, string cale, string cash, string card, params JObject[] linii)
        {
            return new JObject
            {
                ["tip"] = "bon",
                ["DateConfigurare"] = Configurare(casa, com, cale, ""),
                ["DateClient"] = new JObject { ["nume"] = "Client SRL", ["cod_fiscal"] = "RO123456", ["nr_reg"] = "J40/1/2020", ["adresa"] = "Str. Lunga 1", ["judet"] = "B" },
                ["total"] = new JObject { ["total_cash"] = cash, ["total_card"] = card, ["total_tichet"] = "0", ["total_voucher"] = "0", ["total_alta_plata"] = "0" },
                ["LiniiBon"] = new JArray(linii)
            };
        }

        public static JObject Configurare(string casa, string com, string cale, string parametrii)
        {
            return new JObject { ["casa"] = casa, ["bound_rate"] = "9600", ["com"] = com, ["cale"] = cale, ["parametrii"] = parametrii,
                ["mod_cash"] = "0", ["mod_card"] = "1", ["mod_tichet"] = "2", ["mod_voucher"] = "3", ["mod_alta_plata"] = "4",
                ["cota_a"] = "19%", ["cota_b"] = "9%", ["cota_c"] = "5%", ["cota_d"] = "0%", ["cota_e"] = "E", ["cota_f"] = "F" };
        }

        public static string Scrie(string dir, JObject bon)
        {
            string f = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(f, bon.ToString());
            return f;
        }

        /// <summary>
        /// A missing journal gives an empty array, so a test fails on its contents rather than on a
        /// missing file.
        /// </summary>
        public static string[] Jurnal(string fisier)
        {
            return File.Exists(fisier) ? File.ReadAllLines(fisier) : new string[0];
        }

        /// <summary>Casa de marcat: cand apare fisierul de comanda, scrie raspunsul ei.</summary>
        public static Task Raspunde(string dir, string model, string caleRaspuns, Func<string, string> raspuns)
        {
            // Polls the folder every 100 ms for up to 100 tries (about 10 s) and answers only the
            // first matching file. If nothing appears, the task ends without writing.
            return Task.Run(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    string f = Directory.GetFiles(dir, model).FirstOrDefault();
                    if (f != null)
                    {
                        Thread.Sleep(300);
                        // The 300 ms wait gives the writer time to finish the command file. With
                        // no caleRaspuns, the answer goes beside the command file, with every
                        // "Bonuri" in its full path changed to "Raspuns" (…\Bonuri\BF1.txt becomes
                        // …\Raspuns\BF1.txt).
                        File.WriteAllText(caleRaspuns ?? f.Replace("Bonuri", "Raspuns"), raspuns(File.ReadAllText(f)));
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
        }
    }

    /// <summary>Server HTTP al testului pe 127.0.0.1, cu raspunsuri date de test.</summary>
    class Ascultator : IDisposable
    {
        public readonly List<string> Cereri = new List<string>();
        public readonly string Adresa;
        readonly HttpListener a = new HttpListener();

        public Ascultator(Func<string, string, byte[]> raspuns, int stare = 200)
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // so that HttpListener can take it.
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            Adresa = "127.0.0.1:" + port;
            a.Prefixes.Add("http://" + Adresa + "/");
            a.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // GetContext throws once Dispose closes the listener, and returning here ends
                    // the server thread.
                    try { c = a.GetContext(); } catch { return; }
                    string corp = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // Each request is recorded as "METHOD rawurl body" under a lock on the list,
                    // since the test thread reads it.
                    lock (Cereri) Cereri.Add(c.Request.HttpMethod + " " + c.Request.RawUrl + " " + corp);
                    byte[] b = raspuns(c.Request.RawUrl, corp);
                    // A request for the root path always gets 401; every other path gets the
                    // status the test chose. Both get the body from the test's callback.
                    c.Response.StatusCode = c.Request.RawUrl == "/" ? 401 : stare;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { a.Close(); }
    }
}
