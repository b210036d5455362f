using System;
using System.IO;
using System.Media;
using System.Windows.Forms;
using NLog;

namespace CydeRex.Lib
{
    public static class Utils
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>The folder the program is installed in.</summary>
        private static string AppFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The config file the handheld's programs share, beside them: the Server their web
        /// services run on (host[:port]).
        /// </summary>
        public static string SharedConfigFile
        {
            get { return Path.Combine(AppFolder, "Shared.config"); }
        }

        /// <summary>
        /// Copies each file dropped into the Updates folder beside the program over the installed
        /// one when that is older. Runs before the program loads anything else, so an update
        /// takes effect at this start (the program itself at the next).
        /// </summary>
        public static void InstallUpdates(string exePath)
        {
            string appFolder = Path.GetDirectoryName(exePath);
            string updateFolder = Path.Combine(appFolder, "Updates");
            if (!Directory.Exists(updateFolder))
                return;
            foreach (string update in Directory.GetFiles(updateFolder))
            {
                string installed = Path.Combine(appFolder, Path.GetFileName(update));
                if (File.Exists(installed) && File.GetLastWriteTimeUtc(installed) >= File.GetLastWriteTimeUtc(update))
                    continue;
                File.Copy(update, installed, true);
                _log.Info("installed update {0}", installed);
            }
        }

        /// <summary>Throws when the shared config file is missing or names no Server.</summary>
        public static void ValidateConfiguration()
        {
            if (!File.Exists(SharedConfigFile))
                throw new ApplicationException(string.Format("configuration file {0} not found", SharedConfigFile));
            if (string.IsNullOrEmpty(new SimpleConfig(SharedConfigFile).GetString("Server")))
                throw new ApplicationException(string.Format("configuration file {0} names no Server", SharedConfigFile));
        }

        /// <summary>A supplier order code for display: its last six digits as 123-456.</summary>
        public static string FormatSku(string sku)
        {
            sku = Right((sku ?? "").Trim().PadLeft(6, '0'), 6);
            return sku.Substring(0, 3) + "-" + sku.Substring(3);
        }

        /// <summary>A UPC for display: 000-00000-00000.</summary>
        public static string FormatUpc(string upc)
        {
            upc = (upc ?? "").Trim();
            return upc.Length == 13 ? upc.Substring(0, 3) + "-" + upc.Substring(3, 5) + "-" + upc.Substring(8) : upc;
        }

        /// <summary>The last length characters of s (all of it when shorter).</summary>
        public static string Right(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(s.Length - length);
        }

        public static void FocusTextbox(TextBox textbox)
        {
            textbox.Focus();
            textbox.SelectAll();
        }

        /// <summary>
        /// Lets digits and control keys (backspace, Enter) through to a numeric text box, with
        /// allowDecimalPoint also the decimal point; any other key is swallowed.
        /// </summary>
        public static void HandleKeypressForNumericTextbox(ref KeyPressEventArgs e, bool allowDecimalPoint)
        {
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar) || (allowDecimalPoint && e.KeyChar == '.'))
                return;
            e.Handled = true;
        }

        /// <summary>
        /// Plays one of the handheld's sounds from the Sounds folder beside the program; a sound
        /// that is not there stays silent.
        /// </summary>
        public static void PlaySound(string wavName)
        {
            string path = Path.Combine(Path.Combine(AppFolder, "Sounds"), wavName);
            if (File.Exists(path))
                new SoundPlayer(path).Play();
        }
    }
}
