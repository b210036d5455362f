/*
 * Edits one order line by line on a handheld scanner form. A scan (OnDecode), Enter in the item
 * box, or a pick from the list form builds an AttemptOrderItemRequest. The order service answers
 * it, and ProcessOrderItemRequest paints the reply through AttemptOrderItemResponseToScreen. A new
 * quantity typed in the cases box is then sent by ChangeOrderQty. Several values are shared
 * between steps: _priorUpc and _priorSku remember the shown item so a repeat scan adds one case
 * instead of looking the item up again, and the Tags of skuLabel, upcLabel and casesTextbox hold
 * the raw codes and the server quantity that later actions read. ClearItem resets all of these.
 * Load reads the system options before the supplier options, so supplier limits override system
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using CydeRex.Lib;
using CydeRex.Biz;
using CydeRex.Biz.Admin;
using CydeRex.Biz.Order;
using CydeRex.Biz.Item;

namespace Ordering
{
    /// <summary>
    /// The form takes scanner data through IDecoding.OnDecode and closes on Esc through
    /// IEscKey.HandleEscKey. It passes itself as the IItemSearch to the item search form.
    /// </summary>
    public class OrderDetailForm2 : Form, IItemSearch, IEscKey, IDecoding
    {
        /// <summary>
        /// PM_REMOVE makes PeekMessage take each message off the queue. The key and mouse constants
        /// are the inclusive range bounds that EatKeyboardAndMouseEvents drains.
        /// </summary>
        const UInt32 PM_REMOVE = 0x0001;
        const UInt32 WM_KEYFIRST = 0x0100;
        const UInt32 WM_KEYLAST = 0x0108;
        const UInt32 WM_MOUSEFIRST = 0x0200;
        const UInt32 WM_MOUSELAST = 0x0209;
        /// <summary>
        /// This struct is the out buffer PeekMessage fills for each removed message. Its fields are
        /// never read; messages are only discarded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Message
        {
            private Int64 hwnd;
            private Int64 message;
            private Int64 wParam;
            private Int64 lParam;
            private Int64 time;
            private Point pt;
        }

        /// <summary>
        /// ChangeOrderQty, IncrementOrderQty, ProcessOrderItemRequest and ProcessSwap compare the
        /// server's status text to this by exact string match. A different wording from the service
        /// would no longer lock the screen.
        /// </summary>
        const string ORDER_NOT_UPDATABLE_MESSAGE = "Order must be in 'Open' status to be updated.";
        /// <summary>
        /// When true, no label request form follows a PosValid change to Yes. It is set from the
        /// sixth system option.
        /// </summary>
        private bool _noLabelReqAfterPosValid = false;
        /// <summary>
        /// AttemptOrderItemResponseToScreen sets this for each shown item: it is true when the
        /// item's PosValid is false. The caller reads it right after painting to decide whether to
        /// offer the PosValid change.
        /// </summary>
        private bool _promptPosValid = false;
        /// <summary>
        /// This is a per-form opt-out, set when the user declines the PosValid change and then
        /// agrees to disable the prompt. Only ProcessOrderItemRequest checks it.
        /// </summary>
        private bool _disablePosValidPrompt = false;
        /// <summary>
        /// A quantity at or above this level needs an OK/Cancel confirmation. The value is -1 until
        /// Load, then 20 unless the system or supplier options set it.
        /// </summary>
        private int _orderQuantityPromptLevel = -1;
        /// <summary>
        /// These are the inclusive quantity limits. They are -1 until Load, then default to 0 and
        /// 99. A non-negative supplier value replaces each one.
        /// </summary>
        private int _minOrderQty = -1;
        private int _maxOrderQty = -1;
        /// <summary>
        /// These lists hold the ship type codes and product status codes that do not trigger the
        /// attention sound. They are filled once from comma-separated system options, with entries
        /// trimmed, blanks dropped and duplicates dropped.
        /// </summary>
        private List<string> _noPromptShipTypes = new List<string>();
        private List<string> _noPromptProductStatusCodes = new List<string>();
        /// <summary>
        /// The header passed in by the caller. Every service request takes its OrdId, and the
        /// supplier id selects the supplier options.
        /// </summary>
        private OrdHeaderExt _orderHeader;
        /// <summary>
        /// These hold the UPC and order code of the item now shown. OnDecode compares a new scan to
        /// them to decide between an increment and a lookup. ClearItem blanks them so the next scan
        /// of the same code does a full lookup.
        /// </summary>
        private string _priorUpc = string.Empty;
        private string _priorSku = string.Empty;
        /// <summary>
        /// These hold the cross-reference arrays from the last reply, or null when the reply had
        /// none. xrefButton_Click opens the cross-reference form only when at least one is
        /// non-empty.
        /// </summary>
        private ProductXref[] _skuXrefs;
        private ProductXref[] _upcXrefs;
        /// <summary>
        /// The bold font highlights the PosValid, on-hand and reclaim labels when they need
        /// attention; the normal font restores them.
        /// </summary>
        private Font _boldFont = new Font("Tahoma", 9f, FontStyle.Bold);
        private Font _normalFont = new Font("Tahoma", 8f, FontStyle.Regular);
        /// <summary>
        /// The search form is created on first use and kept for later searches. Dispose releases
        /// it.
        /// </summary>
        private CydeRex.Biz.ItemSearchForm _searchForm;
        /// <summary>
        /// InitializeComponent attaches the KeyDown handler, so this starts true. HookKeyDown and
        /// UnhookKeyDown check it so the handler is never attached twice or detached twice.
        /// </summary>
        bool _keyDownHooked = true;
        private System.ComponentModel.IContainer components = null;
        private Label elapTimeLabel;
        private Label label4;
        private CheckBox promptOnSMICheckbox;
        private Label priceCLabel;
        private Label priceCGrossMarginLabel;
        private Label priceNGrossMarginLabel;
        private Label priceNCaptionLabel;
        private Label priceCCaptionLabel;
        private Button btnBatches;
        private Label lblCost;
        private Label lblDeal;

        /// <summary>
        /// InitializeComponent must run before ClearItem, because ClearItem restores the button
        /// captions from the Tags set there. The More panel is built off-screen at x 600 and moved
        /// here to its visible spot; it stays hidden until moreButton toggles it. The header line
        /// starts from the totals carried in the order header.
        /// </summary>
        public OrderDetailForm2(OrdHeaderExt header)
        {
            InitializeComponent();

            pnlMoreButtons.Location = new Point(8, 38);

            orderHistoryListview.Font = new Font("Tahoma", 8f, FontStyle.Regular);

            _orderHeader = header;

            ClearItem(true);

            RefreshBatteryAndSignalStrength();
            UpdateMessageLabel(_orderHeader.CaseCount, _orderHeader.LineCount, _orderHeader.TotalCost, null);
        }

        private void ReadSystemOptions()
        {
            // The reply is read by position, so the order of these names fixes which OptionsValues
            // index holds each value (0 through 5). Reordering the names means changing every
            // index below.
            string[] options = new string[] { 
                "no_prompt_ship_types", "no_prompt_product_status_codes", 
                "order_quantity_prompt_level", "minimum_order_quantity", "maximum_order_quantity",
                "no_labelreq_after_posvalid"
            };
            GetMultipleSystemOptionResponse response = CydeRex.Biz.WebRefHelper.AdminSvc.GetMultipleSystemOptions(options);
            string values = response.OptionsValues[0];
            if (values != null && values != "")
            {
                // For example, the value "A, ,A,B" splits into "A", " ", "A" and "B". After
                // trimming, the blank entry is skipped and the second "A" is a duplicate, so the
                // list becomes A and B.
                string[] noPromptShipTypes = values.Split(',');
                for (int i = 0; i < noPromptShipTypes.Length; i++)
                {
                    string shipType = noPromptShipTypes[i].Trim();
                    if (String.IsNullOrEmpty(shipType))
                        continue;
                    if (this._noPromptShipTypes.Contains(shipType))
                        continue;
                    this._noPromptShipTypes.Add(shipType);
                }
            }

            values = response.OptionsValues[1];
            if (values != null && values != "")
            {
                string[] noPromptProductStatusCodes = values.Split(',');
                for (int i = 0; i < noPromptProductStatusCodes.Length; i++)
                {
                    string productStatusCode = noPromptProductStatusCodes[i].Trim();
                    if (String.IsNullOrEmpty(productStatusCode))
                        continue;
                    if (this._noPromptProductStatusCodes.Contains(productStatusCode))
                        continue;
                    this._noPromptProductStatusCodes.Add(productStatusCode);
                }
            }

            // An empty or null value keeps the default. For example, with no value set, the prompt
            // level is 20, so ordering 20 or more cases asks for confirmation. A value that is not
            // numeric makes int.Parse throw out of Load.
            int promptLevel = 20;
            values = response.OptionsValues[2];
            if (values != null && values != "")
                promptLevel = int.Parse(values);
            this._orderQuantityPromptLevel = promptLevel;

            this._minOrderQty = 0;
            values = response.OptionsValues[3];
            if (values != null && values != "")
                this._minOrderQty = int.Parse(values);

            this._maxOrderQty = 99;
            values = response.OptionsValues[4];
            if (values != null && values != "")
                this._maxOrderQty = int.Parse(values);

            values = response.OptionsValues[5];
            // The flag stays false when the option is empty, and bool.Parse accepts only the text
            // forms of true and false.
            if (values != null && values != "")
                this._noLabelReqAfterPosValid = bool.Parse(values);
        }

        private void OrderDetailForm2_Load(object sender, EventArgs e)
        {
            ReadSystemOptions();
            ReadSupplierOptions();
            FocusItem();
            ClearStatus();
        }

        /// <summary>
        /// Only non-negative supplier values replace the system values, so a negative value from
        /// the service leaves the system setting in place. Any exception from the call is
        /// swallowed, which keeps the values set by ReadSystemOptions.
        /// </summary>
        private void ReadSupplierOptions()
        {
            try
            {
                GetSupplierOrderParamsRequest request = new GetSupplierOrderParamsRequest();
                request.SupplierId = this._orderHeader.SupplierId;
                GetSupplierOrderParamsResponse response = WebRefHelper.OrderService.GetSupplierOrderParams(request);
                if (response != null)
                {
                    if (response.MinOrdQty >= 0)
                        this._minOrderQty = response.MinOrdQty;
                    if (response.MaxOrdQty >= 0)
                        this._maxOrderQty = response.MaxOrdQty;
                    if (response.WarnOrdQty >= 0)
                        this._orderQuantityPromptLevel = response.WarnOrdQty;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The text is selected before focusing, so the next scan or keystroke replaces the old
        /// code instead of appending to it.
        /// </summary>
        private void FocusItem()
        {
            this.upcTextbox.SelectAll();
            this.upcTextbox.Focus();
        }

        private void FocusCases()
        {
            casesTextbox.SelectAll();
            casesTextbox.Focus();
        }

        private void UpdateMessageLabel(int caseCount, int lineCount, decimal totalCost, string message)
        {
            // Argument {7} is an optional prefix. For example, with message null, order 1234,
            // supplier 5 "Dairy", 12 cases, 3 lines and cost 45.5, the text is " #:1,234, 5-Dairy,
            // MM/dd, 12cs, 3l, $45.50", with the delivery date in place of MM/dd. A message such
            // as "Warn" takes the place of the leading blank.
            string templateString = "{7} #:{0:n0}, {1}-{2}, {3:MM/dd}, {4:n0}cs, {5:n0}l, ${6:n2}";
            string labelText = string.Format(templateString, 
                _orderHeader.OrdId, _orderHeader.SupplierId, _orderHeader.SupplierName, _orderHeader.DelivDt, caseCount, lineCount, totalCost, message);
            UpdateMessageLabel(labelText);
        }

        private void UpdateMessageLabel(string message)
        {
            // The label is redrawn immediately because callers often make a blocking service call
            // right after. Without Update the new text would not show until that call returns.
            messageLabel.Text = message;
            messageLabel.Update();
        }

        /// <summary>
        /// This sends the cases box value as the line's new quantity. The box's Tag holds the
        /// quantity the server last confirmed, so an unchanged value makes no call and just clears
        /// the item. For example, with limits 0 to 99 and prompt level 20: 5 is sent at once, 20
        /// asks first, and 100 is rejected.
        /// </summary>
        private void ChangeOrderQty()
        {
            if (skuLabel.Tag == null || skuLabel.Tag.ToString().Trim() == string.Empty)
            {
                DialogResult res = MessageBox.Show(string.Format("No item specified."), "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                Utils.FocusTextbox(casesTextbox);
            }
            else if (casesTextbox.Text.Trim() == string.Empty)
            {
                DialogResult res = MessageBox.Show(string.Format("Enter an order quantity."), "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                Utils.FocusTextbox(casesTextbox);
            }
            else
            {
                // With no confirmed quantity, orig stays -1, so any non-negative entry counts as a
                // change.
                int orig = -1;
                if (casesTextbox.Tag != null)
                    orig = Convert.ToInt32(casesTextbox.Tag);

                int newQuantity = int.Parse(casesTextbox.Text);
                if (orig == newQuantity)
                {
                    ClearItem(true);
                    UpdateMessageLabel("Scan an item to order.");
                    Utils.FocusTextbox(upcTextbox);
                }
                else if (newQuantity < this._minOrderQty || newQuantity > this._maxOrderQty)
                {
                    DialogResult result = MessageBox.Show(string.Format("Order quantity must be between {0:n0} and {1:n0}.", this._minOrderQty, this._maxOrderQty), "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                    Utils.FocusTextbox(casesTextbox);
                }
                else
                {

                    // The confirmation uses >=, so the prompt level itself already asks. Cancel
                    // leaves the line unchanged and puts focus back on the cases box.
                    if (newQuantity >= this._orderQuantityPromptLevel)
                    {
                        DialogResult result = MessageBox.Show(string.Format("Do you really want to order {0:n0} cases?", newQuantity), "Ordering", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Cancel)
                        {
                            Utils.FocusTextbox(casesTextbox);
                            return;
                        }
                    }

                    SetStatus("Changing order quantity...");

                    // The elapsed time covers only the ChangeOrdItem round trip, measured from
                    // here.
                    int startTicks = Environment.TickCount;
                    ChangeOrdItemRequest request = new ChangeOrdItemRequest();
                    request.OrdId = _orderHeader.OrdId;
                    request.OrderCd = string.Format("{0}", skuLabel.Tag);
                    request.OrderQty = newQuantity;
                    using (OpenNETCF.Windows.Forms.Cursor2 cursor = new OpenNETCF.Windows.Forms.Cursor2())
                    {
                        ChangeOrdItemResponse response = WebRefHelper.OrderService.ChangeOrdItem(request);
                        UpdateElapsedTime(startTicks);
                        // On success, the server's ErrorMessage is passed as the header prefix, so
                        // a warning from an accepted change stays visible.
                        if (response.Status.Successful)
                            UpdateMessageLabel(response.CaseCount, response.LineCount, response.TotalCost, response.Status.ErrorMessage);
                        else
                        {
                            MessageBox.Show(response.Status.Message, "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            // When the order is not open, the method locks the screen and returns
                            // before ClearItem, so the item stays shown beside the red status.
                            if (response.Status.Message == ORDER_NOT_UPDATABLE_MESSAGE)
                            {
                                SetStatus(response.Status.Message, Color.Red, Color.White);
                                LockUIExceptForBackButton();
                                return;
                            }
                        }
                        ClearItem(true);
                        // A change the server accepted keeps its totals and warning in the header
                        // text.
                        if (!response.Status.Successful)
                            UpdateMessageLabel("Scan an item to order.");
                        Utils.FocusTextbox(upcTextbox);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one case to the line; once the server accepts it, casesTextbox and its Tag hold
        /// the new quantity. It runs when the same code is scanned twice in a row. The range
        /// check and the confirmation prompt follow the same rules as ChangeOrderQty.
        /// </summary>
        private void IncrementOrderQty()
        {
            // ClearItem sets this Tag to "", so the ToString call has a value once the constructor
            // has run. An empty Tag means no line is loaded.
            if (skuLabel.Tag.ToString() == "")
            {
                MessageBox.Show("Cannot increment order quantity: no sku.", "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            else
            {

                // The cases box holds the quantity the last lookup or increment wrote. For
                // example, 3 becomes 4 and goes through the same limit and prompt checks as a
                // typed quantity.
                int quantity = int.Parse(casesTextbox.Text);
                int newQuantity = quantity + 1;

                if (newQuantity < this._minOrderQty || newQuantity > this._maxOrderQty)
                {
                    DialogResult result = MessageBox.Show(string.Format("Order quantity must be between {0:n0} and {1:n0}.", this._minOrderQty, this._maxOrderQty), "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                    Utils.FocusTextbox(casesTextbox);
                }
                else
                {
                    if (newQuantity >= this._orderQuantityPromptLevel)
                    {
                        DialogResult result = MessageBox.Show(string.Format("Do you really want to order {0:n0} cases?", newQuantity), "Ordering", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Cancel)
                        {
                            Utils.FocusTextbox(casesTextbox);
                            return;
                        }
                    }

                    SetStatus("Changing order quantity...");

                    int startTicks = Environment.TickCount;
                    ChangeOrdItemRequest request = new ChangeOrdItemRequest();
                    request.OrdId = _orderHeader.OrdId;
                    request.OrderCd = string.Format("{0}", skuLabel.Tag);
                    request.OrderQty = newQuantity;
                    using (OpenNETCF.Windows.Forms.Cursor2 cursor = new OpenNETCF.Windows.Forms.Cursor2())
                    {
                        ChangeOrdItemResponse response = WebRefHelper.OrderService.ChangeOrdItem(request);
                        UpdateElapsedTime(startTicks);
                        if (response.Status.Successful)
                        {
                            // The box and its Tag are updated only after the server accepts the
                            // change, so ChangeOrderQty later sees 4 as the confirmed quantity.
                            casesTextbox.Text = newQuantity.ToString("g0");
                            casesTextbox.Tag = newQuantity;
                            UpdateMessageLabel(response.CaseCount, response.LineCount, response.TotalCost, null);
                        }
                        else
                        {
                            MessageBox.Show(response.Status.Message, "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            if (response.Status.Message == ORDER_NOT_UPDATABLE_MESSAGE)
                            {
                                SetStatus(response.Status.Message, Color.Red, Color.White);
                                LockUIExceptForBackButton();
                                return;
                            }
                        }
                        // After a failure that does not lock the screen, the item and the old
                        // quantity stay shown, and only focus moves back to the item box.
                        Utils.FocusTextbox(upcTextbox);
                    }
                }
            }
        }

        /// <summary>
        /// This shows seconds since startTicks with two decimals. For example, a start of 1000 and
        /// a now of 3250 give 2250 ms, shown as "2.25". The int subtraction still gives the right
        /// difference when TickCount wraps past int.MaxValue.
        /// </summary>
        private void UpdateElapsedTime(int startTicks)
        {
            int now = Environment.TickCount;
            int elapTicks = (now - startTicks);
            decimal elapSeconds = (decimal)elapTicks / 1000m;
            elapTimeLabel.Text = string.Format("{0:n2}", elapSeconds);
            elapTimeLabel.Update();
        }

        /// <summary>
        /// This disables every control that edits the order or the item. HandleEscKey still closes
        /// the form, so leaving is the only action left.
        /// </summary>
        private void LockUIExceptForBackButton()
        {
            this.moreButton.Enabled = false;
            this.clearButton.Enabled = false;
            this.dealsButton.Enabled = false;
            this.xrefButton.Enabled = false;
            this.quickLabelButton.Enabled = false;
            this.upcTextbox.Enabled = false;
            this.casesTextbox.Enabled = false;
            Utils.PlaySound("error.wav");
        }

        /// <summary>
        /// Passing false keeps the item box and cases box with its Tag; the NOF path in
        /// AttemptOrderItemResponseToScreen relies on this so the entered code and the server
        /// quantity stay. Both prior codes are blanked every time, so a repeat scan after a clear
        /// does a full lookup.
        /// </summary>
        public void ClearItem(bool clearItemAndCases)
        {
            if (clearItemAndCases)
            {
                upcTextbox.Text = "";
                casesTextbox.Text = "";
                casesTextbox.Tag = null;
            }
            deleteButton.Visible = false;
            _priorUpc = "";
            _priorSku = "";

            skuCaptionLabel.Visible = false;

            packCaptionLabel.Visible = false;

            sizeCaptionLabel.Visible = false;
            uomCaptionLabel.Visible = false;

            productTypeCaptionLabel.Visible = false;
            productStatusCaptionLabel.Visible = false;
            
            posValidCaptionLabel.Visible = false;

            priceNCaptionLabel.Visible = false;
            priceCCaptionLabel.Visible = false;
            priceNLabel.Visible = false;
            priceCLabel.Visible = false;
            priceNGrossMarginLabel.Visible = false;
            priceCGrossMarginLabel.Visible = false;

            couponCaptionLabel.Visible = false;

            smiCaptionLabel.Visible = false;

            facCaptionLabel.Visible = false;

            orderItemTypeCaptionLabel.Visible = false;
            shipTypeCaptionLabel.Visible = false;

            btnBatches.Visible = false;

            productStatusLabel.Visible = false;

            lblCost.Text = "";
            lblDeal.Text = "";

            lblNextCostChange.Visible = false;
            lblNextCostChange.Text = "";

            onhandLabel.Text = "";
            // Each chained assignment sets Text and Tag to the same empty string. The button
            // handlers test Tag.ToString() against "", so these Tags must be "" and not null.
            upcLabel.Tag = upcLabel.Text = "";
            skuLabel.Tag = skuLabel.Text = "";
            packLabel.Text = "";
            itemDescriptionLabel.Text = "";
            deptLabel.Text = "";
            sizeLabel.Text = "";
            uomLabel.Text = "";
            productTypeLabel.Text = "";
            productStatusLabel.Text = "";
            productStatusLabel.Tag = "";
            posValidLabel.Text = "";
            priceNLabel.Text = "";
            couponLabel.Text = "";
            smiLabel.Text = "";
            smiLabel.BackColor = SystemColors.Window;
            orderItemTypeLabel.Text = "";
            facLabel.Text = "";
            shipTypeLabel.Tag = shipTypeLabel.Text = "";
            itemLocationLabel.Text = "";

            onhandLabel.BackColor = SystemColors.Window;
            onhandLabel.ForeColor = Color.Blue;
            posValidLabel.BackColor = SystemColors.Window;
            posValidLabel.ForeColor = Color.Blue;
            skuLabel.BackColor = SystemColors.Window;
            skuLabel.ForeColor = Color.Blue;
            productStatusLabel.BackColor = SystemColors.Window;
            productStatusLabel.ForeColor = Color.Blue;
            productTypeLabel.BackColor = SystemColors.Window;
            productTypeLabel.ForeColor = Color.Blue;
            orderItemTypeLabel.BackColor = SystemColors.Window;
            orderItemTypeLabel.ForeColor = Color.Blue;

            // The xref and deals buttons keep their default captions in Tag, so any count captions
            // from the last item are replaced by them here.
            xrefButton.Text = xrefButton.Tag.ToString();
            xrefButton.BackColor = SystemColors.Control;
            xrefButton.ForeColor = SystemColors.ControlText;

            dealsButton.Text = dealsButton.Tag.ToString();
            dealsButton.BackColor = SystemColors.Control;
            dealsButton.ForeColor = SystemColors.ControlText;

            orderHistoryListview.Items.Clear();
        }

        /// <summary>
        /// The scanner is connected only while this form is active and released when another form
        /// takes focus, so decodes reach OnDecode only while the form is in front.
        /// </summary>
        void OrderDetailForm2_Activated(object sender, System.EventArgs e)
        {
            EXGXUtils.ConnectScanner(this);
        }

        void OrderDetailForm2_Deactivate(object sender, System.EventArgs e)
        {
            EXGXUtils.DisconnectScanner(this);
        }

        /// <summary>
        /// HookKeyDown re-attaches the hardware-key handler, and the flag keeps one attachment at
        /// most. OrderDetailForm2_KeyUp calls it after the Print key is released.
        /// </summary>
        public void HookKeyDown()
        {
            if (_keyDownHooked) return;
            this.KeyDown += new KeyEventHandler(OrderDetailForm2_KeyDown);
            _keyDownHooked = true;
        }

        public void UnhookKeyDown()
        {
            if (!_keyDownHooked) return;
            this.KeyDown -= new KeyEventHandler(OrderDetailForm2_KeyDown);
            _keyDownHooked = false;
        }

        /// <summary>
        /// Each decode either adds one case to the shown item or starts a new lookup. An ITF code
        /// is treated as an order code. UPC-E and EAN-8 codes go through ExpandUpcE, and every
        /// other symbology goes through ExpandUpc as a UPC. A code equal to the one last shown
        /// calls IncrementOrderQty instead of a lookup. Both paths then discard input queued during
        /// the blocking call and focus the cases box.
        /// </summary>
        public void OnDecode(DecodeEventArgs args)
        {
            ClearStatus();

            int startTicks = Environment.TickCount;
            string upc = null, sku = null;
            AttemptOrderItemRequest request = NewAttemptOrderItemRequest();
            // For ITF codes the expanded value is compared with _priorSku and sent as OrderCd, not
            // as Upc.
            if (args.Symbology == Symbology.Itf)
            {
                sku = EXGXUtils.ExpandUpc(args.Data);
                if (sku == _priorSku)
                {
                    // This timer restarts so the elapsed label shows only the increment call, not
                    // the time spent clearing the status.
                    int innerTicks = Environment.TickCount;
                    IncrementOrderQty();
                    UpdateElapsedTime(innerTicks);
                    EatKeyboardAndMouseEvents();
                    FocusCases();
                    return;
                }
                else
                {
                    UpdateMessageLabel("Ordering order code...");
                    upcTextbox.Text = sku;
                    request.OrderCd = sku;
                }
            }
            else if (args.Symbology == Symbology.UPCE || args.Symbology == Symbology.EAN8)
            {
                // UPC-E and EAN-8 data need a different expansion before the comparison with
                // _priorUpc.
                upc = EXGXUtils.ExpandUpcE(args.Data);
                if (upc == _priorUpc)
                {
                    int innerTicks = Environment.TickCount;
                    IncrementOrderQty();
                    UpdateElapsedTime(innerTicks);
                    EatKeyboardAndMouseEvents();
                    FocusCases();
                    return;
                }
                else
                {
                    UpdateMessageLabel("Ordering upc...");
                    upcTextbox.Text = upc;
                    request.Upc = upc;
                }
            }
            else
            {
                upc = EXGXUtils.ExpandUpc(args.Data);
                if (upc == _priorUpc)
                {
                    int innerTicks = Environment.TickCount;
                    IncrementOrderQty();
                    UpdateElapsedTime(innerTicks);
                    EatKeyboardAndMouseEvents();
                    FocusCases();
                    return;
                }
                else
                {
                    UpdateMessageLabel("Ordering upc...");
                    upcTextbox.Text = upc;
                    request.Upc = upc;
                }
            }
            // Only a new code reaches here. The elapsed time covers the whole lookup, including
            // any confirmation and PosValid dialogs inside ProcessOrderItemRequest.
            ProcessOrderItemRequest(request);
            UpdateElapsedTime(startTicks);
            EatKeyboardAndMouseEvents();
            FocusCases();
        }

        private void sizeUomLabel_ParentChanged(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// This resets the item fields and the header message but keeps the order totals only on
        /// the server; the header shows them again on the next accepted request.
        /// </summary>
        private void clearButton_Click(object sender, System.EventArgs e)
        {
            ClearItem(true);
            UpdateMessageLabel("Scan an item to order.");
            this.upcTextbox.Focus();
        }

        /// <summary>
        /// The panel is hidden first so the result is visible. Without a loaded order code nothing
        /// is sent. On success the header shows the server's new totals and the item is cleared; on
        /// failure the item stays shown with the error.
        /// </summary>
        private void deleteButton_Click(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = false;
            if (skuLabel.Tag.ToString() == "")
                return;
            using (OpenNETCF.Windows.Forms.Cursor2 cursor = new OpenNETCF.Windows.Forms.Cursor2())
            {
                SetStatus("Deleting...");
                DeleteOrdItemRequest request = new DeleteOrdItemRequest();
                request.OrdId = _orderHeader.OrdId;
                request.OrderCd = skuLabel.Tag.ToString();
                DeleteOrdItemResponse response = WebRefHelper.OrderService.DeleteOrdItem(request);
                ClearStatus();
                if (response.Status.Successful)
                {
                    ClearItem(true);
                    FocusItem();
                    UpdateMessageLabel(response.CaseCount, response.LineCount, response.TotalCost, null);
                    Utils.PlaySound("recend.wav");
                }
                else
                    MessageBox.Show(response.Status.ErrorMessage, "Ordering", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Enter submits the typed code through HandleManualEntry. Handled is set so the Enter key
        /// gets no further default handling, and input queued during the lookup is discarded.
        /// </summary>
        private void upcTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            Utils.HandleKeypressForNumericTextbox(ref e, false);
            if (e.KeyChar == '\r')
            {
                HandleManualEntry();
                e.Handled = true;
                EatKeyboardAndMouseEvents();
            }
        }

        /// <summary>
        /// The search form is reused, so it keeps its state between uses. It is shown with false as
        /// the second ShowDialog argument, unlike most dialogs here.
        /// </summary>
        private void searchButton_Click(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = false;
            if (this._searchForm == null)
                _searchForm = new CydeRex.Biz.ItemSearchForm(this);
            Dialogs.ShowDialog(this._searchForm, false);
        }

        /// <summary>
        /// The label request needs the item UPC held in upcLabel.Tag. That Tag is blank both when
        /// no item is shown and when the item has no UPC, so no form opens in either case.
        /// </summary>
        private void labelButton_Click(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = false;
            if (upcLabel.Tag.ToString() == "")
                return;
            Cursor.Current = Cursors.WaitCursor;
            LabelRequestForm form = new LabelRequestForm(this, upcLabel.Tag.ToString());
            Dialogs.ShowDialog(form, true);
        }

        /// <summary>
        /// Closing the form is the only back action. HandleEscKey routes Esc here.
        /// </summary>
        private void HandleBack()
        {
            Close();
        }

        private void HandleManualEntry()
        {
            // Blank or whitespace-only input makes no request. The length test below uses the
            // untrimmed text.
            if (upcTextbox.Text.Trim().Length == 0)
                return;
            AttemptOrderItemRequest request = NewAttemptOrderItemRequest();
            // Exactly six characters are sent as an order code; any other length is sent as a UPC.
            // For example, "123456" goes as OrderCd, and a 12-digit code goes as Upc.
            if (upcTextbox.Text.Length == 6)
            {
                UpdateMessageLabel("Ordering sku...");
                request.OrderCd = upcTextbox.Text;
            }
            else
            {
                UpdateMessageLabel("Ordering upc...");
                request.Upc = upcTextbox.Text;
            }
            int startTicks = Environment.TickCount;
            ProcessOrderItemRequest(request);
            UpdateElapsedTime(startTicks);
        }

        /// <summary>
        /// This fills in the order id and the previous-order filter. With Any checked,
        /// Int32.MinValue is sent in place of an id. Otherwise a typed id is parsed, and an empty
        /// box leaves PrevOrdId at its default value.
        /// </summary>
        private AttemptOrderItemRequest NewAttemptOrderItemRequest()
        {
            AttemptOrderItemRequest request = new AttemptOrderItemRequest();
            request.OrdId = _orderHeader.OrdId;
            if (anyPreviousOrderCheckbox.Checked)
                request.PrevOrdId = Int32.MinValue;
            else
            {
                if (!String.IsNullOrEmpty(previousOrderIdTextbox.Text))
                    request.PrevOrdId = Int32.Parse(previousOrderIdTextbox.Text);
            }
            return request;
        }

        /// <summary>
        /// This sends the request and handles the reply in a fixed order: locked order, failure,
        /// confirmation, display, then the PosValid offer. The finally block puts the default
        /// cursor back on every exit, including the early returns and the nested call made after a
        /// confirmation.
        /// </summary>
        private void ProcessOrderItemRequest(AttemptOrderItemRequest request)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                AttemptOrderItemResponse response = WebRefHelper.OrderService.AttemptOrderItem(request);
                if (response != null && !response.Status.Successful && response.Status.Message == ORDER_NOT_UPDATABLE_MESSAGE)
                {
                    SetStatus(response.Status.Message, Color.Red, Color.White);
                    LockUIExceptForBackButton();
                    return;
                }
                // A failed lookup clears the whole item so no stale line can be changed, and it
                // shows the server's ErrorMessage in the header.
                if (!response.Status.Successful)
                {
                    ClearItem(true);
                    UpdateMessageLabel(response.Status.ErrorMessage);
                    Utils.PlaySound("error.wav");
                    FocusItem();
                    return;
                }
                // The server's question is in ErrorMessage. OK sends the same request again with
                // Confirmed set; that nested call can ask again or show the line. Cancel clears
                // the item.
                if (response.NeedsConfirm)
                {
                    DialogResult result;
                    result = MessageBox.Show(response.Status.ErrorMessage, "Confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.OK)
                    {
                        request.Confirmed = true;
                        ProcessOrderItemRequest(request);
                    }
                    else
                    {
                        ClearItem(true);
                        UpdateMessageLabel("Scan an item to order.");
                        this.upcTextbox.Focus();
                    }
                    return;
                }
                // The Tag gets the server quantity, so ChangeOrderQty makes no call if the user
                // presses Enter without changing it.
                this.casesTextbox.Text = string.Format("{0:g0}", response.Row.OrderQty);
                this.casesTextbox.Tag = response.Row.OrderQty;
                AttemptOrderItemResponseToScreen(response);
                deleteButton.Visible = true;
                UpdateMessageLabel(response.CaseCount, response.LineCount, response.TotalCost, response.Status.ErrorMessage);

                // This runs only after AttemptOrderItemResponseToScreen has set _promptPosValid
                // for the new item. Yes sets PosValid, redraws the label as Yes, sends the item to
                // the POS, and then opens a label request unless the system option turns that off.
                // No offers to stop asking for this form.
                if (this._promptPosValid && !this._disablePosValidPrompt)
                {
                    DialogResult result;
                    result = MessageBox.Show(
                        "Change PosValid from No->YES and update POS?", "Change PosValid", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Yes)
                    {
                        // The form is redrawn so the closed message box leaves no image while the
                        // two blocking calls run.
                        this.Update();
                        Cursor.Current = Cursors.WaitCursor;
                        UIOperations.ChangePosValid(response.Item.Upc, true, "HH Ordering");
                        this.posValidLabel.Text = "Yes";
                        this.posValidLabel.Font = _normalFont;
                        this.posValidLabel.ForeColor = Color.Blue;
                        this.posValidLabel.BackColor = SystemColors.Window;
                        UIOperations.SendItemToPos(response.Item.Upc, "HH Ordering");
                        response.Item.PosValid = true;
                        _promptPosValid = false;
                        if (!this._noLabelReqAfterPosValid)
                        {
                            LabelRequestForm form = new LabelRequestForm(this, upcLabel.Tag.ToString());
                            Dialogs.ShowDialog(form, true);
                        }
                    }
                    else
                    {
                        result = MessageBox.Show(
                            "Disable PosValid prompt for this session?", 
                            "Disable PosValid Prompt", 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (result == DialogResult.Yes)
                            this._disablePosValidPrompt = true;
                    }
                }
                FocusCases();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// This is the swap counterpart of ProcessOrderItemRequest, with three differences. There
        /// is no confirmation round. A failure leaves the shown item in place. The item box gets
        /// the swapped order code as formatted by FormatSku with the dashes removed. Its PosValid
        /// offer checks only _promptPosValid.
        /// </summary>
        private void ProcessSwap(SwapRequest request)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                AttemptOrderItemResponse response = WebRefHelper.OrderService.Swap(request);
                if (response != null && !response.Status.Successful && response.Status.Message == ORDER_NOT_UPDATABLE_MESSAGE)
                {
                    SetStatus(response.Status.Message, Color.Red, Color.White);
                    LockUIExceptForBackButton();
                    return;
                }
                if (!response.Status.Successful)
                {
                    UpdateMessageLabel(response.Status.ErrorMessage);
                    Utils.PlaySound("error.wav");
                    FocusItem();
                    return;
                }
                this.upcTextbox.Text = Utils.FormatSku(response.Row.OrderCd).Replace("-", "");
                this.casesTextbox.Text = string.Format("{0:g0}", response.Row.OrderQty);
                this.casesTextbox.Tag = response.Row.OrderQty;
                AttemptOrderItemResponseToScreen(response);
                deleteButton.Visible = true;
                UpdateMessageLabel(response.CaseCount, response.LineCount, response.TotalCost, response.Status.ErrorMessage);
                if (this._promptPosValid)
                {
                    DialogResult result;
                    result = MessageBox.Show(
                        "Change PosValid from No->YES and update POS?", "Change PosValid", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Yes)
                    {
                        this.Update();
                        Cursor.Current = Cursors.WaitCursor;
                        UIOperations.ChangePosValid(response.Item.Upc, true, "HH Ordering");
                        this.posValidLabel.Text = "Yes";
                        this.posValidLabel.Font = _normalFont;
                        this.posValidLabel.ForeColor = Color.Blue;
                        this.posValidLabel.BackColor = SystemColors.Window;
                        UIOperations.SendItemToPos(response.Item.Upc, "HH Ordering");
                        response.Item.PosValid = true;
                        _promptPosValid = false;
                        if (!this._noLabelReqAfterPosValid)
                        {
                            LabelRequestForm form = new LabelRequestForm(this, upcLabel.Tag.ToString());
                            Dialogs.ShowDialog(form, true);
                        }
                    }
                }
                FocusCases();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The size text joins size and unit with no space; for example, "12.000" and "OZ" give
        /// "12.000OZ". The form is disposed when its dialog closes.
        /// </summary>
        private void salesButton_Click(object sender, System.EventArgs e)
        {
            if (upcLabel.Tag.ToString() == "")
                return;
            Cursor.Current = Cursors.WaitCursor;
            WeeklyItemSalesForm form = new WeeklyItemSalesForm(upcLabel.Tag.ToString(), itemDescriptionLabel.Text, string.Format("{0}{1}", sizeLabel.Text, uomLabel.Text));
            using (form)
                Dialogs.ShowDialog(form, true);
        }

        private void dealsButton_Click(object sender, System.EventArgs e)
        {
            if (upcLabel.Tag.ToString() == "")
                return;
            Cursor.Current = Cursors.WaitCursor;
            // The pack size falls back to 1 when the label text is not a whole number. For
            // example, "24" passes 24 and "" passes 1.
            int currentPackSize = 1;
            try
            {
                currentPackSize = int.Parse(this.packLabel.Text);
            }
            catch (Exception)
            {
            }
            ItemAllowancesForm form = new ItemAllowancesForm(_orderHeader.SupplierId, _orderHeader.SupplierName, upcLabel.Tag.ToString(), itemDescriptionLabel.Text, string.Format("{0}{1}", sizeLabel.Text, uomLabel.Text), skuLabel.Tag.ToString(), currentPackSize);
            using (form)
                Dialogs.ShowDialog(form, true);
        }

        /// <summary>
        /// The previous-order id box is filled only when the picker returns a positive id, so
        /// closing the picker leaves the box unchanged.
        /// </summary>
        private void pickPrevOrderButton_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            PickOrderForm form = new PickOrderForm(_orderHeader.SupplierId, _orderHeader.OrdId);
            using (form)
            {
                Dialogs.ShowDialog(form, true);
                if (form.SelectedOrderId > 0)
                    previousOrderIdTextbox.Text = form.SelectedOrderId.ToString();
            }
        }

        /// <summary>
        /// The timer stops while the refresh runs so a slow radio query cannot queue more ticks. It
        /// starts again afterwards, every 15000 ms as set in InitializeComponent.
        /// </summary>
        private void timer2_Tick(object sender, System.EventArgs e)
        {
            timer2.Enabled = false;
            RefreshBatteryAndSignalStrength();
            timer2.Enabled = true;
        }

        /// <summary>
        /// Any exception from the battery or radio query is swallowed, and the labels keep their
        /// last text. Invalidate followed by Update repaints each label right away.
        /// </summary>
        public void RefreshBatteryAndSignalStrength()
        {
            try
            {
                batteryLabel.Text = string.Format("Bat:{0:n0}%", EXGXUtils.GetBatteryLifePercent());
                batteryLabel.Invalidate();
                batteryLabel.Update();

                EXGXUtils.EXGXRadioStatus status = EXGXUtils.GetRadioStatus();
                signalLabel.Text = string.Format("S{0},Q{1}", status.LinkStrength, status.Quality);
                signalLabel.Invalidate();
                signalLabel.Update();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One label request goes out for the shown UPC under the current user. Success plays a
        /// sound and readies the item box for the next scan; a failed reply does nothing visible.
        /// </summary>
        private void quickLabelButton_Click(object sender, System.EventArgs e)
        {
            if (upcLabel.Tag.ToString() == "")
                return;
            LabelRequestRequest r = new LabelRequestRequest();
            r.Upc = upcLabel.Tag.ToString();
            r.UserId = WebRefHelper.CurrentUserId;
            LabelRequestResponse rp = WebRefHelper.ItemService.RequestLabel(r);
            if (rp.Successful)
            {
                Utils.PlaySound("Default.wav");
                upcTextbox.Focus();
                upcTextbox.SelectAll();
            }
        }

        private void moreButton_Click(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = !pnlMoreButtons.Visible;
        }

        /// <summary>
        /// The UPC, the PosValid label and a formatter go to UIOperations.SendItemToPos. The cursor
        /// is reset afterwards.
        /// </summary>
        private void updatePosButton_Click(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = false;
            if (upcLabel.Tag.ToString() == "")
                return;
            UIOperations.SendItemToPos(upcLabel.Tag.ToString(), "HH Ordering", posValidLabel, new BooleanFormatter(), "{0}");
            Cursor.Current = Cursors.Default;
        }

        private void previousOrderIdTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            Utils.HandleKeypressForNumericTextbox(ref e, false);
        }

        private void casesTextbox_GotFocus(object sender, EventArgs e)
        {
            casesTextbox.SelectAll();
        }

        /// <summary>
        /// Enter sends the typed quantity through ChangeOrderQty and discards input queued during
        /// the call. Handled is not set here, unlike in the item box.
        /// </summary>
        private void casesTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            Utils.HandleKeypressForNumericTextbox(ref e, false);
            if (e.KeyChar == '\r')
            {
                ChangeOrderQty();
                EatKeyboardAndMouseEvents();
            }
        }

        private void pnlMoreButtons_Paint(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.Black);
            // The rectangle is one pixel smaller than the panel on each axis because DrawRectangle
            // draws its right and bottom edges on the given bounds. At full size, those edges
            // would fall outside the panel.
            Rectangle r = new Rectangle(0, 0, pnlMoreButtons.Size.Width - 1, pnlMoreButtons.Size.Height - 1);
            e.Graphics.DrawRectangle(pen, r);
            pen.Dispose();
        }

        private void xrefButton_Click(object sender, System.EventArgs e)
        {
            int xrefs = 0;
            int skuXrefs = 0;
            if (_upcXrefs != null)
                xrefs = _upcXrefs.Length;
            if (_skuXrefs != null)
                skuXrefs = _skuXrefs.Length;
            // Nothing opens when neither cross-reference list has entries.
            if (xrefs == 0 && skuXrefs == 0)
                return;
            XrefForm2 form = new XrefForm2(_upcXrefs, _skuXrefs);
            using (form)
            {
                string orderCode = string.Format("{0}", skuLabel.Tag);
                // Swapping is offered only when a line is loaded, since the swap replaces that
                // order code.
                if (!string.IsNullOrEmpty(orderCode))
                    form.EnableSwap(orderCode);
                Dialogs.ShowDialog(form, false);
                // A non-null SwapOrderCd means the user picked a replacement. The swap is sent
                // with quantity 1 and the same previous-order rule as NewAttemptOrderItemRequest.
                if (form.SwapOrderCd != null)
                {
                    SwapRequest request = new SwapRequest();
                    request.OrdId = _orderHeader.OrdId;
                    request.CurrOrderCd = orderCode;
                    request.SwapOrderCd = form.SwapOrderCd;
                    request.OrderQty = 1;
                    if (anyPreviousOrderCheckbox.Checked)
                        request.PrevOrdId = Int32.MinValue;
                    else
                    {
                        if (!String.IsNullOrEmpty(previousOrderIdTextbox.Text))
                            request.PrevOrdId = Int32.Parse(previousOrderIdTextbox.Text);
                    }
                    ProcessSwap(request);
                }
            }
        }

        /// <summary>
        /// This fetches every line of the order and shows them in a list. Cancel leaves the screen
        /// as it was. Any other result clears the item and loads the selected code through
        /// HandleManualEntry, so a six-character code goes as an order code.
        /// </summary>
        private void listButton_Click(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = false;
            this.Update();
            Cursor.Current = Cursors.WaitCursor;
            GetOrdDetailsRequest request = new GetOrdDetailsRequest();
            request.OrdId = _orderHeader.OrdId;
            GetOrdDetailsResponse response = WebRefHelper.OrderService.GetOrdDetails(request);
            ItemListForm form = new ItemListForm(response.Details, this);
            using (form)
            {
                Cursor.Current = Cursors.Default;
                DialogResult result = Dialogs.ShowDialog(form, true);
                if (result == DialogResult.Cancel)
                    return;
                ClearItem(true);
                this.upcTextbox.Text = form.SelectedSku;
                HandleManualEntry();
            }
        }

        /// <summary>
        /// This only fills the item box; no lookup runs until Enter is pressed or HandleManualEntry
        /// is called.
        /// </summary>
        public void SetUpc(string upc)
        {
            upcTextbox.Text = upc;
        }

        private void promotedSalesButton_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// This button reads upcLabel.Text, not its Tag, and removes the dashes that FormatUpc
        /// adds. So it still works when the item has no UPC and the label shows the row's UPC.
        /// </summary>
        private void promotedSalesButton_Click_1(object sender, System.EventArgs e)
        {
            pnlMoreButtons.Visible = false;
            if (upcLabel.Text == "")
                return;
            Cursor.Current = Cursors.WaitCursor;
            ItemSalesForm form = new ItemSalesForm(upcLabel.Text.Replace("-", ""));
            Dialogs.ShowDialog(form, true);
        }

        public void HandleEscKey()
        {
            HandleBack();
        }

        private void allPromptOnButton_Click(object sender, EventArgs e)
        {
            SetAllPrompts(true);
            pnlMoreButtons.Visible = false;
        }

        private void allPromptOffButton_Click(object sender, EventArgs e)
        {
            SetAllPrompts(false);
            pnlMoreButtons.Visible = false;
        }

        /// <summary>
        /// This sets all seven prompt checkboxes together. The Any previous-order checkbox is not
        /// one of them. The new settings take effect from the next item shown.
        /// </summary>
        private void SetAllPrompts(bool onOrOff)
        {
            this.autoCheckAllowances.Checked = onOrOff;
            this.promptOnXref.Checked = onOrOff;
            this.backRoomPromptCheckBox.Checked = onOrOff;
            this.promptOnProductTypes.Checked = onOrOff;
            this.promptOnShipTypes.Checked = onOrOff;
            this.promptOnProductStatus.Checked = onOrOff;
            this.promptOnSMICheckbox.Checked = onOrOff;
        }

        /// <summary>
        /// ClearStatus blanks the header and puts back the DimGray and White colours that the lock
        /// path's SetStatus overload replaces.
        /// </summary>
        private void ClearStatus()
        {
            messageLabel.Text = "";
            if (messageLabel.BackColor != Color.DimGray)
                messageLabel.BackColor = Color.DimGray;
            if (messageLabel.ForeColor != Color.White)
                messageLabel.ForeColor = Color.White;
            messageLabel.Update();
        }

        /// <summary>
        /// SetStatus shows progress text in the default colours, undoing any red lock colours, and
        /// repaints at once because a blocking call usually follows.
        /// </summary>
        private void SetStatus(string message)
        {
            messageLabel.Text = message;
            if (messageLabel.BackColor != Color.DimGray)
                messageLabel.BackColor = Color.DimGray;
            if (messageLabel.ForeColor != Color.White)
                messageLabel.ForeColor = Color.White;
            messageLabel.Update();
        }

        /// <summary>
        /// Only the lock path uses this overload, to show the not-open message in red.
        /// </summary>
        private void SetStatus(string message, Color backColor, Color foreColor)
        {
            messageLabel.Text = message;
            messageLabel.BackColor = backColor;
            messageLabel.ForeColor = foreColor;
            messageLabel.Update();
        }

        /// <summary>
        /// This discards every pending mouse and keyboard message for the thread. An IntPtr.Zero
        /// window handle matches any window. It is called after blocking service calls so taps and
        /// keys pressed while waiting do not act on the new screen.
        /// </summary>
        public static void EatKeyboardAndMouseEvents()
        {
            // Eating the mouse events does not also eat the key events,
            // so both ranges are drained.
            Message msg;
            while (PeekMessage(out msg, IntPtr.Zero, WM_MOUSEFIRST, WM_MOUSELAST, PM_REMOVE))
            { }
            while (PeekMessage(out msg, IntPtr.Zero, WM_KEYFIRST, WM_KEYLAST, PM_REMOVE))
            { }
        }

        /// <summary>
        /// PeekMessage is imported from coredll, the Windows CE system library.
        /// </summary>
        [DllImport("coredll")]
        static extern bool PeekMessage(out Message Msg, IntPtr hWnd, UInt32 wMsgFilterMin, UInt32 wMsgFilterMax, UInt32 wRemoveMsg);

        private void upcTextbox_GotFocus(object sender, System.EventArgs e)
        {
            upcTextbox.SelectAll();
        }

        /// <summary>
        /// This paints one reply. promptOnAnything collects every reason the user should look
        /// again, and a single attention sound follows the added or not-added sound. It also sets
        /// _promptPosValid, which callers read after it returns.
        /// </summary>
        private void AttemptOrderItemResponseToScreen(AttemptOrderItemResponse response)
        {
            bool promptOnAnything = false;
            _promptPosValid = false;
            // An NOF line gets ClearItem(false), so the entered code and the quantity stay. Only
            // the order code, the red line type and the order history are shown. The
            // cross-reference, ship type, status and batch checks are skipped for it.
            if (response.Row.LineType.ToUpper() == "NOF")
            {
                ClearItem(false);
                skuLabel.Text = CydeRex.Lib.Utils.Right(response.Row.OrderCd, 6);
                skuLabel.Tag = response.Row.OrderCd;
                skuCaptionLabel.Visible = true;
                skuLabel.ForeColor = Color.Red;
                _priorSku = response.Row.OrderCd;

                orderItemTypeCaptionLabel.Visible = true;
                orderItemTypeLabel.Text = response.Row.LineType;
                orderItemTypeLabel.BackColor = Color.Red;
                orderItemTypeLabel.ForeColor = Color.White;

                PreviousOrderToScreen(response);

                // Any recent order history counts as a reason for the attention sound, for NOF and
                // for known items alike.
                if (response.RecentOrders.Length > 0)
                    promptOnAnything = true;
            }
            else
            {
                // XREF lines are marked in purple and ONFILE lines in plain colours. Any other
                // line type leaves the item type label as it was.
                if (response.Row.LineType.ToUpper() == "XREF")
                {
                    this.orderItemTypeLabel.Text = "XREF";
                    this.orderItemTypeCaptionLabel.Visible = true;
                    this.orderItemTypeLabel.BackColor = Color.Purple;
                    this.orderItemTypeLabel.ForeColor = Color.White;
                }
                else
                {
                    if (response.Row.LineType.ToUpper() == "ONFILE")
                    {
                        this.orderItemTypeCaptionLabel.Visible = true;
                        this.orderItemTypeLabel.Text = "ONFILE";
                        this.orderItemTypeLabel.BackColor = SystemColors.Window;
                        this.orderItemTypeLabel.ForeColor = SystemColors.WindowText;
                    }
                }
                // An item without a cost, deal or next cost change shows none, as ClearItem leaves them.
                lblCost.Text = "";
                lblDeal.Text = "";
                lblNextCostChange.Visible = false;
                lblNextCostChange.Text = "";
                // With no item UPC, only order-line data is shown. The UPC label text comes from
                // the row but its Tag is blank, as ClearItem leaves it, so the item buttons do
                // nothing.
                if (response.Item.Upc == null)
                {
                    skuCaptionLabel.Visible = true;
                    skuLabel.Text = CydeRex.Lib.Utils.FormatSku(response.Row.OrderCd);
                    skuLabel.Tag = response.Row.OrderCd;
                    _priorSku = response.Row.OrderCd;
                    upcLabel.Text = CydeRex.Lib.Utils.FormatUpc(response.Row.Upc);
                    upcLabel.Tag = "";
                    _priorUpc = response.Item.Upc;
                    itemDescriptionLabel.Text = string.Format("{0} {1}", response.Row.BrandName, response.Row.BrandItemDescription);
                    packCaptionLabel.Visible = true;
                    packLabel.Text = response.Row.PackageSize.ToString();
                    facCaptionLabel.Visible = true;
                    facLabel.Text = response.Row.Fac;
                    shipTypeCaptionLabel.Visible = true;
                    shipTypeLabel.Text = response.Row.ShipType;
                    shipTypeLabel.Tag = response.Row.ShipType;
                }
                else
                {
                    upcLabel.Text = CydeRex.Lib.Utils.FormatUpc(response.Item.Upc);
                    upcLabel.Tag = response.Item.Upc;
                    _priorUpc = response.Item.Upc;
                    skuCaptionLabel.Visible = true;
                    skuLabel.Text = CydeRex.Lib.Utils.FormatSku(response.Row.OrderCd);
                    skuLabel.Tag = response.Row.OrderCd;
                    _priorSku = response.Row.OrderCd;
                    // The unit cost is the case cost divided by the pack size. For example, 12.00
                    // with a pack of 12 shows "12.00cs / 1.000u". The cost is left blank when it is
                    // not positive.
                    if (response.Row.ProductCost > 0)
                        lblCost.Text = string.Format("{0:n2}cs / {1:n3}u", response.Row.ProductCost, response.Row.ProductCost / response.Row.PackageSize);
                    // A positive allowance shows as a per-case deduction. For example, 1.5 becomes
                    // "-1.50/cs".
                    if (response.Row.AllowAmt > 0)
                        lblDeal.Text = string.Format("-{0:n2}/cs", response.Row.AllowAmt);
                    if (!string.IsNullOrEmpty(response.NextCostChange))
                    {
                        lblNextCostChange.Text = response.NextCostChange;
                        lblNextCostChange.Visible = true;
                    }

                    itemDescriptionLabel.Text = string.Format("{0} {1}", response.Item.BrandName, response.Item.ItemDescription);
                    deptLabel.Text = string.Format("{0:n0}-{1}", response.Item.DepartmentId, response.Item.DepartmentName);
                    sizeCaptionLabel.Visible = true;
                    sizeLabel.Text = string.Format("{0:n3}", response.Item.ProductSize);
                    uomCaptionLabel.Visible = true;
                    uomLabel.Text = response.Item.Uom;
                    productTypeCaptionLabel.Visible = true;
                    productTypeLabel.Text = response.Item.ProductTypeDescription;
                    productStatusCaptionLabel.Visible = true;
                    productStatusLabel.Visible = true;
                    productStatusLabel.Text = response.Item.ProductStatusDescription;
                    productStatusLabel.Tag = response.Item.ProductStatus;
                    posValidCaptionLabel.Visible = true;
                    // An item that is not POS valid turns the label red and bold and arms the
                    // PosValid offer made by the caller.
                    _promptPosValid = !response.Item.PosValid;
                    if (response.Item.PosValid)
                    {
                        posValidLabel.Text = "Yes";
                        posValidLabel.Font = _normalFont;
                        posValidLabel.ForeColor = Color.Blue;
                        posValidLabel.BackColor = SystemColors.Window;
                    }
                    else
                    {
                        posValidLabel.Text = "No";
                        posValidLabel.Font = _boldFont;
                        posValidLabel.ForeColor = Color.White;
                        posValidLabel.BackColor = Color.Red;
                    }
                    onhandLabel.Text = string.Format("OH:{0:n0}", response.Item.OnHandQuantity);
                    // Any positive on-hand quantity is highlighted. It counts as a reason for the
                    // attention sound only when the back-room prompt is checked.
                    if (response.Item.OnHandQuantity > 0)
                    {
                        onhandLabel.ForeColor = Color.Red;
                        onhandLabel.Font = _boldFont;
                        if (this.backRoomPromptCheckBox.Checked)
                            promptOnAnything = true;
                    }
                    else
                    {
                        onhandLabel.ForeColor = SystemColors.ControlText;
                        onhandLabel.Font = _normalFont;
                    }
                    this.priceNCaptionLabel.Visible = 
                        this.priceCCaptionLabel.Visible = 
                        this.priceNLabel.Visible = 
                        this.priceCLabel.Visible = 
                        this.priceNGrossMarginLabel.Visible = 
                        this.priceCGrossMarginLabel.Visible = true;
                    // A deal quantity above 1 adds a quantity prefix. For example, quantity 2 at 3
                    // gives "2/3.00"; quantity 1 gives "3.00".
                    string n = string.Format("{0:n2}", response.Item.NormalPrice);
                    if (response.Item.NormalDealQty > 1)
                        n = string.Format("{0:n0}/{1:n2}", response.Item.NormalDealQty, response.Item.NormalPrice);
                    string c = string.Format("{0:n2}", response.Item.CurrentPrice);
                    if (response.Item.CurrentDealQty > 1)
                        c = string.Format("{0:n0}/{1:n2}", response.Item.CurrentDealQty, response.Item.CurrentPrice);
                    this.priceNLabel.Text = n;
                    this.priceNGrossMarginLabel.Text = string.Format("{0:n2}%", response.Item.NormalGrossMarginPct);
                    this.priceCLabel.Text = c;
                    this.priceCGrossMarginLabel.Text = string.Format("{0:n2}%", response.Item.CurrentGrossMarginPct);

                    couponCaptionLabel.Visible = true;
                    string couponText;
                    if (response.Item.CouponUpc != null && response.Item.CouponUpc != "")
                    {
                        // The coupon shows only the last five characters of its UPC, so a
                        // CouponUpc shorter than five characters makes Substring throw. For
                        // example, a coupon UPC ending in 78901 with quantity 2 shows
                        // "78901,method,Qty 2," followed by the price in the current culture's
                        // currency format.
                        couponText = string.Format("{0},{1},Qty {2},{3}", response.Item.CouponUpc.Substring(response.Item.CouponUpc.Length - 5, 5), response.Item.CouponPriceMethod, response.Item.CouponDealQty, response.Item.CouponPrice.ToString("C2"));
                        couponLabel.Text = couponText;
                    }
                    else
                    {
                        couponLabel.Text = "";
                    }

                    packCaptionLabel.Visible = true;
                    packLabel.Text = response.Row.PackageSize.ToString();

                    smiCaptionLabel.Visible = true;
                    smiLabel.Text = response.Item.PrimarySupplierSmiFlag;
                    // Any non-blank reclaim flag is highlighted. It counts toward the attention
                    // sound only when its checkbox is on.
                    if (smiLabel.Text.Trim() != "")
                    {
                        smiLabel.BackColor = Color.Red;
                        smiLabel.ForeColor = Color.White;
                        smiLabel.Font = _boldFont;
                        if (promptOnSMICheckbox.Checked)
                            promptOnAnything = true;
                    }
                    else
                    {
                        smiLabel.BackColor = SystemColors.Window;
                        smiLabel.ForeColor = Color.Blue;
                        smiLabel.Font = _normalFont;
                    }

                    facCaptionLabel.Visible = true;
                    facLabel.Text = response.Row.Fac;
                    shipTypeCaptionLabel.Visible = true;
                    shipTypeLabel.Text = response.Row.ShipType;
                    shipTypeLabel.Tag = response.Row.ShipType;

                    // A sequence of 0 means no location. Otherwise the sequence comes first even
                    // though it is argument 2. For example, group "7", set "Snacks" and sequence
                    // 12 give "Seq: 12   Aisle: 7" and "Set: Snacks" on the next line.
                    if (response.Item.LocationItemSeq == 0)
                        itemLocationLabel.Text = "(Location Not Assigned)";
                    else
                        itemLocationLabel.Text = string.Format("Seq: {2}   Aisle: {0}\r\nSet: {1}", response.Item.LocationGroupName, response.Item.LocationName, response.Item.LocationItemSeq);

                    PreviousOrderToScreen(response);
                    if (response.RecentOrders.Length > 0)
                        promptOnAnything = true;
                    // A product type of "0" never counts as a reason for the attention sound; any
                    // other type does when its checkbox is on.
                    if (this.promptOnProductTypes.Checked && response.Item.ProductType != "0")
                        promptOnAnything = true;

                    // Starting and ending allowances are added together. For example, 1 ending and
                    // 2 starting show "3 Deals" in red. Otherwise the row's allowance count sets
                    // the caption, and 0 shows "No Deals".
                    if (response.EndingAllowanceCount > 0 || response.StartingAllowanceCount > 0)
                    {
                        dealsButton.Text = string.Format("{0:n0} Deals", response.EndingAllowanceCount + response.StartingAllowanceCount);
                        dealsButton.Enabled = true;
                        dealsButton.BackColor = Color.Red;
                        if (this.autoCheckAllowances.Checked)
                            promptOnAnything = true;
                    }
                    else
                    {
                        if (response.Row.AllowCnt == 0)
                            dealsButton.Text = "No Deals";
                        else
                            dealsButton.Text = string.Format("{0:n0} Deals", response.Row.AllowCnt);
                        dealsButton.Enabled = true;
                        dealsButton.BackColor = SystemColors.Control;
                    }
                }
                // UpcXrefs are counted under "Sku:" and SkuXrefs under "Upc:". For example, 2 and
                // 1 give "Sku:2 Upc:1". With only SkuXrefs, Trim removes the leading space, giving
                // "Upc:1".
                string xrefString = string.Empty;
                _upcXrefs = null;
                _skuXrefs = null;
                if (response.UpcXrefs != null && response.UpcXrefs.Length > 0)
                {
                    xrefString = string.Format("Sku:{0:g0}", response.UpcXrefs.Length);
                    _upcXrefs = response.UpcXrefs;
                }
                if (response.SkuXrefs != null && response.SkuXrefs.Length > 0)
                {
                    xrefString = string.Format("{0} Upc:{1:g0}", xrefString, response.SkuXrefs.Length).Trim();
                    _skuXrefs = response.SkuXrefs;
                }
                if (xrefString == string.Empty)
                {
                    xrefButton.Text = xrefButton.Tag.ToString();
                    xrefButton.BackColor = SystemColors.Control;
                    xrefButton.ForeColor = SystemColors.ControlText;
                }
                else
                {
                    xrefButton.Text = xrefString;
                    // The button turns red only when either list has more than one entry and the
                    // cross-reference prompt is on. A single cross-reference shows its count in
                    // plain colours.
                    if (this.promptOnXref.Checked && ((response.UpcXrefs != null && response.UpcXrefs.Length > 1) || (response.SkuXrefs != null && response.SkuXrefs.Length > 1)))
                    {
                        xrefButton.BackColor = Color.Red;
                        xrefButton.ForeColor = Color.White;
                        promptOnAnything = true;
                    }
                    else
                    {
                        xrefButton.BackColor = SystemColors.Control;
                        xrefButton.ForeColor = SystemColors.ControlText;
                    }
                }
                // A blank ship type is never in the list, because blank entries are skipped when
                // the list is read. So a blank ship type counts as a reason for the attention
                // sound whenever its checkbox is on. Product status codes follow the same rule.
                string shipType = string.Format("{0}", shipTypeLabel.Tag);
                if (this.promptOnShipTypes.Checked && !this._noPromptShipTypes.Contains(shipType))
                    promptOnAnything = true;
                string productStatusCode = string.Format("{0}", productStatusLabel.Tag);
                if (this.promptOnProductStatus.Checked && !this._noPromptProductStatusCodes.Contains(productStatusCode))
                {
                    productStatusLabel.BackColor = Color.Red;
                    productStatusLabel.ForeColor = Color.White;
                    promptOnAnything = true;
                }
                else
                {
                    productStatusLabel.BackColor = Color.White;
                    productStatusLabel.ForeColor = Color.Blue;
                }

                // The batch button appears only when the item has at least one active batch.
                btnBatches.Text = string.Format("{0} Active Batches", response.Item.ActiveBatchCount);
                btnBatches.Visible = response.Item.ActiveBatchCount > 0;
            }
            // The error sound marks a reply whose line was not added; the buzz marks an added
            // line. The attention sound plays after either one.
            if (!response.Added)
                Utils.PlaySound("error.wav");
            else
                Utils.PlaySound("buzz.wav");
            if (promptOnAnything)
                Utils.PlaySound("infbeg.wav");
        }

        /// <summary>
        /// One row is added per recent order: the delivery date as day name and M/d/yy, the cases,
        /// the PO number and the status. A null or empty history leaves the list empty.
        /// </summary>
        private void PreviousOrderToScreen(AttemptOrderItemResponse response)
        {
            this.orderHistoryListview.Items.Clear();
            if (response.RecentOrders != null && response.RecentOrders.Length > 0)
            {
                foreach (OrdDetailHistory h in response.RecentOrders)
                    this.orderHistoryListview.Items.Add(
                        new ListViewItem(new string[] { string.Format("{0:ddd M/d/yy}", h.DelivDt), h.OrderQty.ToString("n0"), h.PoNmbr, h.OrderStatus }));
            }
        }

        /// <summary>
        /// The Print hardware key starts a scan, and the result arrives through OnDecode.
        /// </summary>
        private void OrderDetailForm2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Print)
            {
                EXGXUtils.ScanBarcode(this);
                e.Handled = true;
            }
        }

        private void OrderDetailForm2_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Print)
            {
                HookKeyDown();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The UPC is trimmed and read through string.Format, so a null Tag also counts as no UPC.
        /// </summary>
        private void btnBatches_Click(object sender, EventArgs e)
        {
            string upc = string.Format("{0}", upcLabel.Tag).Trim();
            if (upc == "")
                return;
            Cursor.Current = Cursors.WaitCursor;
            ActiveBatchesForm form = new ActiveBatchesForm(upc);
            using (form)
                Dialogs.ShowDialog(form, true);
        }

        #region Designer Code

        /// <summary>
        /// The search form is not in the components container, so it is disposed separately, after
        /// the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            if (this._searchForm != null)
                ((System.ComponentModel.Component)this._searchForm).Dispose();
        }

        /// <summary>
        /// Builds the layout. ClearItem depends on two Tags set here: xrefButton.Tag holds "Xref"
        /// and dealsButton.Tag holds "Deals". The More panel is created at x 600 and hidden, and
        /// the constructor moves it. The timer fires every 15000 ms. KeyDown is attached here,
        /// which matches _keyDownHooked starting true.
        /// </summary>
        private void InitializeComponent()
        {
            this.clearButton = new System.Windows.Forms.Button();
            this.labelButton = new System.Windows.Forms.Button();
            this.searchButton = new System.Windows.Forms.Button();
            this.upcTextbox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.couponLabel = new System.Windows.Forms.Label();
            this.upcLabel = new System.Windows.Forms.Label();
            this.priceNLabel = new System.Windows.Forms.Label();
            this.posValidLabel = new System.Windows.Forms.Label();
            this.itemDescriptionLabel = new System.Windows.Forms.Label();
            this.deleteButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.casesTextbox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.skuLabel = new System.Windows.Forms.Label();
            this.skuCaptionLabel = new System.Windows.Forms.Label();
            this.onhandLabel = new System.Windows.Forms.Label();
            this.messagePanel = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.elapTimeLabel = new System.Windows.Forms.Label();
            this.batteryLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.signalLabel = new System.Windows.Forms.Label();
            this.orderHistoryListview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.salesButton = new System.Windows.Forms.Button();
            this.dealsButton = new System.Windows.Forms.Button();
            this.packCaptionLabel = new System.Windows.Forms.Label();
            this.packLabel = new System.Windows.Forms.Label();
            this.smiLabel = new System.Windows.Forms.Label();
            this.smiCaptionLabel = new System.Windows.Forms.Label();
            this.previousOrderIdTextbox = new System.Windows.Forms.TextBox();
            this.pickPrevOrderButton = new System.Windows.Forms.Button();
            this.timer2 = new System.Windows.Forms.Timer();
            this.pnlMoreButtons = new System.Windows.Forms.Panel();
            this.promptOnSMICheckbox = new System.Windows.Forms.CheckBox();
            this.anyPreviousOrderCheckbox = new System.Windows.Forms.CheckBox();
            this.promptOnProductStatus = new System.Windows.Forms.CheckBox();
            this.promptOnShipTypes = new System.Windows.Forms.CheckBox();
            this.promptOnProductTypes = new System.Windows.Forms.CheckBox();
            this.allPromptOffButton = new System.Windows.Forms.Button();
            this.allPromptOnButton = new System.Windows.Forms.Button();
            this.backRoomPromptCheckBox = new System.Windows.Forms.CheckBox();
            this.promptOnXref = new System.Windows.Forms.CheckBox();
            this.autoCheckAllowances = new System.Windows.Forms.CheckBox();
            this.promotedSalesButton = new System.Windows.Forms.Button();
            this.listButton = new System.Windows.Forms.Button();
            this.updatePosButton = new System.Windows.Forms.Button();
            this.quickLabelButton = new System.Windows.Forms.Button();
            this.moreButton = new System.Windows.Forms.Button();
            this.itemLocationLabel = new System.Windows.Forms.Label();
            this.orderItemTypeLabel = new System.Windows.Forms.Label();
            this.orderItemTypeCaptionLabel = new System.Windows.Forms.Label();
            this.facLabel = new System.Windows.Forms.Label();
            this.facCaptionLabel = new System.Windows.Forms.Label();
            this.shipTypeLabel = new System.Windows.Forms.Label();
            this.shipTypeCaptionLabel = new System.Windows.Forms.Label();
            this.productTypeCaptionLabel = new System.Windows.Forms.Label();
            this.productTypeLabel = new System.Windows.Forms.Label();
            this.productStatusLabel = new System.Windows.Forms.Label();
            this.productStatusCaptionLabel = new System.Windows.Forms.Label();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.sizeCaptionLabel = new System.Windows.Forms.Label();
            this.uomLabel = new System.Windows.Forms.Label();
            this.uomCaptionLabel = new System.Windows.Forms.Label();
            this.posValidCaptionLabel = new System.Windows.Forms.Label();
            this.couponCaptionLabel = new System.Windows.Forms.Label();
            this.deptLabel = new System.Windows.Forms.Label();
            this.xrefButton = new System.Windows.Forms.Button();
            this.priceCLabel = new System.Windows.Forms.Label();
            this.priceCGrossMarginLabel = new System.Windows.Forms.Label();
            this.priceNGrossMarginLabel = new System.Windows.Forms.Label();
            this.priceNCaptionLabel = new System.Windows.Forms.Label();
            this.priceCCaptionLabel = new System.Windows.Forms.Label();
            this.btnBatches = new System.Windows.Forms.Button();
            this.lblCost = new System.Windows.Forms.Label();
            this.lblDeal = new System.Windows.Forms.Label();
            this.lblNextCostChange = new System.Windows.Forms.Label();
            this.messagePanel.SuspendLayout();
            this.pnlMoreButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // clearButton
            // 
            this.clearButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.clearButton.Location = new System.Drawing.Point(301, 564);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(80, 40);
            this.clearButton.TabIndex = 6;
            this.clearButton.Text = "Clear";
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // labelButton
            // 
            this.labelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelButton.Location = new System.Drawing.Point(296, 178);
            this.labelButton.Name = "labelButton";
            this.labelButton.Size = new System.Drawing.Size(168, 66);
            this.labelButton.TabIndex = 8;
            this.labelButton.Text = "Label";
            this.labelButton.Click += new System.EventHandler(this.labelButton_Click);
            // 
            // searchButton
            // 
            this.searchButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.searchButton.Location = new System.Drawing.Point(296, 10);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new System.Drawing.Size(168, 66);
            this.searchButton.TabIndex = 6;
            this.searchButton.Text = "Search";
            this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            // 
            // upcTextbox
            // 
            this.upcTextbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.upcTextbox.Location = new System.Drawing.Point(72, 3);
            this.upcTextbox.MaxLength = 13;
            this.upcTextbox.Name = "upcTextbox";
            this.upcTextbox.Size = new System.Drawing.Size(182, 38);
            this.upcTextbox.TabIndex = 0;
            this.upcTextbox.GotFocus += new System.EventHandler(this.upcTextbox_GotFocus);
            this.upcTextbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.upcTextbox_KeyPress);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(4, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 24);
            this.label1.Text = "Item:";
            // 
            // couponLabel
            // 
            this.couponLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.couponLabel.ForeColor = System.Drawing.Color.Red;
            this.couponLabel.Location = new System.Drawing.Point(222, 257);
            this.couponLabel.Name = "couponLabel";
            this.couponLabel.Size = new System.Drawing.Size(254, 26);
            this.couponLabel.Text = "coupon";
            // 
            // upcLabel
            // 
            this.upcLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.upcLabel.ForeColor = System.Drawing.Color.Blue;
            this.upcLabel.Location = new System.Drawing.Point(4, 44);
            this.upcLabel.Name = "upcLabel";
            this.upcLabel.Size = new System.Drawing.Size(182, 26);
            this.upcLabel.Text = "000-11213-00750";
            // 
            // priceNLabel
            // 
            this.priceNLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.priceNLabel.ForeColor = System.Drawing.Color.Blue;
            this.priceNLabel.Location = new System.Drawing.Point(6, 231);
            this.priceNLabel.Name = "priceNLabel";
            this.priceNLabel.Size = new System.Drawing.Size(96, 26);
            this.priceNLabel.Text = "2/999.99";
            this.priceNLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // posValidLabel
            // 
            this.posValidLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.posValidLabel.ForeColor = System.Drawing.Color.Blue;
            this.posValidLabel.Location = new System.Drawing.Point(390, 187);
            this.posValidLabel.Name = "posValidLabel";
            this.posValidLabel.Size = new System.Drawing.Size(80, 26);
            this.posValidLabel.Text = "PV";
            this.posValidLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // itemDescriptionLabel
            // 
            this.itemDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.itemDescriptionLabel.ForeColor = System.Drawing.Color.Blue;
            this.itemDescriptionLabel.Location = new System.Drawing.Point(6, 68);
            this.itemDescriptionLabel.Name = "itemDescriptionLabel";
            this.itemDescriptionLabel.Size = new System.Drawing.Size(344, 26);
            this.itemDescriptionLabel.Text = "item description";
            // 
            // deleteButton
            // 
            this.deleteButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.deleteButton.Location = new System.Drawing.Point(373, 3);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(97, 40);
            this.deleteButton.TabIndex = 12;
            this.deleteButton.Text = "Delete";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(262, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 24);
            this.label2.Text = "Cs:";
            // 
            // casesTextbox
            // 
            this.casesTextbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.casesTextbox.Location = new System.Drawing.Point(306, 4);
            this.casesTextbox.MaxLength = 4;
            this.casesTextbox.Name = "casesTextbox";
            this.casesTextbox.Size = new System.Drawing.Size(58, 38);
            this.casesTextbox.TabIndex = 1;
            this.casesTextbox.Text = "9999";
            this.casesTextbox.GotFocus += new System.EventHandler(this.casesTextbox_GotFocus);
            this.casesTextbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.casesTextbox_KeyPress);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(6, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(276, 28);
            this.label3.Text = "Prompt on Prev. Order";
            // 
            // skuLabel
            // 
            this.skuLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.skuLabel.ForeColor = System.Drawing.Color.Blue;
            this.skuLabel.Location = new System.Drawing.Point(241, 44);
            this.skuLabel.Name = "skuLabel";
            this.skuLabel.Size = new System.Drawing.Size(88, 26);
            this.skuLabel.Text = "123-456";
            // 
            // skuCaptionLabel
            // 
            this.skuCaptionLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.skuCaptionLabel.Location = new System.Drawing.Point(200, 44);
            this.skuCaptionLabel.Name = "skuCaptionLabel";
            this.skuCaptionLabel.Size = new System.Drawing.Size(38, 26);
            this.skuCaptionLabel.Text = "Sku";
            // 
            // onhandLabel
            // 
            this.onhandLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.onhandLabel.Location = new System.Drawing.Point(379, 44);
            this.onhandLabel.Name = "onhandLabel";
            this.onhandLabel.Size = new System.Drawing.Size(97, 30);
            this.onhandLabel.Text = "OH: 9,999";
            this.onhandLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // messagePanel
            // 
            this.messagePanel.BackColor = System.Drawing.Color.DimGray;
            this.messagePanel.Controls.Add(this.label4);
            this.messagePanel.Controls.Add(this.elapTimeLabel);
            this.messagePanel.Controls.Add(this.batteryLabel);
            this.messagePanel.Controls.Add(this.messageLabel);
            this.messagePanel.Controls.Add(this.signalLabel);
            this.messagePanel.Location = new System.Drawing.Point(1, 512);
            this.messagePanel.Name = "messagePanel";
            this.messagePanel.Size = new System.Drawing.Size(484, 52);
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Black;
            this.label4.Font = new System.Drawing.Font("Arial", 6F, System.Drawing.FontStyle.Regular);
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.label4.Location = new System.Drawing.Point(333, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 26);
            this.label4.Text = "Elap";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // elapTimeLabel
            // 
            this.elapTimeLabel.BackColor = System.Drawing.Color.Black;
            this.elapTimeLabel.Font = new System.Drawing.Font("Arial", 6F, System.Drawing.FontStyle.Regular);
            this.elapTimeLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.elapTimeLabel.Location = new System.Drawing.Point(333, 26);
            this.elapTimeLabel.Name = "elapTimeLabel";
            this.elapTimeLabel.Size = new System.Drawing.Size(56, 26);
            this.elapTimeLabel.Text = "0.00s";
            this.elapTimeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // batteryLabel
            // 
            this.batteryLabel.BackColor = System.Drawing.Color.Black;
            this.batteryLabel.Font = new System.Drawing.Font("Arial", 6F, System.Drawing.FontStyle.Regular);
            this.batteryLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.batteryLabel.Location = new System.Drawing.Point(389, 0);
            this.batteryLabel.Name = "batteryLabel";
            this.batteryLabel.Size = new System.Drawing.Size(91, 26);
            this.batteryLabel.Text = "foo bar baz";
            this.batteryLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // messageLabel
            // 
            this.messageLabel.Font = new System.Drawing.Font("Arial", 7F, System.Drawing.FontStyle.Regular);
            this.messageLabel.ForeColor = System.Drawing.Color.White;
            this.messageLabel.Location = new System.Drawing.Point(0, 0);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(335, 52);
            this.messageLabel.Text = "Scan an item to order";
            // 
            // signalLabel
            // 
            this.signalLabel.BackColor = System.Drawing.Color.Black;
            this.signalLabel.Font = new System.Drawing.Font("Arial", 6F, System.Drawing.FontStyle.Regular);
            this.signalLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.signalLabel.Location = new System.Drawing.Point(389, 26);
            this.signalLabel.Name = "signalLabel";
            this.signalLabel.Size = new System.Drawing.Size(91, 26);
            this.signalLabel.Text = "Radio: S:11 Q:99";
            this.signalLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // orderHistoryListview
            // 
            this.orderHistoryListview.Columns.Add(this.columnHeader1);
            this.orderHistoryListview.Columns.Add(this.columnHeader2);
            this.orderHistoryListview.Columns.Add(this.columnHeader4);
            this.orderHistoryListview.Columns.Add(this.columnHeader3);
            this.orderHistoryListview.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.orderHistoryListview.Location = new System.Drawing.Point(1, 388);
            this.orderHistoryListview.Name = "orderHistoryListview";
            this.orderHistoryListview.Size = new System.Drawing.Size(480, 121);
            this.orderHistoryListview.TabIndex = 10;
            this.orderHistoryListview.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Deliv. Date";
            this.columnHeader1.Width = 140;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Cases";
            this.columnHeader2.Width = 95;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "PO #";
            this.columnHeader4.Width = 125;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Status";
            this.columnHeader3.Width = 90;
            // 
            // salesButton
            // 
            this.salesButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.salesButton.Location = new System.Drawing.Point(296, 430);
            this.salesButton.Name = "salesButton";
            this.salesButton.Size = new System.Drawing.Size(168, 66);
            this.salesButton.TabIndex = 11;
            this.salesButton.Text = "Sales";
            this.salesButton.Click += new System.EventHandler(this.salesButton_Click);
            // 
            // dealsButton
            // 
            this.dealsButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.dealsButton.Location = new System.Drawing.Point(197, 564);
            this.dealsButton.Name = "dealsButton";
            this.dealsButton.Size = new System.Drawing.Size(106, 40);
            this.dealsButton.TabIndex = 5;
            this.dealsButton.Tag = "Deals";
            this.dealsButton.Text = "Deals";
            this.dealsButton.Click += new System.EventHandler(this.dealsButton_Click);
            // 
            // packCaptionLabel
            // 
            this.packCaptionLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.packCaptionLabel.Location = new System.Drawing.Point(6, 98);
            this.packCaptionLabel.Name = "packCaptionLabel";
            this.packCaptionLabel.Size = new System.Drawing.Size(28, 26);
            this.packCaptionLabel.Text = "Pk";
            // 
            // packLabel
            // 
            this.packLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.packLabel.ForeColor = System.Drawing.Color.Blue;
            this.packLabel.Location = new System.Drawing.Point(40, 98);
            this.packLabel.Name = "packLabel";
            this.packLabel.Size = new System.Drawing.Size(62, 26);
            this.packLabel.Text = "9,999";
            // 
            // smiLabel
            // 
            this.smiLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.smiLabel.ForeColor = System.Drawing.Color.Blue;
            this.smiLabel.Location = new System.Drawing.Point(6, 311);
            this.smiLabel.Name = "smiLabel";
            this.smiLabel.Size = new System.Drawing.Size(80, 26);
            this.smiLabel.Text = "S";
            this.smiLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // smiCaptionLabel
            // 
            this.smiCaptionLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.smiCaptionLabel.Location = new System.Drawing.Point(6, 286);
            this.smiCaptionLabel.Name = "smiCaptionLabel";
            this.smiCaptionLabel.Size = new System.Drawing.Size(80, 26);
            this.smiCaptionLabel.Text = "Reclaim";
            this.smiCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // previousOrderIdTextbox
            // 
            this.previousOrderIdTextbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.previousOrderIdTextbox.Location = new System.Drawing.Point(10, 44);
            this.previousOrderIdTextbox.MaxLength = 6;
            this.previousOrderIdTextbox.Name = "previousOrderIdTextbox";
            this.previousOrderIdTextbox.Size = new System.Drawing.Size(86, 38);
            this.previousOrderIdTextbox.TabIndex = 0;
            this.previousOrderIdTextbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.previousOrderIdTextbox_KeyPress);
            // 
            // pickPrevOrderButton
            // 
            this.pickPrevOrderButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.pickPrevOrderButton.Location = new System.Drawing.Point(106, 44);
            this.pickPrevOrderButton.Name = "pickPrevOrderButton";
            this.pickPrevOrderButton.Size = new System.Drawing.Size(74, 38);
            this.pickPrevOrderButton.TabIndex = 1;
            this.pickPrevOrderButton.Text = "Pick";
            this.pickPrevOrderButton.Click += new System.EventHandler(this.pickPrevOrderButton_Click);
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 15000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // pnlMoreButtons
            // 
            this.pnlMoreButtons.Controls.Add(this.label3);
            this.pnlMoreButtons.Controls.Add(this.promptOnSMICheckbox);
            this.pnlMoreButtons.Controls.Add(this.anyPreviousOrderCheckbox);
            this.pnlMoreButtons.Controls.Add(this.promptOnProductStatus);
            this.pnlMoreButtons.Controls.Add(this.promptOnShipTypes);
            this.pnlMoreButtons.Controls.Add(this.promptOnProductTypes);
            this.pnlMoreButtons.Controls.Add(this.allPromptOffButton);
            this.pnlMoreButtons.Controls.Add(this.allPromptOnButton);
            this.pnlMoreButtons.Controls.Add(this.backRoomPromptCheckBox);
            this.pnlMoreButtons.Controls.Add(this.promptOnXref);
            this.pnlMoreButtons.Controls.Add(this.autoCheckAllowances);
            this.pnlMoreButtons.Controls.Add(this.promotedSalesButton);
            this.pnlMoreButtons.Controls.Add(this.listButton);
            this.pnlMoreButtons.Controls.Add(this.updatePosButton);
            this.pnlMoreButtons.Controls.Add(this.searchButton);
            this.pnlMoreButtons.Controls.Add(this.labelButton);
            this.pnlMoreButtons.Controls.Add(this.previousOrderIdTextbox);
            this.pnlMoreButtons.Controls.Add(this.pickPrevOrderButton);
            this.pnlMoreButtons.Controls.Add(this.salesButton);
            this.pnlMoreButtons.Location = new System.Drawing.Point(600, 38);
            this.pnlMoreButtons.Name = "pnlMoreButtons";
            this.pnlMoreButtons.Size = new System.Drawing.Size(472, 510);
            this.pnlMoreButtons.Visible = false;
            this.pnlMoreButtons.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlMoreButtons_Paint);
            // 
            // promptOnSMICheckbox
            // 
            this.promptOnSMICheckbox.Checked = true;
            this.promptOnSMICheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.promptOnSMICheckbox.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.promptOnSMICheckbox.Location = new System.Drawing.Point(10, 470);
            this.promptOnSMICheckbox.Name = "promptOnSMICheckbox";
            this.promptOnSMICheckbox.Size = new System.Drawing.Size(272, 30);
            this.promptOnSMICheckbox.TabIndex = 51;
            this.promptOnSMICheckbox.Text = "Prompt on Reclaim";
            // 
            // anyPreviousOrderCheckbox
            // 
            this.anyPreviousOrderCheckbox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.anyPreviousOrderCheckbox.Location = new System.Drawing.Point(184, 44);
            this.anyPreviousOrderCheckbox.Name = "anyPreviousOrderCheckbox";
            this.anyPreviousOrderCheckbox.Size = new System.Drawing.Size(96, 38);
            this.anyPreviousOrderCheckbox.TabIndex = 45;
            this.anyPreviousOrderCheckbox.Text = "Any";
            // 
            // promptOnProductStatus
            // 
            this.promptOnProductStatus.Checked = true;
            this.promptOnProductStatus.CheckState = System.Windows.Forms.CheckState.Checked;
            this.promptOnProductStatus.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.promptOnProductStatus.Location = new System.Drawing.Point(10, 417);
            this.promptOnProductStatus.Name = "promptOnProductStatus";
            this.promptOnProductStatus.Size = new System.Drawing.Size(272, 30);
            this.promptOnProductStatus.TabIndex = 43;
            this.promptOnProductStatus.Text = "Prompt on Product Status";
            // 
            // promptOnShipTypes
            // 
            this.promptOnShipTypes.Checked = true;
            this.promptOnShipTypes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.promptOnShipTypes.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.promptOnShipTypes.Location = new System.Drawing.Point(10, 364);
            this.promptOnShipTypes.Name = "promptOnShipTypes";
            this.promptOnShipTypes.Size = new System.Drawing.Size(272, 30);
            this.promptOnShipTypes.TabIndex = 42;
            this.promptOnShipTypes.Text = "Prompt on ShipType";
            // 
            // promptOnProductTypes
            // 
            this.promptOnProductTypes.Checked = true;
            this.promptOnProductTypes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.promptOnProductTypes.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.promptOnProductTypes.Location = new System.Drawing.Point(10, 311);
            this.promptOnProductTypes.Name = "promptOnProductTypes";
            this.promptOnProductTypes.Size = new System.Drawing.Size(272, 30);
            this.promptOnProductTypes.TabIndex = 41;
            this.promptOnProductTypes.Text = "Prompt on Product Type";
            // 
            // allPromptOffButton
            // 
            this.allPromptOffButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.allPromptOffButton.Location = new System.Drawing.Point(152, 98);
            this.allPromptOffButton.Name = "allPromptOffButton";
            this.allPromptOffButton.Size = new System.Drawing.Size(138, 42);
            this.allPromptOffButton.TabIndex = 40;
            this.allPromptOffButton.Text = "All Off";
            this.allPromptOffButton.Click += new System.EventHandler(this.allPromptOffButton_Click);
            // 
            // allPromptOnButton
            // 
            this.allPromptOnButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.allPromptOnButton.Location = new System.Drawing.Point(10, 98);
            this.allPromptOnButton.Name = "allPromptOnButton";
            this.allPromptOnButton.Size = new System.Drawing.Size(138, 42);
            this.allPromptOnButton.TabIndex = 39;
            this.allPromptOnButton.Text = "All On";
            this.allPromptOnButton.Click += new System.EventHandler(this.allPromptOnButton_Click);
            // 
            // backRoomPromptCheckBox
            // 
            this.backRoomPromptCheckBox.Checked = true;
            this.backRoomPromptCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.backRoomPromptCheckBox.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.backRoomPromptCheckBox.Location = new System.Drawing.Point(10, 258);
            this.backRoomPromptCheckBox.Name = "backRoomPromptCheckBox";
            this.backRoomPromptCheckBox.Size = new System.Drawing.Size(272, 30);
            this.backRoomPromptCheckBox.TabIndex = 38;
            this.backRoomPromptCheckBox.Text = "Prompt on BackRoom Qty";
            // 
            // promptOnXref
            // 
            this.promptOnXref.Checked = true;
            this.promptOnXref.CheckState = System.Windows.Forms.CheckState.Checked;
            this.promptOnXref.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.promptOnXref.Location = new System.Drawing.Point(10, 205);
            this.promptOnXref.Name = "promptOnXref";
            this.promptOnXref.Size = new System.Drawing.Size(272, 30);
            this.promptOnXref.TabIndex = 37;
            this.promptOnXref.Text = "Prompt on Xref>1";
            // 
            // autoCheckAllowances
            // 
            this.autoCheckAllowances.Checked = true;
            this.autoCheckAllowances.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoCheckAllowances.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.autoCheckAllowances.Location = new System.Drawing.Point(10, 152);
            this.autoCheckAllowances.Name = "autoCheckAllowances";
            this.autoCheckAllowances.Size = new System.Drawing.Size(272, 30);
            this.autoCheckAllowances.TabIndex = 36;
            this.autoCheckAllowances.Text = "Prompt on Deals/Cost Changes";
            // 
            // promotedSalesButton
            // 
            this.promotedSalesButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.promotedSalesButton.Location = new System.Drawing.Point(296, 346);
            this.promotedSalesButton.Name = "promotedSalesButton";
            this.promotedSalesButton.Size = new System.Drawing.Size(168, 66);
            this.promotedSalesButton.TabIndex = 34;
            this.promotedSalesButton.Text = "Promo. Sales";
            this.promotedSalesButton.Click += new System.EventHandler(this.promotedSalesButton_Click_1);
            // 
            // listButton
            // 
            this.listButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.listButton.Location = new System.Drawing.Point(296, 94);
            this.listButton.Name = "listButton";
            this.listButton.Size = new System.Drawing.Size(168, 66);
            this.listButton.TabIndex = 7;
            this.listButton.Text = "List";
            this.listButton.Click += new System.EventHandler(this.listButton_Click);
            // 
            // updatePosButton
            // 
            this.updatePosButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.updatePosButton.Location = new System.Drawing.Point(296, 262);
            this.updatePosButton.Name = "updatePosButton";
            this.updatePosButton.Size = new System.Drawing.Size(168, 66);
            this.updatePosButton.TabIndex = 10;
            this.updatePosButton.Text = "Update POS";
            this.updatePosButton.Click += new System.EventHandler(this.updatePosButton_Click);
            // 
            // quickLabelButton
            // 
            this.quickLabelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.quickLabelButton.Location = new System.Drawing.Point(1, 564);
            this.quickLabelButton.Name = "quickLabelButton";
            this.quickLabelButton.Size = new System.Drawing.Size(74, 40);
            this.quickLabelButton.TabIndex = 9;
            this.quickLabelButton.Text = "QLbl";
            this.quickLabelButton.Click += new System.EventHandler(this.quickLabelButton_Click);
            // 
            // moreButton
            // 
            this.moreButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.moreButton.Location = new System.Drawing.Point(379, 564);
            this.moreButton.Name = "moreButton";
            this.moreButton.Size = new System.Drawing.Size(102, 40);
            this.moreButton.TabIndex = 7;
            this.moreButton.Text = "More";
            this.moreButton.Click += new System.EventHandler(this.moreButton_Click);
            // 
            // itemLocationLabel
            // 
            this.itemLocationLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Bold);
            this.itemLocationLabel.ForeColor = System.Drawing.Color.Purple;
            this.itemLocationLabel.Location = new System.Drawing.Point(0, 339);
            this.itemLocationLabel.Name = "itemLocationLabel";
            this.itemLocationLabel.Size = new System.Drawing.Size(481, 46);
            this.itemLocationLabel.Text = "Seq: NNN  Aisle: XX\r\nSet: Long Set Name Here\r\n";
            // 
            // orderItemTypeLabel
            // 
            this.orderItemTypeLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.orderItemTypeLabel.ForeColor = System.Drawing.Color.Blue;
            this.orderItemTypeLabel.Location = new System.Drawing.Point(102, 311);
            this.orderItemTypeLabel.Name = "orderItemTypeLabel";
            this.orderItemTypeLabel.Size = new System.Drawing.Size(108, 26);
            this.orderItemTypeLabel.Text = "ONFILE";
            this.orderItemTypeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // orderItemTypeCaptionLabel
            // 
            this.orderItemTypeCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.orderItemTypeCaptionLabel.Location = new System.Drawing.Point(100, 286);
            this.orderItemTypeCaptionLabel.Name = "orderItemTypeCaptionLabel";
            this.orderItemTypeCaptionLabel.Size = new System.Drawing.Size(110, 26);
            this.orderItemTypeCaptionLabel.Text = "Item Type:";
            this.orderItemTypeCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // facLabel
            // 
            this.facLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.facLabel.ForeColor = System.Drawing.Color.Blue;
            this.facLabel.Location = new System.Drawing.Point(250, 311);
            this.facLabel.Name = "facLabel";
            this.facLabel.Size = new System.Drawing.Size(64, 26);
            this.facLabel.Text = "PLY";
            this.facLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // facCaptionLabel
            // 
            this.facCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.facCaptionLabel.Location = new System.Drawing.Point(250, 286);
            this.facCaptionLabel.Name = "facCaptionLabel";
            this.facCaptionLabel.Size = new System.Drawing.Size(64, 26);
            this.facCaptionLabel.Text = "Fac.";
            this.facCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // shipTypeLabel
            // 
            this.shipTypeLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.shipTypeLabel.ForeColor = System.Drawing.Color.Blue;
            this.shipTypeLabel.Location = new System.Drawing.Point(368, 311);
            this.shipTypeLabel.Name = "shipTypeLabel";
            this.shipTypeLabel.Size = new System.Drawing.Size(108, 26);
            this.shipTypeLabel.Text = "MM";
            this.shipTypeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // shipTypeCaptionLabel
            // 
            this.shipTypeCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.shipTypeCaptionLabel.Location = new System.Drawing.Point(368, 286);
            this.shipTypeCaptionLabel.Name = "shipTypeCaptionLabel";
            this.shipTypeCaptionLabel.Size = new System.Drawing.Size(108, 26);
            this.shipTypeCaptionLabel.Text = "Ship Type";
            this.shipTypeCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // productTypeCaptionLabel
            // 
            this.productTypeCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.productTypeCaptionLabel.Location = new System.Drawing.Point(134, 161);
            this.productTypeCaptionLabel.Name = "productTypeCaptionLabel";
            this.productTypeCaptionLabel.Size = new System.Drawing.Size(122, 26);
            this.productTypeCaptionLabel.Text = "Prod. Type";
            // 
            // productTypeLabel
            // 
            this.productTypeLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.productTypeLabel.ForeColor = System.Drawing.Color.Blue;
            this.productTypeLabel.Location = new System.Drawing.Point(134, 187);
            this.productTypeLabel.Name = "productTypeLabel";
            this.productTypeLabel.Size = new System.Drawing.Size(122, 26);
            this.productTypeLabel.Text = "Normal";
            // 
            // productStatusLabel
            // 
            this.productStatusLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.productStatusLabel.ForeColor = System.Drawing.Color.Blue;
            this.productStatusLabel.Location = new System.Drawing.Point(264, 187);
            this.productStatusLabel.Name = "productStatusLabel";
            this.productStatusLabel.Size = new System.Drawing.Size(120, 26);
            this.productStatusLabel.Text = "Active";
            // 
            // productStatusCaptionLabel
            // 
            this.productStatusCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.productStatusCaptionLabel.Location = new System.Drawing.Point(264, 161);
            this.productStatusCaptionLabel.Name = "productStatusCaptionLabel";
            this.productStatusCaptionLabel.Size = new System.Drawing.Size(120, 26);
            this.productStatusCaptionLabel.Text = "Status";
            // 
            // sizeLabel
            // 
            this.sizeLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.sizeLabel.ForeColor = System.Drawing.Color.Blue;
            this.sizeLabel.Location = new System.Drawing.Point(6, 187);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(80, 26);
            this.sizeLabel.Text = "999.99";
            // 
            // sizeCaptionLabel
            // 
            this.sizeCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.sizeCaptionLabel.Location = new System.Drawing.Point(6, 161);
            this.sizeCaptionLabel.Name = "sizeCaptionLabel";
            this.sizeCaptionLabel.Size = new System.Drawing.Size(72, 26);
            this.sizeCaptionLabel.Text = "Size";
            // 
            // uomLabel
            // 
            this.uomLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.uomLabel.ForeColor = System.Drawing.Color.Blue;
            this.uomLabel.Location = new System.Drawing.Point(84, 187);
            this.uomLabel.Name = "uomLabel";
            this.uomLabel.Size = new System.Drawing.Size(50, 26);
            this.uomLabel.Text = "EA";
            // 
            // uomCaptionLabel
            // 
            this.uomCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.uomCaptionLabel.Location = new System.Drawing.Point(84, 161);
            this.uomCaptionLabel.Name = "uomCaptionLabel";
            this.uomCaptionLabel.Size = new System.Drawing.Size(50, 26);
            this.uomCaptionLabel.Text = "Um";
            // 
            // posValidCaptionLabel
            // 
            this.posValidCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.posValidCaptionLabel.Location = new System.Drawing.Point(386, 161);
            this.posValidCaptionLabel.Name = "posValidCaptionLabel";
            this.posValidCaptionLabel.Size = new System.Drawing.Size(92, 26);
            this.posValidCaptionLabel.Text = "PosValid";
            // 
            // couponCaptionLabel
            // 
            this.couponCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.couponCaptionLabel.Location = new System.Drawing.Point(222, 231);
            this.couponCaptionLabel.Name = "couponCaptionLabel";
            this.couponCaptionLabel.Size = new System.Drawing.Size(92, 26);
            this.couponCaptionLabel.Text = "Coupon";
            // 
            // deptLabel
            // 
            this.deptLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.deptLabel.ForeColor = System.Drawing.Color.Blue;
            this.deptLabel.Location = new System.Drawing.Point(352, 68);
            this.deptLabel.Name = "deptLabel";
            this.deptLabel.Size = new System.Drawing.Size(130, 26);
            this.deptLabel.Text = "1-Groc.";
            // 
            // xrefButton
            // 
            this.xrefButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.xrefButton.Location = new System.Drawing.Point(73, 564);
            this.xrefButton.Name = "xrefButton";
            this.xrefButton.Size = new System.Drawing.Size(126, 40);
            this.xrefButton.TabIndex = 4;
            this.xrefButton.Tag = "Xref";
            this.xrefButton.Text = "Xref";
            this.xrefButton.Click += new System.EventHandler(this.xrefButton_Click);
            // 
            // priceCLabel
            // 
            this.priceCLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.priceCLabel.ForeColor = System.Drawing.Color.Blue;
            this.priceCLabel.Location = new System.Drawing.Point(112, 231);
            this.priceCLabel.Name = "priceCLabel";
            this.priceCLabel.Size = new System.Drawing.Size(96, 26);
            this.priceCLabel.Text = "2/999.99";
            this.priceCLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // priceCGrossMarginLabel
            // 
            this.priceCGrossMarginLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.priceCGrossMarginLabel.ForeColor = System.Drawing.Color.Blue;
            this.priceCGrossMarginLabel.Location = new System.Drawing.Point(116, 257);
            this.priceCGrossMarginLabel.Name = "priceCGrossMarginLabel";
            this.priceCGrossMarginLabel.Size = new System.Drawing.Size(92, 26);
            this.priceCGrossMarginLabel.Text = "999.99%";
            this.priceCGrossMarginLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // priceNGrossMarginLabel
            // 
            this.priceNGrossMarginLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.priceNGrossMarginLabel.ForeColor = System.Drawing.Color.Blue;
            this.priceNGrossMarginLabel.Location = new System.Drawing.Point(16, 257);
            this.priceNGrossMarginLabel.Name = "priceNGrossMarginLabel";
            this.priceNGrossMarginLabel.Size = new System.Drawing.Size(84, 26);
            this.priceNGrossMarginLabel.Text = "999.99%";
            this.priceNGrossMarginLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // priceNCaptionLabel
            // 
            this.priceNCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.priceNCaptionLabel.Location = new System.Drawing.Point(6, 211);
            this.priceNCaptionLabel.Name = "priceNCaptionLabel";
            this.priceNCaptionLabel.Size = new System.Drawing.Size(96, 24);
            this.priceNCaptionLabel.Text = "N";
            this.priceNCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // priceCCaptionLabel
            // 
            this.priceCCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.priceCCaptionLabel.Location = new System.Drawing.Point(114, 211);
            this.priceCCaptionLabel.Name = "priceCCaptionLabel";
            this.priceCCaptionLabel.Size = new System.Drawing.Size(96, 24);
            this.priceCCaptionLabel.Text = "C";
            this.priceCCaptionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnBatches
            // 
            this.btnBatches.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.btnBatches.Location = new System.Drawing.Point(301, 216);
            this.btnBatches.Name = "btnBatches";
            this.btnBatches.Size = new System.Drawing.Size(177, 41);
            this.btnBatches.TabIndex = 60;
            this.btnBatches.Text = "0 Active Batches";
            this.btnBatches.Visible = false;
            this.btnBatches.Click += new System.EventHandler(this.btnBatches_Click);
            // 
            // lblCost
            // 
            this.lblCost.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblCost.ForeColor = System.Drawing.Color.Blue;
            this.lblCost.Location = new System.Drawing.Point(115, 98);
            this.lblCost.Name = "lblCost";
            this.lblCost.Size = new System.Drawing.Size(240, 26);
            this.lblCost.Text = "9999.99/cs 999.99/u";
            this.lblCost.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblDeal
            // 
            this.lblDeal.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblDeal.ForeColor = System.Drawing.Color.Red;
            this.lblDeal.Location = new System.Drawing.Point(352, 98);
            this.lblDeal.Name = "lblDeal";
            this.lblDeal.Size = new System.Drawing.Size(124, 26);
            this.lblDeal.Text = "-999.99/cs";
            // 
            // lblNextCostChange
            // 
            this.lblNextCostChange.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lblNextCostChange.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblNextCostChange.Location = new System.Drawing.Point(6, 128);
            this.lblNextCostChange.Name = "lblNextCostChange";
            this.lblNextCostChange.Size = new System.Drawing.Size(474, 26);
            this.lblNextCostChange.Text = "NEXT COST CHANGE";
            this.lblNextCostChange.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblNextCostChange.Visible = false;
            // 
            // OrderDetailForm2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(480, 604);
            this.ControlBox = false;
            this.Controls.Add(this.pnlMoreButtons);
            this.Controls.Add(this.lblNextCostChange);
            this.Controls.Add(this.lblDeal);
            this.Controls.Add(this.lblCost);
            this.Controls.Add(this.packCaptionLabel);
            this.Controls.Add(this.btnBatches);
            this.Controls.Add(this.priceCCaptionLabel);
            this.Controls.Add(this.priceNCaptionLabel);
            this.Controls.Add(this.priceNGrossMarginLabel);
            this.Controls.Add(this.priceCGrossMarginLabel);
            this.Controls.Add(this.priceCLabel);
            this.Controls.Add(this.xrefButton);
            this.Controls.Add(this.deptLabel);
            this.Controls.Add(this.posValidCaptionLabel);
            this.Controls.Add(this.uomLabel);
            this.Controls.Add(this.uomCaptionLabel);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.sizeCaptionLabel);
            this.Controls.Add(this.productStatusLabel);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.productStatusCaptionLabel);
            this.Controls.Add(this.productTypeLabel);
            this.Controls.Add(this.productTypeCaptionLabel);
            this.Controls.Add(this.shipTypeLabel);
            this.Controls.Add(this.quickLabelButton);
            this.Controls.Add(this.shipTypeCaptionLabel);
            this.Controls.Add(this.facLabel);
            this.Controls.Add(this.facCaptionLabel);
            this.Controls.Add(this.orderItemTypeLabel);
            this.Controls.Add(this.orderItemTypeCaptionLabel);
            this.Controls.Add(this.dealsButton);
            this.Controls.Add(this.itemLocationLabel);
            this.Controls.Add(this.moreButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.smiLabel);
            this.Controls.Add(this.smiCaptionLabel);
            this.Controls.Add(this.packLabel);
            this.Controls.Add(this.orderHistoryListview);
            this.Controls.Add(this.messagePanel);
            this.Controls.Add(this.onhandLabel);
            this.Controls.Add(this.skuCaptionLabel);
            this.Controls.Add(this.skuLabel);
            this.Controls.Add(this.casesTextbox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.couponLabel);
            this.Controls.Add(this.upcLabel);
            this.Controls.Add(this.priceNLabel);
            this.Controls.Add(this.posValidLabel);
            this.Controls.Add(this.itemDescriptionLabel);
            this.Controls.Add(this.upcTextbox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.couponCaptionLabel);
            this.Location = new System.Drawing.Point(0, 52);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OrderDetailForm2";
            this.Deactivate += new System.EventHandler(this.OrderDetailForm2_Deactivate);
            this.Load += new System.EventHandler(this.OrderDetailForm2_Load);
            this.Activated += new System.EventHandler(this.OrderDetailForm2_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OrderDetailForm2_KeyUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OrderDetailForm2_KeyDown);
            this.messagePanel.ResumeLayout(false);
            this.pnlMoreButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Button clearButton;
        private Button labelButton;
        private Button searchButton;
        /// <summary>
        /// The item box is limited to 13 characters. Only Enter here or a scan starts a lookup.
        /// </summary>
        private TextBox upcTextbox;
        private Label label1;
        private Label couponLabel;
        /// <summary>
        /// The Tag of upcLabel holds the raw item UPC that the label, sales, deals, batches and POS
        /// buttons use. It is "" when no item is shown or when the item has no UPC, while the Text
        /// may still show the row's UPC.
        /// </summary>
        private Label upcLabel;
        private Label priceNLabel;
        private Label posValidLabel;
        private Label itemDescriptionLabel;
        private Button deleteButton;
        private Label label2;
        /// <summary>
        /// The Tag of casesTextbox holds the quantity the server last confirmed, as an int, or null
        /// after ClearItem(true). The Text is capped at four characters.
        /// </summary>
        private TextBox casesTextbox;
        private Label label3;
        /// <summary>
        /// The Tag of skuLabel holds the raw order code used by the change, increment, delete,
        /// deals and swap requests. It is "" when no line is loaded.
        /// </summary>
        private Label skuLabel;
        private Label skuCaptionLabel;
        private Label onhandLabel;
        private Panel messagePanel;
        private Label messageLabel;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button salesButton;
        /// <summary>
        /// The deals button's Tag keeps its default caption, which ClearItem restores after a count
        /// caption.
        /// </summary>
        private Button dealsButton;
        private ListView orderHistoryListview;
        private ColumnHeader columnHeader4;
        private Label packCaptionLabel;
        private Label packLabel;
        private Label smiLabel;
        private Label smiCaptionLabel;
        private Button pickPrevOrderButton;
        private TextBox previousOrderIdTextbox;
        /// <summary>
        /// The timer refreshes the battery and radio labels; its tick handler pauses it during each
        /// refresh.
        /// </summary>
        private Timer timer2;
        private Label signalLabel;
        private Label batteryLabel;
        /// <summary>
        /// The More panel holds the secondary buttons, the prompt checkboxes and the previous-order
        /// filter. Most of its buttons hide it again when used.
        /// </summary>
        private Panel pnlMoreButtons;
        private Button moreButton;
        private Button quickLabelButton;
        private Button updatePosButton;
        private Label itemLocationLabel;
        private Label orderItemTypeLabel;
        private Label orderItemTypeCaptionLabel;
        private Label facLabel;
        private Label facCaptionLabel;
        /// <summary>
        /// The Tag of shipTypeLabel holds the ship type code checked against the no-prompt list.
        /// </summary>
        private Label shipTypeLabel;
        private Label shipTypeCaptionLabel;
        private Label productTypeCaptionLabel;
        private Label productTypeLabel;
        /// <summary>
        /// The Tag of productStatusLabel holds the product status code checked against its
        /// no-prompt list, while the Text shows the description.
        /// </summary>
        private Label productStatusLabel;
        private Label productStatusCaptionLabel;
        private Label sizeLabel;
        private Label sizeCaptionLabel;
        private Label uomLabel;
        private Label uomCaptionLabel;
        private Label posValidCaptionLabel;
        private Label couponCaptionLabel;
        private Label deptLabel;
        /// <summary>
        /// The xref button's Tag keeps its default caption, which is restored whenever the item has
        /// no cross-references.
        /// </summary>
        private Button xrefButton;
        private Button listButton;
        private Button promotedSalesButton;
        private CheckBox autoCheckAllowances;
        private CheckBox backRoomPromptCheckBox;
        private CheckBox promptOnXref;
        private Button allPromptOffButton;
        private Button allPromptOnButton;
        private CheckBox promptOnProductTypes;
        private CheckBox promptOnShipTypes;
        private CheckBox promptOnProductStatus;
        /// <summary>
        /// When checked, requests carry Int32.MinValue as the previous order id in place of the
        /// typed id.
        /// </summary>
        private CheckBox anyPreviousOrderCheckbox;
        private Label lblNextCostChange;
    }
}
