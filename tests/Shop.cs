/*
 * Seeds test data straight into the database and drives the sales form the way a user would. The
 * insert helpers return the new row's id by reading MAX of the key right after the insert, so they
 * assume no other writer adds rows at the same moment. The form helpers open the screen, fill
 * search panels, edit grid cells and read the values shown, calling DoEvents after each step so
 * that queued handlers have run before the test looks.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static VPAR.Tests.Harness;

namespace VPAR.Tests
{
    /// <summary>Adds what a test needs to the database, and drives the sales screen.</summary>
    public static class Shop
    {
        /// <summary>
        /// Stock goes only into TH_CANDOIKHO, as one receipt of the given quantity into warehouse
        /// kho, and it is skipped when stock is zero.
        /// </summary>
        public static int Product(string code, decimal price, decimal discount, int vat, decimal stock, int kho = 1)
        {
            int id = Convert.ToInt32(Scalar("INSERT INTO TH_SANPHAM(MASANPHAM,TENSANPHAM,DONGIA,CHIETKHAU,THUEVAT) VALUES(@p0,@p1,@p2,@p3,@p4); SELECT MAX(A_SANPHAM) FROM TH_SANPHAM", code, "SP " + code, price, discount, vat));
            if (stock != 0) Scalar("INSERT INTO TH_CANDOIKHO(ID_KHOHANG,J_SANPHAM,SOLUONGNHAP,SOLUONGXUAT) VALUES(@p0,@p1,@p2,0)", kho, id, stock);
            return id;
        }

        public static int Customer(string name)
        {
            // The customer code is "KH" followed by the name, so unique names also give unique
            // codes.
            return Convert.ToInt32(Scalar("INSERT INTO TH_HOSOKHACHHANG(MAKH,TENKHACHHANG) VALUES(@p0,@p1); SELECT MAX(A_HOSOKHACHHANG) FROM TH_HOSOKHACHHANG", "KH" + name, name));
        }

        /// <summary>A plan valid today; type 1 plans apply before a customer is chosen.</summary>
        public static int Plan(string name, int type, decimal percent, decimal target, int customer = 0)
        {
            // The plan runs from yesterday to tomorrow, so it is valid whenever the test runs
            // today; percent is stored in TONGKHACHHANGMUCTIEU and target in TONGDOANHSOMUCTIEU.
            int id = Convert.ToInt32(Scalar("INSERT INTO TH_KEHOACH(TENKEHOACH,GHICHUKEHOACH,TONGKHACHHANGMUCTIEU,TONGDOANHSOMUCTIEU,ID_LOAIKEHOACH,NGAYKEHOACHTU,NGAYKEHOACHDEN) VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6); SELECT MAX(A_KEHOACH) FROM TH_KEHOACH",
                name, "Chính sách " + name, percent, target, type, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1)));
            // A customer id of 0 leaves the plan linked to no customer.
            if (customer != 0) Scalar("INSERT INTO TH_KEHOACH_KHACHHANG(J_KEHOACH,J_HOSOKHACHHANG) VALUES(@p0,@p1)", id, customer);
            return id;
        }

        public static void PlanProduct(int plan, int product, decimal qty, decimal price, decimal discount, int vat, decimal total)
        {
            Scalar("INSERT INTO TH_KEHOACH_SANPHAM(J_KEHOACH,J_SANPHAM,SOLUONG,DONGIA,CHIETKHAU,VAT,THANHTIEN) VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6)", plan, product, qty, price, discount, vat, total);
        }

        public static int Table(string name)
        {
            // The next id is one past the largest, or 1 on an empty table.
            int id = Convert.ToInt32(Scalar("SELECT COALESCE(MAX(ID_TIEMNANG),0)+1 FROM DM_TIEMNANG"));
            Scalar("INSERT INTO DM_TIEMNANG(ID_TIEMNANG,TENTIEMNANG) VALUES(@p0,@p1)", id, name);
            return id;
        }

        public static frmMainClient Open()
        {
            // The form is shown and pumped once, so its load handlers have run before any test
            // touches it.
            var f = new frmMainClient(Session(), "");
            f.Show();
            Application.DoEvents();
            return f;
        }

        /// <summary>Types into a search panel's field and presses its button, or the form's key for it.</summary>
        public static void Search(VparControls.VparFindPanel panel, string column, string text, Keys key = Keys.None)
        {
            // All four search fields present in the panel are cleared first, so text left by an
            // earlier search cannot narrow this one.
            foreach (string c in new[] { "MAKH", "TENKHACHHANG", "MASANPHAM", "TENSANPHAM" })
                foreach (Control x in panel.Controls.Find(c, true)) ((VparControls.VparlblEditBox)x).VparText = "";
            ((VparControls.VparlblEditBox)panel.Controls.Find(column, true).First()).VparText = text;
            // With no key the panel's search handler is called directly; otherwise the key is
            // pressed on the form that holds the panel.
            if (key == Keys.None) panel.btnTimkiem_Click(panel, EventArgs.Empty);
            else Press(panel.FindForm(), key);
            Application.DoEvents();
        }

        public static DataTable Lines(frmMainClient f)
        {
            return (DataTable)Field<VparControls.VparGridEX>(f, "dtgSP_bg").DataSource;
        }

        public static DataRow Line(frmMainClient f, int product)
        {
            // Single throws when the product is on no line or on more than one, so tests that use
            // it expect exactly one.
            return Lines(f).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["A_SANPHAM"]) == product);
        }

        /// <summary>Edits a cell of the order grid as a user would.</summary>
        public static void Edit(frmMainClient f, int product, string column, object value)
        {
            var grid = Field<VparControls.VparGridEX>(f, "dtgSP_bg");
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToInt32(((DataRowView)r.DataBoundItem)["A_SANPHAM"]) == product);
            grid.CurrentCell = row.Cells[column];
            // BeginEdit(true) opens the editor with its text selected, the typed value replaces
            // it, and EndEdit commits it so the grid's handlers run.
            grid.BeginEdit(true);
            grid.EditingControl.Text = value.ToString();
            grid.EndEdit();
            Application.DoEvents();
        }

        /// <summary>
        /// Parses with the current culture and throws on text that is not a number.
        /// </summary>
        public static decimal Money(string text) { return decimal.Parse(text); }

        public static string Box(frmMainClient f, string name)
        {
            object c = Field<object>(f, name);
            // The numeric box is checked first, then the plain edit box; anything else must be a
            // Control, or the cast throws.
            return c is VparControls.VparlblNumericEditBox n ? n.VparText : c is VparControls.VparlblEditBox e ? e.VparText : ((Control)c).Text;
        }
    }
}
