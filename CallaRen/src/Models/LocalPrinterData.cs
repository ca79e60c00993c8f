using SQLite;

namespace CallaRen.Models
{
    /// <summary>
    /// A printer's details, a row per WifiSerialNumber in the local database; the first stored row
    /// is loaded and sent with the chat contact. The key is a row number; saving matches a row by
    /// WifiSerialNumber and updates it by that row's key.
    /// </summary>
    public class LocalPrinterData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string DeviceName { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string WifiHadwareName { get; set; }
        public string WifiSerialNumber { get; set; }
        public string WifiFirmwareVersion { get; set; }

        public int BootCount { get; set; }
        public int PrintCount { get; set; }
        public int PrintCancelCount { get; set; }
        public int PrintEndCount { get; set; }
        public int ErrorCount { get; set; }
        public long TotalPrintTime { get; set; }
        public double TotalPrintMaterial { get; set; }
        public string LastPrintTime { get; set; }
        public string LastPrintFileName { get; set; }
        public string LastError { get; set; }

        public string ping_gateway { get; set; }
        public string ping_server { get; set; }
    }
}
