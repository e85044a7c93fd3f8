/*
 * Caches one lazily created instance holding the first non-empty physical address among the
 * machine's network interfaces; Reset re-reads it, and SafeValue substitutes a fixed string when
 * none was found.
 */
using System.Linq;


namespace MelriTo
{
    public class MacAdaptor
    {
        static MacAdaptor _instance;
        
        static string MAC()
        {

            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Select(i => i.GetPhysicalAddress().ToString())
            .FirstOrDefault(i => i != "");
        }

        MacAdaptor()
        {
            this.Value = MAC();
        }

        public static MacAdaptor Create()
        {
            return _instance ?? (_instance = new MacAdaptor());
        }
        public void Reset()
        {
            this.Value = MAC();
        }

        public string Value { get; set; }
        public string SafeValue
        {
            get
            {
                // FirstOrDefault yields null when no interface has a non-empty address, hence the
                // fallback.
                return (Value ?? "FFFFFFFF");
            }
        }
    }
}
