using System;
using System.Windows.Forms;

namespace CydeRex.Lib
{
    /// <summary>
    /// Runs the application's forms: every form shown through here gets the Esc key delivered to
    /// its IEscKey.HandleEscKey.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>Runs the message loop with mainForm as the application's main form.</summary>
        public static void StartApplication(Form mainForm)
        {
            HookEscKey(mainForm);
            Application.Run(mainForm);
        }

        public static DialogResult ShowDialog(Form f)
        {
            return ShowDialog(f, false);
        }

        /// <summary>
        /// Shows f modally. With dispose set, f is disposed once it closes; its properties can
        /// still be read afterwards.
        /// </summary>
        public static DialogResult ShowDialog(Form f, bool dispose)
        {
            HookEscKey(f);
            try
            {
                return f.ShowDialog();
            }
            finally
            {
                if (dispose)
                    f.Dispose();
            }
        }

        private static void HookEscKey(Form f)
        {
            IEscKey escKey = f as IEscKey;
            if (escKey == null || f.KeyPreview)
                return;
            f.KeyPreview = true;
            f.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    e.Handled = true;
                    escKey.HandleEscKey();
                }
            };
        }
    }
}
