/*
 * Item search screen built on the shared list layout. A text box takes the item line's place.
 * Enter runs a search through the Item service and refills the list. Choose passes the selected
 * row's UPC to the IItemSearch given to the constructor, sets DialogResult to OK and closes.
 * Results stay in the list until the next search. Back closes the form without calling SetUpc.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CydeRex.Biz.Item;

namespace CydeRex.Biz
{
    /// <summary>
    /// Finds items by a word of their description (or the start of their UPC); Choose hands the
    /// chosen item's UPC to the screen that opened the search. The form keeps its last search.
    /// </summary>
    public class ItemSearchForm : InfoListForm
    {
        private IItemSearch _target;
        private TextBox searchTextbox;
        private Button chooseButton;

        public ItemSearchForm(IItemSearch target)
        {
            _target = target;
            Text = "Item Search";
            titleLabel.Text = "Item Search";
            searchTextbox = new TextBox();
            searchTextbox.Location = new Point(4, 44);
            searchTextbox.Size = new Size(472, 38);
            searchTextbox.KeyPress += new KeyPressEventHandler(this.searchTextbox_KeyPress);
            Controls.Add(searchTextbox);
            // The text box is placed at y 44, inside the item label's area from 40 to 100, so the
            // label is hidden to keep it from showing behind the box.
            itemLabel.Visible = false;
            ActiveControl = searchTextbox;
            chooseButton = new Button();
            chooseButton.Location = new Point(320, 544);
            chooseButton.Size = new Size(160, 60);
            chooseButton.Text = "Choose";
            chooseButton.Click += new EventHandler(this.chooseButton_Click);
            Controls.Add(chooseButton);
            AddColumn("Upc", 170);
            AddColumn("Descr", 220);
            AddColumn("Size", 90);
        }

        private void searchTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only Enter with non-blank text runs a search. Other keys, and Enter on blank text,
            // reach the text box unchanged.
            if (e.KeyChar != '\r' || searchTextbox.Text.Trim() == "")
                return;
            // Marking the Enter as handled stops it from also reaching the text box as a typed
            // character.
            e.Handled = true;
            Cursor.Current = Cursors.WaitCursor;
            // Clearing first keeps the rows of an earlier search from mixing with the new results.
            listView.Items.Clear();
            foreach (ItemSearchRow row in WebRefHelper.ItemService.SearchItems(searchTextbox.Text.Trim()))
                AddRow(row.Upc, row.Description, row.Size);
            Cursor.Current = Cursors.Default;
        }

        private void chooseButton_Click(object sender, EventArgs e)
        {
            // With nothing selected, Choose does nothing, and the form stays open.
            if (listView.SelectedIndices.Count == 0)
                return;
            // Only the first selected row counts. Its Text is the first column, which holds the
            // UPC that AddRow put there.
            _target.SetUpc(listView.Items[listView.SelectedIndices[0]].Text);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
