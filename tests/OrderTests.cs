/*
 * Exercises the sales screen end to end: each test seeds customers, products, plans and tables
 * through Shop, opens the form through the Order helper, presses the check or pay button and then
 * reads the saved rows back with Harness queries. The check button (btnCheck) is expected to write
 * a pending order header and its lines, and the pay button (btnSaveInV) to also write payment,
 * goods issue, stock and reminder rows. Header finds the saved header by the number the form shows
 * in txtSoDH. Message boxes are answered ahead of a click by registering handlers, because the
 * click would otherwise wait on them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static VPAR.Tests.Harness;

namespace VPAR.Tests
{
    /// <summary>Plan checks, the pending save and the payment, through the sales screen's buttons.</summary>
    public class OrderTests
    {
        /// <summary>A table chosen, a customer found and one product added, as a waiter does.</summary>
        private static frmMainClient Order(int customer, string customerName, string product, out int table)
        {
            // Each call adds a new table row, so the tree node is looked up by that new id's text
            // and selected before any search runs.
            table = Shop.Table(Unique("Bàn "));
            var f = Shop.Open();
            var tree = Field<TreeView>(f, "trTable");
            tree.SelectedNode = tree.Nodes[table.ToString()];
            // The customer is found by name and the product by code, in that order, the way a
            // waiter fills the screen.
            Shop.Search(f.vFindKhachhang, "TENKHACHHANG", customerName);
            Shop.Search(f.vFindSP, "MASANPHAM", product);
            return f;
        }

        private static DataRow Header(frmMainClient f)
        {
            // Single throws when no header or more than one header carries the shown number, so
            // every caller also asserts that exactly one header was written.
            return Table("SELECT * FROM TH_DUBAO WHERE SODONHANG=@p0", Shop.Box(f, "txtSoDH")).Rows.Cast<DataRow>().Single();
        }

        /// <summary>
        /// A product at price 100 with discount 5 and VAT 10 is expected to total 105, on the
        /// header and on its single line alike.
        /// </summary>
        [Fact]
        public void CheckSavesTheOrderAsPending()
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), p = Shop.Product(code, 100, 5, 10, 0), table = 0;
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                Field<Button>(f, "btnCheck").PerformClick();
                DataRow h = Header(f);
                Assert.Equal(table, Convert.ToInt32(h["ID_TIEMNANG"]));
                Assert.Equal(kh, Convert.ToInt32(h["J_HOSOKHACHHANG"]));
                // ID_HANHVI is 0 after a check, while the payment test expects 1, so this column
                // separates pending orders from bought ones.
                Assert.Equal(0, Convert.ToInt32(h["ID_HANHVI"]));
                Assert.Equal(1, Convert.ToInt32(h["ID_THAIDO"]));
                Assert.Equal(105m, Convert.ToDecimal(h["TONGTIEN_DH"]));
                DataTable lines = Table("SELECT * FROM TH_DUBAO_SANPHAM WHERE J_TH_DUBAO=@p0", h["A_TH_DUBAO"]);
                Assert.Equal(p, Convert.ToInt32(lines.Rows.Cast<DataRow>().Single()["J_SANPHAM"]));
                Assert.Equal(105m, Convert.ToDecimal(lines.Rows[0]["THANHTIEN"]));
                f.Close();
            });
        }

        /// <summary>A second check of the same order updates its header (texts with quotes stay whole),
        /// and the next order takes the next number.</summary>
        [Fact]
        public void PendingSaveUpdatesItsHeaderAndTheNextOrderTakesTheNextNumber()
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), table;
            Shop.Product(code, 100, 0, 0, 0);
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                string so = Shop.Box(f, "txtSoDH");
                var note = Field<VparControls.VparlblEditBox>(f, "txtGhichu");
                note.VparText = "Khách O'Brien";
                Field<Button>(f, "btnCheck").PerformClick();
                // The connection count taken after the first save must be the same after the
                // second, so a repeated save may not leave a connection open.
                int open = Connections();
                note.VparText = "Bàn 'VIP'";
                Field<Button>(f, "btnCheck").PerformClick();
                Assert.Equal(open, Connections());
                DataRow h = Header(f);
                // The note holding quotes must come back exactly as typed, and because Header uses
                // Single, the second save must have updated the first header rather than added
                // another.
                Assert.Equal("Bàn 'VIP'", h["GHICHU"]);
                // Saving twice must still leave one line, not one line per save.
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM TH_DUBAO_SANPHAM WHERE J_TH_DUBAO=@p0", h["A_TH_DUBAO"])));
                Field<Button>(f, "btnNewInV").PerformClick();
                // The number is read as a four-character prefix plus a numeric tail, so a shown
                // "XXXX0041" makes "XXXX0042" the expected next number; D4 pads short tails but
                // does not trim long ones.
                Assert.Equal(so.Substring(0, 4) + (int.Parse(so.Substring(4)) + 1).ToString("D4"), Shop.Box(f, "txtSoDH"));
                f.Close();
            });
        }

        /// <summary>
        /// A type 2 plan gives 10 percent; with target 100 the test expects 90 to pay, and with
        /// target 1000 the plain total of 105 stands.
        /// </summary>
        [Theory]
        [InlineData(100, 90)]
        [InlineData(1000, 105)]
        public void PercentPlanDiscountsOnlyFromItsTarget(decimal target, decimal payable)
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), table;
            Shop.Product(code, 100, 5, 10, 0);
            Shop.Plan(Unique("Giảm"), 2, 10, target, kh);
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                Field<Button>(f, "btnCheck").PerformClick();
                // The screen total and the saved header must agree, so the discount has to reach
                // both.
                Assert.Equal(payable, Shop.Money(Shop.Box(f, "txtTongtien_db")));
                Assert.Equal(payable, Convert.ToDecimal(Header(f)["TONGTIEN_DH"]));
                f.Close();
            });
        }

        [Fact]
        public void TargetPlanAddsItsFreeItems()
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), table;
            Shop.Product(code, 100, 0, 0, 0);
            // The gift is seeded with stock 4, and that stock must appear in the free-item grid's
            // SOLUONGTON.
            int gift = Shop.Product(Unique("G"), 30, 0, 0, 4);
            int plan = Shop.Plan(Unique("Tặng"), 2, 0, 50, kh);
            // The plan lists the gift at quantity 1 and price 0; the target of 50 is below the
            // order's total.
            Shop.PlanProduct(plan, gift, 1, 0, 0, 0, 0);
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                Field<Button>(f, "btnCheck").PerformClick();
                var free = (DataTable)Field<VparControls.VparGridEX>(f, "dtgKhuyenmai").DataSource;
                DataRow row = free.Rows.Cast<DataRow>().Single();
                Assert.Equal(gift, Convert.ToInt32(row["A_SANPHAM"]));
                Assert.Equal(4, Convert.ToInt32(row["SOLUONGTON"]));
                Assert.True(Field<GroupBox>(f, "grpKhuyenmai").Visible);
                f.Close();
            });
        }

        /// <summary>A product plan reprices the lines it covers, and gives its free item only when every
        /// priced product is there in the plan's quantity.</summary>
        [Theory]
        [InlineData(2, true)]
        [InlineData(1, false)]
        public void ProductPlanPricesLinesAndGivesFreeItemsOnlyWhenAllMatch(int quantity, bool matched)
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), table;
            int p = Shop.Product(code, 100, 0, 0, 0), gift = Shop.Product(Unique("G"), 30, 0, 0, 0);
            int plan = Shop.Plan(Unique("Giá"), 2, 0, 0, kh);
            Shop.PlanProduct(plan, p, 2, 80, 0, 0, 160);
            Shop.PlanProduct(plan, gift, 1, 0, 0, 0, 0);
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                // Searching the same code a second time is how the test brings the order to two
                // units, the quantity the plan asks for.
                if (quantity == 2) Shop.Search(f.vFindSP, "MASANPHAM", code);
                Field<Button>(f, "btnCheck").PerformClick();
                Assert.Equal(matched ? 80m : 100m, Convert.ToDecimal(Shop.Line(f, p)["DONGIA"]));
                var free = (DataTable)Field<VparControls.VparGridEX>(f, "dtgKhuyenmai").DataSource;
                // The free-item grid may have no data source at all when nothing matched, so null
                // counts as "no free item".
                Assert.Equal(matched, free != null && free.Rows.Count == 1);
                f.Close();
            });
        }

        /// <summary>A line the database refuses is reported to the user, by the pending save and by the
        /// payment.</summary>
        [Theory]
        [InlineData("btnCheck")]
        [InlineData("btnSaveInV")]
        public void ASaveTheDatabaseRefusesIsReported(string button)
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), p = Shop.Product(code, 100, 0, 0, 0), table;
            // The database takes one order line of this product only, and one already stands.
            Scalar("INSERT INTO TH_DUBAO_SANPHAM(J_TH_DUBAO,J_SANPHAM,SOLUONG) VALUES(0,@p0,1)", p);
            // This filtered unique index, together with the row inserted just before it, makes the
            // database refuse any further line for this product while other products are
            // unaffected.
            Scalar("CREATE UNIQUE INDEX IX_SANPHAM_" + p + " ON TH_DUBAO_SANPHAM(J_SANPHAM) WHERE J_SANPHAM=" + p);
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                string error = null;
                Func<Form, bool> box = x => x.GetType().Name == "MessageBoxForm";
                Action<Form> report = x => { error = Field<string>(x, "msgbox_text"); x.DialogResult = DialogResult.OK; };
                // Paying first asks for confirmation, which is answered Yes, and only then
                // registers a handler for the next, different message box that carries the error.
                if (button == "btnSaveInV") Answer(box, x => { x.DialogResult = DialogResult.Yes; Answer(y => box(y) && y != x, report); });
                else Answer(box, report);
                Field<Button>(f, button).PerformClick();
                Assert.NotNull(error);
                // The header still exists, because Header would throw otherwise, yet none of its
                // lines were stored.
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM TH_DUBAO_SANPHAM WHERE J_TH_DUBAO=@p0", Header(f)["A_TH_DUBAO"])));
                f.Close();
            });
        }

        /// <summary>Paying stores the order as bought, its payment and debt record, the goods issue with
        /// stock movements and balances and a warranty reminder, then frees the table.</summary>
        [Theory]
        [InlineData(50, 50, 55)]
        [InlineData(200, 105, 0)]
        public void PayingStoresOrderPaymentIssueAndStock(decimal cash, decimal collected, decimal owed)
        {
            string name = Unique("Khách "), code = Unique("P");
            int kh = Shop.Customer(name), p = Shop.Product(code, 100, 5, 10, 20), table = 0;
            // A goods receipt line with 12 warranty months gives the reminder that is expected
            // twelve months from today.
            Scalar("INSERT INTO TH_NHAPHANG_SP(J_TH_NHAPHANG,J_SANPHAM,THANGBAOHANH) VALUES(1,@p0,12)", p);
            Ui(() =>
            {
                var f = Order(kh, name, code, out table);
                Field<Janus.Windows.GridEX.EditControls.NumericEditBox>(f, "txtTienkhachdua").Text = cash.ToString();
                AnswerMessageBox(DialogResult.Yes);
                Field<Button>(f, "btnSaveInV").PerformClick();
                // DoEvents lets the messages queued by the payment run before the rows are read.
                Application.DoEvents();

                DataRow h = Header(f);
                Assert.Equal(1, Convert.ToInt32(h["ID_HANHVI"]));
                Assert.Equal(105m, Convert.ToDecimal(h["TONGCONGTIEN"]));
                object id = h["A_TH_DUBAO"];
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM TH_DUBAO_SANPHAM WHERE J_TH_DUBAO=@p0", id)));
                DataRow pay = Table("SELECT * FROM TH_THUTIEN WHERE J_TH_DUBAO=@p0", id).Rows.Cast<DataRow>().Single();
                Assert.Equal(collected, Convert.ToDecimal(pay["SOTIENTHU"]));
                Assert.Equal(owed, Convert.ToDecimal(pay["TONGTIENPHAITHU"]));
                // The new customer has no earlier debt, so the closing debt equals what this order
                // leaves owed.
                Assert.Equal(0m, Convert.ToDecimal(pay["DUNODAUKY"]));
                Assert.Equal(owed, Convert.ToDecimal(pay["DUNOCUOIKY"]));
                Assert.Matches(@"^1\.TT\d{4}$", pay["MATHUTIEN"].ToString());
                DataRow issue = Table("SELECT * FROM TH_XUATHANG WHERE J_TH_DUBAO=@p0", id).Rows.Cast<DataRow>().Single();
                Assert.Equal(105m, Convert.ToDecimal(issue["TONGTIENXH"]));
                object x = issue["A_TH_XUATHANG"];
                Assert.Equal(1m, Convert.ToDecimal(Scalar("SELECT SOLUONGXUAT FROM TH_XUATHANG_SP WHERE J_TH_XUATHANG=@p0 AND J_SANPHAM=@p1", x, p)));
                // Twenty units were stocked and one was issued, so the balance row tied to this
                // issue holds 19, as does the sum over every movement of the product.
                Assert.Equal(19m, Convert.ToDecimal(Scalar("SELECT SOLUONGTON FROM TH_CANDOIKHO WHERE J_TH_XUATHANG=@p0 AND J_SANPHAM=@p1", x, p)));
                Assert.Equal(19, Convert.ToInt32(Scalar("SELECT SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) FROM TH_CANDOIKHO WHERE J_SANPHAM=@p0", p)));
                // Product puts no seed row in TH_KHOTON, and after one unit is issued the test
                // expects its balance there at -1.
                Assert.Equal(-1m, Convert.ToDecimal(Scalar("SELECT SOLUONGTON FROM TH_KHOTON WHERE J_SANPHAM=@p0", p)));
                DateTime due = Convert.ToDateTime(Scalar("SELECT NGAYHEN FROM TH_HENLICH WHERE J_TH_XUATHANG=@p0", x));
                Assert.Equal(DateTime.Today.AddMonths(12), due.Date);
                Assert.False(Field<Button>(f, "btnSaveInV").Enabled);
                // Image index 1 is the tree state this test expects for the table once the order
                // is paid.
                Assert.Equal(1, Field<TreeView>(f, "trTable").Nodes[table.ToString()].ImageIndex);
                f.Close();
            });
        }
    }
}
