// Stand-in (stubs/): the register maker's client library FPcore, with its command server and the
// register itself, which can't be had here. It keeps only what FP.cs uses. Every command the
// register takes is appended to FPcore.journal.txt in the current folder, one line a command:
// its name and its arguments as JSON. It keeps the registers (port or address) that have a fiscal
// receipt open in FPcore.bonuri-deschise.txt beside it, so that, as on a register, a receipt left
// open outlives the connection, and refuses what a register refuses, with the status bytes
// FP.HandleException reads.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraveVex
{
    public enum SErrorType
    {
        Err_Device_OK,
        portError,
        server_can_not_connect_to_RBP,
        noFPConnection,
        device_not_open,
        errWrongPass,
        not_connected_to_device,
        noNRCFPConnection,
        status_operation_result
    }

    public class SException : Exception
    {
        public SErrorType ErrType;
        public byte STE1;
        public byte STE2;

        public SException(SErrorType tip, string mesaj, byte ste1 = (byte)'0', byte ste2 = (byte)'0')
            : base("ErrCode: " + (int)tip + " - " + mesaj)
        {
            ErrType = tip;
            STE1 = ste1;
            STE2 = ste2;
        }
    }

    public class FPcore
    {
        public string ServerAddress = "";
        public int VersionDef;

        public const string Jurnal = "FPcore.journal.txt";
        private bool conectat = false;
        private string casa = "";
        private const string BonuriDeschise = "FPcore.bonuri-deschise.txt";

        private bool bonDeschis
        {
            get { return File.Exists(BonuriDeschise) && Array.IndexOf(File.ReadAllLines(BonuriDeschise), casa) >= 0; }
            set
            {
                List<string> cuBonDeschis = new List<string>(File.Exists(BonuriDeschise) ? File.ReadAllLines(BonuriDeschise) : new string[0]);
                cuBonDeschis.Remove(casa);
                if (value)
                    cuBonDeschis.Add(casa);
                File.WriteAllLines(BonuriDeschise, cuBonDeschis);
            }
        }

        public void ServerSetDeviceTcpSettings(string ip, int port, string password)
        {
            casa = ip + ":" + port;
            conectat = true;
        }

        public void ServerSetDeviceSerialPortSettings(string com, int baud)
        {
            casa = com;
            conectat = true;
        }

        public void ServerCloseDeviceConnection()
        {
            conectat = false;
        }

        public void ServerRestart()
        {
        }

        public object Do(string command, object args = null)
        {
            if (!conectat)
                throw new SException(SErrorType.not_connected_to_device, "Nu este conectat la casa de marcat");
            if (command == "OpenFiscReceipt" || command == "OpenSpecialFiscDocument")
            {
                if (bonDeschis)
                    throw new SException(SErrorType.status_operation_result, command + ": bon fiscal deschis", (byte)'4');
                bonDeschis = true;
            }
            else if (command == "SaleOrCorrectionPLUwithVATdefinitionBelongingToDEP_1" || command == "SubtotalWithSpecifiedVAT_" ||
                command == "Payment" || command == "CashPayCloseReceipt")
            {
                if (!bonDeschis)
                    throw new SException(SErrorType.status_operation_result, command + ": nu exista bon deschis", (byte)'0', (byte)'1');
                if (command == "CashPayCloseReceipt")
                    bonDeschis = false;
            }
            else if (command == "CancelFiscReceipt")
                bonDeschis = false;

            string argumente = JsonConvert.SerializeObject(args);
            File.AppendAllText(Jurnal, command + " " + argumente + Environment.NewLine);

            if (command == "ReadStatus")
                return new Dictionary<string, object> { { "Opened_Fiscal_Receipt", bonDeschis } };
            if (command == "DirectCommand")
                return argumente;
            return null;
        }

        public T CreateRes<T>(object raspuns)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)Convert.ToString(raspuns);
            return JObject.FromObject(raspuns).ToObject<T>();
        }
    }
}
