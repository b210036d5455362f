/*
 * Lets the user pick an earlier order for a supplier from a list fetched from the order service,
 * filtered by status and delivery date, with the order passed in left out. RefreshOrders rebuilds
 * the list rows and _orderHeaders together, at construction and whenever either combo changes. The
 * selection handler and Choose both use a list row index to look up an entry in that array. Choose
 * stores the picked id in SelectedOrderId and closes. Back and Esc close without setting it, so
 * the caller sees 0 unless an order was chosen.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using CydeRex.Lib;
using CydeRex.Biz;
using CydeRex.Biz.Order;
using OpenNETCF.Windows.Forms;
using OpenNETCF.Drawing;

namespace Ordering
{
	/// <summary>
	/// Summary description for PickOrderForm.
	/// </summary>
	public class PickOrderForm : System.Windows.Forms.Form, IEscKey
	{
		private string _supplierId;
		/// <summary>
		/// This order is left out of the list, so the current order cannot be picked as its own
		/// previous order.
		/// </summary>
		private int _orderId;
		private int _selectedOrderId;
		/// <summary>
		/// Holds the headers in the same order as the rows of ordersListview, so a row index is
		/// also an index into this array.
		/// </summary>
		private CydeRex.Biz.Order.OrderHeader[] _orderHeaders;
		private System.Windows.Forms.Label casesLabel;
		private System.Windows.Forms.CheckBox absCheckbox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListView ordersListview;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.Panel messagePanel;
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button chooseButton;
		private System.Windows.Forms.Label label1;
		private OpenNETCF.Windows.Forms.ComboBox2 orderStatusCombo;
		private System.Windows.Forms.Label orderIdLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private OpenNETCF.Windows.Forms.ComboBox2 whenCombo;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label messageLabel;
		public PickOrderForm(string supplierId, int orderId)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The ids are stored before the combos are set, because a selection change handler
			// runs RefreshOrders, which reads them.
			_supplierId = supplierId;
			_orderId = orderId;

			orderStatusCombo.SelectedIndex = 0;
			whenCombo.SelectedIndex = 0;

			RefreshOrders();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Removed for CF
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.backButton = new System.Windows.Forms.Button();
			this.casesLabel = new System.Windows.Forms.Label();
			this.absCheckbox = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.ordersListview = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.messagePanel = new System.Windows.Forms.Panel();
			this.serverLabel = new System.Windows.Forms.Label();
			this.messageLabel = new System.Windows.Forms.Label();
			this.chooseButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.orderStatusCombo = new OpenNETCF.Windows.Forms.ComboBox2(this.components);
			this.orderIdLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.whenCombo = new OpenNETCF.Windows.Forms.ComboBox2(this.components);
			this.messagePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// backButton
			// 
			this.backButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.backButton.Location = new System.Drawing.Point(0, 544);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(144, 60);
			this.backButton.TabIndex = 15;
			this.backButton.Text = "Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// casesLabel
			// 
			this.casesLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.casesLabel.Location = new System.Drawing.Point(298, 459);
			this.casesLabel.Name = "casesLabel";
			this.casesLabel.Size = new System.Drawing.Size(80, 30);
			// 
			// absCheckbox
			// 
			this.absCheckbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.absCheckbox.Location = new System.Drawing.Point(378, 459);
			this.absCheckbox.Name = "absCheckbox";
			this.absCheckbox.Size = new System.Drawing.Size(94, 30);
			this.absCheckbox.TabIndex = 10;
			this.absCheckbox.Text = "ABS";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(210, 459);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 30);
			this.label3.Text = "Cases:";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(6, 459);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 30);
			this.label2.Text = "Order #:";
			// 
			// ordersListview
			// 
			this.ordersListview.Columns.Add(this.columnHeader1);
			this.ordersListview.Columns.Add(this.columnHeader2);
			this.ordersListview.Columns.Add(this.columnHeader3);
			this.ordersListview.Columns.Add(this.columnHeader4);
			this.ordersListview.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ordersListview.FullRowSelect = true;
			this.ordersListview.Location = new System.Drawing.Point(2, 108);
			this.ordersListview.Name = "ordersListview";
			this.ordersListview.Size = new System.Drawing.Size(478, 345);
			this.ordersListview.TabIndex = 13;
			this.ordersListview.View = System.Windows.Forms.View.Details;
			this.ordersListview.SelectedIndexChanged += new System.EventHandler(this.ordersListview_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Deliv. Dt.";
			this.columnHeader1.Width = 130;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Supplier";
			this.columnHeader2.Width = 140;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "PO #";
			this.columnHeader3.Width = 110;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Cases";
			this.columnHeader4.Width = 90;
			// 
			// messagePanel
			// 
			this.messagePanel.BackColor = System.Drawing.Color.DimGray;
			this.messagePanel.Controls.Add(this.serverLabel);
			this.messagePanel.Controls.Add(this.messageLabel);
			this.messagePanel.Location = new System.Drawing.Point(2, 495);
			this.messagePanel.Name = "messagePanel";
			this.messagePanel.Size = new System.Drawing.Size(482, 48);
			// 
			// serverLabel
			// 
			this.serverLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.serverLabel.ForeColor = System.Drawing.Color.White;
			this.serverLabel.Location = new System.Drawing.Point(384, 8);
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size(96, 32);
			this.serverLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// messageLabel
			// 
			this.messageLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.messageLabel.ForeColor = System.Drawing.Color.White;
			this.messageLabel.Location = new System.Drawing.Point(0, 8);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(366, 32);
			this.messageLabel.Text = "Ready.";
			// 
			// chooseButton
			// 
			this.chooseButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.chooseButton.Location = new System.Drawing.Point(336, 544);
			this.chooseButton.Name = "chooseButton";
			this.chooseButton.Size = new System.Drawing.Size(144, 60);
			this.chooseButton.TabIndex = 6;
			this.chooseButton.Text = "Choose";
			this.chooseButton.Click += new System.EventHandler(this.chooseButton_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(6, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(114, 50);
			this.label1.Text = "Previous Order:";
			// 
			// orderStatusCombo
			// 
			this.orderStatusCombo.Items.Add("Sent");
			this.orderStatusCombo.Items.Add("Closed");
			this.orderStatusCombo.Items.Add("Open");
			this.orderStatusCombo.Location = new System.Drawing.Point(306, 12);
			this.orderStatusCombo.Name = "orderStatusCombo";
			this.orderStatusCombo.Size = new System.Drawing.Size(166, 41);
			this.orderStatusCombo.TabIndex = 4;
			this.orderStatusCombo.SelectedIndexChanged += new System.EventHandler(this.orderStatusCombo_SelectedIndexChanged);
			// 
			// orderIdLabel
			// 
			this.orderIdLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.orderIdLabel.Location = new System.Drawing.Point(118, 459);
			this.orderIdLabel.Name = "orderIdLabel";
			this.orderIdLabel.Size = new System.Drawing.Size(80, 30);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(216, 22);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(84, 22);
			this.label5.Text = "Status:";
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label6.Location = new System.Drawing.Point(216, 66);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(84, 22);
			this.label6.Text = "Deliv Dt:";
			// 
			// whenCombo
			// 
			this.whenCombo.Items.Add("Last 7 Days");
			this.whenCombo.Items.Add("Any Date");
			this.whenCombo.Location = new System.Drawing.Point(306, 56);
			this.whenCombo.Name = "whenCombo";
			this.whenCombo.Size = new System.Drawing.Size(166, 41);
			this.whenCombo.TabIndex = 0;
			this.whenCombo.SelectedIndexChanged += new System.EventHandler(this.whenCombo_SelectedIndexChanged);
			// 
			// PickOrderForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(480, 604);
			this.ControlBox = false;
			this.Controls.Add(this.whenCombo);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.orderIdLabel);
			this.Controls.Add(this.orderStatusCombo);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.chooseButton);
			this.Controls.Add(this.casesLabel);
			this.Controls.Add(this.absCheckbox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.ordersListview);
			this.Controls.Add(this.messagePanel);
			this.Controls.Add(this.backButton);
			this.Location = new System.Drawing.Point(0, 52);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PickOrderForm";
			this.Text = "PickOrderForm";
			this.Load += new System.EventHandler(this.PickOrderForm_Load);
			this.messagePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void HandleBack()
		{
			Close();
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			HandleBack();
		}

		private void PickOrderForm_Load(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}

		private void RefreshOrders()
		{
			SetWait("Loading orders...");

			ordersListview.Items.Clear();

			GetOrderListRequest req = new GetOrderListRequest();
			req.SupplierId = _supplierId;

			switch ( orderStatusCombo.SelectedIndex )
			{
				case 0:
					req.OrderStatus = "14"; // sent
					break;

				case 1:
					req.OrderStatus = "7"; // closed
					break;

				case 2:
					req.OrderStatus = "4"; // open
					break;
			}

			// Last 7 Days starts at today's midnight minus seven days, and Any Date starts at a
			// fixed early date. Both leave the end of the range open.
			if ( whenCombo.SelectedIndex == 0 )
			{
				req.StartDate = DateTime.Today.AddDays( -7 );
				req.EndDate = DateTime.MaxValue;
			}
			else
			{
				req.StartDate = new DateTime( 1900, 1, 1 );
				req.EndDate = DateTime.MaxValue;
			}

			GetOrderListResponse resp = WebRefHelper.OrderService.GetOrders( req );
			// Filled only with headers that get a row, so skipping the excluded order does not
			// shift the row-to-header mapping.
			ArrayList shownHeaders = new ArrayList();
			if ( resp.Orders != null && resp.Orders.Length > 0 )
			{
				foreach ( OrderHeader header in resp.Orders )
				{
					if ( header.OrderId == _orderId )
						continue;

					shownHeaders.Add( header );

					string[] values = new string[]
						{
							string.Format( "{0:MM/dd/yy}", header.DeliveryDate ),
							header.SupplierName,
							header.Ponumber,
							string.Format( "{0:n0}", header.CaseCount )
						};

					ListViewItem item = new ListViewItem( values );
					ordersListview.Items.Add( item );
				}
			}
			_orderHeaders = (OrderHeader[]) shownHeaders.ToArray( typeof( OrderHeader ) );
			if ( ordersListview.Items.Count > 0 )
			{
				ordersListview.Focus();
				ordersListview.Items[ 0 ].Selected = true;

				// After the first row is selected, sends a Down key press and then its release
				// (flag 2 marks key up) to the focused list.
				NativeMethods.keybd_event( Globals.VK_DOWN, 0x0, 0, 0 );
				NativeMethods.keybd_event( Globals.VK_DOWN, 0x0, 2, 0 );
			}

			SetReady();
		}

		private void SetWait( string message )
		{
			messageLabel.Text = message;
			// Update repaints the label at once, so the message shows before the blocking service
			// call returns.
			messageLabel.Update();
			Cursor.Current = Cursors.WaitCursor;
		}

		private void SetReady()
		{
			messageLabel.Text = "Ready.";
			messageLabel.Update();
			Cursor.Current = Cursors.Default;
		}

		private void ordersListview_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The details are cleared first, so they stay blank when the selection is removed or
			// the list is empty.
			orderIdLabel.Text = "";
			casesLabel.Text = "";
			absCheckbox.Checked = false;

			if ( ordersListview.Items.Count == 0 )
				return;

			if ( ordersListview.SelectedIndices.Count == 0 )
				return;

			int index = ordersListview.SelectedIndices[ 0 ];
			orderIdLabel.Text = _orderHeaders[ index ].OrderId.ToString( "n0" );
			casesLabel.Text = _orderHeaders[ index ].CaseCount.ToString( "n0" );
			absCheckbox.Checked = _orderHeaders[ index ].AdvancedBuy;
		}

		private void orderStatusCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			RefreshOrders();
		}

		private void whenCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			RefreshOrders();
		}

		private void chooseButton_Click(object sender, System.EventArgs e)
		{
			if ( ordersListview.Items.Count == 0 )
				return;

			if ( ordersListview.SelectedIndices.Count == 0 )
				return;

			int index = ordersListview.SelectedIndices[ 0 ];
			// DialogResult is not set here. The caller reads SelectedOrderId after the form
			// closes.
			SelectedOrderId = _orderHeaders[ index ].OrderId;

			Close();
		}

		public int SelectedOrderId
		{
			get { return _selectedOrderId; }
			set { _selectedOrderId = value; }
		}

		#region IEscKey Members

		public void HandleEscKey()
		{
			HandleBack();
		}

		#endregion
	}
}
