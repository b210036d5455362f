/*
 * Shows the lines of an order as a pick list and hands the SKU of the chosen row back to the form
 * that opened it. The constructor fills the list from the detail rows. The Load handler hides
 * Choose unless the opener implements IItemSearch. Choose ends the dialog with OK and Back or Esc
 * end it with Cancel, after which the caller reads SelectedSku, which is null if no row was
 * chosen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CydeRex.Biz.Order;
using CydeRex.Biz;
using CydeRex.Lib;

namespace Ordering
{
	/// <summary>
	/// Summary description for ItemListForm.
	/// </summary>
	public class ItemListForm : System.Windows.Forms.Form, IEscKey
	{
		private System.Windows.Forms.Form _sender;
		/// <summary>
		/// Set only by Choose, so it stays null until a row is chosen.
		/// </summary>
		string _SelectedSku = null;

		public string SelectedSku
		{
			get { return _SelectedSku; }
			set { _SelectedSku = value; }
		}

		private System.Windows.Forms.ColumnHeader columnHeader2;
		private OpenNETCF.Windows.Forms.Button2 chooseButton;
		private System.Windows.Forms.Label itemCountLabel;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Label label1;
		private OpenNETCF.Windows.Forms.Button2 backButton;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ListView itemsListview;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Fills one row per detail line. The designer's sample row is cleared first so only real
		/// items appear; with null or empty details the list stays empty and the count shows 0 items.
		/// </summary>
		public ItemListForm( OrdDetailGridRow[] details, Form sender)
		{
			_sender = sender;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			itemsListview.Items.Clear();

			if( details != null && details.Length > 0 )
			{
				for( int i = 0; i < details.Length; i++ )
				{
					string s1 = details[ i ].OrderCd;
					// Codes longer than six characters show only their last six, split three and
					// three: "0012345678" becomes "345-678". Shorter codes are shown unchanged.
					if ( s1.Length > 6 )
						s1 = s1.Substring( s1.Length - 6, 3 ) + '-' +
							 s1.Substring( s1.Length - 3, 3 );

					string s2 = string.Format( "{0:n0}", details[ i ].OrderQty );
					string s3 = string.Format( "{0} {1}",
						details[ i ].BrandName, 
						details[ i ].BrandItemDescription );

					string[] values = new string[]
					{
						s1, s2, s3
					};

					ListViewItem item = new ListViewItem( values );
					itemsListview.Items.Add( item );
				}
			}
			itemCountLabel.Text = string.Format("{0:n0} items",
												itemsListview.Items.Count);
		}

		private void chooseButton_Click(object sender, System.EventArgs e)
		{
			if( itemsListview.SelectedIndices.Count > 0 )
			{
				int i = itemsListview.SelectedIndices[0];
				string s = itemsListview.Items[i].Text;
				// Removing the dash undoes the display split, so the row "345-678" gives the SKU
				// "345678".
				s = s.Replace("-","");
				SelectedSku = s;
			}
			// OK is returned even when no row is selected, and SelectedSku then keeps its earlier
			// value.
			this.DialogResult = DialogResult.OK;
		}

		private void HandleBack()
		{
			this.DialogResult = DialogResult.Cancel;			
			this.Close();
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			HandleBack();
		}

		private void ItemListForm_Load(object sender, System.EventArgs e)
		{
			IItemSearch iitem = _sender as IItemSearch;
			// Only an opener that implements IItemSearch can take a chosen item. For any other
			// opener the list is view-only.
			if( iitem == null )
				chooseButton.Visible = false;
		}

		#region IEscKey Members

		public void HandleEscKey()
		{
			HandleBack();
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ItemListForm));
			ListViewItem listViewItem1 = new ListViewItem();
			this.columnHeader2 = new ColumnHeader();
			this.chooseButton = new OpenNETCF.Windows.Forms.Button2();
			this.itemCountLabel = new Label();
			this.columnHeader3 = new ColumnHeader();
			this.label1 = new Label();
			this.backButton = new OpenNETCF.Windows.Forms.Button2();
			this.columnHeader1 = new ColumnHeader();
			this.itemsListview = new ListView();
			this.SuspendLayout();
			this.columnHeader2.Text = "Descr";
			this.columnHeader2.Width = 250;
			this.chooseButton.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.chooseButton.ForeColor = SystemColors.ControlText;
			this.chooseButton.Image = ((Image)(resources.GetObject("chooseButton.Image")));
			this.chooseButton.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.TopCenter;
			this.chooseButton.ImageIndex = -1;
			this.chooseButton.ImageList = null;
			this.chooseButton.Location = new System.Drawing.Point(320, 544);
			this.chooseButton.Name = "chooseButton";
			this.chooseButton.Size = new System.Drawing.Size(160, 60);
			this.chooseButton.TabIndex = 9;
			this.chooseButton.Text = "Choose";
			this.chooseButton.TextAlign = OpenNETCF.Drawing.ContentAlignment2.BottomCenter;
			this.chooseButton.Click += new System.EventHandler(this.chooseButton_Click);
			this.itemCountLabel.Location = new System.Drawing.Point(292, 10);
			this.itemCountLabel.Name = "itemCountLabel";
			this.itemCountLabel.Size = new System.Drawing.Size(188, 30);
			this.itemCountLabel.Text = "150 items.";
			this.itemCountLabel.TextAlign = ContentAlignment.TopRight;
			this.columnHeader3.Text = "Cs";
			this.columnHeader3.Width = 95;
			this.label1.Location = new System.Drawing.Point(5, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 30);
			this.label1.Text = "Items";
			this.backButton.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.backButton.ForeColor = SystemColors.ControlText;
			this.backButton.Image = ((Image)(resources.GetObject("backButton.Image")));
			this.backButton.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.TopCenter;
			this.backButton.ImageIndex = -1;
			this.backButton.ImageList = null;
			this.backButton.Location = new System.Drawing.Point(0, 544);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(160, 60);
			this.backButton.TabIndex = 8;
			this.backButton.Text = "Back";
			this.backButton.TextAlign = OpenNETCF.Drawing.ContentAlignment2.BottomCenter;
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			this.columnHeader1.Text = "SKU";
			this.columnHeader1.Width = 120;
			this.itemsListview.Columns.Add(this.columnHeader1);
			this.itemsListview.Columns.Add(this.columnHeader3);
			this.itemsListview.Columns.Add(this.columnHeader2);
			this.itemsListview.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.itemsListview.FullRowSelect = true;
			listViewItem1.Text = "000-000";
			listViewItem1.SubItems.Add("999");
			listViewItem1.SubItems.Add("ITEM DESCRIPTION");
			this.itemsListview.Items.Add(listViewItem1);
			this.itemsListview.Location = new System.Drawing.Point(0, 48);
			this.itemsListview.Name = "itemsListview";
			this.itemsListview.Size = new System.Drawing.Size(480, 495);
			this.itemsListview.TabIndex = 7;
			this.itemsListview.View = View.Details;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 604);
			this.ControlBox = false;
			this.Controls.Add(this.chooseButton);
			this.Controls.Add(this.itemCountLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.itemsListview);
			this.Location = new System.Drawing.Point(0, 52);
			this.Name = "ItemListForm";
			this.Text = "ItemListForm";
			this.Load += new EventHandler(this.ItemListForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
