/*
 * Base form for the item information screens. A subclass sets the title and item labels, adds its
 * columns with AddColumn, then adds one row per record with AddRow. Back or the Esc key closes the
 * form. The controls are protected, so a subclass can hide, move or relabel them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>
    /// The layout the item information screens share: a title, two lines about the item, a list
    /// and Back (or Esc) to close.
    /// </summary>
    public class InfoListForm : Form, IEscKey
    {
        protected Label titleLabel;
        protected Label itemLabel;
        protected ListView listView;
        protected Button backButton;

        public InfoListForm()
        {
            InitializeComponent();
        }

        /// <summary>Adds a list column of the given caption and width.</summary>
        protected void AddColumn(string text, int width)
        {
            ColumnHeader column = new ColumnHeader();
            column.Text = text;
            column.Width = width;
            listView.Columns.Add(column);
        }

        /// <summary>
        /// Each value fills the next column in order. The first value becomes the ListViewItem's
        /// Text, which ItemSearchForm reads back as the UPC.
        /// </summary>
        protected void AddRow(params string[] values)
        {
            listView.Items.Add(new ListViewItem(values));
        }

        private void InitializeComponent()
        {
            this.titleLabel = new Label();
            this.itemLabel = new Label();
            this.listView = new ListView();
            this.backButton = new Button();
            this.SuspendLayout();
            this.titleLabel.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            this.titleLabel.Location = new Point(4, 4);
            this.titleLabel.Size = new Size(472, 32);
            this.itemLabel.Location = new Point(4, 40);
            this.itemLabel.Size = new Size(472, 60);
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listView.Location = new Point(0, 104);
            this.listView.Size = new Size(480, 436);
            this.listView.View = View.Details;
            this.backButton.Location = new Point(0, 544);
            this.backButton.Size = new Size(160, 60);
            this.backButton.Text = "Back";
            this.backButton.Click += new EventHandler(this.backButton_Click);
            this.ClientSize = new Size(480, 604);
            this.ControlBox = false;
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.itemLabel);
            this.Controls.Add(this.titleLabel);
            this.Location = new Point(0, 52);
            this.ResumeLayout(false);
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        public void HandleEscKey()
        {
            Close();
        }
    }
}
