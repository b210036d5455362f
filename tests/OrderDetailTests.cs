/*
 * Drives the order-line screen through the real main form and order header, with each test
 * registering answers for the forms and message boxes it expects and then running the Scan path
 * inside Ui.Run. The constructor resets the database and seeds one supplier, two products with
 * three order codes between them, a cross-referenced UPC, an open order 1 and a sent order 2 with
 * one line. Scan chains main form, header and line screen, and the line screen's Esc hands control
 * back to the header. Line reads back what the screen stored for order 1, so assertions after
 * Ui.Run check what the screens left in the database.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CydeRex.Lib;
using Ordering;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Ordering (013): the order-line screen, opened by Scan on the header of open order 1 of
    /// Northwind (5), whose products are COFFEE (order codes 123456 and 123457, alternate UPC
    /// ...899) and TEA (234567, not PosValid); order 2 is a sent order of a week ago.
    /// </summary>
    public class OrderDetailTests
    {
        public OrderDetailTests()
        {
            // Each test starts from a reset database, so the order ids 1 and 2 the tests rely on
            // come from this seed alone.
            Env.ResetDb();
            // PackSize 12 and CaseCost 36 give the 3.000 unit cost shown on scan, the 50 matches
            // the quantity limit message, TEA's PosValid 0 drives the PosValid prompt, and order
            // 2's one line of 4 cases of 123456 is the history and previous-order data.
            Env.Psql("CydeRex", @"insert into Supplier (SupplierId, SupplierName) values (5, 'Northwind');
                insert into SupplierOrderParams values (5, null, 50, 10);
                insert into Brand values (1, 'ACME');
                insert into Product (Upc, BrandId, BrandItemDescription, ProductSize, ProductUom) values
                    ('0001234567890', 1, 'COFFEE', 12, 'OZ'), ('0001234567891', 1, 'TEA', 20, 'CT');
                insert into ProductStore (Upc, StoreId, PosValid) values ('0001234567890', 1, 1), ('0001234567891', 1, 0);
                insert into ProductPrice (Upc, StoreId, PriceType, Price) values ('0001234567890', 1, 'N', 5.99), ('0001234567891', 1, 'N', 3.49);
                insert into SupplierProduct (SupplierId, SupplierSku, Upc, PackSize, CaseCost) values (5, '123456', '0001234567890', 12, 36),
                    (5, '123457', '0001234567890', 24, 70), (5, '234567', '0001234567891', 6, 12);
                insert into ProductXref values ('0001234567890', '0001234567899');
                insert into OrdHeader (SupplierId, DelivDt, PoNmbr, OrderStatus) values (5, current_date + 3, 'PO-1', 4), (5, current_date - 7, 'PO-0', 14);
                insert into OrdDetail values (2, '123456', '0001234567890', 4, 'ONFILE', 36);");
        }

        /// <summary>
        /// Opens the line screen of order 1 as a user does (the program's main form, Open, Scan)
        /// and runs lines on it, then Esc; after gets the header then.
        /// </summary>
        internal static void Scan(Action<OrderDetailForm2> lines, Action<OrderHeaderForm> after = null)
        {
            // Header answer: pressing Scan opens the line screen, so after runs only once the line
            // screen's answer has finished and Esc has returned to the header.
            Ui.Answer<OrderHeaderForm>(h =>
            {
                Ui.Call(h, "scanButton_Click");
                after?.Invoke(h);
                h.Close();
            });
            // Line-screen answer: lines runs with the screen open, and HandleEscKey leaves it as a
            // user's Esc does, returning to the header answer.
            Ui.Answer<OrderDetailForm2>(f =>
            {
                lines(f);
                f.HandleEscKey();
            });
            // Open on the main form opens the header of order 1, the only order of the seed with
            // open status 4; disposing main ends the run.
            using (var main = OrderingTests.Start())
                Ui.Call(main, "openButton_Click");
        }

        internal static void Type(OrderDetailForm2 f, string code)
        {
            // Enters a typed order code or UPC through the text box's KeyPress handler, the
            // keyboard counterpart of OnDecode.
            Ui.Enter(f, "upcTextbox", code, "upcTextbox_KeyPress");
        }

        internal static string Line(string orderCd)
        {
            // Returns LineType:OrderQty of order 1's line for the code, or null when no line
            // exists, since QueryFirstOrDefault yields default for an empty result; the code is
            // pasted into the SQL text.
            return OrderingTests.App<string>("select LineType + ':' + cast(OrderQty as varchar(5)) from OrdDetail where OrdId = 1 and OrderCd = '" + orderCd + "'");
        }

        static string Text(object form, string label)
        {
            // Reads the text of any named control, label or text box alike.
            return Ui.Get<Control>(form, label).Text;
        }

        [Fact]
        public void AScanAddsTheLineTheSameScanAddsACaseAndCsSetsItBack()
        {
            Ui.Run(() => Scan(f =>
            {
                // A 12-digit UPC-A decode finds product '0001234567890'; of its two order codes
                // the line takes 123456, shown hyphenated, at 36.00 a case and 36 / 12 units =
                // 3.000 a unit.
                f.OnDecode(new DecodeEventArgs { Symbology = Symbology.UPCA, Data = "001234567890" });
                Assert.Equal("123-456", Text(f, "skuLabel"));
                Assert.Equal("ACME COFFEE", Text(f, "itemDescriptionLabel"));
                Assert.Equal("36.00cs / 3.000u", Text(f, "lblCost"));
                Assert.Equal("1", Text(f, "casesTextbox"));
                // Scanning the same code again adds a case to the existing line rather than a
                // second line, and the new quantity is already written to OrdDetail.
                f.OnDecode(new DecodeEventArgs { Symbology = Symbology.UPCA, Data = "001234567890" });
                Assert.Equal("2", Text(f, "casesTextbox"));
                Assert.Equal("ONFILE:2", Line("123456"));
                // Entering 1 in Cs replaces the quantity instead of adding to it.
                Ui.Enter(f, "casesTextbox", "1", "casesTextbox_KeyPress");
            }, header =>
            {
                // With the line back at 1 case, the header totals 1 case and 1 × 36.00 = 36.00.
                Assert.Equal("1", Text(header, "lblCaseCount"));
                Assert.Equal("36.00", Text(header, "lblTotalCost"));
            }));
            Assert.Equal("ONFILE:1", Line("123456"));
        }

        [Fact]
        public void EnterInCsSetsTheQuantityWithinTheSuppliersLimitsAskingAboveItsPromptLevel()
        {
            // Message answers are used in order: the first answers the refusal of 60, the second
            // the confirmation asked for 12 cases.
            Ui.AnswerMessage(DialogResult.OK, text => Assert.Equal("Order quantity must be between 0 and 50.", text));
            Ui.AnswerMessage(DialogResult.OK, text => Assert.Equal("Do you really want to order 12 cases?", text));
            Ui.Run(() => Scan(f =>
            {
                Type(f, "123456");
                Ui.Enter(f, "casesTextbox", "60", "casesTextbox_KeyPress");
                Ui.Enter(f, "casesTextbox", "12", "casesTextbox_KeyPress");
                // 12 cases × 36.00 = 432.00 on the order's one line.
                Assert.Contains("12cs, 1l, $432.00", Text(f, "messageLabel"));
            }));
            Assert.Equal("ONFILE:12", Line("123456"));
        }

        [Fact]
        public void DeleteRemovesTheLineAndClearClearsTheScreen()
        {
            Ui.Run(() => Scan(f =>
            {
                // An order code with no SupplierProduct row is still ordered, as a NOF line.
                Type(f, "999999");
                Assert.Equal("NOF", Text(f, "orderItemTypeLabel"));
                Type(f, "123456");
                // Delete removes the current line from OrdDetail and empties the display.
                Ui.Call(f, "deleteButton_Click");
                Assert.Equal("", Text(f, "skuLabel"));
                Type(f, "999999");
                // Clear empties the entry; the final check still finds the NOF line at 1 although
                // 999999 was entered twice.
                Ui.Call(f, "clearButton_Click");
                Assert.Equal("", Text(f, "upcTextbox"));
            }));
            Assert.Null(Line("123456"));
            Assert.Equal("NOF:1", Line("999999"));
        }

        [Fact]
        public void SwapReplacesTheLineByACrossReferencedOrderCode()
        {
            Ui.Answer<XrefForm2>(x =>
            {
                // The cross-reference screen lists both order codes of the product and its
                // alternate UPC in 3-5-5 grouping; choosing 123-457 and Swap replaces the line's
                // order code.
                Assert.Equal(new[] { "123-456", "123-457" }, Ui.Get<ListView>(x, "upcXrefListview").Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal("000-12345-67899", Ui.Get<ListView>(x, "skuXrefListview").Items[0].Text);
                Ui.Select(x, "upcXrefListview", "123-457");
                Ui.Call(x, "btnSwap_Click");
            });
            Ui.Run(() => Scan(f =>
            {
                // The alternate UPC reaches the product through ProductXref, and the button counts
                // 2 order codes and 1 cross UPC.
                Type(f, "0001234567899");
                Assert.Equal("Sku:2 Upc:1", Text(f, "xrefButton"));
                Ui.Call(f, "xrefButton_Click");
                Assert.Equal("123-457", Text(f, "skuLabel"));
            }));
            // After Swap the 123456 line is gone and 123457 carries its quantity of 1.
            Assert.Null(Line("123456"));
            Assert.Equal("ONFILE:1", Line("123457"));
        }

        [Fact]
        public void PickSetsThePreviousOrderAndListChoosesALineOfTheOrder()
        {
            // Picks order 2 by its delivery date, a week before today, in the list's MM/dd/yy
            // form.
            Ui.Answer<PickOrderForm>(p =>
            {
                Ui.Select(p, "ordersListview", DateTime.Today.AddDays(-7).ToString("MM/dd/yy"));
                Ui.Call(p, "chooseButton_Click");
            });
            // The two ItemListForm answers are used in turn: the first List comes before a
            // previous order is set and lists nothing, the second after picking order 2 lists its
            // one line.
            Ui.Answer<ItemListForm>(l =>
            {
                Assert.Equal("0 items", Text(l, "itemCountLabel"));
                Ui.Call(l, "backButton_Click");
            });
            Ui.Answer<ItemListForm>(l =>
            {
                Assert.Equal("1 items", Text(l, "itemCountLabel"));
                Ui.Select(l, "itemsListview", "123456");
                Ui.Call(l, "chooseButton_Click");
            });
            // Search finds COFFEE by description and chooses its UPC, which lands in the entry
            // box.
            Ui.Answer<CydeRex.Biz.ItemSearchForm>(s =>
            {
                Ui.Enter(s, "searchTextbox", "coffee", "searchTextbox_KeyPress");
                Ui.Select(s, "listView", "0001234567890");
                Ui.Call(s, "chooseButton_Click");
            });
            Ui.Run(() => Scan(f =>
            {
                Ui.Call(f, "listButton_Click");
                Ui.Call(f, "pickPrevOrderButton_Click");
                Assert.Equal("2", Text(f, "previousOrderIdTextbox"));
                Type(f, "123456");
                // With order 2 as previous order, typing 123456 shows its history row: 4 cases on
                // PO-0, status Sent.
                var history = Ui.Get<ListView>(f, "orderHistoryListview").Items[0];
                Assert.Equal("4|PO-0|Sent", history.SubItems[1].Text + "|" + history.SubItems[2].Text + "|" + history.SubItems[3].Text);
                Ui.Call(f, "clearButton_Click");
                Ui.Call(f, "listButton_Click");
                Assert.Equal("123-456", Text(f, "skuLabel"));
                Ui.Call(f, "searchButton_Click");
                Assert.Equal("0001234567890", Text(f, "upcTextbox"));
            }));
        }

        [Fact]
        public void AnOrderClosedMeanwhileLocksTheScreen()
        {
            Ui.Run(() => Scan(f =>
            {
                // Closes order 1 behind the open screen, so the next entry must recheck the status
                // and lock entry instead of adding a line.
                Env.Psql("CydeRex", "update OrdHeader set OrderStatus = 7 where OrdId = 1");
                Type(f, "123456");
                Assert.Equal("Order must be in 'Open' status to be updated.", Text(f, "messageLabel"));
                Assert.False(Ui.Get<TextBox>(f, "upcTextbox").Enabled);
            }));
            Assert.Null(Line("123456"));
        }
    

        [Fact]
        public void APosValidFixQueuesTheItemForThePosAndLabelsAreRequested()
        {
            // Three prompts answered in order: No to the change, No to muting the prompt so it is
            // asked again, then Yes at the second entry of 234567.
            Ui.AnswerMessage(DialogResult.No, text => Assert.Equal("Change PosValid from No->YES and update POS?", text));
            Ui.AnswerMessage(DialogResult.No, text => Assert.Equal("Disable PosValid prompt for this session?", text));
            Ui.AnswerMessage(DialogResult.Yes, text => Assert.Equal("Change PosValid from No->YES and update POS?", text));
            Ui.Answer<CydeRex.Biz.LabelRequestForm>(l => Ui.Call(l, "requestButton_Click"));
            Ui.Run(() => Scan(f =>
            {
                Type(f, "234567");
                Type(f, "999999");
                Type(f, "234567");
                Assert.Equal("Yes", Text(f, "posValidLabel"));
                Ui.Call(f, "quickLabelButton_Click");
                Ui.Call(f, "updatePosButton_Click");
            }));
            // The Yes sets TEA PosValid in ProductStore.
            Assert.Equal(1, OrderingTests.App<int>("select count(*) from ProductStore where Upc = '0001234567891' and PosValid = 1"));
            // Two unprocessed queue items for TEA from source 'HH Ordering' under login 'handheld'
            // are expected after the PosValid change and the Update POS press.
            Assert.Equal(2, OrderingTests.App<int>(@"select count(*) from PosQueueHeader h join PosQueueItem i on i.HeaderKey = h.HeaderKey
                where h.Source = 'HH Ordering' and h.LoginName = 'handheld' and h.ProcessStopTime is null and i.Upc = '0001234567891'"));
            // Two label requests for TEA under 'handheld' are expected after the quick label and
            // request presses.
            Assert.Equal(2, OrderingTests.App<int>("select count(*) from LabelRequest where Upc = '0001234567891' and UserId = 'handheld'"));
        }

        [Fact]
        public void TheItemsSalesDealsAndBatchesAreShown()
        {
            // Batch 7 prices COFFEE at 4.99 from yesterday to five days on, supplier 5 has a 0.50
            // a unit allowance, TEA becomes PosValid so typing it raises no prompt, and 345678
            // points at a UPC with no Product row.
            Env.Psql("CydeRex", @"insert into ProductBatchHeader (BatchId, StartDate, EndDate, Description) values (7, current_date - 1, current_date + 5, 'Week');
                insert into ProductBatchDetail (BatchId, Upc, BatchSpecialPrice) values (7, '0001234567890', 4.99);
                insert into ProductBatchStore values (7, 1);
                insert into AllowanceBatchHeader values (1, 5, current_date - 1, current_date + 3, 'Promo deal');
                insert into AllowanceBatchDetail values (1, '0001234567890', 0.50);
                update ProductStore set PosValid = 1 where Upc = '0001234567891';
                insert into SupplierProduct (SupplierId, SupplierSku, Upc, PackSize, CaseCost) values (5, '345678', '0009999999999', 6, 12);");
            // Warehouse sales of COFFEE: 3 units for 14.97 today and 2 for 11.98 a week ago, keyed
            // by yyyymmdd date numbers.
            Env.Psql("CydeRexDw", @"insert into product_dim (product_key, upc) values (1, '0001234567890');
                insert into daily_sales_fact (trans_date_key, product_key, store_key, tlog_file_key, sales_quantity, sales_dollar_amount, cost_dollar_amount, assumed_cost_flag)
                values (to_char(current_date, 'YYYYMMDD')::int, 1, 1, 1, 3, 14.97, 9, 0), (to_char(current_date - 7, 'YYYYMMDD')::int, 1, 1, 1, 2, 11.98, 6, 0);");
            // Joins every column of a list's first row, item text included, with '|'.
            Func<Form, string> firstRow = form => string.Join("|", Ui.Get<ListView>(form, "listView").Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text));
            Ui.Answer<CydeRex.Biz.WeeklyItemSalesForm>(w =>
            {
                // The first week row is dated on the Saturday ending this week, AddDays(6 −
                // DayOfWeek), so on a Wednesday (3) it adds 3; it holds today's 3 units and 14.97,
                // and the second row last week's 2 units.
                Assert.Equal(DateTime.Today.AddDays(6 - (int)DateTime.Today.DayOfWeek).ToString("MM/dd/yy") + "|3|14.97", firstRow(w));
                Assert.Equal("2", Ui.Get<ListView>(w, "listView").Items[1].SubItems[1].Text);
                w.HandleEscKey();
            });
            // Item sales show batch 7 at 4.99 with the 3 units and 14.97 sold today within the
            // batch period.
            Ui.Answer<CydeRex.Biz.ItemSalesForm>(p => { Assert.StartsWith("7-Week|", firstRow(p)); Assert.EndsWith("|4.99|3|14.97", firstRow(p)); p.Close(); });
            // The allowance of 0.50 a unit over a pack of 12 gives 6.00 a case, the -6.00/cs shown
            // on the line screen.
            Ui.Answer<CydeRex.Biz.ItemAllowancesForm>(a => { Assert.StartsWith("Promo deal|", firstRow(a)); Assert.EndsWith("|0.50|6.00", firstRow(a)); a.Close(); });
            Ui.Answer<CydeRex.Biz.ActiveBatchesForm>(b => { Assert.StartsWith("7-Week|", firstRow(b)); Assert.EndsWith("|4.99", firstRow(b)); b.Close(); });
            Ui.Run(() => Scan(f =>
            {
                Type(f, "123456");
                // Button captions count the deals and active batches found for COFFEE.
                Assert.Equal("1 Deals", Text(f, "dealsButton"));
                Assert.Equal("-6.00/cs", Text(f, "lblDeal"));
                Assert.Equal("1 Active Batches", Text(f, "btnBatches"));
                Ui.Call(f, "salesButton_Click");
                Ui.Call(f, "promotedSalesButton_Click_1");
                Ui.Call(f, "dealsButton_Click");
                Ui.Call(f, "btnBatches_Click");
                Type(f, "234567");
                // TEA has no allowance, so the deal label is emptied rather than left from COFFEE.
                Assert.Equal("", Text(f, "lblDeal"));
                // Sales and deals are also pressed for an order code whose UPC has no Product row.
                Type(f, "345678");
                Ui.Call(f, "salesButton_Click");
                Ui.Call(f, "dealsButton_Click");
            }));
        }
    }
}
