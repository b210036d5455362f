using System;

namespace CydeRex.Lib
{
    /// <summary>
    /// The handheld's scanner, battery and radio, and the expansion of scanned codes to the
    /// stored 13-digit UPC. A plain stand-in for the devices: this machine has no scanner (what
    /// is read reaches a form through its IDecoding.OnDecode), runs on mains power and is wired.
    /// </summary>
    public static class EXGXUtils
    {
        public class EXGXRadioStatus
        {
            public int LinkStrength;
            public int Quality;
        }

        public static void ConnectScanner(IDecoding target)
        {
        }

        public static void DisconnectScanner(IDecoding target)
        {
        }

        /// <summary>The scan key's software trigger.</summary>
        public static void ScanBarcode(IDecoding target)
        {
        }

        public static int GetBatteryLifePercent()
        {
            return 100;
        }

        public static EXGXRadioStatus GetRadioStatus()
        {
            EXGXRadioStatus status = new EXGXRadioStatus();
            status.LinkStrength = 100;
            status.Quality = 100;
            return status;
        }

        /// <summary>A scanned UPC (or order code) in its stored form: 13 digits, zero-padded.</summary>
        public static string ExpandUpc(string data)
        {
            return data.Trim().PadLeft(13, '0');
        }

        /// <summary>
        /// A scanned 8-digit UPC-E (number system, six digits, check digit) as the UPC-A it stands
        /// for, in its stored form. Other lengths are expanded as they are.
        /// </summary>
        public static string ExpandUpcE(string data)
        {
            string upce = data.Trim();
            if (upce.Length != 8)
                return ExpandUpc(upce);
            string d = upce.Substring(1, 6);
            string body;
            switch (d[5])
            {
                case '0':
                case '1':
                case '2':
                    body = d.Substring(0, 2) + d[5] + "0000" + d.Substring(2, 3);
                    break;
                case '3':
                    body = d.Substring(0, 3) + "00000" + d.Substring(3, 2);
                    break;
                case '4':
                    body = d.Substring(0, 4) + "00000" + d[4];
                    break;
                default:
                    body = d.Substring(0, 5) + "0000" + d[5];
                    break;
            }
            return ExpandUpc(upce[0] + body + upce[7]);
        }
    }
}
