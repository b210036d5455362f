/*
 * Shows one order's header, fetched from the order service by id, and lets the user edit its
 * delivery date, PO number, ABS and custom mix flags and closed state, then write them back. Load
 * fills the controls and keeps the returned header in _ordHeader; every edit handler sets the
 * dirty flag. SaveOrder rereads the order's status before copying control values onto the kept
 * header. Scan saves pending edits, opens the detail screen and reloads the header afterwards,
 * while Transmit sends a closed order with a longer timeout. Back and Esc share one exit path that
 * offers to save.
 */
namespace Ordering
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using CydeRex.Biz;
    using CydeRex.Biz.Order;
    using OpenNETCF.Windows.Forms;
    using CydeRex.Lib;
    
    /// <summary>
    /// Implements IEscKey so the Esc key takes the same route as the Back button.
    /// </summary>
    public class OrderHeaderForm : System.Windows.Forms.Form, CydeRex.Lib.IEscKey
    {
        /// <summary>
        /// Two uses: SetEnabled shows this text while the order is closed, and SaveOrder compares a
        /// failed update's message with it, closing the form only on an exact match, so any change
        /// to the wording stops that match.
        /// </summary>
        const string ORDER_NOT_UPDATABLE_MESSAGE = "Order may be transmitted.\r\n\r\nTo modify, uncheck 'Order is Closed'";
        /// <summary>
        /// Stays null until GetOrderHeader succeeds; SaveOrder writes control values onto this
        /// object and SetEnabled reads its status.
        /// </summary>
        OrdHeaderExt _ordHeader = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox absCheckBox;
        private System.Windows.Forms.Button scanButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox poNumberTextbox;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.CheckBox closedCheckbox;
        private System.Windows.Forms.Label label8;		
        private OpenNETCF.Windows.Forms.BatteryMonitor batteryMonitor1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DateTimePicker deliveryDateDateTimePicker;
        private System.Windows.Forms.Label orderIdLabel;
        private System.Windows.Forms.Label supplierLabel;
        private System.Windows.Forms.Label lblCaseCount;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.CheckBox chkTotalUnit;
        private System.Windows.Forms.Label lblLineCount;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblTotalCost;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Panel pnlSending;
        private System.Windows.Forms.Label lblSending;
        private System.Windows.Forms.Label label5;

        /// <summary>
        /// Set by every edit handler, and cleared after loading and after a successful save.
        /// </summary>
        private bool _isDirty = false;
        /// <summary>
        /// Identifies the order in every service call this form makes.
        /// </summary>
        int _orderId = -1;

        /// <summary>
        /// Only stores the id; the header is fetched later, in the Load handler.
        /// </summary>
        public OrderHeaderForm(int orderId)
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
            _orderId = orderId; 
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.absCheckBox = new System.Windows.Forms.CheckBox();
            this.poNumberTextbox = new System.Windows.Forms.TextBox();
            this.scanButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.saveButton = new System.Windows.Forms.Button();
            this.closedCheckbox = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();        
            this.batteryMonitor1 = new OpenNETCF.Windows.Forms.BatteryMonitor(this.components);
            this.deliveryDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.orderIdLabel = new System.Windows.Forms.Label();
            this.supplierLabel = new System.Windows.Forms.Label();
            this.lblCaseCount = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.chkTotalUnit = new System.Windows.Forms.CheckBox();
            this.lblLineCount = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblTotalCost = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSend = new System.Windows.Forms.Button();
            this.pnlSending = new System.Windows.Forms.Panel();
            this.lblSending = new System.Windows.Forms.Label();            
            this.panel1.SuspendLayout();
            this.pnlSending.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(204,18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 30);
            this.label2.Text = "Supplier";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(172, 30);
            this.label4.Text = "Delivery Date";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(20, 151);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(160, 30);
            this.label5.Text = "PO #";
            // 
            // absCheckBox
            // 
            this.absCheckBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.absCheckBox.Location = new System.Drawing.Point(196, 195);
            this.absCheckBox.Name = "absCheckBox";
            this.absCheckBox.Size = new System.Drawing.Size(256, 30);
            this.absCheckBox.TabIndex = 2;
            this.absCheckBox.Text = "ABS Order";
            this.absCheckBox.CheckStateChanged += new System.EventHandler(this.absCheckBox_CheckStateChanged);
            this.absCheckBox.Click += new System.EventHandler(this.absCheckBox_Click);
            // 
            // poNumberTextbox
            // 
            this.poNumberTextbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.poNumberTextbox.Location = new System.Drawing.Point(204, 143);
            this.poNumberTextbox.Name = "poNumberTextbox";
            this.poNumberTextbox.Size = new System.Drawing.Size(256, 38);
            this.poNumberTextbox.TabIndex = 1;
            this.poNumberTextbox.TextChanged += new System.EventHandler(this.poNumberTextbox_TextChanged);
            // 
            // scanButton
            // 
            this.scanButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.scanButton.Location = new System.Drawing.Point(319, 543);
            this.scanButton.Name = "scanButton";
            this.scanButton.Size = new System.Drawing.Size(161, 60);
            this.scanButton.TabIndex = 6;
            this.scanButton.Text = "Scan";
            this.scanButton.Click += new System.EventHandler(this.scanButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.closeButton.Location = new System.Drawing.Point(0, 543);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(161, 60);
            this.closeButton.TabIndex = 7;
            this.closeButton.Text = "Back";            
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(20, 18);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(128, 30);
            this.label7.Text = "Order Id";
            // 
            // saveButton
            // 
            this.saveButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.saveButton.Location = new System.Drawing.Point(159, 543);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(161, 60);
            this.saveButton.TabIndex = 5;
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // closedCheckbox
            // 
            this.closedCheckbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); 
            this.closedCheckbox.Location = new System.Drawing.Point(196, 285);
            this.closedCheckbox.Name = "closedCheckbox";
            this.closedCheckbox.Size = new System.Drawing.Size(256, 30);
            this.closedCheckbox.TabIndex = 4;
            this.closedCheckbox.Text = "Order is Closed";
            this.closedCheckbox.CheckStateChanged += new System.EventHandler(this.closedCheckbox_CheckStateChanged);
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label8.Location = new System.Drawing.Point(11, 46);
            this.label8.Name = "label8";            
            this.label8.Size = new System.Drawing.Size(122, 24);
            this.label8.Text = "Cases";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // deliveryDateDateTimePicker
            // 
            this.deliveryDateDateTimePicker.CustomFormat = "MM/dd/yyyy";
            this.deliveryDateDateTimePicker.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.deliveryDateDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.deliveryDateDateTimePicker.Location = new System.Drawing.Point(204, 96);
            this.deliveryDateDateTimePicker.Name = "deliveryDateDateTimePicker";            
            this.deliveryDateDateTimePicker.Size = new System.Drawing.Size(256, 33);
            this.deliveryDateDateTimePicker.TabIndex = 0;
            this.deliveryDateDateTimePicker.Value = new System.DateTime(2009, 10, 22, 0, 0, 0, 0);
            this.deliveryDateDateTimePicker.ValueChanged += new System.EventHandler(this.deliveryDateDateTimePicker_ValueChanged_1);
            this.deliveryDateDateTimePicker.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.deliveryDateDateTimePicker_KeyPress);
            // 
            // orderIdLabel
            // 
            this.orderIdLabel.ForeColor = System.Drawing.Color.Blue;
            this.orderIdLabel.Location = new System.Drawing.Point(20, 50);
            this.orderIdLabel.Name = "orderIdLabel";
            this.orderIdLabel.Size = new System.Drawing.Size(128, 30);
            this.orderIdLabel.Text = "9,999,999";
            // 
            // supplierLabel
            // 
            this.supplierLabel.ForeColor = System.Drawing.Color.Blue;
            this.supplierLabel.Location = new System.Drawing.Point(204, 48);
            this.supplierLabel.Name = "supplierLabel";
            this.supplierLabel.Size = new System.Drawing.Size(256, 30);
            this.supplierLabel.Text = "1-Northwind Grocery";            
            // 
            // lblCaseCount
            // 
            this.lblCaseCount.Location = new System.Drawing.Point(11, 16);
            this.lblCaseCount.Name = "lblCaseCount";
            this.lblCaseCount.Size = new System.Drawing.Size(122, 30);
            this.lblCaseCount.Text = "9,999,999";
            this.lblCaseCount.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(0, 453);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(480,89);
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // chkTotalUnit
            // 
            this.chkTotalUnit.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.chkTotalUnit.Location = new System.Drawing.Point(196, 239);
            this.chkTotalUnit.Name = "chkTotalUnit";
            this.chkTotalUnit.Size = new System.Drawing.Size(256, 30);
            this.chkTotalUnit.TabIndex = 3;
            this.chkTotalUnit.Text = "Custom Mix";
            this.chkTotalUnit.CheckStateChanged += new System.EventHandler(this.chkTotalUnit_CheckStateChanged);
            // 
            // lblLineCount
            // 
            this.lblLineCount.Location = new System.Drawing.Point(157, 16);
            this.lblLineCount.Name = "lblLineCount";
            this.lblLineCount.Size = new System.Drawing.Size(122, 30);
            this.lblLineCount.Text = "9,999,999";
            this.lblLineCount.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(157, 46);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(122, 24);
            this.label3.Text = "Lines";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblTotalCost
            // 
            this.lblTotalCost.Location = new System.Drawing.Point(310, 16);
            this.lblTotalCost.Name = "lblTotalCost";
            this.lblTotalCost.Size = new System.Drawing.Size(122, 30);
            this.lblTotalCost.Text = "9,999,999";
            this.lblTotalCost.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label6.Location = new System.Drawing.Point(310, 46);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(122, 24);
            this.label6.Text = "Est. Cost";
            this.label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.FromArgb(255, 255, 192);
            this.panel1.Controls.Add(this.lblTotalCost);
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.lblCaseCount);
            this.panel1.Controls.Add(this.lblLineCount);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Location = new System.Drawing.Point(20, 365);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(440, 86);              
            // 
            // btnSend
            // 
            this.btnSend.BackColor = System.Drawing.Color.Orange;
            this.btnSend.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.btnSend.ForeColor = System.Drawing.Color.White;
            this.btnSend.Location = new System.Drawing.Point(319, 543);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(160, 61);
            this.btnSend.TabIndex = 11;
            this.btnSend.Text = "TRANSMIT";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // pnlSending
            // 
            this.pnlSending.BackColor = Color.Gray;
            this.pnlSending.Controls.Add(this.lblSending);            
            this.pnlSending.Location = new System.Drawing.Point(0, 453);
            this.pnlSending.Name = "pnlSending";
            this.pnlSending.Size = new System.Drawing.Size(480,89);
            this.pnlSending.Visible = false;
            // 
            // lblSending
            // 
            this.lblSending.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.lblSending.ForeColor = System.Drawing.Color.White;
            this.lblSending.Location = new System.Drawing.Point(3, 23);
            this.lblSending.Name = "lblSending";
            this.lblSending.Size = new System.Drawing.Size(474, 40);
            this.lblSending.Text = "TRANSMITTING ORDER...";
            this.lblSending.TextAlign = ContentAlignment.TopCenter;
            // 
            // OrderHeader
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(480, 604);
            this.ControlBox = false;            
            this.Controls.Add(this.pnlSending);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.panel1);            
            this.Controls.Add(this.chkTotalUnit);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.supplierLabel);
            this.Controls.Add(this.orderIdLabel);
            this.Controls.Add(this.deliveryDateDateTimePicker);
            this.Controls.Add(this.closedCheckbox);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.scanButton);
            this.Controls.Add(this.poNumberTextbox);
            this.Controls.Add(this.absCheckBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
            this.Location = new System.Drawing.Point(0, 52);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OrderHeaderForm";
            this.Text = "OrderHeader";
            this.Deactivate += new System.EventHandler(this.OrderHeaderForm_Deactivate);
            this.Load += new System.EventHandler(this.OrderHeaderForm_Load);
            this.Activated += new System.EventHandler(this.OrderHeaderForm_Activated);
            this.panel1.ResumeLayout(false);
            this.pnlSending.ResumeLayout(false);
            this.ResumeLayout(false);

            

        }		
	
