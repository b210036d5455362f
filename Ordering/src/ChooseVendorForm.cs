/*
 * Shows a list of suppliers, one row per supplier with its id and name, and lets the user pick one
 * as a modal dialog. The constructor fills the list, Load focuses it and selects the first row,
 * and OK copies the selected row's id into SelectedSupplierId before closing with DialogResult.OK.
 * Cancel and the Esc key both close with DialogResult.Cancel, leaving SelectedSupplierId
 * unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CydeRex.Lib;
using CydeRex.Biz;

namespace Ordering
{
	/// <summary>
	/// The vendor selection form
	/// </summary>
	public class ChooseVendorForm : System.Windows.Forms.Form, IEscKey
	{
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView itemsListview;
		/// <summary>
		/// Set by okButton_Click from the selected row; otherwise keeps whatever value it already
		/// had.
		/// </summary>
		private string  _selectedSupplierId;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
	
		// public properties -------------------------------
		public string SelectedSupplierId
		{
			get{ return _selectedSupplierId; }
			set{ _selectedSupplierId = value; }
		}


		public ChooseVendorForm(CydeRex.Biz.List.MinimalSupplier[] suppliers)
		{
			InitializeComponent();	

			try
			{
				// A null or empty array leaves the list empty, so Load selects nothing and OK does
				// nothing.
				if (suppliers != null && suppliers.Length > 0)
				{
					for(int i = 0; i < suppliers.Length; i++)
					{
						ListViewItem item = new ListViewItem(new string[] { suppliers[i].SupplierId, suppliers[i].SupplierName });
						itemsListview.Items.Add(item);
					}
				}
			}
			finally
			{	
				// Resets the cursor to the default even if adding a row throws.
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.itemsListview = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// itemsListview
			// 
			this.itemsListview.Columns.Add(this.columnHeader1);
			this.itemsListview.Columns.Add(this.columnHeader2);
			this.itemsListview.FullRowSelect = true;
			this.itemsListview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.itemsListview.Location = new System.Drawing.Point(0, 0);
			this.itemsListview.Name = "itemsListview";
			this.itemsListview.Size = new System.Drawing.Size(480, 540);
			this.itemsListview.TabIndex = 2;
			this.itemsListview.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Id";
			this.columnHeader1.Width = 125;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Name";
			this.columnHeader2.Width = 325;
			// 
			// okButton
			// 
			this.okButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.okButton.Location = new System.Drawing.Point(3, 541);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(230, 60);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.cancelButton.Location = new System.Drawing.Point(247, 541);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(230, 60);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click_1);
			// 
			// ChooseVendorForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(480, 604);
			this.ControlBox = false;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.itemsListview);
			this.Location = new System.Drawing.Point(0, 52);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseVendorForm";
			this.Text = "ChooseVendorForm";
			this.Load += new System.EventHandler(this.ChooseVendorForm_Load);
			this.ResumeLayout(false);

		}

		// methods -------------------------------
		private void HandleCancel()
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			HandleCancel();
		}
		public void HandleEscKey()
		{
			HandleCancel();
		}

		private void ChooseVendorForm_Load(object sender, System.EventArgs e)
		{
			// focus the list and select its first item
			if (itemsListview.Items.Count > 0)
			{
				itemsListview.Focus();
				itemsListview.Items[0].Selected = true;
				// Sends a key press (flag 0) and then a key release (flag 2, the key-up flag) of
				// Globals.VK_DOWN to the list, which has just been focused.
				NativeMethods.keybd_event(Globals.VK_DOWN, (byte)0, 0,0);
				NativeMethods.keybd_event(Globals.VK_DOWN, (byte)0, 2,0);  
			}
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// With no row selected, OK returns early and the form stays open.
			if (itemsListview.SelectedIndices.Count < 1)
				return;

			// An item's Text is its first column, which the constructor filled with SupplierId.
			SelectedSupplierId = itemsListview.Items[itemsListview.SelectedIndices[0]].Text;

			
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void cancelButton_Click_1(object sender, System.EventArgs e)
		{
			HandleCancel();
		}


	}
}
