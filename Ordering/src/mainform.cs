/*
 * Main order-list screen. On load it checks configuration, reads system options and verifies the
 * logged-on user before it shows the server name and loads orders. Orders are fetched as either
 * open or closed, depending on the radio buttons. Each fetched header is kept in _orderHeaders in
 * the same order as the list rows, so a selected row index picks its header for the detail labels
 * and for opening OrderHeaderForm. New creates an order for a chosen supplier through the order
 * service, and every order dialog is followed by a full list reload.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CydeRex.Biz;
using CydeRex.Biz.List;
using CydeRex.Biz.Order;
using CydeRex.Lib;
using OpenNETCF.Windows.Forms;

namespace Ordering
{
	public class MainForm : Form, IEscKey
	{
        /// <summary>
        /// Row i of ordersListview is built from element i of this array, and both are replaced on
        /// every RefreshOrders, so the selection index can be used directly here.
        /// </summary>
        private OrderHeader[] _orderHeaders;

	    private Panel messagePanel;
        private Label serverLabel;
        private Label messageLabel;
        private Button quitButton;
        private Label orderCountLabel;
        private Button refreshButton;
        private Button newButton;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ListView ordersListview;
        private Button openButton;
        private Label label2;
        private CheckBox absCheckbox;
        private Label orderIdLabel;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader3;

        private Department[] _depts;
        /// <summary>
        /// Lazy cache: the first read calls the list service with a status message shown, and later
        /// reads return the stored array; a null result leaves the cache empty, so the next read
        /// calls the service again.
        /// </summary>
        private Department[] DepartmentList
        {
            get
            {
                if (_depts == null)
                {
                    SetWait("Loading departments...");
                    _depts = WebRefHelper.ListService.GetListOfDepartments();
                    SetReady();
                }
                return _depts;
            }
        }

        private GetSupplierListResponse _supplierList;
        /// <summary>
        /// Cached the same way as DepartmentList; the first New click pays the service call.
        /// </summary>
        private GetSupplierListResponse SupplierList
        {
            get
            {
                if (_supplierList == null)
                {
                    SetWait("Loading suppliers...");
                    _supplierList = WebRefHelper.ListService.GetOrderableSuppliers();
                    SetReady();
                }
                return _supplierList;
            }
        }
        private Panel loadingPanel;
        private Label loadingLabel;
        private RadioButton rbOpen;
        private RadioButton rbClosed;
        private CheckBox chkCustomMixFlg;

		public MainForm()
		{
			InitializeComponent();

            // The designer places loadingPanel at x=600, outside the 480-wide client area; moving
            // it to the origin lets it cover the form until MainForm_Load hides it.
            loadingPanel.Location = new Point(0, 0);

            // Replaces the 7pt designer font for the list with 9pt.
            ordersListview.Font = new Font("Tahoma", 9, FontStyle.Regular);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.messagePanel = new System.Windows.Forms.Panel();
            this.serverLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.quitButton = new System.Windows.Forms.Button();
            this.orderCountLabel = new System.Windows.Forms.Label();
            this.refreshButton = new System.Windows.Forms.Button();
            this.newButton = new System.Windows.Forms.Button();
            this.ordersListview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.openButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.absCheckbox = new System.Windows.Forms.CheckBox();
            this.orderIdLabel = new System.Windows.Forms.Label();
            this.loadingPanel = new System.Windows.Forms.Panel();
            this.loadingLabel = new System.Windows.Forms.Label();
            this.rbOpen = new System.Windows.Forms.RadioButton();
            this.rbClosed = new System.Windows.Forms.RadioButton();
            this.chkCustomMixFlg = new System.Windows.Forms.CheckBox();
            this.messagePanel.SuspendLayout();
            this.loadingPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // messagePanel
            // 
            this.messagePanel.BackColor = System.Drawing.Color.DimGray;
            this.messagePanel.Controls.Add(this.serverLabel);
            this.messagePanel.Controls.Add(this.messageLabel);
            this.messagePanel.Location = new System.Drawing.Point(-1, 496);
            this.messagePanel.Name = "messagePanel";
            this.messagePanel.Size = new System.Drawing.Size(484, 48);
            // 
            // serverLabel
            // 
            this.serverLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.serverLabel.ForeColor = System.Drawing.Color.White;
            this.serverLabel.Location = new System.Drawing.Point(330, 12);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(150, 32);
            this.serverLabel.Text = "192.168.127.127";
            this.serverLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // messageLabel
            // 
            this.messageLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.messageLabel.ForeColor = System.Drawing.Color.White;
            this.messageLabel.Location = new System.Drawing.Point(0, 10);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(332, 32);
            this.messageLabel.Text = "Ready.";
            // 
            // quitButton
            // 
            this.quitButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.quitButton.Location = new System.Drawing.Point(-1, 544);
            this.quitButton.Name = "quitButton";
            this.quitButton.Size = new System.Drawing.Size(161, 60);
            this.quitButton.TabIndex = 14;
            this.quitButton.Text = "Quit";
            this.quitButton.Click += new System.EventHandler(this.quitButton_Click);
            // 
            // orderCountLabel
            // 
            this.orderCountLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.orderCountLabel.Location = new System.Drawing.Point(5, 10);
            this.orderCountLabel.Name = "orderCountLabel";
            this.orderCountLabel.Size = new System.Drawing.Size(102, 30);
            this.orderCountLabel.Text = "Orders:";
            // 
            // refreshButton
            // 
            this.refreshButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.refreshButton.Location = new System.Drawing.Point(350, 5);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(127, 40);
            this.refreshButton.TabIndex = 11;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // newButton
            // 
            this.newButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.newButton.Location = new System.Drawing.Point(159, 544);
            this.newButton.Name = "newButton";
            this.newButton.Size = new System.Drawing.Size(161, 60);
            this.newButton.TabIndex = 10;
            this.newButton.Text = "New";
            this.newButton.Click += new System.EventHandler(this.newButton_Click);
            // 
            // ordersListview
            // 
            this.ordersListview.Columns.Add(this.columnHeader1);
            this.ordersListview.Columns.Add(this.columnHeader2);
            this.ordersListview.Columns.Add(this.columnHeader3);
            this.ordersListview.Columns.Add(this.columnHeader4);
            this.ordersListview.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.ordersListview.FullRowSelect = true;
            this.ordersListview.Location = new System.Drawing.Point(5, 48);
            this.ordersListview.Name = "ordersListview";
            this.ordersListview.Size = new System.Drawing.Size(472, 386);
            this.ordersListview.TabIndex = 9;
            this.ordersListview.View = System.Windows.Forms.View.Details;
            this.ordersListview.SelectedIndexChanged += new System.EventHandler(this.ordersListview_SelectedIndexChanged);
            this.ordersListview.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ordersListview_KeyDown_1);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Deliv. Dt.";
            this.columnHeader1.Width = 112;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Supplier";
            this.columnHeader2.Width = 150;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "PO #";
            this.columnHeader3.Width = 100;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Cs";
            this.columnHeader4.Width = 90;
            // 
            // openButton
            // 
            this.openButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.openButton.Location = new System.Drawing.Point(319, 544);
            this.openButton.Name = "openButton";
            this.openButton.Size = new System.Drawing.Size(161, 60);
            this.openButton.TabIndex = 8;
            this.openButton.Text = "Open";
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(3, 451);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 32);
            this.label2.Text = "Order #:";
            // 
            // absCheckbox
            // 
            this.absCheckbox.Enabled = false;
            this.absCheckbox.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.absCheckbox.Location = new System.Drawing.Point(199, 451);
            this.absCheckbox.Name = "absCheckbox";
            this.absCheckbox.Size = new System.Drawing.Size(85, 32);
            this.absCheckbox.TabIndex = 5;
            this.absCheckbox.Text = "Abs";
            // 
            // orderIdLabel
            // 
            this.orderIdLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.orderIdLabel.Location = new System.Drawing.Point(105, 451);
            this.orderIdLabel.Name = "orderIdLabel";
            this.orderIdLabel.Size = new System.Drawing.Size(88, 32);
            // 
            // loadingPanel
            // 
            this.loadingPanel.BackColor = System.Drawing.Color.White;
            this.loadingPanel.Controls.Add(this.loadingLabel);
            this.loadingPanel.Enabled = false;
            this.loadingPanel.Location = new System.Drawing.Point(600, 0);
            this.loadingPanel.Name = "loadingPanel";
            this.loadingPanel.Size = new System.Drawing.Size(480, 604);
            // 
            // loadingLabel
            // 
            this.loadingLabel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.loadingLabel.Location = new System.Drawing.Point(0, 194);
            this.loadingLabel.Name = "loadingLabel";
            this.loadingLabel.Size = new System.Drawing.Size(480, 102);
            this.loadingLabel.Text = "Loading...";
            this.loadingLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // rbOpen
            // 
            this.rbOpen.Checked = true;
            this.rbOpen.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rbOpen.Location = new System.Drawing.Point(132, 5);
            this.rbOpen.Name = "rbOpen";
            this.rbOpen.Size = new System.Drawing.Size(106, 40);
            this.rbOpen.TabIndex = 16;
            this.rbOpen.Text = "Open";
            this.rbOpen.Click += new System.EventHandler(this.rbOpen_Click);
            // 
            // rbClosed
            // 
            this.rbClosed.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rbClosed.Location = new System.Drawing.Point(233, 5);
            this.rbClosed.Name = "rbClosed";
            this.rbClosed.Size = new System.Drawing.Size(118, 40);
            this.rbClosed.TabIndex = 17;
            this.rbClosed.TabStop = false;
            this.rbClosed.Text = "Closed";
            this.rbClosed.Click += new System.EventHandler(this.rbClosed_Click);
            // 
            // chkCustomMixFlg
            // 
            this.chkCustomMixFlg.Enabled = false;
            this.chkCustomMixFlg.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.chkCustomMixFlg.Location = new System.Drawing.Point(311, 451);
            this.chkCustomMixFlg.Name = "chkCustomMixFlg";
            this.chkCustomMixFlg.Size = new System.Drawing.Size(166, 32);
            this.chkCustomMixFlg.TabIndex = 24;
            this.chkCustomMixFlg.Text = "Custom Mix";
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(480, 604);
            this.ControlBox = false;
            this.Controls.Add(this.loadingPanel);
            this.Controls.Add(this.chkCustomMixFlg);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.rbClosed);
            this.Controls.Add(this.rbOpen);
            this.Controls.Add(this.orderIdLabel);
            this.Controls.Add(this.absCheckbox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.openButton);
            this.Controls.Add(this.ordersListview);
            this.Controls.Add(this.newButton);
            this.Controls.Add(this.orderCountLabel);
            this.Controls.Add(this.quitButton);
            this.Controls.Add(this.messagePanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
            this.Location = new System.Drawing.Point(0, 52);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "Ordering";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.messagePanel.ResumeLayout(false);
            this.loadingPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        private void MainForm_Load(object sender, System.EventArgs e)
        {
            // Paints the form and the covering loading panel before the blocking configuration,
            // login and service calls below run.
            Show();
            Update();

            Utils.ValidateConfiguration();
            WebRefHelper.ReadSystemOptionsFromRegistry();
            loadingLabel.Text = "Logging in...";
            loadingLabel.Update();
            // When verification fails, TerminateProcess is called and the loading panel is never
            // hidden; orders load only after a successful login.
            if (!WebRefHelper.VerifyCurrentLogonUser())
            {
                NativeMethods.TerminateProcess(66u, 0,
                    "login failed (Ordering/MainForm)");
            }
            else
            {
                ShowServer();
                RefreshOrders();
                loadingPanel.Hide();
            }
        }

        private void ShowServer()
        {
            SimpleConfig config = new SimpleConfig(Utils.SharedConfigFile);
            serverLabel.Text = config.GetString("Server");
        }

        private static void HandleQuit()
        {
            Application.Exit();
        }

        private void quitButton_Click(object sender, System.EventArgs e)
        {
            HandleQuit();
        }

        private void newButton_Click(object sender, System.EventArgs e)
        {
            // Any result other than OK disposes the chooser and returns without contacting the
            // order service.
            ChooseVendorForm f1 = new ChooseVendorForm(SupplierList.Suppliers);
            DialogResult dialogRes = Dialogs.ShowDialog(f1);
            Application.DoEvents();
            if (dialogRes != DialogResult.OK)
            {
                f1.Dispose();
                return;
            }

            OrderHeaderForm f2 = null;
            using (Cursor2 myCursor = new Cursor2())
            {
                CreateOrderRequest req = new CreateOrderRequest();
                req.OrderHeader = new OrderHeader();
                // The supplier id is read before f1 is disposed.
                req.OrderHeader.SupplierId = f1.SelectedSupplierId;
                f1.Dispose();
                CreateOrderResponse createRes = WebRefHelper.OrderService.CreateOrder(req);

                // The form is built while Cursor2 is active, but it is shown after that block
                // ends; the reload afterwards adds the new order to the list.
                f2 = new OrderHeaderForm(createRes.OrderHeader.OrderId);
            }
            Dialogs.ShowDialog(f2, true);
            RefreshOrders();
        }

        private void SetWait(string message)
        {
            messageLabel.Text = message;
            messageLabel.Update();
        }

        private void SetReady()
        {
            messageLabel.Text = "Ready.";
            messageLabel.Update();
        }

        /// <summary>
        /// Rebuilds the list from the server for whichever state rbOpen selects. If Orders is null
        /// or empty, no rows are added and the label reads "0 Orders". A row shows the date as
        /// MM/dd/yy, the supplier as "Id-Name", and the case count with group separators, so 1234
        /// is shown as 1,234 in a culture that uses commas.
        /// </summary>
        private void RefreshOrders()
        {
            using (Cursor2 myCursor = new Cursor2())
            {
                SetWait("Loading orders...");
                ordersListview.Items.Clear();
                GetOrderListResponse res = null;
                if (rbOpen.Checked == true)
                    res = WebRefHelper.OrderService.GetOpenOrderList();
                else
                    res = WebRefHelper.OrderService.GetClosedOrderList();
                _orderHeaders = res.Orders;

                if (res.Orders != null && res.Orders.Length > 0)
                {
                    foreach (OrderHeader o in res.Orders)
                    {
                        ListViewItem item = new ListViewItem(new String[]
                        {
                            string.Format("{0:MM/dd/yy}", o.DeliveryDate),
                            string.Format("{0}-{1}", o.SupplierId, o.SupplierName),
                            o.Ponumber,
                            string.Format("{0:n0}", o.CaseCount)
                        });
                        ordersListview.Items.Add(item);
                    }
                }
                if (ordersListview.Items.Count > 0)
                {
                    ordersListview.Focus();
                    ordersListview.Items[0].Selected = true;
                    // After the first row is selected, a Down key press and release is sent to the
                    // focused list.
                    NativeMethods.keybd_event(Globals.VK_DOWN, 0, 0, 0);
                    NativeMethods.keybd_event(Globals.VK_DOWN, 0, NativeMethods.KEYEVENTF_KEYUP, 0);
                }
                orderCountLabel.Text = string.Format("{0:n0} Orders", ordersListview.Items.Count);
                SetReady();
            }
        }

        private void refreshButton_Click(object sender, System.EventArgs e)
        {
            RefreshOrders();
        }

        private void ordersListview_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                OpenFocusedOrder();
        }

        private void openButton_Click(object sender, System.EventArgs e)
        {
            OpenFocusedOrder();
        }

        private void OpenFocusedOrder()
        {
            // Nothing is opened when no row is selected.
            if (ordersListview.SelectedIndices.Count == 0)
                return;

            OrderHeaderForm f1 = null;
            using (Cursor2 myCursor = new Cursor2())
            {
                // Only the first selected row is used; its index is valid in _orderHeaders because
                // both come from the same fetch.
                int focusedIndex = ordersListview.SelectedIndices[0];
                int orderId = _orderHeaders[focusedIndex].OrderId;

                f1 = new OrderHeaderForm(orderId);
            }
            Dialogs.ShowDialog(f1, true);
            // The list is reloaded after the dialog closes, so any changes to the order are shown.
            RefreshOrders();
        }

        private void ordersListview_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The details are cleared first, so they stay blank when the list is empty or nothing
            // is selected.
            orderIdLabel.Text = "";
            absCheckbox.Checked = false;
            chkCustomMixFlg.Checked = false;

            if (ordersListview.Items.Count == 0)
                return;

            if (ordersListview.SelectedIndices.Count == 0)
                return;

            int focusedIndex = ordersListview.SelectedIndices[0];
            orderIdLabel.Text = _orderHeaders[focusedIndex].OrderId.ToString("n0");
            absCheckbox.Checked = _orderHeaders[focusedIndex].AdvancedBuy;
            chkCustomMixFlg.Checked = _orderHeaders[focusedIndex].CustomMix;
        }

        #region IEscKey Members

        /// <summary>
        /// Escape quits the application, the same as the Quit button.
        /// </summary>
        public void HandleEscKey()
        {
            HandleQuit();
        }

        #endregion

        private void ordersListview_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                OpenFocusedOrder();
                // Marking Enter as handled stops the list view from processing the key any
                // further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each click reloads the list, even when Open was already checked.
        /// </summary>
        private void rbOpen_Click(object sender, System.EventArgs e)
        {
            RefreshOrders();
        }

        /// <summary>
        /// Switches the list to closed orders by reloading with rbOpen unchecked.
        /// </summary>
        private void rbClosed_Click(object sender, System.EventArgs e)
        {
            RefreshOrders();
        }
	}
}
