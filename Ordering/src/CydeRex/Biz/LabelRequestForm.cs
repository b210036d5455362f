using System;
using System.Drawing;
using System.Windows.Forms;
using CydeRex.Biz.Item;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>
    /// Requests a shelf label for the item, in the name of the signed-on user. It closes once the
    /// request is taken; a refusal is shown and the form stays open.
    /// </summary>
    public class LabelRequestForm : InfoListForm
    {
        private string _upc;
        private Button requestButton;

        public LabelRequestForm(Form owner, string upc)
        {
            _upc = upc;
            Owner = owner;
            Text = "Shelf Label";
            titleLabel.Text = "Request a shelf label";
            itemLabel.Text = Utils.FormatUpc(upc);
            listView.Visible = false;
            requestButton = new Button();
            requestButton.Location = new Point(320, 544);
            requestButton.Size = new Size(160, 60);
            requestButton.Text = "Request";
            requestButton.Click += new EventHandler(this.requestButton_Click);
            Controls.Add(requestButton);
            Cursor.Current = Cursors.Default;
        }

        private void requestButton_Click(object sender, EventArgs e)
        {
            LabelRequestRequest request = new LabelRequestRequest();
            request.Upc = _upc;
            request.UserId = WebRefHelper.CurrentUserId;
            LabelRequestResponse response = WebRefHelper.ItemService.RequestLabel(request);
            if (!response.Successful)
            {
                itemLabel.Text = response.Message;
                return;
            }
            Utils.PlaySound("Default.wav");
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
