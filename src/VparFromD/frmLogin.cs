// The maker's library VparFromD: the login dialog, written for this project.
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace VparFromD
{
    /// <summary>
    /// The controls are built in code; a successful check against DM_DTTC leaves Taikhoan, iMau,
    /// iSql and iLanguage for the caller to read after OK.
    /// </summary>
    public class frmLogin : Form
    {
        public string Taikhoan;
        public int iMau;
        public int iSql;      // 0 SQL Server, 1 SQL Express
        public int iLanguage; // 0 VN, 1 EN, 2 JP
        /// <summary>
        /// The settings file path, read again by ReadKetnoi on each attempt so that changes to the
        /// file take effect.
        /// </summary>
        private readonly string strPath;
        private readonly TextBox txtTaikhoan, txtMatkhau;
        private readonly ComboBox cboSql, cboNgonngu;
        private readonly NumericUpDown nudMau;
        /// <summary>
        /// The exception caught in the click handler, kept until the modal loop ends so that
        /// ShowDialog can throw it.
        /// </summary>
        private ExceptionDispatchInfo loi;

        public frmLogin(string strPath)
        {
            this.strPath = strPath;
            Text = "Đăng nhập V par";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 200);
            // Row places each field 30 pixels below the previous one, and the index is its only
            // position.
            txtTaikhoan = (TextBox)Row(new TextBox(), "txtTaikhoan", "Tài khoản", 0);
            txtMatkhau = (TextBox)Row(new TextBox { PasswordChar = '*' }, "txtMatkhau", "Mật khẩu", 1);
            cboSql = Combo("cboSql", "Máy chủ", 2, "SQL Server", "SQL Express");
            cboNgonngu = Combo("cboNgonngu", "Ngôn ngữ", 3, "Tiếng Việt", "English", "日本語");
            // The colour runs from 0 to 9, with 0 being the NumericUpDown default minimum.
            nudMau = (NumericUpDown)Row(new NumericUpDown { Maximum = 9 }, "nudMau", "Màu", 4);
            // OK has no DialogResult, so the dialog stays open unless btnOK_Click sets one.
            Button btnOK = new Button { Name = "btnOK", Text = "Đồng ý", Location = new Point(110, 165) };
            Button btnCancel = new Button { Name = "btnCancel", Text = "Thoát", Location = new Point(200, 165), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            // Enter runs the credential check; Esc closes with Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private Control Row(Control c, string name, string caption, int row)
        {
            // The label sits 3 pixels below its editor: for row 2, the label is at y 73 and the
            // editor at y 70.
            Controls.Add(new Label { Text = caption, Location = new Point(10, 13 + row * 30), AutoSize = true });
            c.Name = name;
            c.Location = new Point(100, 10 + row * 30);
            c.Width = 180;
            Controls.Add(c);
            return c;
        }

        private ComboBox Combo(string name, string caption, int row, params string[] items)
        {
            ComboBox cbo = (ComboBox)Row(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, name, caption, row);
            cbo.Items.AddRange(items);
            // Index 0 is selected up front, so iSql and iLanguage are never -1.
            cbo.SelectedIndex = 0;
            return cbo;
        }

        /// <summary>Accepts an account and password found in DM_DTTC; a connection error closes the
        /// dialog and is thrown again from ShowDialog, so the caller's catch reports it.</summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            iSql = cboSql.SelectedIndex;
            iLanguage = cboNgonngu.SelectedIndex;
            iMau = (int)nudMau.Value;
            try
            {
                string ketnoi = VparCore.VparStr.ReadKetnoi(strPath);
                // For SQL Server (index 0) the instance suffix is removed, turning "Data
                // Source=HOST\SQLEXPRESS" into "Data Source=HOST"; SQL Express keeps it.
                if (iSql == 0) ketnoi = ketnoi.Replace("\\SQLEXPRESS", "");
                using (SqlConnection cnn = new SqlConnection(ketnoi))
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM DM_DTTC WHERE TAIKHOAN=@TAIKHOAN AND MATKHAU=@MATKHAU", cnn))
                {
                    cmd.Parameters.AddWithValue("@TAIKHOAN", txtTaikhoan.Text);
                    cmd.Parameters.AddWithValue("@MATKHAU", txtMatkhau.Text);
                    cnn.Open();
                    // Any positive count of matching rows accepts the login.
                    if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                    {
                        Taikhoan = txtTaikhoan.Text;
                        DialogResult = DialogResult.OK;
                        Close();
                        return;
                    }
                }
                // Wrong credentials keep the dialog open and move focus back to the password.
                MessageBox.Show("Sai tài khoản hoặc mật khẩu", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtMatkhau.Focus();
            }
            catch (Exception ex)
            {
                // Capturing keeps the original stack trace when the exception is rethrown from
                // ShowDialog.
                loi = ExceptionDispatchInfo.Capture(ex);
                // Abort tells this error close apart from a Cancel by the user.
                DialogResult = DialogResult.Abort;
                Close();
            }
        }

        /// <summary>
        /// This hides Form.ShowDialog rather than overriding it, so only calls made through a
        /// frmLogin-typed reference get the rethrow.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            // Reset so that an error from an earlier showing is not thrown again.
            loi = null;
            DialogResult r = base.ShowDialog();
            if (loi != null) loi.Throw();
            return r;
        }
    }
}
