/*
 * Shows two lists of product cross-references and lets the user optionally pick a replacement
 * order code. The constructor only stores the two arrays, and the lists are filled on Load, so
 * EnableSwap must be called before the form is shown for the current code to be preselected. Rows
 * of upcXrefListview are added in the same order as _upcXrefs, and the selection and swap handlers
 * rely on that to map a row index back to its array entry. Selecting a row updates the Swap
 * button. Pressing Swap records that row's SupplierSKU in SwapOrderCd and closes, while Back and
 * Esc close without setting it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CydeRex.Lib;
using CydeRex.Biz;


namespace Ordering
{
	/// <summary>
	/// This form displays the SKU and UPC xrefs and lets the user choose one
	/// </summary>
	public class XrefForm2 : System.Windows.Forms.Form, IEscKey
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private OpenNETCF.Windows.Forms.SmartListItem smartListItem1;
		private OpenNETCF.Windows.Forms.SmartListItem smartListItem2;
		/// <summary>
		/// Labelled "Order Codes" and filled from the upcXrefs array with each entry's SupplierSKU.
		/// </summary>
		private System.Windows.Forms.ListView upcXrefListview;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		/// <summary>
		/// Labelled "UPCs" and filled from the skuXrefs array with each entry's UPC; nothing reads
		/// its selection.
		/// </summary>
		private System.Windows.Forms.ListView skuXrefListview;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		/// <summary>
		/// Hidden until EnableSwap is called. Its DialogResult is OK, like btnOK's, so the dialog
		/// result cannot tell a swap from Back; SwapOrderCd stays null unless Swap was pressed.
		/// </summary>
		private System.Windows.Forms.Button btnSwap;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.smartListItem1 = new OpenNETCF.Windows.Forms.SmartListItem();
			this.smartListItem2 = new OpenNETCF.Windows.Forms.SmartListItem();
			this.upcXrefListview = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.skuXrefListview = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.btnSwap = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.btnOK.Location = new System.Drawing.Point(3, 551);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(164, 50);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "Back";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(0, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(184, 28);
			this.label1.Text = "Order Codes";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(0, 295);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 28);
			this.label2.Text = "UPCs";
			// 
			// smartListItem1
			// 
			this.smartListItem1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.smartListItem1.ForeColor = System.Drawing.Color.Black;
			this.smartListItem1.ImageIndex = -1;
			this.smartListItem1.Text = "foo";
			// 
			// smartListItem2
			// 
			this.smartListItem2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.smartListItem2.ForeColor = System.Drawing.Color.Black;
			this.smartListItem2.ImageIndex = -1;
			this.smartListItem2.Text = "bar";
			// 
			// upcXrefListview
			// 
			this.upcXrefListview.Columns.Add(this.columnHeader1);
			this.upcXrefListview.Columns.Add(this.columnHeader3);
			this.upcXrefListview.Columns.Add(this.columnHeader7);
			this.upcXrefListview.Columns.Add(this.columnHeader2);
			this.upcXrefListview.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.upcXrefListview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.upcXrefListview.Location = new System.Drawing.Point(0, 56);
			this.upcXrefListview.Name = "upcXrefListview";
			this.upcXrefListview.Size = new System.Drawing.Size(480, 227);
			this.upcXrefListview.TabIndex = 10;
			this.upcXrefListview.View = System.Windows.Forms.View.Details;
			this.upcXrefListview.SelectedIndexChanged += new System.EventHandler(this.upcXrefListview_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "OrderCd";
			this.columnHeader1.Width = 90;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Pk";
			this.columnHeader3.Width = 70;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Sz/Um";
			this.columnHeader7.Width = 110;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Ord Descr.";
			this.columnHeader2.Width = 250;
			// 
			// skuXrefListview
			// 
			this.skuXrefListview.Columns.Add(this.columnHeader4);
			this.skuXrefListview.Columns.Add(this.columnHeader6);
			this.skuXrefListview.Columns.Add(this.columnHeader8);
			this.skuXrefListview.Columns.Add(this.columnHeader5);
			this.skuXrefListview.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.skuXrefListview.FullRowSelect = true;
			this.skuXrefListview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.skuXrefListview.Location = new System.Drawing.Point(0, 326);
			this.skuXrefListview.Name = "skuXrefListview";
			this.skuXrefListview.Size = new System.Drawing.Size(480, 219);
			this.skuXrefListview.TabIndex = 11;
			this.skuXrefListview.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Upc";
			this.columnHeader4.Width = 145;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Pk";
			this.columnHeader6.Width = 80;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Sz";
			this.columnHeader8.Width = 100;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Ord Descr.";
			this.columnHeader5.Width = 250;
			// 
			// btnSwap
			// 
			this.btnSwap.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnSwap.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.btnSwap.Location = new System.Drawing.Point(313, 3);
			this.btnSwap.Name = "btnSwap";
			this.btnSwap.Size = new System.Drawing.Size(164, 50);
			this.btnSwap.TabIndex = 14;
			this.btnSwap.Text = "Swap";
			this.btnSwap.Visible = false;
			this.btnSwap.Click += new System.EventHandler(this.btnSwap_Click);
			// 
			// XrefForm2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(480, 604);
			this.ControlBox = false;
			this.Controls.Add(this.btnSwap);
			this.Controls.Add(this.skuXrefListview);
			this.Controls.Add(this.upcXrefListview);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnOK);
			this.Location = new System.Drawing.Point(0, 52);
			this.MinimizeBox = false;
			this.Name = "XrefForm2";
			this.Text = "XrefForm";
			this.Load += new System.EventHandler(this.XrefForm_Load);
			this.ResumeLayout(false);

		}

		// vars ----------------
		private System.ComponentModel.IContainer components = null;

		private CydeRex.Biz.Order.ProductXref[] _upcXrefs  = null;
		private CydeRex.Biz.Order.ProductXref[] _skuXrefs  = null;

		/// <summary>
		/// Set only by EnableSwap; while it is null no row is preselected.
		/// </summary>
		private string    _currentOrderCd = null;
		private string _swapOrderCd = null; 

		// properties --------
		public string SwapOrderCd
		{
			// Null unless the Swap button was clicked with a row selected.
			get{ return _swapOrderCd; }
		}
		// constructors --------
		public XrefForm2(CydeRex.Biz.Order.ProductXref[] upcXrefs, CydeRex.Biz.Order.ProductXref[] skuXrefs)
		{
			_upcXrefs = upcXrefs;
			_skuXrefs = skuXrefs;
			InitializeComponent();
		}

		/// <summary>
		/// Enables the Swap button
		/// </summary>
		public void EnableSwap(string currentOrderCd)
		{
			// Shown but disabled; it is enabled only when the selection moves to a non-pre-sell
			// row whose SupplierSKU differs from this code.
			_currentOrderCd = currentOrderCd;
			btnSwap.Visible = true;
			btnSwap.Enabled = false;
			
		}

		private void HandleBack()
		{
			this.Close();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			HandleBack();
		}

		private void XrefForm_Load(object sender, System.EventArgs e)
		{
			int currentItemIndex = -1; // we'll load a var with the index of the list item to preselect

			// LOAD UPCs
			if (_upcXrefs != null && _upcXrefs.Length > 0)
			{
				for(int i = 0; i < _upcXrefs.Length; i++)
				{
					// Columns are the formatted SupplierSKU, the package size with group
					// separators and no decimals, the size with up to five decimals followed by
					// the unit, and the trimmed description. For example, 1234.5 and "OZ" give
					// "1,234.5OZ" in an en-US culture.
					upcXrefListview.Items.Add(new ListViewItem( new string[]{ 
						Utils.FormatSku(_upcXrefs[i].SupplierSKU),
						string.Format("{0:n0}", _upcXrefs[i].PackageSize),
						string.Format("{0:#,#.#####}{1}", _upcXrefs[i].ProductSize, _upcXrefs[i].ProductUOM),
						_upcXrefs[i].OrdDescription.Trim() } ) );

					// if status = pre-sell, gray it out
					if (_upcXrefs[i].ProductStatus.ToUpper() == "PRE-SELL")
					{
						// Items[i] is the row just added, because rows are added one per array
						// entry to an empty list.
						ListViewItem item = upcXrefListview.Items[i];
						item.ForeColor = Color.DarkGray;
					}

					// Only the first row whose SupplierSKU equals the current code is kept for
					// preselection.
					if ((_currentOrderCd != null && _currentOrderCd == _upcXrefs[i].SupplierSKU) && currentItemIndex == -1)
						currentItemIndex = i;
				}
			}
			// select the list item with index of currentItemIndex so that the cursor is visible and state is Selected
			if (currentItemIndex != -1)
				upcXrefListview.Items[currentItemIndex].Selected = true;

			// LOAD Skus
			if (_skuXrefs != null && _skuXrefs.Length > 0)
			{
				for(int i = 0; i < _skuXrefs.Length; i++)
				{
					skuXrefListview.Items.Add(new ListViewItem( new string[]{ 
																				Utils.FormatUpc(_skuXrefs[i].UPC),
																				string.Format("{0:n0}", _skuXrefs[i].PackageSize),
																				string.Format("{0:#,#.#####}{1}", _skuXrefs[i].ProductSize, _skuXrefs[i].ProductUOM),
																				_skuXrefs[i].OrdDescription.Trim() } ) );
				}				
			}

		}

		#region IEscKey Members

		public void HandleEscKey()
		{
			HandleBack();
		}

		#endregion

		private void btnSwap_Click(object sender, System.EventArgs e)
		{
			if (upcXrefListview.SelectedIndices.Count < 1)
				return;

			// The row index doubles as the array index because rows were added in array order.
			CydeRex.Biz.Order.ProductXref xrefItem = _upcXrefs[upcXrefListview.SelectedIndices[0]];
			_swapOrderCd = xrefItem.SupplierSKU;
			this.Close();
		}

		private void upcXrefListview_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// pre-sell item should have a disabled swap button showing the text 'PRE-SELL'
			if (upcXrefListview.SelectedIndices.Count < 1)
				return;
			
			CydeRex.Biz.Order.ProductXref xrefItem = _upcXrefs[upcXrefListview.SelectedIndices[0]];
			// A pre-sell row shows "PRE-SELL" on the disabled button; upper-casing the status lets
			// any letter case match.
			if (xrefItem.ProductStatus.ToUpper() == "PRE-SELL")
			{
				btnSwap.Text = "PRE-SELL";
				btnSwap.Enabled = false;
				return;
			}
			else
			{
				btnSwap.Text = "Swap";
				string swapOrderCd = xrefItem.SupplierSKU;
				// Choosing the current order code again would be no swap, so the button stays
				// disabled for it. For example, with current "123", row "123" gives false and row
				// "456" gives true.
				btnSwap.Enabled = swapOrderCd != _currentOrderCd;
				return;
			}

		}

	}
}
