// Stand-in (stubs/): the Datecs DUDE driver and its register, which can't be had here. It keeps
// only the members Program.cs calls. What the register takes is appended to DUDE.journal.txt in
// the current folder; the COM settings of the last open are saved in DUDE.com.txt.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace DatecsDUDELibrary
{
    public static class DUDEService
    {
        const string Jurnal = "DUDE.journal.txt";
        const string ConfigCOM = "DUDE.com.txt";
        static string adresaLAN = "";
        static int portLAN = 0;
        static int portCOM = -1;
        static int vitezaCOM = 0;
        static bool conectat = false;

        public static void SetLANAddress(string adresa) { adresaLAN = adresa; }
        public static void SetLANPort(int port) { portLAN = port; }
        public static void SetCOMPort(int port) { portCOM = port; }
        public static void SetBaudRate(int viteza) { vitezaCOM = viteza; }

        public static bool OpenLANConnection()
        {
            conectat = !string.IsNullOrEmpty(adresaLAN) && portLAN > 0;
            return conectat;
        }

        public static bool OpenCOMConnection()
        {
            conectat = portCOM > 0 && vitezaCOM > 0;
            if (conectat)
                File.WriteAllText(ConfigCOM, portCOM + ":" + vitezaCOM);
            return conectat;
        }

        public static string GetCOMConfig()
        {
            return File.Exists(ConfigCOM) ? File.ReadAllText(ConfigCOM).Trim() : "-1:0";
        }

        public static bool PrintBonFile(string cale)
        {
            if (!conectat || !File.Exists(cale))
                return false;
            string[] linii = File.ReadAllLines(cale);
            foreach (string linie in linii)
                if (linie.Trim().Length > 0 && !Regex.IsMatch(linie, @"^\d+,"))
                    return false;
            foreach (string linie in linii)
                if (linie.Trim().Length > 0)
                    File.AppendAllText(Jurnal, linie + Environment.NewLine);
            return true;
        }

        public static void DownloadANAFFilesByDate(string dela, string panala, bool semnat, string folder, bool arhivat)
        {
            if (!conectat)
                throw new InvalidOperationException("Casa de marcat nu este conectata");
            string nume = "ANAF_" + dela.Substring(0, 10) + "_" + panala.Substring(0, 10) + ".txt";
            File.WriteAllText(Path.Combine(folder, nume), "Raport ANAF " + dela + " - " + panala + Environment.NewLine);
            File.AppendAllText(Jurnal, "DownloadANAFFilesByDate " + dela + " - " + panala + " -> " + folder + Environment.NewLine);
        }

        public static bool IsInCommand() { return false; }

        public static void StopCOMServer() { conectat = false; }
    }
}
