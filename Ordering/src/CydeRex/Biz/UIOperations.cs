using System;
using System.Windows.Forms;
using CydeRex.Biz.Item;

namespace CydeRex.Biz
{
    /// <summary>
    /// Item changes made from the screens, through the Item service. A failure is shown to the
    /// user.
    /// </summary>
    public static class UIOperations
    {
        /// <summary>Sets the item's PosValid flag at the store; source names the screen.</summary>
        public static void ChangePosValid(string upc, bool posValid, string source)
        {
            ChangePosValidRequest request = new ChangePosValidRequest();
            request.Upc = upc;
            request.PosValid = posValid;
            request.Source = source;
            request.UserId = WebRefHelper.CurrentUserId;
            ShowFailure(WebRefHelper.ItemService.ChangePosValid(request));
        }

        /// <summary>Queues the item to be sent to the store's registers.</summary>
        public static void SendItemToPos(string upc, string source)
        {
            Send(upc, source);
        }

        /// <summary>
        /// Queues the item for the registers, then shows its PosValid flag in target, formatted
        /// by format with formatter.
        /// </summary>
        public static void SendItemToPos(string upc, string source, Control target, IFormatProvider formatter, string format)
        {
            PosValidResponse response = Send(upc, source);
            if (response.Successful)
                target.Text = string.Format(formatter, format, response.PosValid);
        }

        private static PosValidResponse Send(string upc, string source)
        {
            SendItemToPosRequest request = new SendItemToPosRequest();
            request.Upc = upc;
            request.Source = source;
            request.UserId = WebRefHelper.CurrentUserId;
            PosValidResponse response = WebRefHelper.ItemService.SendItemToPos(request);
            ShowFailure(response);
            return response;
        }

        private static void ShowFailure(PosValidResponse response)
        {
            if (!response.Successful)
                MessageBox.Show(response.Message, "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }
    }
}