#endregion

        /// <summary>
        /// Yes saves and then closes, No closes without saving, and Cancel leaves the form open
        /// with its edits.
        /// </summary>
        private void HandleBack()
        {
            if (this.IsDirty)
            {
                DialogResult response = MessageBox.Show("Save changes?", "Ordering", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (response == DialogResult.Cancel)
                {
                    return;
                }

                if (response == DialogResult.Yes)
                {
                    this.SaveOrder();
                }
            }
            this.Close();
        }
        private void closeButton_Click(object sender, System.EventArgs e)
        {
            HandleBack();
        }

        /// <summary>
        /// Rereads the header before writing, so an order that has been sent meanwhile is not
        /// overwritten.
        /// </summary>
        private void SaveOrder()
        {
            using (Cursor2 cursor = new Cursor2())
            {
                GetOrdHeaderRequest request;
                //Checking current status now!
                this.SetStatus("Checking order status...");
                request = new GetOrdHeaderRequest();

                request.OrdId = _orderId;
                var _orderHeader = WebRefHelper.OrderService.GetOrdHeader(request);

                // A header that can't be read, now or when the form loaded, is not written: the
                // screen holds none of its values.
                if (!_orderHeader.Status.Successful || _ordHeader == null)
                {
                    this.SetStatus(_orderHeader.Status.Message, Color.Red, Color.White);
                    return;
                }

                // A sent order is not written; the confirmation number is shown instead and the
                // dirty flag stays set.
                if (_orderHeader.Header.OrderStatus == OrderStatus.Sent)
                { 
                    this.SetStatus(string.Format("Order was sent.  Conf #:{0} ", _orderHeader.Header.ConfNmbr));
                return;
                }
                     
                this.SetStatus("Saving order...");
                // Values go onto the header kept at load time, not the one just fetched, so fields
                // not shown here keep their load-time values.
                _ordHeader.DelivDt = deliveryDateDateTimePicker.Value;
                _ordHeader.PoNmbr = poNumberTextbox.Text;
                // Flags are stored as "Y" or "N", the same strings GetOrderHeader tests when it
                // fills the checkboxes.
                _ordHeader.AbsFlg = absCheckBox.Checked ? "Y" : "N";
                _ordHeader.CustomMixFlg = chkTotalUnit.Checked ? "Y" : "N";
                // Only Closed or InProgress is ever written from here, chosen by the closed box.
                if (this.closedCheckbox.Checked)
                    _ordHeader.OrderStatus = OrderStatus.Closed;
                else
                    _ordHeader.OrderStatus = OrderStatus.InProgress;
                ResponseStatus status = WebRefHelper.OrderService.UpdateOrdHeader(_ordHeader);
                this.ClearStatus();

                if (!status.Successful)
                {
                    MessageBox.Show(status.Message, "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    // Only this exact message closes the form; any other failure keeps the form
                    // and its unsaved edits.
                    if (status.Message == ORDER_NOT_UPDATABLE_MESSAGE)
                    {
                        this.Close(); //this will prevent subsequent write attempts
                    }
                    return;
                }
                // Re-evaluated with the status just written, so Scan and Transmit swap visibility
                // after closing or reopening.
                this.SetEnabled();
                this._isDirty = false;
            }
        }
        /// <summary>
        /// Scan and Transmit sit at the same spot, so at most one of them shows: Scan for
        /// InProgress, Transmit for Closed, and neither for any other status. Field editing follows
        /// the checkbox, not the stored status.
        /// </summary>
        private void SetEnabled()
        {
            scanButton.Visible = _ordHeader.OrderStatus == OrderStatus.InProgress;
            btnSend.Visible = _ordHeader.OrderStatus == OrderStatus.Closed;

            bool editable = !this.closedCheckbox.Checked;
            if (!editable)
                this.SetStatus(ORDER_NOT_UPDATABLE_MESSAGE, System.Drawing.Color.Orange, System.Drawing.Color.White);
            this.poNumberTextbox.Enabled = this.chkTotalUnit.Enabled = this.absCheckBox.Enabled = this.deliveryDateDateTimePicker.Enabled = editable;
        }

        /// <summary>
        /// On a failed fetch, only the red status message changes; the controls and _ordHeader keep
        /// their earlier values.
        /// </summary>
        private void GetOrderHeader()
        {
            using (Cursor2 cursor = new Cursor2())
            {
                GetOrdHeaderRequest request;
                GetOrdHeaderResponse response;

                request = new GetOrdHeaderRequest();
                request.OrdId = _orderId;
                response = WebRefHelper.OrderService.GetOrdHeader(request);

                if (!response.Status.Successful)
                {
                    this.SetStatus(response.Status.Message, Color.Red, Color.White);
                    return;
                }

                this.orderIdLabel.Text = response.Header.OrdId.ToString();
                this.supplierLabel.Text = string.Format("{0}-{1}",response.Header.SupplierId,response.Header.SupplierName);
                this.deliveryDateDateTimePicker.Value = response.Header.DelivDt;
                this.poNumberTextbox.Text = response.Header.PoNmbr;
                this.absCheckBox.Checked = (response.Header.AbsFlg == "Y");
                this.chkTotalUnit.Checked = (response.Header.CustomMixFlg == "Y");
                // "n0" adds group separators with no decimals (1234 gives "1,234"); "n2" keeps two
                // decimals (1234.5 gives "1,234.50").
                this.lblCaseCount.Text = response.Header.CaseCount.ToString("n0");
                this.lblLineCount.Text = response.Header.LineCount.ToString("n0");
                this.lblTotalCost.Text = response.Header.TotalCost.ToString("n2");                
                
                // Any status other than InProgress, Sent included, checks the box, so such an
                // order opens read-only.
                this.closedCheckbox.Checked = (response.Header.OrderStatus != OrderStatus.InProgress);
                // Stored only after the controls are filled, so SetEnabled below sees the new
                // status.
                this._ordHeader = response.Header;
                SetEnabled();
            }
        }

        /// <summary>
        /// Filling the controls in GetOrderHeader can fire their change handlers, which set the
        /// dirty flag; it is cleared afterwards so a freshly loaded order counts as unchanged.
        /// </summary>
        private void OrderHeaderForm_Load(object sender, System.EventArgs e)
        {
            GetOrderHeader();
            this.IsDirty = false;
        }

        private void scanButton_Click(object sender, System.EventArgs e)
        {
            OrderDetailForm2 orderDetailForm = null;
            using (Cursor2 cursor = new Cursor2())
            {
                this.SetStatus("Checking order status...");
                // A closed order stops here with the red message, before any save is attempted.
                bool open = Globals.IsOrderOpen(_orderId);

                if (!open)
                {
                    this.SetStatus(ORDER_NOT_UPDATABLE_MESSAGE, Color.Red, Color.White);
                    return;
                }
                // Pending header edits are saved first, so the detail screen works from the same
                // header that is stored; a save that fails keeps this screen.
                if (this.IsDirty) { this.SaveOrder(); }
                if (this.IsDirty) return;
                this.ClearStatus();
                // Created inside the cursor block but shown after it, so the wait cursor ends
                // before the detail dialog opens.
                orderDetailForm = new OrderDetailForm2(_ordHeader);
            }
            Dialogs.ShowDialog(orderDetailForm, true);
            // Reloaded after the detail dialog closes so the case, line and cost totals show any
            // changes made there.
            GetOrderHeader();
        }

        private void saveButton_Click(object sender, System.EventArgs e)
        {
            this.SaveOrder();
        }

        /// <summary>
        /// The box's state is what SaveOrder turns into Closed or InProgress.
        /// </summary>
        private void closedCheckbox_CheckStateChanged(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
            // Scan is disabled at once, before the save makes the change take effect; the fields
            // follow the box at once too.
            this.scanButton.Enabled = !(this.closedCheckbox.Checked);
            this.poNumberTextbox.Enabled = this.chkTotalUnit.Enabled = this.absCheckBox.Enabled = this.deliveryDateDateTimePicker.Enabled = !this.closedCheckbox.Checked;
        }

        private void supplierComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
        }

        private void departmentComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
        }

        private void deliveryDateDateTimePicker_ValueChanged(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
        }

        private void poNumberTextbox_TextChanged(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
        }

        private void absCheckBox_CheckStateChanged(object sender, System.EventArgs e)
        {
            this.IsDirty = true;
        }

        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        //To suppress a focus border on DateTimePicker control
        private void OrderHeaderForm_Activated(object sender, EventArgs e)
        {
            this.deliveryDateDateTimePicker.Focus();
        }

        private void OrderHeaderForm_Deactivate(object sender, System.EventArgs e)
        {
        }

        #region IEscKey Members

        /// <summary>
        /// Same path as the Back button, including the save prompt.
        /// </summary>
        public void HandleEscKey()
        {
            this.HandleBack();
        }

        private void deliveryDateDateTimePicker_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Tab presses in the date picker are marked handled so the picker does not process
            // them.
            if (e.KeyChar == '\t')
            {
                e.Handled = true;
            }
        }

        #endregion

        #region Status Helpers
        /// <summary>
        /// Update repaints the label at once, since the service calls that follow block the form
        /// until they return.
        /// </summary>
        private void ClearStatus()
        {
            this.statusLabel.Text = "";
            // Colors are assigned only when they differ from black on white.
            if (this.statusLabel.BackColor != Color.White) this.statusLabel.BackColor = Color.White;
            if (this.statusLabel.ForeColor != Color.Black) this.statusLabel.ForeColor = Color.Black;
            this.statusLabel.Update();
        }
        private void SetStatus(string message)
        {
            this.statusLabel.Text = message;
            if (this.statusLabel.BackColor != Color.White) this.statusLabel.BackColor = Color.White;
            if (this.statusLabel.ForeColor != Color.Black) this.statusLabel.ForeColor = Color.Black;
            this.statusLabel.Update();
        }
        /// <summary>
        /// Used for errors (red) and for the closed-order notice (orange).
        /// </summary>
        private void SetStatus(string message, Color backColor, Color foreColor)
        {
            this.statusLabel.Text = message;
            this.statusLabel.BackColor = backColor;
            this.statusLabel.ForeColor = foreColor;
            this.statusLabel.Update();
        }
        #endregion

        /// <summary>
        /// This handler, not deliveryDateDateTimePicker_ValueChanged, is the one wired to the
        /// picker.
        /// </summary>
        private void deliveryDateDateTimePicker_ValueChanged_1(object sender, EventArgs e)
        {
            this.IsDirty = true;
        }

        private void chkTotalUnit_CheckStateChanged(object sender, EventArgs e)
        {
            this.IsDirty = true;
        }


        private void btnSend_Click(object sender, EventArgs e)
        {
            // Uses the stored header's flag and date, not the on-screen values, so unsaved edits
            // do not affect this check.
            if (_ordHeader != null && _ordHeader.AbsFlg == "Y")
            {
                // Time of day is dropped; a delivery 10 days ahead gives 10, which is under 14 and
                // asks, with Cancel as the default. Past dates give negative counts and also ask.
                TimeSpan tspan = _ordHeader.DelivDt.Date.Subtract(DateTime.Today);
                if (tspan.Days < 14)
                {
                    DialogResult result = MessageBox.Show("Northwind may ignore ABS flag because today is within 14 days of delivery date.  Continue?", "Ordering", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                    if (result != DialogResult.OK)
                        return;
                }
            }
            try
            {
                // The grey panel covers the status area and is painted before the blocking send
                // call.
                this.pnlSending.Visible = true;
                this.Update();

                using (Cursor2 cursor = new Cursor2())
                {
                    // The service object is shared, so its timeout is raised to 60000 ms only for
                    // this call and restored in the finally block even if the send throws.
                    int old_timeout = WebRefHelper.OrderService.Timeout;
                    WebRefHelper.OrderService.Timeout = 60000; //wait 60s (transmission can take a while)
                    ResponseStatus response;
                    try
                    {
                        response = WebRefHelper.OrderService.SendOrder(_orderId);
                    }
                    finally
                    {
                        WebRefHelper.OrderService.Timeout = old_timeout;
                    }
                    this.pnlSending.Visible = false;
                    this.Update();
                    // Failure shows ErrorMessage and keeps the form open; success shows Message
                    // and then closes.
                    if (!response.Successful)
                    {
                        this.SetStatus(response.ErrorMessage);
                        return;
                    }
                    MessageBox.Show(response.Message, "Order Sent", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the send path hides the panel and shows the exception
                // text.
                this.pnlSending.Visible = false;
                this.Update();
                SetStatus(ex.Message);
            }
        }

        /// <summary>
        /// Warns only when the box reads checked, using the picker's current value, which may not
        /// be saved yet; the box stays checked whatever the answer.
        /// </summary>
        private void absCheckBox_Click(object sender, EventArgs e)
        {
            if (absCheckBox.Checked)
            {
                DateTime deliv_date = deliveryDateDateTimePicker.Value.Date;
                TimeSpan tspan = deliv_date.Subtract(DateTime.Today);
                if (tspan.Days < 14)
                    MessageBox.Show("Northwind may ignore ABS flag because today is within 14 days of delivery date.", "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        } 
    }
}
