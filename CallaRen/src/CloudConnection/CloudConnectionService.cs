using CallaRen.Data;
using CallaRen.Models;
using WCloud.Client;

namespace CallaRen.CloudConnection
{
    /// <summary>
    /// Holds the app's one cloud SDK client, which the chat and news services share, and the
    /// printer details the chat sends with the contact.
    /// </summary>
    public class CloudConnectionService
    {
        public static CloudConnectionService Instance { get; } = new CloudConnectionService();

        public WCloudClient cloudClient { get; } = new WCloudClient();

        /// <summary>
        /// Empty until GetPrintInfo loads the stored printer, so the contact can be built before.
        /// </summary>
        public LocalPrinterData PrinterInfo { get; private set; } = new LocalPrinterData();

        public async Task GetPrintInfo()
        {
            PrinterInfo = await MemoryStorage.Instance.LocalPrinter_GetAsync();
        }
    }
}
