/*
 * Each test builds its own rows through Scalar and Shop, then drives frmMainClient, the login form
 * or a picker on the UI thread through Ui. It reads private controls with Field and answers
 * dialogs with Answer, armed before the call that opens them. Because all tests share one
 * database, names come from Unique so one test's rows do not match another's searches.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static VPAR.Tests.Harness;

namespace VPAR.Tests
{
    /// <summary>One test a job of the sales screen, driven through its controls.</summary>
    public class JobTests
    {
        /// <summary>
        /// Reads a named combo box field off the form through Field.
        /// </summary>
        private static VparControls.VparlblComboBox Combo(frmMainClient f, string name) { return Field<VparControls.VparlblComboBox>(f, name); }

        [Fact]
        public void StartWithoutLicenceShowsNotRegisteredAndEnds()
        {
            string message = null;
            bool login = false;
            Ui(() =>
            {
                Answer(f => f is VparFromD.frmMessage, f => { message = ((VparFromD.frmMessage)f).sMessage; f.Close(); });
                Answer(f => f is VparFromD.frmLogin, f => { login = true; f.Close(); });
                // Program.Main is private, so it is called by reflection. Both Answer timers are
                // armed first so they tick inside any modal loop Main starts. The test then
                // expects frmMessage to have carried the registration text and the login form
                // never to have opened.
                typeof(frmMainClient).Assembly.GetType("VPAR.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            });
            Assert.Contains("chưa được đăng ký", message);
            Assert.False(login);
        }

        [Fact]
        public void LoginRefusesWrongPasswordAcceptsTheAccountAndPassesErrorsOn()
        {
            Ui(() =>
            {
                var login = new VparFromD.frmLogin(SettingsFile);
                bool stayed = false;
                Func<string, Control> find = name => login.Controls.Find(name, true).Single();
                // The whole login exchange runs inside the timer's act while ShowDialog's loop is
                // running. The message box answer is armed before the wrong-password click, since
                // that click opens a modal box and would block until it closes.
                Answer(f => f == login, f =>
                {
                    find("txtTaikhoan").Text = "admin";
                    find("txtMatkhau").Text = "sai";
                    ((ComboBox)find("cboSql")).SelectedIndex = 1;
                    ((ComboBox)find("cboNgonngu")).SelectedIndex = 1;
                    AnswerMessageBox(DialogResult.OK);
                    login.AcceptButton.PerformClick();
                    // Checked between the two clicks: after the refused password, the form must
                    // still be shown with no account set.
                    stayed = login.Visible && login.Taikhoan == null;
                    find("txtMatkhau").Text = "admin";
                    login.AcceptButton.PerformClick();
                });
                Assert.Equal(DialogResult.OK, login.ShowDialog());
                Assert.True(stayed);
                Assert.Equal("admin", login.Taikhoan);
                Assert.Equal(1, login.iSql);
                Assert.Equal(1, login.iLanguage);
                // The admin account built from the same settings file is expected to have id 1.
                Assert.Equal(1, new VparCore.VparStr(login.Taikhoan, SettingsFile, login.iMau).intTaikhoan);

                // A settings path that does not exist must make ShowDialog throw once OK is
                // clicked, so the login passes the error on rather than swallowing it.
                var broken = new VparFromD.frmLogin(SettingsFile + ".missing");
                Answer(f => f == broken, f => broken.AcceptButton.PerformClick());
                Assert.ThrowsAny<Exception>(() => broken.ShowDialog());
            });
        }

        [Fact]
        public void SalesScreenOpensWithTablesStaffPlansAndSearchPanels()
        {
            int free = Shop.Table(Unique("Bàn ")), busy = Shop.Table(Unique("Bàn "));
            // The busy table gets an order row whose ID_TIEMNANG is that table's id. The tree is
            // then expected to show image 2 for it and 1 for the free table.
            Scalar("INSERT INTO TH_DUBAO(SODONHANG,ID_DTTC,ID_TIEMNANG,THAIDO,ID_THAIDO,ID_HANHVI) VALUES(@p0,1,@p1,1,1,0)", Unique("X"), busy);
            int plan = Shop.Plan(Unique("Mở"), 1, 0, 0);
            Ui(() =>
            {
                var f = Shop.Open();
                var tree = Field<TreeView>(f, "trTable");
                // Tree nodes are keyed by the table id as text.
                Assert.Equal(1, tree.Nodes[free.ToString()].ImageIndex);
                Assert.Equal(2, tree.Nodes[busy.ToString()].ImageIndex);
                Assert.Equal(1, Convert.ToInt32(Combo(f, "cboDTTC").SelectedValue));
                Assert.Contains(Field<DataTable>(f, "dt_KHTTMT").Rows.Cast<DataRow>(), r => Convert.ToInt32(r["A_KEHOACH"]) == plan);
                Assert.Equal(1, Convert.ToInt32(Combo(f, "cboKho").SelectedValue));
                Assert.NotEmpty(f.vFindKhachhang.Controls.Find("TENKHACHHANG", true));
                Assert.NotEmpty(f.vFindSP.Controls.Find("MASANPHAM", true));
                f.Close();
            });
        }

        [Fact]
        public void CustomerSearchFillsTheCustomerAndItsPlan()
        {
            string name = Unique("Khách ");
            int kh = Shop.Customer(name);
            int plan = Shop.Plan(Unique("KM"), 2, 0, 0, kh);
            Ui(() =>
            {
                var f = Shop.Open();
                // No Answer is armed here, so with a single matching customer no picker is
                // expected to open; the form is filled straight from the search.
                Shop.Search(f.vFindKhachhang, "TENKHACHHANG", name, Keys.F2);
                Assert.Equal(name, Shop.Box(f, "txtTenKH_hskh"));
                Assert.Equal(kh.ToString(), Shop.Box(f, "txtKhachhang_db"));
                Assert.Equal(plan, Convert.ToInt32(Combo(f, "cboKehoach_db").SelectedValue));
                Assert.StartsWith("Chính sách KM", Shop.Box(f, "txtChinhsach"));
                f.Close();
            });
        }

        [Fact]
        public void CustomerPickerTakesTheTickedRowOrTheCurrentRowOnF2()
        {
            string common = Unique("Trùng ");
            int first = Shop.Customer(common + " A"), second = Shop.Customer(common + " B");
            Ui(() =>
            {
                var f = Shop.Open();
                // Two customers share the prefix, so the search opens frmFindCus. This first
                // answer ticks B's CHON cell and presses btnChon, so the ticked row is the one
                // expected to win.
                Answer(x => x is frmFindCus, x =>
                {
                    var grid = Field<VparControls.VparGridEX>(x, "dtgSP_bg");
                    ((DataTable)grid.DataSource).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["A_HOSOKHACHHANG"]) == second)["CHON"] = 1;
                    Field<VparControls.VparButton>(x, "btnChon").PerformClick();
                });
                Shop.Search(f.vFindKhachhang, "TENKHACHHANG", common);
                Assert.Equal(common + " B", Shop.Box(f, "txtTenKH_hskh"));

                // The second answer ticks nothing, moves the current cell to A's row and presses
                // F2 on the picker, which is expected to take the current row.
                Answer(x => x is frmFindCus, x =>
                {
                    var grid = Field<VparControls.VparGridEX>(x, "dtgSP_bg");
                    grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToInt32(((DataRowView)r.DataBoundItem)["A_HOSOKHACHHANG"]) == first).Cells["TENKHACHHANG"];
                    Press(x, Keys.F2);
                });
                Shop.Search(f.vFindKhachhang, "TENKHACHHANG", common);
                Assert.Equal(common + " A", Shop.Box(f, "txtTenKH_hskh"));
                Assert.Equal(first.ToString(), Shop.Box(f, "txtKhachhang_db"));
                f.Close();
            });
        }

        [Fact]
        public void ProductSearchAddsLinesWithStockPriceAndTotals()
        {
            string a = Unique("A"), b = Unique("B");
            int pa = Shop.Product(a, 100, 5, 10, 20), pb = Shop.Product(b, 200, 0, 0, 0);
            Ui(() =>
            {
                var f = Shop.Open();
                Shop.Search(f.vFindSP, "MASANPHAM", a);
                Shop.Search(f.vFindSP, "MASANPHAM", b);
                // Line a is 105 = 100 + VAT 10 - discount 5, matching the totals boxes. Gross is
                // 300 = 100 + 200, and payable is 305 = 300 + 10 - 5.
                DataRow la = Shop.Line(f, pa);
                Assert.Equal(20, Convert.ToInt32(la["SOLUONGTON"]));
                Assert.Equal(105m, Convert.ToDecimal(la["THANHTIEN"]));
                Assert.Equal(200m, Convert.ToDecimal(Shop.Line(f, pb)["THANHTIEN"]));
                Assert.Equal(300m, Shop.Money(Shop.Box(f, "txtThanhtienCVAT")));
                Assert.Equal(10m, Shop.Money(Shop.Box(f, "txtThueVAT")));
                Assert.Equal(5m, Shop.Money(Shop.Box(f, "txtTongtienCK_db")));
                Assert.Equal(305m, Shop.Money(Shop.Box(f, "txtTongtien_db")));

                Shop.Search(f.vFindSP, "MASANPHAM", a);
                Assert.Equal(2, Shop.Lines(f).Rows.Count);
                Assert.Equal(2m, Convert.ToDecimal(Shop.Line(f, pa)["SOLUONG"]));
                Assert.Equal(210m, Convert.ToDecimal(Shop.Line(f, pa)["THANHTIEN"]));
                Assert.Equal(410m, Shop.Money(Shop.Box(f, "txtTongtien_db")));
                f.Close();
            });
        }

        [Fact]
        public void ProductPickerAddsTheTickedProducts()
        {
            string common = Unique("C");
            int p1 = Shop.Product(common + "1", 100, 5, 10, 5), p2 = Shop.Product(common + "2", 20, 0, 0, 0), p3 = Shop.Product(common + "3", 300, 10, 0, 0);
            Ui(() =>
            {
                var f = Shop.Open();
                // Every row except p2 is ticked before btnChon, so only p1 and p3 are expected to
                // become lines.
                Answer(x => x is frmFindProd, x =>
                {
                    var rows = ((DataTable)Field<VparControls.VparGridEX>(x, "dtgSP_bg").DataSource).Rows.Cast<DataRow>();
                    foreach (DataRow r in rows.Where(r => Convert.ToInt32(r["A_SANPHAM"]) != p2)) r["CHON"] = 1;
                    Field<VparControls.VparButton>(x, "btnChon").PerformClick();
                });
                Shop.Search(f.vFindSP, "MASANPHAM", common, Keys.F3);
                // Lines are sorted by product id before comparing, so the order they were added in
                // does not matter.
                Assert.Equal(new[] { p1, p3 }, Shop.Lines(f).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["A_SANPHAM"])).OrderBy(x => x));
                Assert.Equal(5, Convert.ToInt32(Shop.Line(f, p1)["SOLUONGTON"]));
                Assert.Equal(300m, Convert.ToDecimal(Shop.Line(f, p3)["DONGIA"]));
                // Gross 400, VAT 10, discount 5 + 30, payable 400 + 10 - 35.
                Assert.Equal(new[] { 400m, 10m, 35m, 375m }, new[] { "txtThanhtienCVAT", "txtThueVAT", "txtTongtienCK_db", "txtTongtien_db" }.Select(n => Shop.Money(Shop.Box(f, n))));
                f.Close();
            });
        }

        [Fact]
        public void EditingALineRecomputesItAndTheTotals()
        {
            string a = Unique("E"), b = Unique("F");
            int pa = Shop.Product(a, 100, 5, 10, 0), pb = Shop.Product(b, 200, 0, 0, 0);
            Ui(() =>
            {
                var f = Shop.Open();
                Shop.Search(f.vFindSP, "MASANPHAM", a);
                Shop.Search(f.vFindSP, "MASANPHAM", b);
                Shop.Edit(f, pa, "THUEVAT", 20);
                Assert.Equal(114m, Convert.ToDecimal(Shop.Line(f, pa)["THANHTIEN"]));
                Assert.Equal(20m, Shop.Money(Shop.Box(f, "txtThueVAT")));
                Assert.Equal(314m, Shop.Money(Shop.Box(f, "txtTongtien_db")));
                // Quantity 3 on b gives 600 = 3 × 200, gross 700 = 100 + 600 and payable 714 = 114
                // + 600.
                Shop.Edit(f, pb, "SOLUONG", 3m);
                Assert.Equal(600m, Convert.ToDecimal(Shop.Line(f, pb)["THANHTIEN"]));
                Assert.Equal(700m, Shop.Money(Shop.Box(f, "txtThanhtienCVAT")));
                Assert.Equal(714m, Shop.Money(Shop.Box(f, "txtTongtien_db")));
                // Unticking b's CHON drops its 600 from the payable total, leaving a's 114.
                Shop.Edit(f, pb, "CHON", 0);
                Assert.Equal(114m, Shop.Money(Shop.Box(f, "txtTongtien_db")));
                f.Close();
            });
        }

        [Fact]
        public void ChangingTheWarehouseRereadsStock()
        {
            // A new warehouse id one past the largest keeps it apart from every existing
            // warehouse.
            int kho = Convert.ToInt32(Scalar("SELECT MAX(ID_KHOHANG)+1 FROM DM_KHOHANG"));
            Scalar("INSERT INTO DM_KHOHANG(ID_KHOHANG,TENKHOHANG) VALUES(@p0,@p1)", kho, Unique("Kho "));
            string a = Unique("K");
            int pa = Shop.Product(a, 10, 0, 0, 20);
            // The new warehouse holds 9 in and 2 out of the product. After cboKho switches to that
            // warehouse, the line is expected to reread stock as 7 = 9 - 2 instead of the 20 shown
            // first.
            Scalar("INSERT INTO TH_CANDOIKHO(ID_KHOHANG,J_SANPHAM,SOLUONGNHAP,SOLUONGXUAT) VALUES(@p0,@p1,9,2)", kho, pa);
            Ui(() =>
            {
                var f = Shop.Open();
                Shop.Search(f.vFindSP, "MASANPHAM", a);
                Assert.Equal(20, Convert.ToInt32(Shop.Line(f, pa)["SOLUONGTON"]));
                Combo(f, "cboKho").FindValueMember(kho);
                Assert.Equal(7, Convert.ToInt32(Shop.Line(f, pa)["SOLUONGTON"]));
                f.Close();
            });
        }

        [Fact]
        public void CashGivenShowsTheChangeDue()
        {
            Ui(() =>
            {
                var f = Shop.Open();
                // Payable 450 and cash 500 are expected to show change of 50 = 500 - 450.
                Field<VparControls.VparlblNumericEditBox>(f, "txtTongtien_db").VparText = "450";
                Field<Janus.Windows.GridEX.EditControls.NumericEditBox>(f, "txtTienkhachdua").Text = "500";
                Assert.Equal(50m, Shop.Money(Shop.Box(f, "txtTientralai")));
                f.Close();
            });
        }

        [Fact]
        public void NoteAndDateBoxesFeedTheOrder()
        {
            Ui(() =>
            {
                var f = Shop.Open();
                var note = Field<VparControls.VparlblEditBox>(f, "vparlblEditBox1");
                var date = Field<VparControls.VparlblCalendarCombo>(f, "vparlblCalendarCombo1");
                note.VparText = "Ít đá";
                date.VparValue = new DateTime(2026, 3, 15);
                // Setting values in code raises no Validated event, so OnValidated is invoked by
                // reflection on both boxes. The form is then expected to copy the note into
                // txtGhichu and the date into dtNgay.
                foreach (Control c in new Control[] { note, date })
                    typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
                Assert.Equal("Ít đá", Shop.Box(f, "txtGhichu"));
                Assert.Equal(new DateTime(2026, 3, 15), Field<VparControls.VparlblCalendarCombo>(f, "dtNgay").VparValue.Date);
                f.Close();
            });
        }

        [Fact]
        public void ChoosingATableLoadsItsOpenOrderOrPreparesANewOne()
        {
            int empty = Shop.Table(Unique("Bàn ")), taken = Shop.Table(Unique("Bàn "));
            string name = Unique("Khách ");
            int kh = Shop.Customer(name), p = Shop.Product(Unique("T"), 50, 0, 10, 0);
            string so = Unique("1.OPEN");
            // The taken table gets an open order with customer kh and currency 6, plus one line of
            // 2 at 50 with VAT 10 and total 110. The form should show all of this once the table
            // is chosen.
            Scalar("INSERT INTO TH_DUBAO(SODONHANG,ID_DTTC,ID_TIEMNANG,THAIDO,ID_THAIDO,ID_HANHVI,J_HOSOKHACHHANG,ID_LOAITIEN) VALUES(@p0,1,@p1,1,1,0,@p2,6)", so, taken, kh);
            Scalar("INSERT INTO TH_DUBAO_SANPHAM(J_TH_DUBAO,J_SANPHAM,SOLUONG,DONGIA,THUEVAT,CHIETKHAU,THANHTIEN) SELECT A_TH_DUBAO,@p1,2,50,10,0,110 FROM TH_DUBAO WHERE SODONHANG=@p0", so, p);
            Shop.Plan(Unique("Mở"), 1, 0, 0);
            Ui(() =>
            {
                var f = Shop.Open();
                var tree = Field<TreeView>(f, "trTable");
                tree.SelectedNode = tree.Nodes[taken.ToString()];
                Assert.Equal(so, Shop.Box(f, "txtSoDH"));
                Assert.Equal(name, Shop.Box(f, "txtTenKH_hskh"));
                Assert.Equal(2m, Convert.ToDecimal(Shop.Line(f, p)["SOLUONG"]));
                Assert.Equal(110m, Shop.Money(Shop.Box(f, "txtTongtien_db")));
                Assert.Equal(10m, Shop.Money(Shop.Box(f, "txtThueVAT")));

                // Choosing the empty table prepares a fresh order numbered 1.DH plus four digits,
                // with no lines. btnCheck must not create lines, cboTiemnang_db takes the table id
                // and saving becomes enabled.
                tree.SelectedNode = tree.Nodes[empty.ToString()];
                Assert.Matches(@"^1\.DH\d{4}$", Shop.Box(f, "txtSoDH"));
                Assert.Null(Shop.Lines(f));
                Field<Button>(f, "btnCheck").PerformClick();
                Assert.Null(Shop.Lines(f));
                Assert.Equal(empty, Convert.ToInt32(Combo(f, "cboTiemnang_db").SelectedValue));
                Assert.Equal(1, Convert.ToInt32(Combo(f, "cboThaiDo_db").SelectedValue));
                Assert.True(Field<Button>(f, "btnSaveInV").Enabled);
                f.Close();
            });
        }

        [Fact]
        public void NewCounterSaleStartsFromItsButton()
        {
            Ui(() =>
            {
                var f = Shop.Open();
                // Saving stays off until btnNewInV starts a sale, which then gets a new 1.DH
                // number, currency 6 and cboHanhVi_db 1.
                Assert.False(Field<Button>(f, "btnSaveInV").Enabled);
                Field<Button>(f, "btnNewInV").PerformClick();
                Assert.True(Field<Button>(f, "btnSaveInV").Enabled);
                Assert.Matches(@"^1\.DH\d{4}$", Shop.Box(f, "txtSoDH"));
                Assert.Equal(6, Convert.ToInt32(Combo(f, "cboLoaiTien_db").SelectedValue));
                Assert.Equal(1, Convert.ToInt32(Combo(f, "cboHanhVi_db").SelectedValue));
                f.Close();
            });
        }
    }
}
