/*
 * Tests start-up, the order list and the order header screens of the ordering program by driving
 * its forms in-process, plus one run of the built executable under mono. The constructor seeds
 * three suppliers, one not authorized for ordering, and orders 1 open, 2 closed and 3 sent, with
 * lines on orders 1 and 2. App reads results back through Dapper, and Start and App are shared
 * with the line-screen tests. Form and message answers are registered before Ui.Run, and the
 * database is checked after it.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dapper;
using Ordering;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Ordering (013): start-up, the order list and the order header screens, against the ordering services.</summary>
    public class OrderingTests
    {
        public OrderingTests()
        {
            Env.ResetDb();
            // Statuses 4, 7 and 14 are open, closed and sent as the list and header tests read
            // them; order 3's ConfNmbr appears in its sent status text.
            Env.Psql("CydeRex", @"insert into Supplier (SupplierId, SupplierName) values (5, 'Northwind'), (7, 'Contoso Foods');
                insert into Supplier (SupplierId, SupplierName, IsAuthorizedForOrdering) values (9, 'Not Orderable', 0);
                insert into OrdHeader (SupplierId, DelivDt, PoNmbr, AbsFlg, CustomMixFlg, OrderStatus, ConfNmbr) values
                    (5, current_date + 3, 'OPEN-1', 'Y', 'N', 4, null), (7, current_date + 5, 'CLOSED-1', 'Y', 'Y', 7, null),
                    (5, current_date - 2, 'SENT-1', 'N', 'N', 14, '2612010900-3');
                insert into OrdDetail (OrdId, OrderCd, OrderQty, LineType, ProductCost) values (1, '123456', 3, 'ONFILE', 10), (2, '654321', 2, 'ONFILE', 4.5);");
        }

        internal static T App<T>(string sql)
        {
            // Returns the first column of the first row, or default(T) when the query has no row.
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
                return cn.QueryFirstOrDefault<T>(sql);
        }

        /// <summary>The main form after its start (configuration, sign-on, server, open orders).</summary>
        internal static MainForm Start()
        {
            var main = new MainForm();
            // Show then DoEvents lets the form's start-up run before the caller reads it; the
            // caller disposes the form.
            main.Show();
            Application.DoEvents();
            return main;
        }

        static string[] Rows(object form, string listview)
        {
            // Skip(1) drops each row's first column, so only the sub-items are compared, joined
            // with '|'.
            return Ui.Get<ListView>(form, listview).Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))).ToArray();
        }

        [Fact]
        public void StartsSignedOnAndListsTheOpenOrTheClosedOrders()
        {
            Ui.Run(() =>
            {
                using (var main = Start())
                {
                    Assert.Equal("127.0.0.1:8013", Ui.Get<Label>(main, "serverLabel").Text);
                    // Only the open order is listed by default, with the 3 cases of its line.
                    Assert.Equal(new[] { "5-Northwind|OPEN-1|3" }, Rows(main, "ordersListview"));
                    Assert.Equal("1 Orders", Ui.Get<Label>(main, "orderCountLabel").Text);
                    Assert.Equal("1", Ui.Get<Label>(main, "orderIdLabel").Text);
                    // Order 1's AbsFlg 'Y' checks the ABS box.
                    Assert.True(Ui.Get<CheckBox>(main, "absCheckbox").Checked);
                    // Setting Checked does not raise Click, so the test calls the handler to
                    // refilter; closed and sent orders then show, the sent one with 0 cases since
                    // it has no lines.
                    Ui.Get<RadioButton>(main, "rbClosed").Checked = true;
                    Ui.Call(main, "rbClosed_Click");
                    Assert.Equal(new[] { "5-Northwind|SENT-1|0", "7-Contoso Foods|CLOSED-1|2" }, Rows(main, "ordersListview"));
                }
            });
        }

        [Fact]
        public void StartInstallsUpdatesAndWithNoUserSignedOnEndsWithCode66()
        {
            // Installs a copy of the build output in a fresh program-data folder with a
            // Shared.config waiting under Updates.
            string output, programData = Env.NewProgramData(), bin = Path.Combine(programData, "Ordering");
            Directory.CreateDirectory(Path.Combine(bin, "Updates"));
            foreach (var f in Directory.GetFiles(Path.Combine(Env.Root, "Ordering", "bin", "Debug", "net48"))) File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(bin, "Updates", "Shared.config"), "<configuration><appSettings><add key=\"Server\" value=\"127.0.0.1:8013\" /><add key=\"Updated\" value=\"1\" /></appSettings></configuration>");
            // Runs under mono on display :99 with its own registry path; with no user signed on it
            // exits with 66 after logging the failed login, and the updated Shared.config is in
            // the program folder by then.
            int exit = Env.Run("mono", "\"" + Path.Combine(bin, "Ordering.exe") + "\"", out output,
                "DISPLAY", ":99", "MONO_REGISTRY_PATH", Path.Combine(programData, "registry"));
            Assert.Equal(66, exit);
            Assert.Contains("login failed (Ordering/MainForm)", output);
            Assert.Contains("Updated", File.ReadAllText(Path.Combine(bin, "Shared.config")));
        }

        [Fact]
        public void NewCreatesAnOrderOfTheChosenSupplierAndOpensItsHeader()
        {
            Ui.Answer<ChooseVendorForm>(f =>
            {
                // Only authorized suppliers are offered, ordered by name, so supplier 9 is absent;
                // the row is picked by its id 5.
                Assert.Equal(new[] { "Contoso Foods", "Northwind" }, Rows(f, "itemsListview"));
                Ui.Select(f, "itemsListview", "5");
                Ui.Call(f, "okButton_Click");
            });
            Ui.Answer<OrderHeaderForm>(f =>
            {
                Assert.Equal("5-Northwind", Ui.Get<Label>(f, "supplierLabel").Text);
                Assert.True(Ui.Get<Button>(f, "scanButton").Visible);
                Ui.Call(f, "closeButton_Click");
            });
            Ui.Run(() =>
            {
                using (var main = Start())
                {
                    Ui.Call(main, "newButton_Click");
                    // The new order joins order 1 in the open list.
                    Assert.Equal(2, Ui.Get<ListView>(main, "ordersListview").Items.Count);
                }
            });
            // The new order takes OrdId 4 after the three seeded ones, with open status 4 and a
            // delivery date of tomorrow.
            Assert.Equal(1, App<int>("select count(*) from OrdHeader where OrdId = 4 and SupplierId = 5 and OrderStatus = 4"));
            Assert.Equal(DateTime.Today.AddDays(1), App<DateTime>("select DelivDt from OrdHeader where OrdId = 4"));
        }

        [Fact]
        public void EscCancelsTheSupplierChoice()
        {
            // Esc on the supplier choice creates nothing, so the count stays at the three seeded
            // orders.
            Ui.Answer<ChooseVendorForm>(f => Ui.Call(f, "OnKeyDown", new KeyEventArgs(Keys.Escape)));
            Ui.Run(() =>
            {
                using (var main = Start())
                    Ui.Call(main, "newButton_Click");
            });
            Assert.Equal(3, App<int>("select count(*) from OrdHeader"));
        }

        [Fact]
        public void BackWithChangesAsksAndSavesTheHeader()
        {
            Ui.Answer<OrderHeaderForm>(f =>
            {
                // Order 1's header totals its 3-case line; the edits mark it changed so closing
                // asks to save.
                Assert.Equal("3", Ui.Get<Label>(f, "lblCaseCount").Text);
                Ui.Get<TextBox>(f, "poNumberTextbox").Text = "PO-77";
                Ui.Get<DateTimePicker>(f, "deliveryDateDateTimePicker").Value = DateTime.Today.AddDays(20);
                Ui.Get<CheckBox>(f, "chkTotalUnit").CheckState = CheckState.Checked;
                Ui.Get<CheckBox>(f, "closedCheckbox").CheckState = CheckState.Checked;
                Ui.Call(f, "closeButton_Click");
            });
            Ui.AnswerMessage(DialogResult.Yes, text => Assert.Equal("Save changes?", text));
            Ui.Run(() =>
            {
                using (var main = Start())
                    Ui.Call(main, "openButton_Click");
            });
            // AbsFlg stays 'Y', the checked total-unit box is stored as CustomMixFlg 'Y', and the
            // closed box sets status 7.
            Assert.Equal("PO-77|Y|Y|7", App<string>("select PoNmbr + '|' + AbsFlg + '|' + CustomMixFlg + '|' + cast(OrderStatus as varchar(2)) from OrdHeader where OrdId = 1"));
            Assert.Equal(DateTime.Today.AddDays(20), App<DateTime>("select DelivDt from OrdHeader where OrdId = 1"));
        }

        [Fact]
        public void UncheckingClosedOpensTheFieldsButASentOrAMissingOrderIsNotSaved()
        {
            Ui.Run(() =>
            {
                // Order 3 is sent, so Scan and Send are hidden and its fields read-only until
                // Closed is unchecked; Save then refuses and shows the confirmation number.
                using (var header = new OrderHeaderForm(3))
                {
                    header.Show();
                    Assert.False(Ui.Get<Button>(header, "scanButton").Visible || Ui.Get<Button>(header, "btnSend").Visible);
                    Assert.False(Ui.Get<TextBox>(header, "poNumberTextbox").Enabled);
                    Ui.Get<CheckBox>(header, "closedCheckbox").CheckState = CheckState.Unchecked;
                    Assert.True(Ui.Get<TextBox>(header, "poNumberTextbox").Enabled);
                    Ui.Get<TextBox>(header, "poNumberTextbox").Text = "CHANGED";
                    Ui.Call(header, "saveButton_Click");
                    Assert.Equal("Order was sent.  Conf #:2612010900-3 ", Ui.Get<Label>(header, "statusLabel").Text);
                }
                // A missing order id still opens a header, whose save reports it not found.
                using (var missing = new OrderHeaderForm(99))
                {
                    missing.Show();
                    Ui.Call(missing, "saveButton_Click");
                    Assert.Equal("Order 99 not found.", Ui.Get<Label>(missing, "statusLabel").Text);
                }
            });
            // Neither save reached the database.
            Assert.Equal("SENT-1", App<string>("select PoNmbr from OrdHeader where OrdId = 3"));
        }

        [Fact]
        public void TransmitSendsAClosedOrderAfterTheAbsWarning()
        {
            // Order 2's AbsFlg 'Y' brings a warning first, then the sent summary with the 2 cases
            // of its one line.
            Ui.AnswerMessage(DialogResult.OK, text => Assert.StartsWith("Northwind may ignore ABS flag", text));
            Ui.AnswerMessage(DialogResult.OK, text => { Assert.StartsWith("Order 2 sent to 7-Contoso Foods: 2 cases.", text); Assert.Contains("Conf #:", text); });
            Ui.Run(() =>
            {
                var header = new OrderHeaderForm(2);
                header.Show();
                Assert.True(Ui.Get<Button>(header, "btnSend").Visible);
                Ui.Call(header, "btnSend_Click");
                // Sending closes the header form.
                Assert.True(header.IsDisposed);
            });
            // The order becomes sent (14) with a send time and a conf number ending in -2, as
            // order 3's seeded one ends in -3.
            Assert.Equal(1, App<int>("select count(*) from OrdHeader where OrdId = 2 and OrderStatus = 14 and ConfNmbr like '%-2' and SentTime is not null"));
        }
    }
}
