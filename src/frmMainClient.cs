/*
 * Drives a single-screen sales form. The left panel searches customers and products and lists
 * DM_TIEMNANG rows as tree nodes, the centre grid dtgSP_bg shows the product rows held in dt_SP,
 * and the bottom boxes show totals that DT_SP_ColumnChanged recomputes whenever a price, quantity,
 * tax, discount or tick cell changes. Handlers share state through fields: the customer search
 * sets iKhachhang, saving or picking a tree node sets iDubao, dt_KHTTMT holds the plans btnCheck
 * applies, and each handler re-reads dtgSP_bg.DataSource as the current product table.
 * frmMainClient_Load must run first to fill the finders, the cboDTTC list, the plan list and the
 * tree. A new SODONHANG comes from btnNewInV or from a tree node with no matching record; btnCheck
 * applies the plan rules and writes the TH_DUBAO header and lines; btnSaveInV writes those again
 * and then, in separately committed stages, the TH_THUTIEN, TH_XUATHANG, TH_CANDOIKHO, TH_KHOTON
 * and TH_HENLICH rows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using VparCore;
using VparLib;
using VPAR;


namespace VPAR
{
    /// <summary>
    /// Every handler reads and writes the same fields instead of passing values, so the order of
    /// the user's clicks decides what a handler sees. For example, btnSaveInV uses whatever
    /// iKhachhang the last customer search left, even after btnNewInV has cleared the customer
    /// boxes.
    /// </summary>
    public class frmMainClient : System.Windows.Forms.Form
    {
        private Janus.Windows.Ribbon.OfficeFormAdorner officeFormAdorner1;
        private Janus.Windows.EditControls.UIGroupBox grpKH;
        private System.Windows.Forms.Panel pnlKH;
        private System.Windows.Forms.Panel panel4;
        private VparControls.VparlblEditBox txtChinhsach;
        private System.Windows.Forms.Panel panel3;
        private VparControls.VparlblEditBox txtTenKH_hskh;
        private VparControls.VparlblEditBox txtMaKH_hskh;
        /// <summary>
        /// Public, and frmMainClient_KeyDown calls its btnTimkiem_Click on F2. A search comes back
        /// through FindButtonCick, carrying the SQL text that the handler then runs.
        /// </summary>
        public VparControls.VparFindPanel vFindKhachhang;
        private Janus.Windows.EditControls.UIGroupBox grpDH;
        private System.Windows.Forms.Panel pnlBttInV;
        private VparControls.VparButton btnPrint;
        private VparControls.VparButton btnThongke;
        private VparControls.VparButton btnSaveInV;
        private VparControls.VparButton btnNewInV;
        private VparControls.VparlblEditBox txtGhichu;
        private VparControls.VparlblEditBox txtKhachhang_db;
        private VparControls.VparlblEditBox txtMaDB;
        private VparControls.VparCheckBox chHanhvi_db;
        private VparControls.VparlblComboBox cboHanhVi_db;
        private VparControls.VparlblComboBox cboDTTC;
        private VparControls.VparlblEditBox txtSoDH;
        private System.Windows.Forms.Panel panel12;
        private VparControls.VparCheckBox chChietkhautong_db;
        private VparControls.VparCheckBox chChietKhau_db;
        private VparControls.VparlblCalendarCombo dtNgay;
        private VparControls.VparlblComboBox cboKehoach_db;
        private System.Windows.Forms.GroupBox grpThanhtoan;
        private System.Windows.Forms.Panel panel11;
        private Janus.Windows.GridEX.EditControls.NumericEditBox txtTientralai;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel10;
        /// <summary>
        /// The only editable money box. Its ValueChanged handler recomputes txtTientralai from it
        /// and txtTongtien_db, and btnSaveInV compares it with the payable total to split the
        /// TH_THUTIEN amounts.
        /// </summary>
        private Janus.Windows.GridEX.EditControls.NumericEditBox txtTienkhachdua;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel9;
        /// <summary>
        /// Payable total, held as text in VparText. The product search, DT_SP_ColumnChanged, tree
        /// selection and btnCheck write it; btnSaveInV and txtTienkhachdua_ValueChanged read it
        /// back. Its text is therefore the value that gets saved.
        /// </summary>
        private VparControls.VparlblNumericEditBox txtTongtien_db;
        private System.Windows.Forms.Panel panel8;
        /// <summary>
        /// Discount total. When chChietkhautong_db is checked, DT_SP_ColumnChanged and tree
        /// selection subtract this box's current value instead of rewriting it. btnSaveInV stores
        /// it as TONGTIENCK.
        /// </summary>
        private Janus.Windows.GridEX.EditControls.NumericEditBox txtTongtienCK_db;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel7;
        private Janus.Windows.GridEX.EditControls.NumericEditBox txtThueVAT;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel6;
        /// <summary>
        /// Sum of quantity times price over the rows. btnCheck takes its plan percentage of this
        /// box, not of the payable total.
        /// </summary>
        private Janus.Windows.GridEX.EditControls.NumericEditBox txtThanhtienCVAT;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel5;
        private VparControls.VparlblNumericEditBox txtTyGia_db;
        /// <summary>
        /// When checked, both save paths set ID_LOAITIEN of the saved TH_DUBAO row to 6 right after
        /// the header is written.
        /// </summary>
        private VparControls.VparCheckBox ch_vnddb;
        private VparControls.VparlblEditBox vparlblEditBox15;
        private VparControls.VparlblComboBox cboLoaiTien_db;
        private Janus.Windows.EditControls.UIGroupBox grpSP;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Its DataSource is treated as the current product table. Handlers cast it back to
        /// DataTable before reading rows, and the save paths write only the rows whose CHON is 1.
        /// </summary>
        private VparControls.VparGridEX dtgSP_bg;
        /// <summary>
        /// Holds plan rows loaded by btnCheck. These rows carry tax in a VAT column rather than
        /// THUEVAT, which is why the save code reads VAT for this grid.
        /// </summary>
        private VparControls.VparGridEX dtgKhuyenmai;
        private System.Windows.Forms.Panel pnlKho;
        private VparControls.VparButton btnCheck;
        /// <summary>
        /// Its SelectedValue picks the warehouse for every stock query and for the TH_XUATHANG,
        /// TH_CANDOIKHO and TH_KHOTON rows. Changing it reloads SOLUONGTON for the grid rows.
        /// </summary>
        private VparControls.VparlblComboBox cboKho;
        public VparControls.VparFindPanel vFindSP;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.Panel panel16;
        private System.Windows.Forms.Panel panel17;
        private System.ComponentModel.IContainer components = null; //Required by the windows forms designer
        private System.Windows.Forms.Panel panel18;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox grpKhuyenmai;
        private VparControls.VparlblCalendarCombo vparlblCalendarCombo1;
        private VparControls.VparlblEditBox vparlblEditBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Key of the customer chosen by the last search, and 0 until one is chosen. It becomes
        /// J_HOSOKHACHHANG and J_KHACHHANG in the saved rows. Neither tree selection nor btnNewInV
        /// resets it.
        /// </summary>
        private int iKhachhang = 0;
        /// <summary>
        /// Key of the TH_DUBAO row that the save stages attach lines to. It is set by looking up
        /// SODONHANG after a header write, or by tree selection. When the lookup is skipped or
        /// finds no row, the previous value stays.
        /// </summary>
        private int iDubao;
        private System.Windows.Forms.TreeView trTable;
        private int iThutien;
        /// <summary>
        /// Key of the TH_XUATHANG row written in the current save, found again through its
        /// MAXUATHANG value. Like iDubao, it keeps the earlier value when the lookup returns
        /// nothing.
        /// </summary>
        private int iXuathang;
        private int iKehoach;
        private int iBaogiachuan;
        /// <summary>
        /// The product rows. After each search, warehouse change or plan check it is the same
        /// object bound to dtgSP_bg, so grid edits reach it and raise its ColumnChanged handlers.
        /// </summary>
        private System.Data.DataTable dt_SP;
        private System.Data.DataTable dt_SPBaogia;
        /// <summary>
        /// Product rows of the first plan found for the last chosen customer; the customer search
        /// fills it.
        /// </summary>
        private System.Data.DataTable dt_SPKehoach;
        private System.Data.DataSet ds_SP;
        private System.Data.DataTable dt_KH;
        /// <summary>
        /// The plans btnCheck walks through. At load it holds every ID_LOAIKEHOACH=1 plan whose
        /// date range covers today. After a customer search that finds plans, it holds that
        /// customer's plans instead; a search that finds none leaves the earlier list in place.
        /// </summary>
        private System.Data.DataTable dt_KHTTMT;
        private System.Windows.Forms.Label label8;
        private VparLib.VparFunction ftn = new VparLib.VparFunction();
        private clsFunctionGridEx ftn_g = new clsFunctionGridEx();
        private VparCore.VparStr k;
        private System.Windows.Forms.ImageList iMageTable;
        private System.Windows.Forms.Splitter splitter2;
        private VparControls.VparCheckBox chThaido_db;
        private VparControls.VparlblComboBox cboThaiDo_db;
        /// <summary>
        /// Holds the DM_TIEMNANG value of the current record. After a successful btnSaveInV, the
        /// tree node with that ID is set back to image 1.
        /// </summary>
        private VparControls.VparlblComboBox cboTiemnang_db;

        /// <summary>
        /// KeyPreview lets the form's KeyDown see F2 and F3 even while a child control has focus.
        /// </summary>
        public frmMainClient(VparCore.VparStr _k, string _sMaPM)
        {
            KeyPreview = true;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Handlers read k.strKetnoi as the connection string for every query, and
            // k.intTaikhoan in filters and number prefixes, so k must be set before the form
            // loads.
            k = _k;
            ftn.SetOptions(this, k);
            iKhachhang = 0;
        }


        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the adorner and the image list, only on
            // an explicit Dispose. When disposing is false, only the base runs.
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        #region The windows forms designer

        //Note : The following procedure is required by the windows forms designer
        //It can be modified using the windows forms designer
        //Don't modify it using a code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout dtgSP_bg_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            Janus.Windows.GridEX.GridEXLayout dtgKhuyenmai_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMainClient));
            this.officeFormAdorner1 = new Janus.Windows.Ribbon.OfficeFormAdorner(this.components);
            this.grpKH = new Janus.Windows.EditControls.UIGroupBox();
            this.pnlKH = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.txtTenKH_hskh = new VparControls.VparlblEditBox();
            this.txtMaKH_hskh = new VparControls.VparlblEditBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.txtChinhsach = new VparControls.VparlblEditBox();
            this.cboTiemnang_db = new VparControls.VparlblComboBox();
            this.chThaido_db = new VparControls.VparCheckBox();
            this.cboThaiDo_db = new VparControls.VparlblComboBox();
            this.chHanhvi_db = new VparControls.VparCheckBox();
            this.txtMaDB = new VparControls.VparlblEditBox();
            this.txtKhachhang_db = new VparControls.VparlblEditBox();
            this.cboDTTC = new VparControls.VparlblComboBox();
            this.txtGhichu = new VparControls.VparlblEditBox();
            this.cboHanhVi_db = new VparControls.VparlblComboBox();
            this.dtNgay = new VparControls.VparlblCalendarCombo();
            this.vFindKhachhang = new VparControls.VparFindPanel();
            this.grpDH = new Janus.Windows.EditControls.UIGroupBox();
            this.panel12 = new System.Windows.Forms.Panel();
            this.chChietkhautong_db = new VparControls.VparCheckBox();
            this.chChietKhau_db = new VparControls.VparCheckBox();
            this.cboKehoach_db = new VparControls.VparlblComboBox();
            this.txtSoDH = new VparControls.VparlblEditBox();
            this.grpThanhtoan = new System.Windows.Forms.GroupBox();
            this.panel8 = new System.Windows.Forms.Panel();
            this.txtTongtienCK_db = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.txtThueVAT = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.txtThanhtienCVAT = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cboLoaiTien_db = new VparControls.VparlblComboBox();
            this.panel18 = new System.Windows.Forms.Panel();
            this.panel11 = new System.Windows.Forms.Panel();
            this.txtTientralai = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panel10 = new System.Windows.Forms.Panel();
            this.txtTienkhachdua = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.label5 = new System.Windows.Forms.Label();
            this.panel9 = new System.Windows.Forms.Panel();
            this.txtTongtien_db = new VparControls.VparlblNumericEditBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.txtTyGia_db = new VparControls.VparlblNumericEditBox();
            this.ch_vnddb = new VparControls.VparCheckBox();
            this.vparlblEditBox15 = new VparControls.VparlblEditBox();
            this.pnlBttInV = new System.Windows.Forms.Panel();
            this.btnPrint = new VparControls.VparButton();
            this.btnSaveInV = new VparControls.VparButton();
            this.btnNewInV = new VparControls.VparButton();
            this.btnCheck = new VparControls.VparButton();
            this.btnThongke = new VparControls.VparButton();
            this.grpSP = new Janus.Windows.EditControls.UIGroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dtgSP_bg = new VparControls.VparGridEX();
            this.grpKhuyenmai = new System.Windows.Forms.GroupBox();
            this.dtgKhuyenmai = new VparControls.VparGridEX();
            this.pnlKho = new System.Windows.Forms.Panel();
            this.cboKho = new VparControls.VparlblComboBox();
            this.vFindSP = new VparControls.VparFindPanel();
            this.panel15 = new System.Windows.Forms.Panel();
            this.trTable = new System.Windows.Forms.TreeView();
            this.iMageTable = new System.Windows.Forms.ImageList(this.components);
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel16 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel17 = new System.Windows.Forms.Panel();
            this.vparlblEditBox1 = new VparControls.VparlblEditBox();
            this.vparlblCalendarCombo1 = new VparControls.VparlblCalendarCombo();
            ((System.ComponentModel.ISupportInitialize)(this.officeFormAdorner1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpKH)).BeginInit();
            this.grpKH.SuspendLayout();
            this.pnlKH.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpDH)).BeginInit();
            this.grpDH.SuspendLayout();
            this.panel12.SuspendLayout();
            this.grpThanhtoan.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel18.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel5.SuspendLayout();
            this.pnlBttInV.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpSP)).BeginInit();
            this.grpSP.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dtgSP_bg)).BeginInit();
            this.grpKhuyenmai.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dtgKhuyenmai)).BeginInit();
            this.pnlKho.SuspendLayout();
            this.panel15.SuspendLayout();
            this.panel16.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel17.SuspendLayout();
            this.SuspendLayout();
            // 
            // officeFormAdorner1
            // 
            this.officeFormAdorner1.Form = this;
            this.officeFormAdorner1.Office2007CustomColor = System.Drawing.Color.Empty;
            // 
            // grpKH
            // 
            this.grpKH.Controls.Add(this.pnlKH);
            this.grpKH.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpKH.Location = new System.Drawing.Point(198, 0);
            this.grpKH.Name = "grpKH";
            this.grpKH.Size = new System.Drawing.Size(874, 39);
            this.grpKH.TabIndex = 1;
            this.grpKH.Text = "Thông tin khách hàng";
            // 
            // pnlKH
            // 
            this.pnlKH.Controls.Add(this.panel3);
            this.pnlKH.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlKH.Location = new System.Drawing.Point(3, 16);
            this.pnlKH.Name = "pnlKH";
            this.pnlKH.Size = new System.Drawing.Size(868, 20);
            this.pnlKH.TabIndex = 42;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtTenKH_hskh);
            this.panel3.Controls.Add(this.txtMaKH_hskh);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(868, 23);
            this.panel3.TabIndex = 22;
            // 
            // txtTenKH_hskh
            // 
            this.txtTenKH_hskh.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTenKH_hskh.Location = new System.Drawing.Point(232, 0);
            this.txtTenKH_hskh.Name = "txtTenKH_hskh";
            this.txtTenKH_hskh.Size = new System.Drawing.Size(636, 23);
            this.txtTenKH_hskh.TabIndex = 1;
            this.txtTenKH_hskh.Tag = "..TENKHACHHANG";
            this.txtTenKH_hskh.VparCaption = "Tên khách hàng";
            this.txtTenKH_hskh.VparWidth = 100;
            // 
            // txtMaKH_hskh
            // 
            this.txtMaKH_hskh.Dock = System.Windows.Forms.DockStyle.Left;
            this.txtMaKH_hskh.Location = new System.Drawing.Point(0, 0);
            this.txtMaKH_hskh.Name = "txtMaKH_hskh";
            this.txtMaKH_hskh.Size = new System.Drawing.Size(232, 23);
            this.txtMaKH_hskh.TabIndex = 0;
            this.txtMaKH_hskh.Tag = "..MAKH";
            this.txtMaKH_hskh.Visible = false;
            this.txtMaKH_hskh.VparCaption = "Mã khách hàng";
            this.txtMaKH_hskh.VparWidth = 110;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.txtChinhsach);
            this.panel4.Controls.Add(this.cboTiemnang_db);
            this.panel4.Controls.Add(this.chThaido_db);
            this.panel4.Controls.Add(this.cboThaiDo_db);
            this.panel4.Controls.Add(this.chHanhvi_db);
            this.panel4.Controls.Add(this.txtMaDB);
            this.panel4.Controls.Add(this.txtKhachhang_db);
            this.panel4.Controls.Add(this.cboDTTC);
            this.panel4.Controls.Add(this.txtGhichu);
            this.panel4.Controls.Add(this.cboHanhVi_db);
            this.panel4.Controls.Add(this.dtNgay);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(3, 39);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(514, 88);
            this.panel4.TabIndex = 23;
            // 
            // txtChinhsach
            // 
            this.txtChinhsach.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtChinhsach.Location = new System.Drawing.Point(0, 0);
            this.txtChinhsach.Name = "txtChinhsach";
            this.txtChinhsach.Size = new System.Drawing.Size(514, 88);
            this.txtChinhsach.TabIndex = 20;
            this.txtChinhsach.Tag = null;
            this.txtChinhsach.VparCaption = "Chính sách bán hàng";
            this.txtChinhsach.VparMultiline = true;
            this.txtChinhsach.VparWidth = 150;
            // 
            // cboTiemnang_db
            // 
            this.cboTiemnang_db.DisplayMember = "TENTIEMNANG";
            this.cboTiemnang_db.Location = new System.Drawing.Point(300, 34);
            this.cboTiemnang_db.Name = "cboTiemnang_db";
            this.cboTiemnang_db.SelectedItem = null;
            this.cboTiemnang_db.SelectedValue = null;
            this.cboTiemnang_db.Size = new System.Drawing.Size(170, 20);
            this.cboTiemnang_db.SQLQuery = "";
            this.cboTiemnang_db.TabIndex = 78;
            this.cboTiemnang_db.TableName = "DM_TIEMNANG";
            this.cboTiemnang_db.Tag = "..ID_TIEMNANG";
            this.cboTiemnang_db.ValueMember = "ID_TIEMNANG";
            this.cboTiemnang_db.VparCaption = "Tiềm năng";
            this.cboTiemnang_db.VparTagLabel = "";
            this.cboTiemnang_db.VparWidth = 70;
            // 
            // chThaido_db
            // 
            this.chThaido_db.Location = new System.Drawing.Point(472, 5);
            this.chThaido_db.Name = "chThaido_db";
            this.chThaido_db.Size = new System.Drawing.Size(17, 23);
            this.chThaido_db.TabIndex = 77;
            this.chThaido_db.Tag = "..THAIDO";
            this.chThaido_db.ToolTipText = "Bạn chọn Check box sẻ có thái độ \"Sẻ đặt hàng\"";
            // 
            // cboThaiDo_db
            // 
            this.cboThaiDo_db.DisplayMember = "TENTHAIDO";
            this.cboThaiDo_db.Location = new System.Drawing.Point(300, 6);
            this.cboThaiDo_db.Name = "cboThaiDo_db";
            this.cboThaiDo_db.SelectedItem = null;
            this.cboThaiDo_db.SelectedValue = null;
            this.cboThaiDo_db.Size = new System.Drawing.Size(170, 22);
            this.cboThaiDo_db.SQLQuery = "";
            this.cboThaiDo_db.TabIndex = 76;
            this.cboThaiDo_db.TableName = "DM_THAIDO";
            this.cboThaiDo_db.Tag = "..ID_THAIDO";
            this.cboThaiDo_db.ValueMember = "ID_THAIDO";
            this.cboThaiDo_db.VparCaption = "Thái độ";
            this.cboThaiDo_db.VparReadOnly = true;
            this.cboThaiDo_db.VparTagLabel = "";
            this.cboThaiDo_db.VparWidth = 70;
            // 
            // chHanhvi_db
            // 
            this.chHanhvi_db.Location = new System.Drawing.Point(674, 3);
            this.chHanhvi_db.Name = "chHanhvi_db";
            this.chHanhvi_db.Size = new System.Drawing.Size(17, 23);
            this.chHanhvi_db.TabIndex = 46;
            this.chHanhvi_db.Tag = "..HANHVI";
            this.chHanhvi_db.ToolTipText = "Bạn chọn Check box sẻ có hành vi \"Đặt hàng\"";
            // 
            // txtMaDB
            // 
            this.txtMaDB.Location = new System.Drawing.Point(300, 58);
            this.txtMaDB.Name = "txtMaDB";
            this.txtMaDB.Size = new System.Drawing.Size(169, 23);
            this.txtMaDB.TabIndex = 74;
            this.txtMaDB.Tag = "..MAKS";
            this.txtMaDB.VparCaption = "Mã kiểm soát";
            this.txtMaDB.VparWidth = 70;
            // 
            // txtKhachhang_db
            // 
            this.txtKhachhang_db.Location = new System.Drawing.Point(500, 58);
            this.txtKhachhang_db.Name = "txtKhachhang_db";
            this.txtKhachhang_db.Size = new System.Drawing.Size(188, 23);
            this.txtKhachhang_db.TabIndex = 75;
            this.txtKhachhang_db.Tag = "..J_HOSOKHACHHANG";
            this.txtKhachhang_db.VparCaption = "Khach hang";
            this.txtKhachhang_db.VparWidth = 70;
            // 
            // cboDTTC
            // 
            this.cboDTTC.Location = new System.Drawing.Point(500, 35);
            this.cboDTTC.Name = "cboDTTC";
            this.cboDTTC.SelectedItem = null;
            this.cboDTTC.SelectedValue = null;
            this.cboDTTC.Size = new System.Drawing.Size(188, 23);
            this.cboDTTC.SQLQuery = "";
            this.cboDTTC.TabIndex = 1;
            this.cboDTTC.Tag = "..ID_DTTC";
            this.cboDTTC.VparCaption = "Người làm";
            this.cboDTTC.VparTagLabel = "";
            this.cboDTTC.VparWidth = 70;
            // 
            // txtGhichu
            // 
            this.txtGhichu.Location = new System.Drawing.Point(351, 58);
            this.txtGhichu.Name = "txtGhichu";
            this.txtGhichu.Size = new System.Drawing.Size(119, 21);
            this.txtGhichu.TabIndex = 3;
            this.txtGhichu.Tag = "..GHICHU";
            this.txtGhichu.VparCaption = "Ghi chú";
            this.txtGhichu.VparMultiline = true;
            this.txtGhichu.VparWidth = 100;
            // 
            // cboHanhVi_db
            // 
            this.cboHanhVi_db.DisplayMember = "TENHANHVI";
            this.cboHanhVi_db.Location = new System.Drawing.Point(500, 6);
            this.cboHanhVi_db.Name = "cboHanhVi_db";
            this.cboHanhVi_db.SelectedItem = null;
            this.cboHanhVi_db.SelectedValue = null;
            this.cboHanhVi_db.Size = new System.Drawing.Size(173, 23);
            this.cboHanhVi_db.SQLQuery = "";
            this.cboHanhVi_db.TabIndex = 45;
            this.cboHanhVi_db.TableName = "DM_HANHVI";
            this.cboHanhVi_db.Tag = "..ID_HANHVI";
            this.cboHanhVi_db.ValueMember = "ID_HANHVI";
            this.cboHanhVi_db.VparCaption = "Hành vi";
            this.cboHanhVi_db.VparTagLabel = "";
            this.cboHanhVi_db.VparWidth = 70;
            // 
            // dtNgay
            // 
            this.dtNgay.Location = new System.Drawing.Point(500, 39);
            this.dtNgay.Name = "dtNgay";
            this.dtNgay.Size = new System.Drawing.Size(167, 23);
            this.dtNgay.TabIndex = 2;
            this.dtNgay.Tag = "..NGAYLAM";
            this.dtNgay.VparCaption = "Ngày làm";
            this.dtNgay.VparMaxDate = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
            this.dtNgay.VparMinDate = new System.DateTime(1, 2, 1, 0, 0, 0, 0);
            this.dtNgay.VparNullable = false;
            this.dtNgay.VparTagLabel = null;
            this.dtNgay.VparValue = new System.DateTime(2012, 6, 11, 13, 54, 0, 578);
            // 
            // vFindKhachhang
            // 
            this.vFindKhachhang.BackColor = System.Drawing.SystemColors.Control;
            this.vFindKhachhang.Dock = System.Windows.Forms.DockStyle.Top;
            this.vFindKhachhang.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.vFindKhachhang.FormName = "";
            this.vFindKhachhang.Location = new System.Drawing.Point(0, 17);
            this.vFindKhachhang.Name = "vFindKhachhang";
            this.vFindKhachhang.Parameter = "";
            this.vFindKhachhang.Size = new System.Drawing.Size(195, 82);
            this.vFindKhachhang.TabIndex = 0;
            this.vFindKhachhang.VparButtonsShow = false;
            this.vFindKhachhang.VparButtonsText = "Tìm khách hàng";
            this.vFindKhachhang.FindButtonCick += new VparControls.VparFindPanel.VparEventArgs(this.vFindKhachhang_FindButtonCick);
            // 
            // grpDH
            // 
            this.grpDH.Controls.Add(this.panel4);
            this.grpDH.Controls.Add(this.panel12);
            this.grpDH.Controls.Add(this.grpThanhtoan);
            this.grpDH.Controls.Add(this.pnlBttInV);
            this.grpDH.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpDH.Location = new System.Drawing.Point(0, 566);
            this.grpDH.Name = "grpDH";
            this.grpDH.Size = new System.Drawing.Size(1072, 154);
            this.grpDH.TabIndex = 3;
            this.grpDH.Text = "Thông tin đơn hàng";
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.chChietkhautong_db);
            this.panel12.Controls.Add(this.chChietKhau_db);
            this.panel12.Controls.Add(this.cboKehoach_db);
            this.panel12.Controls.Add(this.txtSoDH);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel12.Location = new System.Drawing.Point(3, 16);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(514, 23);
            this.panel12.TabIndex = 82;
            // 
            // chChietkhautong_db
            // 
            this.chChietkhautong_db.Dock = System.Windows.Forms.DockStyle.Left;
            this.chChietkhautong_db.Location = new System.Drawing.Point(599, 0);
            this.chChietkhautong_db.Name = "chChietkhautong_db";
            this.chChietkhautong_db.Size = new System.Drawing.Size(18, 23);
            this.chChietkhautong_db.TabIndex = 80;
            this.chChietkhautong_db.Tag = "";
            this.chChietkhautong_db.ToolTipText = "Chiết khấu tổng";
            this.chChietkhautong_db.Visible = false;
            // 
            // chChietKhau_db
            // 
            this.chChietKhau_db.Checked = true;
            this.chChietKhau_db.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chChietKhau_db.Dock = System.Windows.Forms.DockStyle.Left;
            this.chChietKhau_db.Location = new System.Drawing.Point(514, 0);
            this.chChietKhau_db.Name = "chChietKhau_db";
            this.chChietKhau_db.Size = new System.Drawing.Size(85, 23);
            this.chChietKhau_db.TabIndex = 79;
            this.chChietKhau_db.Tag = "..CHIETKHAUPT";
            this.chChietKhau_db.Text = "Chiết khấu %";
            this.chChietKhau_db.Visible = false;
            // 
            // cboKehoach_db
            // 
            this.cboKehoach_db.Dock = System.Windows.Forms.DockStyle.Left;
            this.cboKehoach_db.Location = new System.Drawing.Point(231, 0);
            this.cboKehoach_db.Name = "cboKehoach_db";
            this.cboKehoach_db.SelectedItem = null;
            this.cboKehoach_db.SelectedValue = null;
            this.cboKehoach_db.Size = new System.Drawing.Size(283, 23);
            this.cboKehoach_db.SQLQuery = "";
            this.cboKehoach_db.TabIndex = 76;
            this.cboKehoach_db.Tag = "..J_KEHOACH";
            this.cboKehoach_db.VparCaption = "Tên kế hoạch";
            this.cboKehoach_db.VparReadOnly = true;
            this.cboKehoach_db.VparTagLabel = "";
            this.cboKehoach_db.VparWidth = 100;
            // 
            // txtSoDH
            // 
            this.txtSoDH.Dock = System.Windows.Forms.DockStyle.Left;
            this.txtSoDH.Location = new System.Drawing.Point(0, 0);
            this.txtSoDH.Name = "txtSoDH";
            this.txtSoDH.Size = new System.Drawing.Size(231, 23);
            this.txtSoDH.TabIndex = 0;
            this.txtSoDH.Tag = "..SODONHANG";
            this.txtSoDH.VparCaption = "Số đơn hàng";
            this.txtSoDH.VparWidth = 150;
            // 
            // grpThanhtoan
            // 
            this.grpThanhtoan.Controls.Add(this.panel8);
            this.grpThanhtoan.Controls.Add(this.panel7);
            this.grpThanhtoan.Controls.Add(this.panel6);
            this.grpThanhtoan.Controls.Add(this.cboLoaiTien_db);
            this.grpThanhtoan.Controls.Add(this.panel18);
            this.grpThanhtoan.Dock = System.Windows.Forms.DockStyle.Right;
            this.grpThanhtoan.Location = new System.Drawing.Point(517, 16);
            this.grpThanhtoan.Name = "grpThanhtoan";
            this.grpThanhtoan.Size = new System.Drawing.Size(552, 111);
            this.grpThanhtoan.TabIndex = 81;
            this.grpThanhtoan.TabStop = false;
            this.grpThanhtoan.Text = "Thanh toán";
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.txtTongtienCK_db);
            this.panel8.Controls.Add(this.label3);
            this.panel8.Location = new System.Drawing.Point(3, 84);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(268, 23);
            this.panel8.TabIndex = 82;
            // 
            // txtTongtienCK_db
            // 
            this.txtTongtienCK_db.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTongtienCK_db.Location = new System.Drawing.Point(136, 0);
            this.txtTongtienCK_db.Name = "txtTongtienCK_db";
            this.txtTongtienCK_db.ReadOnly = true;
            this.txtTongtienCK_db.Size = new System.Drawing.Size(132, 20);
            this.txtTongtienCK_db.TabIndex = 78;
            this.txtTongtienCK_db.Tag = "..TONGTIEN_CK";
            this.txtTongtienCK_db.Text = "0.00";
            this.txtTongtienCK_db.Value = new decimal(new int[] {
            0,
            0,
            0,
            131072});
            this.txtTongtienCK_db.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Left;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(136, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "Tổng chiết khấu";
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.txtThueVAT);
            this.panel7.Controls.Add(this.label2);
            this.panel7.Location = new System.Drawing.Point(3, 61);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(268, 23);
            this.panel7.TabIndex = 81;
            // 
            // txtThueVAT
            // 
            this.txtThueVAT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtThueVAT.Location = new System.Drawing.Point(136, 0);
            this.txtThueVAT.Name = "txtThueVAT";
            this.txtThueVAT.ReadOnly = true;
            this.txtThueVAT.Size = new System.Drawing.Size(132, 20);
            this.txtThueVAT.TabIndex = 2;
            this.txtThueVAT.Text = "0.00";
            this.txtThueVAT.Value = new decimal(new int[] {
            0,
            0,
            0,
            131072});
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Left;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Tổng thuế VAT";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.txtThanhtienCVAT);
            this.panel6.Controls.Add(this.label1);
            this.panel6.Location = new System.Drawing.Point(3, 38);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(268, 23);
            this.panel6.TabIndex = 80;
            // 
            // txtThanhtienCVAT
            // 
            this.txtThanhtienCVAT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtThanhtienCVAT.Location = new System.Drawing.Point(136, 0);
            this.txtThanhtienCVAT.Name = "txtThanhtienCVAT";
            this.txtThanhtienCVAT.ReadOnly = true;
            this.txtThanhtienCVAT.Size = new System.Drawing.Size(132, 20);
            this.txtThanhtienCVAT.TabIndex = 1;
            this.txtThanhtienCVAT.Text = "0.00";
            this.txtThanhtienCVAT.Value = new decimal(new int[] {
            0,
            0,
            0,
            131072});
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Thành tiền chưa VAT";
            // 
            // cboLoaiTien_db
            // 
            this.cboLoaiTien_db.DisplayMember = "TENLOAITIEN";
            this.cboLoaiTien_db.Location = new System.Drawing.Point(3, 16);
            this.cboLoaiTien_db.Name = "cboLoaiTien_db";
            this.cboLoaiTien_db.SelectedItem = null;
            this.cboLoaiTien_db.SelectedValue = null;
            this.cboLoaiTien_db.Size = new System.Drawing.Size(268, 22);
            this.cboLoaiTien_db.SQLQuery = "";
            this.cboLoaiTien_db.TabIndex = 68;
            this.cboLoaiTien_db.TableName = "DM_LOAITIEN";
            this.cboLoaiTien_db.Tag = "..ID_LOAITIEN";
            this.cboLoaiTien_db.ValueMember = "ID_LOAITIEN";
            this.cboLoaiTien_db.VparCaption = "Loại tiền";
            this.cboLoaiTien_db.VparTagLabel = "";
            this.cboLoaiTien_db.VparWidth = 135;
            // 
            // panel18
            // 
            this.panel18.Controls.Add(this.panel11);
            this.panel18.Controls.Add(this.panel10);
            this.panel18.Controls.Add(this.panel9);
            this.panel18.Controls.Add(this.panel5);
            this.panel18.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel18.Location = new System.Drawing.Point(271, 16);
            this.panel18.Name = "panel18";
            this.panel18.Size = new System.Drawing.Size(278, 92);
            this.panel18.TabIndex = 84;
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.txtTientralai);
            this.panel11.Controls.Add(this.label6);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel11.Location = new System.Drawing.Point(0, 69);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(278, 23);
            this.panel11.TabIndex = 85;
            // 
            // txtTientralai
            // 
            this.txtTientralai.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTientralai.Location = new System.Drawing.Point(174, 0);
            this.txtTientralai.Name = "txtTientralai";
            this.txtTientralai.ReadOnly = true;
            this.txtTientralai.Size = new System.Drawing.Size(104, 20);
            this.txtTientralai.TabIndex = 5;
            this.txtTientralai.Text = "0.00";
            this.txtTientralai.Value = new decimal(new int[] {
            0,
            0,
            0,
            131072});
            // 
            // label6
            // 
            this.label6.Dock = System.Windows.Forms.DockStyle.Left;
            this.label6.Location = new System.Drawing.Point(0, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(174, 23);
            this.label6.TabIndex = 11;
            this.label6.Text = "Tiền thừa trả lại khách";
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.txtTienkhachdua);
            this.panel10.Controls.Add(this.label5);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel10.Location = new System.Drawing.Point(0, 46);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(278, 23);
            this.panel10.TabIndex = 84;
            // 
            // txtTienkhachdua
            // 
            this.txtTienkhachdua.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTienkhachdua.Location = new System.Drawing.Point(174, 0);
            this.txtTienkhachdua.Name = "txtTienkhachdua";
            this.txtTienkhachdua.Size = new System.Drawing.Size(104, 20);
            this.txtTienkhachdua.TabIndex = 0;
            this.txtTienkhachdua.Text = "0.00";
            this.txtTienkhachdua.Value = new decimal(new int[] {
            0,
            0,
            0,
            131072});
            this.txtTienkhachdua.ValueChanged += new System.EventHandler(this.txtTienkhachdua_ValueChanged);
            // 
            // label5
            // 
            this.label5.Dock = System.Windows.Forms.DockStyle.Left;
            this.label5.Location = new System.Drawing.Point(0, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(174, 23);
            this.label5.TabIndex = 9;
            this.label5.Text = "Tổng tiền khách đưa";
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.txtTongtien_db);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel9.Location = new System.Drawing.Point(0, 23);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(278, 23);
            this.panel9.TabIndex = 83;
            // 
            // txtTongtien_db
            // 
            this.txtTongtien_db.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtTongtien_db.Location = new System.Drawing.Point(0, 0);
            this.txtTongtien_db.Name = "txtTongtien_db";
            this.txtTongtien_db.Size = new System.Drawing.Size(278, 20);
            this.txtTongtien_db.TabIndex = 77;
            this.txtTongtien_db.Tag = "..TONGTIEN_DH";
            this.txtTongtien_db.VparCaption = "Tổng tiền thanh toán";
            this.txtTongtien_db.VparLabelTextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.txtTongtien_db.VparReadOnly = true;
            this.txtTongtien_db.VparText = "0.00";
            this.txtTongtien_db.VparWidth = 174;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.txtTyGia_db);
            this.panel5.Controls.Add(this.ch_vnddb);
            this.panel5.Controls.Add(this.vparlblEditBox15);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(278, 23);
            this.panel5.TabIndex = 79;
            // 
            // txtTyGia_db
            // 
            this.txtTyGia_db.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTyGia_db.Location = new System.Drawing.Point(173, 0);
            this.txtTyGia_db.Name = "txtTyGia_db";
            this.txtTyGia_db.Size = new System.Drawing.Size(105, 23);
            this.txtTyGia_db.TabIndex = 69;
            this.txtTyGia_db.Tag = "..TYGIAVND";
            this.txtTyGia_db.ValueType = Janus.Windows.GridEX.NumericEditValueType.Int32;
            this.txtTyGia_db.VparCaption = "Tỷ giá VNĐ";
            this.txtTyGia_db.VparLabelTextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.txtTyGia_db.VparText = "1";
            this.txtTyGia_db.VparWidth = 0;
            // 
            // ch_vnddb
            // 
            this.ch_vnddb.Dock = System.Windows.Forms.DockStyle.Left;
            this.ch_vnddb.Location = new System.Drawing.Point(144, 0);
            this.ch_vnddb.Name = "ch_vnddb";
            this.ch_vnddb.Size = new System.Drawing.Size(29, 23);
            this.ch_vnddb.TabIndex = 70;
            this.ch_vnddb.Tag = "..CHECKTYGIA";
            // 
            // vparlblEditBox15
            // 
            this.vparlblEditBox15.Dock = System.Windows.Forms.DockStyle.Left;
            this.vparlblEditBox15.Location = new System.Drawing.Point(0, 0);
            this.vparlblEditBox15.Name = "vparlblEditBox15";
            this.vparlblEditBox15.Size = new System.Drawing.Size(144, 23);
            this.vparlblEditBox15.TabIndex = 71;
            this.vparlblEditBox15.Tag = null;
            this.vparlblEditBox15.VparCaption = "Chuyển VNĐ, tỷ giá";
            this.vparlblEditBox15.VparWidth = 200;
            // 
            // pnlBttInV
            // 
            this.pnlBttInV.Controls.Add(this.btnPrint);
            this.pnlBttInV.Controls.Add(this.btnSaveInV);
            this.pnlBttInV.Controls.Add(this.btnNewInV);
            this.pnlBttInV.Controls.Add(this.btnCheck);
            this.pnlBttInV.Controls.Add(this.btnThongke);
            this.pnlBttInV.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBttInV.Location = new System.Drawing.Point(3, 127);
            this.pnlBttInV.Name = "pnlBttInV";
            this.pnlBttInV.Size = new System.Drawing.Size(1066, 24);
            this.pnlBttInV.TabIndex = 85;
            // 
            // btnPrint
            // 
            this.btnPrint.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnPrint.Icon = ((System.Drawing.Icon)(resources.GetObject("btnPrint.Icon")));
            this.btnPrint.Location = new System.Drawing.Point(396, 0);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(191, 24);
            this.btnPrint.TabIndex = 4;
            this.btnPrint.Text = "In hóa đơn";
            // 
            // btnSaveInV
            // 
            this.btnSaveInV.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnSaveInV.Enabled = false;
            this.btnSaveInV.Icon = ((System.Drawing.Icon)(resources.GetObject("btnSaveInV.Icon")));
            this.btnSaveInV.Location = new System.Drawing.Point(205, 0);
            this.btnSaveInV.Name = "btnSaveInV";
            this.btnSaveInV.Size = new System.Drawing.Size(191, 24);
            this.btnSaveInV.TabIndex = 2;
            this.btnSaveInV.Text = "Cập nhật";
            this.btnSaveInV.Click += new System.EventHandler(this.btnSaveInV_Click);
            // 
            // btnNewInV
            // 
            this.btnNewInV.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnNewInV.Icon = ((System.Drawing.Icon)(resources.GetObject("btnNewInV.Icon")));
            this.btnNewInV.Location = new System.Drawing.Point(205, 0);
            this.btnNewInV.Name = "btnNewInV";
            this.btnNewInV.Size = new System.Drawing.Size(191, 24);
            this.btnNewInV.TabIndex = 1;
            this.btnNewInV.Text = "Bán hàng mới";
            this.btnNewInV.Click += new System.EventHandler(this.btnNewInV_Click);
            // 
            // btnCheck
            // 
            this.btnCheck.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCheck.Icon = ((System.Drawing.Icon)(resources.GetObject("btnCheck.Icon")));
            this.btnCheck.Location = new System.Drawing.Point(0, 0);
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.Size = new System.Drawing.Size(205, 24);
            this.btnCheck.TabIndex = 5;
            this.btnCheck.Text = "K.Tra C.Sách và Cập nhật chờ TT";
            this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
            // 
            // btnThongke
            // 
            this.btnThongke.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnThongke.Icon = ((System.Drawing.Icon)(resources.GetObject("btnThongke.Icon")));
            this.btnThongke.Location = new System.Drawing.Point(875, 0);
            this.btnThongke.Name = "btnThongke";
            this.btnThongke.Size = new System.Drawing.Size(191, 24);
            this.btnThongke.TabIndex = 3;
            this.btnThongke.Text = "Trợ giúp";
            // 
            // grpSP
            // 
            this.grpSP.Controls.Add(this.panel1);
            this.grpSP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpSP.Location = new System.Drawing.Point(198, 39);
            this.grpSP.Name = "grpSP";
            this.grpSP.Size = new System.Drawing.Size(874, 495);
            this.grpSP.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dtgSP_bg);
            this.panel1.Controls.Add(this.grpKhuyenmai);
            this.panel1.Controls.Add(this.pnlKho);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(868, 484);
            this.panel1.TabIndex = 42;
            // 
            // dtgSP_bg
            // 
            dtgSP_bg_DesignTimeLayout.LayoutString = resources.GetString("dtgSP_bg_DesignTimeLayout.LayoutString");
            this.dtgSP_bg.DesignTimeLayout = dtgSP_bg_DesignTimeLayout;
            this.dtgSP_bg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtgSP_bg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtgSP_bg.GroupByBoxVisible = false;
            this.dtgSP_bg.Location = new System.Drawing.Point(0, 21);
            this.dtgSP_bg.Name = "dtgSP_bg";
            this.dtgSP_bg.RecordNavigator = true;
            this.dtgSP_bg.Size = new System.Drawing.Size(868, 355);
            this.dtgSP_bg.TabIndex = 0;
            this.dtgSP_bg.TreeLineColor = System.Drawing.SystemColors.Highlight;
            this.dtgSP_bg.UpdateMode = Janus.Windows.GridEX.UpdateMode.CellUpdate;
            // 
            // grpKhuyenmai
            // 
            this.grpKhuyenmai.Controls.Add(this.dtgKhuyenmai);
            this.grpKhuyenmai.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpKhuyenmai.Location = new System.Drawing.Point(0, 376);
            this.grpKhuyenmai.Name = "grpKhuyenmai";
            this.grpKhuyenmai.Size = new System.Drawing.Size(868, 108);
            this.grpKhuyenmai.TabIndex = 5;
            this.grpKhuyenmai.TabStop = false;
            this.grpKhuyenmai.Text = "Bảng khuyến mại";
            this.grpKhuyenmai.Visible = false;
            // 
            // dtgKhuyenmai
            // 
            dtgKhuyenmai_DesignTimeLayout.LayoutString = resources.GetString("dtgKhuyenmai_DesignTimeLayout.LayoutString");
            this.dtgKhuyenmai.DesignTimeLayout = dtgKhuyenmai_DesignTimeLayout;
            this.dtgKhuyenmai.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtgKhuyenmai.GroupByBoxVisible = false;
            this.dtgKhuyenmai.Location = new System.Drawing.Point(3, 16);
            this.dtgKhuyenmai.Name = "dtgKhuyenmai";
            this.dtgKhuyenmai.RecordNavigator = true;
            this.dtgKhuyenmai.Size = new System.Drawing.Size(862, 89);
            this.dtgKhuyenmai.TabIndex = 4;
            this.dtgKhuyenmai.TreeLineColor = System.Drawing.SystemColors.Highlight;
            this.dtgKhuyenmai.UpdateMode = Janus.Windows.GridEX.UpdateMode.CellUpdate;
            // 
            // pnlKho
            // 
            this.pnlKho.Controls.Add(this.cboKho);
            this.pnlKho.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlKho.Location = new System.Drawing.Point(0, 0);
            this.pnlKho.Name = "pnlKho";
            this.pnlKho.Size = new System.Drawing.Size(868, 21);
            this.pnlKho.TabIndex = 3;
            // 
            // cboKho
            // 
            this.cboKho.DisplayMember = "TENKHOHANG";
            this.cboKho.Dock = System.Windows.Forms.DockStyle.Left;
            this.cboKho.Location = new System.Drawing.Point(0, 0);
            this.cboKho.Name = "cboKho";
            this.cboKho.SelectedItem = null;
            this.cboKho.SelectedValue = null;
            this.cboKho.Size = new System.Drawing.Size(272, 21);
            this.cboKho.SQLQuery = "";
            this.cboKho.TabIndex = 2;
            this.cboKho.TableName = "DM_KHOHANG";
            this.cboKho.Tag = "..ID_KHOHANG";
            this.cboKho.ValueMember = "ID_KHOHANG";
            this.cboKho.VparCaption = "Kho hàng";
            this.cboKho.VparTagLabel = "";
            this.cboKho.VparWidth = 110;
            this.cboKho.SelectedValueChanged += new System.EventHandler(this.cboKho_SelectedValueChanged);
            // 
            // vFindSP
            // 
            this.vFindSP.BackColor = System.Drawing.SystemColors.Control;
            this.vFindSP.Dock = System.Windows.Forms.DockStyle.Top;
            this.vFindSP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.vFindSP.FormName = "";
            this.vFindSP.Location = new System.Drawing.Point(0, 118);
            this.vFindSP.Name = "vFindSP";
            this.vFindSP.Parameter = "";
            this.vFindSP.Size = new System.Drawing.Size(195, 77);
            this.vFindSP.TabIndex = 0;
            this.vFindSP.VparButtonsShow = false;
            this.vFindSP.VparButtonsText = "Tìm sản phẩm";
            this.vFindSP.FindButtonCick += new VparControls.VparFindPanel.VparEventArgs(this.vFindSP_FindButtonCick);
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.trTable);
            this.panel15.Controls.Add(this.splitter2);
            this.panel15.Controls.Add(this.label8);
            this.panel15.Controls.Add(this.vFindSP);
            this.panel15.Controls.Add(this.label7);
            this.panel15.Controls.Add(this.vFindKhachhang);
            this.panel15.Controls.Add(this.label4);
            this.panel15.Controls.Add(this.panel16);
            this.panel15.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel15.Location = new System.Drawing.Point(0, 0);
            this.panel15.Name = "panel15";
            this.panel15.Size = new System.Drawing.Size(195, 566);
            this.panel15.TabIndex = 5;
            // 
            // trTable
            // 
            this.trTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trTable.ImageIndex = 0;
            this.trTable.ImageList = this.iMageTable;
            this.trTable.Location = new System.Drawing.Point(0, 218);
            this.trTable.Name = "trTable";
            this.trTable.SelectedImageIndex = 0;
            this.trTable.Size = new System.Drawing.Size(195, 218);
            this.trTable.TabIndex = 9;
            this.trTable.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trTable_AfterSelect);
            // 
            // iMageTable
            // 
            this.iMageTable.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iMageTable.ImageStream")));
            this.iMageTable.TransparentColor = System.Drawing.Color.Transparent;
            this.iMageTable.Images.SetKeyName(0, "223.ico");
            this.iMageTable.Images.SetKeyName(1, "1256.ico");
            this.iMageTable.Images.SetKeyName(2, "daj022094.jpg");
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter2.Location = new System.Drawing.Point(0, 436);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(195, 3);
            this.splitter2.TabIndex = 11;
            this.splitter2.TabStop = false;
            // 
            // label8
            // 
            this.label8.Dock = System.Windows.Forms.DockStyle.Top;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.ForeColor = System.Drawing.Color.Blue;
            this.label8.Location = new System.Drawing.Point(0, 195);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(195, 23);
            this.label8.TabIndex = 10;
            this.label8.Text = "Danh sách các bàn ";
            // 
            // label7
            // 
            this.label7.Dock = System.Windows.Forms.DockStyle.Top;
            this.label7.ForeColor = System.Drawing.Color.Blue;
            this.label7.Location = new System.Drawing.Point(0, 99);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(195, 19);
            this.label7.TabIndex = 8;
            this.label7.Text = "Chọn sản phẩm";
            // 
            // label4
            // 
            this.label4.Dock = System.Windows.Forms.DockStyle.Top;
            this.label4.ForeColor = System.Drawing.Color.Blue;
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(195, 17);
            this.label4.TabIndex = 7;
            this.label4.Text = "Chọn khách hàng";
            // 
            // panel16
            // 
            this.panel16.Controls.Add(this.pictureBox1);
            this.panel16.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel16.Location = new System.Drawing.Point(0, 439);
            this.panel16.Name = "panel16";
            this.panel16.Size = new System.Drawing.Size(195, 127);
            this.panel16.TabIndex = 6;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, -3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(195, 130);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(195, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 566);
            this.splitter1.TabIndex = 6;
            this.splitter1.TabStop = false;
            // 
            // panel17
            // 
            this.panel17.Controls.Add(this.vparlblEditBox1);
            this.panel17.Controls.Add(this.vparlblCalendarCombo1);
            this.panel17.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel17.Location = new System.Drawing.Point(198, 534);
            this.panel17.Name = "panel17";
            this.panel17.Size = new System.Drawing.Size(874, 32);
            this.panel17.TabIndex = 7;
            // 
            // vparlblEditBox1
            // 
            this.vparlblEditBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vparlblEditBox1.Location = new System.Drawing.Point(0, 0);
            this.vparlblEditBox1.Name = "vparlblEditBox1";
            this.vparlblEditBox1.Size = new System.Drawing.Size(707, 32);
            this.vparlblEditBox1.TabIndex = 4;
            this.vparlblEditBox1.Tag = "..GHICHU";
            this.vparlblEditBox1.VparCaption = "Ghi chú";
            this.vparlblEditBox1.VparMultiline = true;
            this.vparlblEditBox1.VparWidth = 100;
            this.vparlblEditBox1.Validated += new System.EventHandler(this.vparlblEditBox1_Validated);
            // 
            // vparlblCalendarCombo1
            // 
            this.vparlblCalendarCombo1.Dock = System.Windows.Forms.DockStyle.Right;
            this.vparlblCalendarCombo1.Location = new System.Drawing.Point(707, 0);
            this.vparlblCalendarCombo1.Name = "vparlblCalendarCombo1";
            this.vparlblCalendarCombo1.Size = new System.Drawing.Size(167, 32);
            this.vparlblCalendarCombo1.TabIndex = 21;
            this.vparlblCalendarCombo1.Tag = "..NGAYLAM";
            this.vparlblCalendarCombo1.VparCaption = "Ngày làm";
            this.vparlblCalendarCombo1.VparLabelTextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vparlblCalendarCombo1.VparMaxDate = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
            this.vparlblCalendarCombo1.VparMinDate = new System.DateTime(1, 2, 1, 0, 0, 0, 0);
            this.vparlblCalendarCombo1.VparNullable = false;
            this.vparlblCalendarCombo1.VparTagLabel = null;
            this.vparlblCalendarCombo1.VparValue = new System.DateTime(2012, 6, 11, 13, 54, 0, 562);
            this.vparlblCalendarCombo1.Validated += new System.EventHandler(this.vparlblCalendarCombo1_Validated);
            // 
            // frmMainClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1072, 720);
            this.Controls.Add(this.grpSP);
            this.Controls.Add(this.panel17);
            this.Controls.Add(this.grpKH);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel15);
            this.Controls.Add(this.grpDH);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMainClient";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Vpar - Chain";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMainClient_KeyDown);
            this.Load += new System.EventHandler(this.frmMainClient_Load);
            ((System.ComponentModel.ISupportInitialize)(this.officeFormAdorner1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpKH)).EndInit();
            this.grpKH.ResumeLayout(false);
            this.pnlKH.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpDH)).EndInit();
            this.grpDH.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.grpThanhtoan.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel18.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.panel9.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.pnlBttInV.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpSP)).EndInit();
            this.grpSP.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dtgSP_bg)).EndInit();
            this.grpKhuyenmai.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dtgKhuyenmai)).EndInit();
            this.pnlKho.ResumeLayout(false);
            this.panel15.ResumeLayout(false);
            this.panel16.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel17.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Gives every child control of the panel the same width. Integer division leaves a few
        /// pixels unused; for example, 1066 / 5 = 213 leaves 1. An empty panel is skipped, which
        /// avoids dividing by zero.
        /// </summary>
        public void VparFillButton(Panel ctrl)
        {
            if (ctrl.Controls.Count > 0)
            {
                int iWidth = ctrl.Width / ctrl.Controls.Count;
                foreach (Control Ctrl in ctrl.Controls)
                {
                    Ctrl.Width = iWidth;
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside the N'...' literals built below;
        /// for example a'b becomes a''b. Null becomes an empty string instead of throwing.
        /// </summary>
        private string SqlText(string s)
        {
            return s == null ? "" : s.Replace("'", "''");
        }

        private void frmMainClient_Load(object sender, System.EventArgs e)
        {
            // Runs first so the five buttons in pnlBttInV share its width before the form is
            // shown.
            VparFillButton(pnlBttInV);
            // Each finder gets three things: the SQL text stored under its key, the path of its
            // search-layout XML under k.strDuongdan, and the form name. Searches then come back
            // through the FindButtonCick handlers below.
            string sSQLQuery = ftn.GetSQLString("HOSOKHACHHANGCUAHANG", k.strKetnoi);
            vFindKhachhang.sDuongdan = k.strDuongdan + "DinhDangTimKiem\\HOSOKHACHHANGCUAHANG.xml";
            vFindKhachhang.InitData(sSQLQuery, k.strKetnoi, this.Name, "HOSOKHACHHANGCUAHANG", 1);
            sSQLQuery = ftn.GetSQLString("HOSOSANPHAMCUAHANG", k.strKetnoi);
            vFindSP.sDuongdan = k.strDuongdan + "DinhDangTimKiem\\HOSOSANPHAMCUAHANG.xml";
            vFindSP.InitData(sSQLQuery, k.strKetnoi, this.Name, "HOSOSANPHAMCUAHANG", 1);
            // Only the DM_DTTC row of the current account is listed, so btnNewInV's SelectedIndex
            // = 0 expects that row to exist.
            sSQLQuery = "SELECT * FROM DM_DTTC WHERE ID_DTTC=" + k.intTaikhoan;
            System.Data.DataTable dt = ftn.DT_DataTable(sSQLQuery, k.strKetnoi);
            cboDTTC.ValueMember = "ID_DTTC";
            cboDTTC.DisplayMember = "TENDTTC";
            cboDTTC.DataSource = dt;
            DateTime dtt = DateTime.Now;
            // Selects the ID_LOAIKEHOACH=1 plans whose NGAYKEHOACHTU to NGAYKEHOACHDEN range
            // contains today. The date literal is built as month/day/year without zero padding, so
            // the server must read text dates in that order.
            sSQLQuery = "SELECT     dbo.TH_KEHOACH.A_KEHOACH, dbo.TH_KEHOACH.TENKEHOACH,GHICHUKEHOACH,TONGKHACHHANGMUCTIEU,TONGDOANHSOMUCTIEU FROM         dbo.TH_KEHOACH " +
                        "WHERE ID_LOAIKEHOACH=1 AND (dbo.TH_KEHOACH.NGAYKEHOACHTU <='" +
                                        dtt.Month.ToString() + "/" + dtt.Day.ToString() + "/" + dtt.Year.ToString() + "') " +
                                        "AND (dbo.TH_KEHOACH.NGAYKEHOACHDEN >='" +
                                        dtt.Month.ToString() + "/" + dtt.Day.ToString() + "/" + dtt.Year.ToString() + "') ";
            dt = ftn.DT_DataTable(sSQLQuery, k.strKetnoi);
            dt_KHTTMT = dt;

            // Rebuilds the tree with one node per DM_TIEMNANG row. The row's ID goes into Name so
            // handlers can match it back with ObjectToInt, and image 1 is the default icon.
            trTable.Nodes.Clear();
            sSQLQuery = "Select * FROM DM_TIEMNANG";
            dt = ftn.DT_DataTable(sSQLQuery, k.strKetnoi);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                TreeNode nodeAdd = new TreeNode();
                nodeAdd.Name = dt.Rows[i]["ID_TIEMNANG"].ToString();
                nodeAdd.Text = ftn.ObjectToString(dt.Rows[i]["TENTIEMNANG"]);
                nodeAdd.ImageIndex = 1;
                trTable.Nodes.Add(nodeAdd);
            }
            // Every node whose ID appears on a TH_DUBAO row of this account with THAIDO=1 and
            // ID_THAIDO=1 then gets image 2. Each row is checked against each node, so a node
            // named in several rows is simply set again.
            sSQLQuery = "SELECT * FROM TH_DUBAO WHERE ID_DTTC=" + k.intTaikhoan + " AND ID_TIEMNANG!=0 AND THAIDO=1 AND ID_THAIDO=1";
            dt = ftn.DT_DataTable(sSQLQuery, k.strKetnoi);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < trTable.Nodes.Count; j++)
                    {
                        if (ftn.ObjectToInt(dt.Rows[i]["ID_TIEMNANG"]) == ftn.ObjectToInt(trTable.Nodes[j].Name))
                        {
                            trTable.Nodes[j].ImageIndex = 2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a plan's priced rows to the order rows and reports whether all of them were met.
        /// It returns 1 only when the plan has at least one row with nonzero THANHTIEN and every
        /// such row matched. A match is an order row with the same A_SANPHAM and a SOLUONG at least
        /// the plan's. Because _dt is the caller's table object, the DONGIA, CHIETKHAU, THUEVAT and
        /// THANHTIEN written into it change dt_SP directly. _dtValues receives copies of the plan's
        /// zero-THANHTIEN rows.
        /// </summary>
        private int GetValuePlan(System.Data.DataTable dt_SP_Plan, ref System.Data.DataTable _dt, ref System.Data.DataTable _dtValues)
        {
            // b stays 0 when either table is null or empty, so an empty plan or an empty order
            // never counts as met.
            int b = 0;

            string sSQLQuery = ftn.GetSQLString("SANPHAMKEHOACH", k.strKetnoi);
            // Prepends a SOLUONGTON column to the select list. string.Replace changes every
            // occurrence of "SELECT " in the text, not just the first.
            sSQLQuery = sSQLQuery.Replace("SELECT ", "SELECT CONVERT(INT,0) AS SOLUONGTON,");
            _dtValues = ftn.DT_DataTable(sSQLQuery, k.strKetnoi);
            // Only the column layout of this result is kept. Clearing the rows leaves an empty
            // table with the plan query's schema, ready for ImportRow.
            _dtValues.Rows.Clear();
            if (dt_SP_Plan != null && dt_SP_Plan.Rows.Count > 0)
            {
                if (_dt != null && _dt.Rows.Count > 0)
                {
                    int a = 0, a1 = 0;
                    for (int i = 0; i < dt_SP_Plan.Rows.Count; i++)
                    {
                        // a counts plan rows that have a price total. Rows with zero THANHTIEN go
                        // to _dtValues instead and take no part in the match.
                        if (ftn.ObjectToDecimal(dt_SP_Plan.Rows[i]["THANHTIEN"]) != 0)
                            a = a + 1;
                        if (ftn.ObjectToDecimal(dt_SP_Plan.Rows[i]["THANHTIEN"]) == 0)
                            _dtValues.ImportRow(dt_SP_Plan.Rows[i]);
                        for (int j = 0; j < _dt.Rows.Count; j++)
                        {
                            // Example: a plan row with A_SANPHAM 5 and SOLUONG 2 matches an order
                            // row for product 5 with SOLUONG 3, but not one with SOLUONG 1.
                            if (ftn.ObjectToDecimal(dt_SP_Plan.Rows[i]["THANHTIEN"]) != 0 && ftn.ObjectToInt(dt_SP_Plan.Rows[i]["A_SANPHAM"]) == ftn.ObjectToInt(_dt.Rows[j]["A_SANPHAM"]) && ftn.ObjectToInt(dt_SP_Plan.Rows[i]["SOLUONG"]) <= ftn.ObjectToInt(_dt.Rows[j]["SOLUONG"]))
                            {
                                a1++;
                                _dt.Rows[j]["DONGIA"] = dt_SP_Plan.Rows[i]["DONGIA"];
                                _dt.Rows[j]["CHIETKHAU"] = dt_SP_Plan.Rows[i]["CHIETKHAU"];
                                _dt.Rows[j]["THUEVAT"] = dt_SP_Plan.Rows[i]["VAT"];
                                // THANHTIEN = price × quantity × (1 + VAT/100 − CHIETKHAU/100).
                                // With DONGIA 100, SOLUONG 3, VAT 10 and CHIETKHAU 5 it is 300 +
                                // 30 − 15 = 315. The order row keeps its own quantity; only the
                                // plan's rates replace its own.
                                decimal _iTongtien = ftn.ObjectToDecimal(_dt.Rows[j]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[j]["SOLUONG"]) + ftn.ObjectToDecimal(_dt.Rows[j]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[j]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[j]["THUEVAT"]) / 100 - ftn.ObjectToDecimal(_dt.Rows[j]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[j]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[j]["CHIETKHAU"]) / 100;
                                _dt.Rows[j]["THANHTIEN"] = _iTongtien;
                            }
                        }
                    }
                    // Example: two priced plan rows, both matched, give a = 2, a1 = 2 and a result
                    // of 1. If only one matched, a1 = 1 and the result stays 0.
                    if (a == a1 && a > 0)
                    {
                        b = 1;
                    }
                }
            }
            return b;
        }

        private void vFindKhachhang_FindButtonCick(object sender, System.EventArgs e, string SQLQuery, string FormName, string Parameter)
        {
            // Removes the row cap from the finder's SQL so every matching customer comes back.
            // Exactly one match is taken directly, several open frmFindCus, and none changes
            // nothing.
            SQLQuery = SQLQuery.Replace("TOP (1000)", " ");
            System.Data.DataTable dt = ftn.DT_DataTable(SQLQuery, k.strKetnoi);
            if (dt != null && dt.Rows.Count == 1)
            {
                // Copies the matched row into the controls of grpKH before the key is read from
                // the same row.
                ftn.DR_DataReader(grpKH, dt.Rows[0], true);
                iKhachhang = ftn.ObjectToInt(dt.Rows[0]["A_HOSOKHACHHANG"]);
                DateTime dtt = DateTime.Now;
                // Lists the plans linked to this customer through TH_KEHOACH_KHACHHANG whose date
                // range covers today. The dates use the same month/day/year text as the load
                // query.
                string _dss = "SELECT     dbo.TH_KEHOACH.A_KEHOACH, dbo.TH_KEHOACH.TENKEHOACH,GHICHUKEHOACH,TONGKHACHHANGMUCTIEU,TONGDOANHSOMUCTIEU FROM         dbo.TH_KEHOACH " +
                                                "RIGHT OUTER JOIN  " +
                                                "dbo.TH_KEHOACH_KHACHHANG ON dbo.TH_KEHOACH.A_KEHOACH = dbo.TH_KEHOACH_KHACHHANG.J_KEHOACH " +
                                                "WHERE     dbo.TH_KEHOACH_KHACHHANG.J_HOSOKHACHHANG =" + iKhachhang +
                                                " AND (dbo.TH_KEHOACH.NGAYKEHOACHTU <='" +
                                                dtt.Month.ToString() + "/" + dtt.Day.ToString() + "/" + dtt.Year.ToString() + "') " +
                                                "AND (dbo.TH_KEHOACH.NGAYKEHOACHDEN >='" +
                                                dtt.Month.ToString() + "/" + dtt.Day.ToString() + "/" + dtt.Year.ToString() + "')  ";
                dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                // The combo is rebound even when the list is empty, so a customer with no plans
                // leaves it without rows.
                cboKehoach_db.DataSource = dt;
                cboKehoach_db.ValueMember = "A_KEHOACH";
                cboKehoach_db.DisplayMember = "TENKEHOACH";
                // Mirrors the key into txtKhachhang_db inside grpDH, the group the save paths
                // build the header statement from.
                txtKhachhang_db.VparText = iKhachhang.ToString();
                // Only the first returned plan is preselected and has its product rows and
                // GHICHUKEHOACH text loaded. dt_KHTTMT then holds all of this customer's plans for
                // btnCheck.
                if (dt != null && dt.Rows.Count > 0)
                {
                    _dss = ftn.GetSQLString("SANPHAMKEHOACH", k.strKetnoi);
                    _dss = _dss + " WHERE dbo.TH_KEHOACH_SANPHAM.J_KEHOACH=" + ftn.ObjectToInt(dt.Rows[0]["A_KEHOACH"]);
                    dt_SPKehoach = ftn.DT_DataTable(_dss, k.strKetnoi);
                    txtChinhsach.VparText = ftn.ObjectToString(dt.Rows[0]["GHICHUKEHOACH"]);
                    cboKehoach_db.FindValueMember(ftn.ObjectToInt(dt.Rows[0]["A_KEHOACH"]));
                    dt_KHTTMT = dt;
                }
                else
                {

                    // With no plan, the policy text and combo text are cleared. dt_KHTTMT and
                    // dt_SPKehoach keep whatever an earlier load or search put there.
                    txtChinhsach.VparText = "";
                    cboKehoach_db.VparText = "";
                }
            }
            else if (dt != null && dt.Rows.Count > 1)
            {
                // Several matches: the list goes to frmFindCus. Its dr row and iCustomer key are
                // used only after OK with a positive key; cancelling leaves the form unchanged.
                frmFindCus frm = new frmFindCus(k);
                frm.dt_Cus = dt;
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (frm.iCustomer > 0)
                    {
                        ftn.DR_DataReader(grpKH, frm.dr, true);
                        iKhachhang = frm.iCustomer;

                        // From here the steps match the single-match branch above, using the
                        // chosen key.
                        DateTime dtt = DateTime.Now;
                        string _dss = "SELECT     dbo.TH_KEHOACH.A_KEHOACH, dbo.TH_KEHOACH.TENKEHOACH,GHICHUKEHOACH,TONGKHACHHANGMUCTIEU,TONGDOANHSOMUCTIEU FROM         dbo.TH_KEHOACH " +
                                                        "RIGHT OUTER JOIN  " +
                                                        "dbo.TH_KEHOACH_KHACHHANG ON dbo.TH_KEHOACH.A_KEHOACH = dbo.TH_KEHOACH_KHACHHANG.J_KEHOACH " +
                                                        "WHERE     dbo.TH_KEHOACH_KHACHHANG.J_HOSOKHACHHANG =" + iKhachhang +
                                                        " AND (dbo.TH_KEHOACH.NGAYKEHOACHTU <='" +
                                                        dtt.Month.ToString() + "/" + dtt.Day.ToString() + "/" + dtt.Year.ToString() + "') " +
                                                        "AND (dbo.TH_KEHOACH.NGAYKEHOACHDEN >='" +
                                                        dtt.Month.ToString() + "/" + dtt.Day.ToString() + "/" + dtt.Year.ToString() + "')  ";
                        dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                        cboKehoach_db.DataSource = dt;
                        cboKehoach_db.ValueMember = "A_KEHOACH";
                        cboKehoach_db.DisplayMember = "TENKEHOACH";
                        txtKhachhang_db.VparText = iKhachhang.ToString();
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            _dss = ftn.GetSQLString("SANPHAMKEHOACH", k.strKetnoi);
                            _dss = _dss + " WHERE dbo.TH_KEHOACH_SANPHAM.J_KEHOACH=" + ftn.ObjectToInt(dt.Rows[0]["A_KEHOACH"]);
                            dt_SPKehoach = ftn.DT_DataTable(_dss, k.strKetnoi);
                            txtChinhsach.VparText = ftn.ObjectToString(dt.Rows[0]["GHICHUKEHOACH"]);
                            cboKehoach_db.FindValueMember(ftn.ObjectToInt(dt.Rows[0]["A_KEHOACH"]));
                            dt_KHTTMT = dt;
                        }
                        else
                        {
                            txtChinhsach.VparText = "";
                            cboKehoach_db.VparText = "";
                        }
                    }
                }
            }
        }

        private void vFindSP_FindButtonCick(object sender, System.EventArgs e, string SQLQuery, string FormName, string Parameter)
        {
            // The three sums are rebuilt from every row on each search rather than added to
            // running totals.
            decimal _iTongtien = 0;
            decimal Tongtien_ck = 0;
            decimal Tongtien_Vat = 0;
            // Same uncapped search as the customer finder. One row is merged directly, several go
            // through frmFindProd, and none does nothing.
            SQLQuery = SQLQuery.Replace("TOP (1000)", " ");
            System.Data.DataTable dt = ftn.DT_DataTable(SQLQuery, k.strKetnoi);
            if (dt != null && dt.Rows.Count == 1)
            {
                // Starts from the grid's current table so earlier rows and any grid edits are
                // kept. When the grid is empty, the search result table itself becomes dt_SP.
                dt_SP = (System.Data.DataTable)dtgSP_bg.DataSource;
                if (dt_SP != null && dt_SP.Rows.Count > 0)
                {
                    bool _isTemp = false;
                    for (int i = 0; i < dt_SP.Rows.Count; i++)
                    {
                        if (ftn.ObjectToInt(dt_SP.Rows[i]["A_SANPHAM"]) == ftn.ObjectToInt(dt.Rows[0]["A_SANPHAM"]))
                        {
                            _isTemp = true;
                            // A product already in the list gains exactly 1 in SOLUONG, whatever
                            // quantity the search row holds. A new product is copied in as
                            // returned.
                            dt_SP.Rows[i]["SOLUONG"] = ftn.ObjectToInt(dt_SP.Rows[i]["SOLUONG"]) + 1;
                        }
                    }
                    if (!_isTemp)
                        dt_SP.ImportRow(dt.Rows[0]);
                }
                else
                {
                    dt_SP = dt;
                }
                for (int i = 0; i < dt_SP.Rows.Count; i++)
                {
                    // Stock on hand for the chosen warehouse is total SOLUONGNHAP minus total
                    // SOLUONGXUAT over TH_CANDOIKHO; 50 in and 12 out gives 38. Every row is
                    // refreshed, not only the new one.
                    string _dss = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt_SP.Rows[i]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                    System.Data.DataTable _dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                    dt_SP.Rows[i]["SOLUONGTON"] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                    // Ticks every row again, so a row the user unticked is ticked by the next
                    // search.
                    dt_SP.Rows[i]["CHON"] = 1;
                    // Fetches the standard price by replacing @iSanpham in the stored SQL with the
                    // product key. Rows[0] is read, so the query must return a row for each listed
                    // product.
                    _dss = ftn.GetSQLString("SANPHAMBAOGIACHUAN", k.strKetnoi);
                    _dss = _dss.Replace("@iSanpham", dt_SP.Rows[i]["A_SANPHAM"].ToString());
                    _dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                    // On a later search the table already has DT_SP_ColumnChanged attached, so
                    // each of these writes also runs that handler. The totals written after the
                    // loop are the ones left on screen.
                    dt_SP.Rows[i]["DONGIA"] = _dt.Rows[0]["DONGIA"];
                    dt_SP.Rows[i]["CHIETKHAU"] = _dt.Rows[0]["CHIETKHAU"];
                    dt_SP.Rows[i]["THUEVAT"] = _dt.Rows[0]["THUEVAT"];
                    // Same row formula as GetValuePlan. With SOLUONG 2, DONGIA 100, THUEVAT 10 and
                    // CHIETKHAU 10, THANHTIEN = 200 + 20 − 20 = 200.
                    dt_SP.Rows[i]["THANHTIEN"] = ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[0]["DONGIA"]) + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[0]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[0]["THUEVAT"]) / 100 - ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[0]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[0]["CHIETKHAU"]) / 100;
                    // Sums over all rows, ticked or not: gross quantity × price, the percentage
                    // discount and the VAT, each taken on the gross. Example: rows of 2 × 100 at
                    // 10% discount and 10% VAT, plus 1 × 50 with neither, give 250 gross, 20
                    // discount and 20 VAT.
                    _iTongtien = _iTongtien + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["DONGIA"]);
                    Tongtien_ck = Tongtien_ck + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["DONGIA"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["CHIETKHAU"]) / 100;
                    Tongtien_Vat = Tongtien_Vat + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["DONGIA"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["THUEVAT"]) / 100;
                }
                txtThueVAT.Text = Tongtien_Vat.ToString();
                txtTongtienCK_db.Text = Tongtien_ck.ToString();
                // The payable amount is the summed gross plus VAT minus the summed discount.
                decimal _Tongtien = _iTongtien + Tongtien_Vat - Tongtien_ck;
                txtTongtien_db.VparText = _Tongtien.ToString();
                txtThanhtienCVAT.Text = _iTongtien.ToString();
                // Rebinding shows the merged and new rows. When dt_SP came from the grid, the same
                // table object stays bound.
                dtgSP_bg.DataSource = dt_SP;
                // From here, grid edits to the five watched columns recompute the row and the
                // totals.
                dt_SP.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.DT_SP_ColumnChanged);
            }
            else if (dt != null && dt.Rows.Count > 1)
            {
                // Several matches go to frmFindProd. After OK with a positive iSanpham, each row
                // of its dt_return is merged the same way, adding 1 to any product already listed.
                frmFindProd frm = new frmFindProd(k);
                frm.dt_Prod = dt;
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (frm.iSanpham > 0)
                    {
                        dt_SP = (System.Data.DataTable)dtgSP_bg.DataSource;
                        if (dt_SP != null && dt_SP.Rows.Count > 0)
                        {
                            for (int t = 0; t < frm.dt_return.Rows.Count; t++)
                            {
                                bool _isTemp = false;
                                for (int i = 0; i < dt_SP.Rows.Count; i++)
                                {
                                    if (ftn.ObjectToInt(dt_SP.Rows[i]["A_SANPHAM"]) == ftn.ObjectToInt(frm.dt_return.Rows[t]["A_SANPHAM"]))
                                    {
                                        _isTemp = true;
                                        dt_SP.Rows[i]["SOLUONG"] = ftn.ObjectToInt(dt_SP.Rows[i]["SOLUONG"]) + 1;
                                    }
                                }
                                if (!_isTemp)
                                    dt_SP.ImportRow(frm.dt_return.Rows[t]);
                            }
                        }
                        else
                        {
                            // With an empty grid, the dialog's dt_return table becomes the product
                            // table itself.
                            dt_SP = frm.dt_return;
                        }
                        // The refresh, pricing and totals below repeat the single-match branch
                        // step for step.
                        for (int i = 0; i < dt_SP.Rows.Count; i++)
                        {
                            string _dss = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt_SP.Rows[i]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                            System.Data.DataTable _dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                            dt_SP.Rows[i]["SOLUONGTON"] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                            dt_SP.Rows[i]["CHON"] = 1;
                            _dss = ftn.GetSQLString("SANPHAMBAOGIACHUAN", k.strKetnoi);
                            _dss = _dss.Replace("@iSanpham", dt_SP.Rows[i]["A_SANPHAM"].ToString());
                            _dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                            dt_SP.Rows[i]["DONGIA"] = _dt.Rows[0]["DONGIA"];
                            dt_SP.Rows[i]["CHIETKHAU"] = _dt.Rows[0]["CHIETKHAU"];
                            dt_SP.Rows[i]["THUEVAT"] = _dt.Rows[0]["THUEVAT"];
                            dt_SP.Rows[i]["THANHTIEN"] = ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[0]["DONGIA"]) + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[0]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[0]["THUEVAT"]) / 100 - ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(_dt.Rows[0]["DONGIA"]) * ftn.ObjectToDecimal(_dt.Rows[0]["CHIETKHAU"]) / 100;
                            _iTongtien = _iTongtien + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["DONGIA"]);
                            Tongtien_ck = Tongtien_ck + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["DONGIA"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["CHIETKHAU"]) / 100;
                            Tongtien_Vat = Tongtien_Vat + ftn.ObjectToDecimal(dt_SP.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["DONGIA"]) * ftn.ObjectToDecimal(dt_SP.Rows[i]["THUEVAT"]) / 100;
                        }
                        txtThueVAT.Text = Tongtien_Vat.ToString();
                        txtTongtienCK_db.Text = Tongtien_ck.ToString();
                        txtTongtien_db.VparText = (_iTongtien + Tongtien_Vat - Tongtien_ck).ToString();
                        txtThanhtienCVAT.Text = _iTongtien.ToString();
                        dtgSP_bg.DataSource = dt_SP;
                        dt_SP.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.DT_SP_ColumnChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after any cell of dt_SP changes, but only DONGIA, SOLUONG, THUEVAT, CHIETKHAU and
        /// CHON trigger work. It first recomputes the changed row's THANHTIEN, then rebuilds all
        /// four totals from the ticked rows of the grid's table.
        /// </summary>
        private void DT_SP_ColumnChanged(System.Object sender, System.Data.DataColumnChangeEventArgs e)
        {
            System.Data.DataRow dr = e.Row;
            decimal _iTongtien = 0;
            decimal Tongtien_ck = 0;
            decimal Tongtien_Vat = 0;

            decimal _Tongtien;
            decimal _Thanhtien;
            System.Data.DataTable dtSanPham;

            // THANHTIEN is not in this list, so writing it below raises ColumnChanged again
            // without recursing further. ToUpper makes the name test case-insensitive.
            if (e.Column != null && e.Column.ColumnName != null && (e.Column.ColumnName.ToUpper() == "DONGIA" || e.Column.ColumnName.ToUpper() == "SOLUONG" || e.Column.ColumnName.ToUpper() == "THUEVAT" || e.Column.ColumnName.ToUpper() == "CHIETKHAU" || e.Column.ColumnName.ToUpper() == "CHON"))
            {
                // Checked, chChietKhau_db makes CHIETKHAU a percent: the discount comes off the
                // gross and VAT is added on the net. With SOLUONG 2, DONGIA 100, CHIETKHAU 10 and
                // THUEVAT 10: 200 − 20 = 180, then 180 + 18 = 198.
                if (chChietKhau_db.Checked)
                {
                    _iTongtien = ftn.ObjectToDecimal(dr["SOLUONG"]) * ftn.ObjectToDecimal(dr["DONGIA"]);
                    Tongtien_ck = ftn.ObjectToDecimal(dr["SOLUONG"]) * ftn.ObjectToDecimal(dr["DONGIA"]) * ftn.ObjectToDecimal(dr["CHIETKHAU"]) / 100;
                    _iTongtien = _iTongtien - Tongtien_ck;
                    _iTongtien = _iTongtien + _iTongtien * ftn.ObjectToInt(dr["THUEVAT"]) / 100;
                    dr["THANHTIEN"] = _iTongtien;
                }
                else
                {
                    // Unchecked, CHIETKHAU is an amount per unit. With SOLUONG 2, DONGIA 100,
                    // CHIETKHAU 15 and THUEVAT 10: 200 − 30 = 170, then 170 + 17 = 187.
                    _iTongtien = ftn.ObjectToDecimal(dr["SOLUONG"]) * ftn.ObjectToDecimal(dr["DONGIA"]);
                    Tongtien_ck = ftn.ObjectToDecimal(dr["SOLUONG"]) * ftn.ObjectToDecimal(dr["CHIETKHAU"]);
                    _iTongtien = _iTongtien - Tongtien_ck;
                    _iTongtien = _iTongtien + _iTongtien * ftn.ObjectToDecimal(dr["THUEVAT"]) / 100;

                    dr["THANHTIEN"] = _iTongtien;
                }


                // Counters are reset because the same locals served the single-row calculation
                // above.
                Tongtien_ck = 0;
                Tongtien_Vat = 0;
                _Thanhtien = 0;
                _Tongtien = 0;

                // Reads the grid's table rather than the sender, so the totals always describe
                // what is bound to dtgSP_bg. Rows whose CHON is not 1 are left out.
                dtSanPham = (System.Data.DataTable)dtgSP_bg.DataSource;
                for (int i = 0; i < dtSanPham.Rows.Count; i++)
                {
                    if (ftn.ObjectToInt(dtSanPham.Rows[i]["CHON"]) == 1)
                    {
                        // The payable total is the sum of row THANHTIEN values, so its VAT follows
                        // each row's net. The VAT box, by contrast, sums VAT on the gross.
                        _Tongtien = _Tongtien + ftn.ObjectToDecimal(dtSanPham.Rows[i]["THANHTIEN"]);
                        if (chChietKhau_db.Checked)
                        {
                            Tongtien_ck = Tongtien_ck + ftn.ObjectToDecimal(dtSanPham.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[i]["DONGIA"]) * ftn.ObjectToDecimal(dtSanPham.Rows[i]["CHIETKHAU"]) / 100;
                        }
                        else
                        {
                            Tongtien_ck = Tongtien_ck + ftn.ObjectToDecimal(dtSanPham.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[i]["CHIETKHAU"]);
                        }
                        _Thanhtien = _Thanhtien + ftn.ObjectToDecimal(dtSanPham.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[i]["DONGIA"]);
                        Tongtien_Vat = Tongtien_Vat + ftn.ObjectToDecimal(dtSanPham.Rows[i]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[i]["DONGIA"]) * ftn.ObjectToDecimal(dtSanPham.Rows[i]["THUEVAT"]) / 100;
                    }
                }
                // chChietkhautong_db, hidden at design time, switches to a fixed total discount.
                // The discount box keeps its value and is subtracted from the summed rows; rows of
                // 198 and 50 with 30 in the box give 218.
                if (chChietkhautong_db.Checked)
                {
                    _Tongtien = _Tongtien - ftn.ObjectToDecimal(txtTongtienCK_db.Text);
                    txtTongtien_db.VparText = _Tongtien.ToString();
                    txtThanhtienCVAT.Text = _Thanhtien.ToString();
                    txtThueVAT.Text = Tongtien_Vat.ToString();
                }
                else
                {
                    txtTongtien_db.VparText = _Tongtien.ToString();
                    txtTongtienCK_db.Text = Tongtien_ck.ToString();
                    txtThanhtienCVAT.Text = _Thanhtien.ToString();
                    txtThueVAT.Text = Tongtien_Vat.ToString();

                }
            }
        }

        /// <summary>
        /// Reloads SOLUONGTON for every row from the newly chosen warehouse and ticks each row.
        /// With DT_SP_ColumnChanged already attached, the CHON writes also recompute the row values
        /// and totals. An empty grid is left alone.
        /// </summary>
        private void cboKho_SelectedValueChanged(object sender, System.EventArgs e)
        {
            dt_SP = (System.Data.DataTable)dtgSP_bg.DataSource;
            if (dt_SP != null && dt_SP.Rows.Count > 0)
            {
                for (int i = 0; i < dt_SP.Rows.Count; i++)
                {
                    string _dss = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt_SP.Rows[i]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                    System.Data.DataTable _dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                    dt_SP.Rows[i]["SOLUONGTON"] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                    dt_SP.Rows[i]["CHON"] = 1;
                }
                dtgSP_bg.DataSource = dt_SP;
                dt_SP.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.DT_SP_ColumnChanged);
            }
        }

        /// <summary>
        /// Starts a blank record: clears the groups, both grids and the plan rows, sets fixed
        /// defaults and asks for a new SODONHANG. The customer key from the last search stays in
        /// iKhachhang and is copied into txtKhachhang_db.
        /// </summary>
        private void btnNewInV_Click(object sender, System.EventArgs e)
        {
            // TIENTODH from HT_HETHONG is the number prefix. Rows[0] is read below, so the table
            // must hold a row.
            string _dss = "SELECT TIENTODH FROM HT_HETHONG";
            DataTable dt = ftn.DT_DataTable(_dss, k.strKetnoi);
            // Enabling save here is what allows another btnSaveInV after the previous save
            // disabled it.
            btnSaveInV.Enabled = true;
            ftn.ClearControl(grpDH, true);
            ftn.ClearControl(pnlKH, true);
            dtgSP_bg.DataSource = null;
            dt_SP = null;
            dtgKhuyenmai.DataSource = null;
            grpKhuyenmai.Visible = false;
            // Sets the currency combo to the row whose value is 6, the performer combo to its
            // first entry and cboHanhVi_db to its second, and ticks chHanhvi_db.
            cboLoaiTien_db.FindValueMember(6);
            cboDTTC.SelectedIndex = 0;
            cboHanhVi_db.SelectedIndex = 1;
            chHanhvi_db.Checked = true;
            txtKhachhang_db.VparText = iKhachhang.ToString();
            // The prefix passed is the account number, a dot and TIENTODH; for example, account 12
            // with prefix X gives 12.X. GetNewIdInTable supplies the rest of the value from
            // TH_DUBAO's SODONHANG column.
            txtSoDH.VparText = ftn.GetNewIdInTable("TH_DUBAO", "A_TH_DUBAO", "SODONHANG", k.intTaikhoan.ToString() + "." + ftn.ObjectToString(dt.Rows[0]["TIENTODH"]), "", k.strKetnoi, 1);
        }

        /// <summary>
        /// Saves the sale in five stages, each committed before the next: header, order lines,
        /// payment row, issue header, then issue lines with stock and reminders. A failure stops
        /// the later stages but leaves earlier commits in place. Success disables btnSaveInV until
        /// a new record is started.
        /// </summary>
        private void btnSaveInV_Click(object sender, System.EventArgs e)
        {
            // Nothing is written unless the user answers Yes.
            if (MessageBox.Show("Bạn có chắc chắn muốn thanh toán không?", "Vpar CRM", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // These defaults are set before the header is built from grpDH, so the saved
                // TH_DUBAO row carries them whatever was shown.
                cboHanhVi_db.SelectedIndex = 1;
                chHanhvi_db.Checked = true;
                chThaido_db.Checked = false;
                cboThaiDo_db.SelectedIndex = 0;
                bool bTemp = false;
                System.Data.DataTable dt = new System.Data.DataTable();
                // Stage one builds the header statement from the grpDH controls for TH_DUBAO,
                // keyed by SODONHANG. GetSQLQueryFromControl also sets bTemp through ref, and the
                // key is looked up again only when bTemp comes back false.
                System.Data.SqlClient.SqlConnection cnn2 = new System.Data.SqlClient.SqlConnection(k.strKetnoi);
                cnn2.Open();
                System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand();
                cmd2.Connection = cnn2;
                System.Data.SqlClient.SqlTransaction transaction2 = cnn2.BeginTransaction();
                cmd2.Transaction = transaction2;
                string _dss1 = ftn.GetSQLQueryFromControl(grpDH, k, "TH_DUBAO", "SODONHANG=N'" + SqlText(txtSoDH.VparText) + "'", ref bTemp, true);
                cmd2 = new System.Data.SqlClient.SqlCommand(_dss1, cnn2, transaction2);
                cmd2.ExecuteNonQuery();
                int _i = 0;

                // Committed and closed here, so the header exists before the line stage starts.
                transaction2.Commit();
                cnn2.Close();
                if (!bTemp)
                {
                    // Reads back A_TH_DUBAO by the quoted SODONHANG; SqlText doubles any quotes so
                    // the literal stays closed.
                    _dss1 = "SELECT     A_TH_DUBAO AS DUBAO FROM         dbo.TH_DUBAO WHERE SODONHANG=N'" + SqlText(txtSoDH.VparText) + "'";
                    dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        iDubao = ftn.ObjectToInt(dt.Rows[0]["DUBAO"]);
                    }
                }
                // Stage two runs in its own transaction on a new connection. The try covers this
                // and every later stage.
                System.Data.SqlClient.SqlConnection cnn = new System.Data.SqlClient.SqlConnection(k.strKetnoi);
                cnn.Open();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.Connection = cnn;
                System.Data.SqlClient.SqlTransaction transaction = cnn.BeginTransaction();
                cmd.Transaction = transaction;
                try
                {
                    // ch_vnddb forces currency 6 onto the header row right after it is written.
                    if (ch_vnddb.Checked)
                    {
                        _dss1 = "UPDATE TH_DUBAO SET ID_LOAITIEN=@ID_LOAITIEN WHERE A_TH_DUBAO=@A_TH_DUBAO";
                        cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                        cmd.Parameters.Add("@ID_LOAITIEN", System.Data.SqlDbType.Int, 4, "ID_LOAITIEN").Value = 6;
                        cmd.Parameters.Add("@A_TH_DUBAO", System.Data.SqlDbType.Int, 4, "A_TH_DUBAO").Value = iDubao;
                        cmd.ExecuteNonQuery();
                    }
                    // Deleting the header's existing lines first means a repeated save replaces
                    // them instead of adding a second copy.
                    _dss1 = "DELETE FROM TH_DUBAO_SANPHAM WHERE J_TH_DUBAO =" + iDubao;
                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                    cmd.ExecuteNonQuery();

                    dt = (System.Data.DataTable)dtgSP_bg.DataSource;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        _dss1 = "INSERT INTO TH_DUBAO_SANPHAM(J_TH_DUBAO,J_SANPHAM,SOLUONG,DONGIA,THUEVAT,CHIETKHAU,THANHTIEN) VALUES(@J_TH_DUBAO,@J_SANPHAM,@SOLUONG,@DONGIA,@THUEVAT,@CHIETKHAU,@THANHTIEN)";
                        for (_i = 0; _i < dt.Rows.Count; _i++)
                        {
                            // Only ticked rows are written, and THANHTIEN is stored as shown in
                            // the grid, not recomputed.
                            if (ftn.ObjectToInt(dt.Rows[_i]["CHON"]) == 1)
                            {
                                cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                                cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                                cmd.Parameters.Add("@SOLUONG", System.Data.SqlDbType.Decimal, 9, "SOLUONG").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 9, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_i]["DONGIA"]);
                                cmd.Parameters.Add("@THUEVAT", System.Data.SqlDbType.Int, 4, "THUEVAT").Value = ftn.ObjectToInt(dt.Rows[_i]["THUEVAT"]);
                                cmd.Parameters.Add("@CHIETKHAU", System.Data.SqlDbType.Decimal, 9, "CHIETKHAU").Value = ftn.ObjectToDecimal(dt.Rows[_i]["CHIETKHAU"]);
                                cmd.Parameters.Add("@THANHTIEN", System.Data.SqlDbType.Decimal, 9, "THANHTIEN").Value = ftn.ObjectToDecimal(dt.Rows[_i]["THANHTIEN"]);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // Rows shown in dtgKhuyenmai go into the same TH_DUBAO_SANPHAM table, with
                    // their tax taken from the VAT column rather than THUEVAT.
                    dt = (System.Data.DataTable)dtgKhuyenmai.DataSource;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        _dss1 = "INSERT INTO TH_DUBAO_SANPHAM(J_TH_DUBAO,J_SANPHAM,SOLUONG,DONGIA,THUEVAT,CHIETKHAU,THANHTIEN) VALUES(@J_TH_DUBAO,@J_SANPHAM,@SOLUONG,@DONGIA,@THUEVAT,@CHIETKHAU,@THANHTIEN)";
                        for (_i = 0; _i < dt.Rows.Count; _i++)
                        {
                            if (ftn.ObjectToInt(dt.Rows[_i]["CHON"]) == 1)
                            {
                                cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                                cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                                cmd.Parameters.Add("@SOLUONG", System.Data.SqlDbType.Decimal, 9, "SOLUONG").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 9, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_i]["DONGIA"]);
                                cmd.Parameters.Add("@THUEVAT", System.Data.SqlDbType.Int, 4, "THUEVAT").Value = ftn.ObjectToInt(dt.Rows[_i]["VAT"]);
                                cmd.Parameters.Add("@CHIETKHAU", System.Data.SqlDbType.Decimal, 9, "CHIETKHAU").Value = ftn.ObjectToDecimal(dt.Rows[_i]["CHIETKHAU"]);
                                cmd.Parameters.Add("@THANHTIEN", System.Data.SqlDbType.Decimal, 9, "THANHTIEN").Value = ftn.ObjectToDecimal(dt.Rows[_i]["THANHTIEN"]);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Lines are committed before the payment stage, which opens a new transaction
                    // on the same connection.
                    transaction.Commit();

                    cmd = new System.Data.SqlClient.SqlCommand();
                    transaction = cnn.BeginTransaction();
                    cmd.Transaction = transaction;
                    // A TH_THUTIEN row is written, and the total stored on the header, only when
                    // cboHanhVi_db has value 1.
                    if (ftn.ObjectToInt(cboHanhVi_db.SelectedValue) == 1)
                    {
                        decimal _iTongtien = 0;
                        decimal Tongtien_kk = 0;
                        // The first cell of the TONGTIENNO query, minus this sale's payable total,
                        // becomes _iTongtien; for example 1000 − 300 = 700.
                        _dss1 = ftn.GetSQLString("TONGTIENNO", k.strKetnoi);
                        _dss1 = _dss1.Replace("@iKhachhang", iKhachhang.ToString());
                        _dss1 = _dss1.Replace("@iXuatnhap", "0");
                        // @date is filled as year-month-day without zero padding.
                        // cboLoaiTien_db.SelectedValue.ToString() needs a selected currency or it
                        // throws.
                        _dss1 = _dss1.Replace("@date", dtNgay.VparValue.Year.ToString() + "-" + dtNgay.VparValue.Month.ToString() + "-" + dtNgay.VparValue.Day.ToString() + "");
                        _dss1 = _dss1.Replace("@dto1", "2000/10/1");
                        _dss1 = _dss1.Replace("@iLoaitien", cboLoaiTien_db.SelectedValue.ToString());
                        dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            _iTongtien = ftn.ObjectToDecimal(dt.Rows[0][0]) - ftn.ObjectToDecimal(txtTongtien_db.VparText);
                        }
                        // The first cell of the TONGTIENDATHU query becomes Tongtien_kk. The
                        // opening balance DUNODAUKY is _iTongtien − Tongtien_kk; for example 700 −
                        // 200 = 500.
                        _dss1 = ftn.GetSQLString("TONGTIENDATHU", k.strKetnoi);
                        _dss1 = _dss1.Replace("@iKhachhang", iKhachhang.ToString());
                        _dss1 = _dss1.Replace("@iLoaitien", cboLoaiTien_db.SelectedValue.ToString());
                        _dss1 = _dss1.Replace("@dto1", "2000/10/1");
                        _dss1 = _dss1.Replace("@date", dtNgay.VparValue.Year.ToString() + "-" + dtNgay.VparValue.Month.ToString() + "-" + dtNgay.VparValue.Day.ToString() + "");
                        dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            Tongtien_kk = ftn.ObjectToDecimal(dt.Rows[0][0]);
                        }
                        _dss1 = "SELECT TIENTOTT FROM HT_HETHONG";
                        dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                        _dss1 = "INSERT INTO TH_THUTIEN(J_HOSOKHACHHANG,J_TH_DUBAO,ID_DTTC,MATHUTIEN,SOPHIEUTHU,TONGTIENKHACHHANGNO,SOTIENTHU,TONGTIENPHAITHU,GHICHUTHUTIEN,NGAYTHUTIEN,ID_LOAITIEN,ID_LOAITIENTHU,DUNODAUKY,DUNOCUOIKY) VALUES(@J_HOSOKHACHHANG,@J_TH_DUBAO,@ID_DTTC,@MATHUTIEN,@SOPHIEUTHU,@TONGTIENKHACHHANGNO,@SOTIENTHU,@TONGTIENPHAITHU,@GHICHUTHUTIEN,@NGAYTHUTIEN,@ID_LOAITIEN,@ID_LOAITIENTHU,@DUNODAUKY,@DUNOCUOIKY)";
                        cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                        cmd.Parameters.Add("@J_HOSOKHACHHANG", System.Data.SqlDbType.Int, 4, "J_HOSOKHACHHANG").Value = iKhachhang;
                        cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                        cmd.Parameters.Add("@ID_DTTC", System.Data.SqlDbType.Int, 4, "ID_DTTC").Value = ftn.ObjectToInt(cboDTTC.SelectedValue);
                        // MATHUTIEN and SOPHIEUTHU each come from their own GetNewIdInTable call.
                        // Both use a prefix of the account number, a dot and TIENTOTT.
                        cmd.Parameters.Add("@MATHUTIEN", System.Data.SqlDbType.NVarChar, 50, "MATHUTIEN").Value = ftn.GetNewIdInTable("TH_THUTIEN", "A_TH_THUTIEN", "MATHUTIEN", k.intTaikhoan.ToString() + "." + ftn.ObjectToString(dt.Rows[0][0]), "", k.strKetnoi, 1);
                        cmd.Parameters.Add("@SOPHIEUTHU", System.Data.SqlDbType.NVarChar, 50, "SOPHIEUTHU").Value = ftn.GetNewIdInTable("TH_THUTIEN", "A_TH_THUTIEN", "MATHUTIEN", k.intTaikhoan.ToString() + "." + ftn.ObjectToString(dt.Rows[0][0]), "", k.strKetnoi, 1);
                        cmd.Parameters.Add("@TONGTIENKHACHHANGNO", System.Data.SqlDbType.Decimal, 9, "TONGTIENKHACHHANGNO").Value = ftn.ObjectToDecimal(txtTongtien_db.VparText);
                        // When the customer handed over less than the payable total, the amount
                        // received is what they gave and the rest is owed. Payable 300 and given
                        // 250 gives SOTIENTHU 250, TONGTIENPHAITHU 50 and a closing DUNOCUOIKY of
                        // 500 + 50 = 550.
                        if (ftn.ObjectToDecimal(txtTongtien_db.VparText) > ftn.ObjectToDecimal(txtTienkhachdua.Text))
                        {
                            cmd.Parameters.Add("@SOTIENTHU", System.Data.SqlDbType.Decimal, 9, "SOTIENTHU").Value = ftn.ObjectToDecimal(txtTienkhachdua.Text);
                            cmd.Parameters.Add("@TONGTIENPHAITHU", System.Data.SqlDbType.Decimal, 9, "TONGTIENPHAITHU").Value = ftn.ObjectToDecimal(txtTongtien_db.VparText) - ftn.ObjectToDecimal(txtTienkhachdua.Text);
                            cmd.Parameters.Add("@DUNOCUOIKY", System.Data.SqlDbType.Decimal, 9, "DUNOCUOIKY").Value = _iTongtien - Tongtien_kk + ftn.ObjectToDecimal(txtTongtien_db.VparText) - ftn.ObjectToDecimal(txtTienkhachdua.Text);
                        }
                        else
                        {
                            // Otherwise the full payable total counts as received, nothing is owed
                            // and the closing balance equals the opening one. Money handed over
                            // beyond the total does not appear in the row.
                            cmd.Parameters.Add("@SOTIENTHU", System.Data.SqlDbType.Decimal, 9, "SOTIENTHU").Value = ftn.ObjectToDecimal(txtTongtien_db.VparText);
                            cmd.Parameters.Add("@TONGTIENPHAITHU", System.Data.SqlDbType.Decimal, 9, "TONGTIENPHAITHU").Value = 0;
                            cmd.Parameters.Add("@DUNOCUOIKY", System.Data.SqlDbType.Decimal, 9, "DUNOCUOIKY").Value = _iTongtien - Tongtien_kk;
                        }
                        cmd.Parameters.Add("@GHICHUTHUTIEN", System.Data.SqlDbType.NVarChar, 2000, "GHICHUTHUTIEN").Value = "Phát sinh nợ từ đơn hàng: " + txtSoDH.VparText;
                        cmd.Parameters.Add("@NGAYTHUTIEN", System.Data.SqlDbType.DateTime, 8, "NGAYTHUTIEN").Value = dtNgay.VparValue;
                        cmd.Parameters.Add("@ID_LOAITIEN", System.Data.SqlDbType.Int, 4, "ID_LOAITIEN").Value = ftn.ObjectToInt(cboLoaiTien_db.SelectedValue);
                        cmd.Parameters.Add("@ID_LOAITIENTHU", System.Data.SqlDbType.Int, 4, "ID_LOAITIENTHU").Value = ftn.ObjectToInt(cboLoaiTien_db.SelectedValue);
                        cmd.Parameters.Add("@DUNODAUKY", System.Data.SqlDbType.Decimal, 9, "DUNODAUKY").Value = _iTongtien - Tongtien_kk;
                        cmd.ExecuteNonQuery();
                        // The payment is committed before the header total below, which runs
                        // through ftn outside these transactions.
                        transaction.Commit();
                        if (!bTemp)
                        {
                            if (ftn.ObjectToInt(cboHanhVi_db.SelectedValue) == 1)
                            {
                                // Sums the customer's other bought orders in this currency (this
                                // order's header is already saved as bought, so it is left out)
                                // and adds this order's total. The result is written onto the
                                // order row as TONGCONGTIEN.
                                _dss1 = "SELECT     SUM(TONGTIEN_DH) AS TONGTIEN  FROM         dbo.TH_DUBAO";
                                _dss1 = _dss1 + " WHERE ID_LOAITIEN=" + ftn.ObjectToInt(cboLoaiTien_db.SelectedValue) + " AND J_HOSOKHACHHANG=" + iKhachhang + " AND ID_HANHVI=1 AND A_TH_DUBAO<>" + iDubao;
                                dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                                decimal TongtienKh = ftn.ObjectToDecimal(dt.Rows[0][0]) + ftn.ObjectToDecimal(txtTongtien_db.VparText);
                                _dss1 = "UPDATE TH_DUBAO SET TONGCONGTIEN=" + TongtienKh + " WHERE A_TH_DUBAO=" + iDubao;
                                // Written by ftn.SQL_ExecuteNonQuery on its own, so a failure in a
                                // later stage does not undo it.
                                ftn.SQL_ExecuteNonQuery(_dss1, k.strKetnoi);
                            }
                        }
                    }
                    // Closing the connection also ends the transaction begun above when the
                    // payment branch was skipped; nothing was written in it.
                    cnn.Close();
                    // Stage four writes the issue header, with TIENTOXH as prefix, on its own
                    // connection and transaction.
                    _dss1 = "SELECT TIENTOXH FROM HT_HETHONG";
                    dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                    _dss1 = "INSERT INTO TH_XUATHANG(J_HOSOKHACHHANG,J_TH_DUBAO,ID_DTTC,ID_KHOHANG,MAXUATHANG,SOPHIEUXUAT,GHICHUXUATHANG,NGAYXUATHANG,TONGTIENCK,TONGTIENXH) VALUES(@J_HOSOKHACHHANG,@J_TH_DUBAO,@ID_DTTC,@ID_KHOHANG,@MAXUATHANG,@SOPHIEUXUAT,@GHICHUXUATHANG,@NGAYXUATHANG,@TONGTIENCK,@TONGTIENXH)";
                    cnn = new System.Data.SqlClient.SqlConnection(k.strKetnoi);
                    cnn.Open();
                    cmd = new System.Data.SqlClient.SqlCommand();
                    cmd.Connection = cnn;
                    transaction = cnn.BeginTransaction();
                    cmd.Transaction = transaction;
                    // The single generated value _so goes into both MAXUATHANG and SOPHIEUXUAT,
                    // and is later used to find the new row's key.
                    string _so = ftn.GetNewIdInTable("TH_XUATHANG", "A_TH_XUATHANG", "MAXUATHANG", k.intTaikhoan.ToString() + "." + ftn.ObjectToString(dt.Rows[0][0]), "", k.strKetnoi, 1);
                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                    cmd.Parameters.Add("@J_HOSOKHACHHANG", System.Data.SqlDbType.Int, 4, "J_HOSOKHACHHANG").Value = iKhachhang;
                    cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                    cmd.Parameters.Add("@ID_DTTC", System.Data.SqlDbType.Int, 4, "ID_DTTC").Value = ftn.ObjectToInt(cboDTTC.SelectedValue);
                    cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                    cmd.Parameters.Add("@MAXUATHANG", System.Data.SqlDbType.NVarChar, 50, "MAXUATHANG").Value = _so;
                    cmd.Parameters.Add("@SOPHIEUXUAT", System.Data.SqlDbType.NVarChar, 50, "SOPHIEUXUAT").Value = _so;
                    cmd.Parameters.Add("@GHICHUXUATHANG", System.Data.SqlDbType.NVarChar, 2000, "GHICHUXUATHANG").Value = "Xuất hàng từ Vpar Chain";
                    cmd.Parameters.Add("@NGAYXUATHANG", System.Data.SqlDbType.DateTime, 8, "NGAYXUATHANG").Value = dtNgay.VparValue;
                    // Totals come from the on-screen boxes, not recomputed from the lines.
                    cmd.Parameters.Add("@TONGTIENCK", System.Data.SqlDbType.Decimal, 9, "TONGTIENCK").Value = ftn.ObjectToDecimal(txtTongtienCK_db.Text);
                    cmd.Parameters.Add("@TONGTIENXH", System.Data.SqlDbType.Decimal, 9, "TONGTIENXH").Value = ftn.ObjectToDecimal(txtTongtien_db.VparText);
                    cmd.ExecuteNonQuery();
                    // Committed so the separate lookup below can find the row.
                    transaction.Commit();
                    cnn.Close();

                    // Stage five: the issue lines, stock ledger, stock and reminders all share
                    // this one transaction.
                    cnn = new System.Data.SqlClient.SqlConnection(k.strKetnoi);
                    cnn.Open();
                    cmd = new System.Data.SqlClient.SqlCommand();
                    cmd.Connection = cnn;
                    transaction = cnn.BeginTransaction();
                    cmd.Transaction = transaction;

                    _dss1 = "SELECT     A_TH_XUATHANG AS XUATHANG FROM         dbo.TH_XUATHANG WHERE MAXUATHANG=N'" + _so + "'";
                    dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        iXuathang = ftn.ObjectToInt(dt.Rows[0]["XUATHANG"]);
                    }
                    // Clears any lines and ledger rows already under this issue key before
                    // inserting. For a fresh issue both deletes find nothing.
                    _dss1 = "DELETE FROM TH_XUATHANG_SP WHERE J_TH_XUATHANG =" + iXuathang;
                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                    cmd.ExecuteNonQuery();
                    _dss1 = "DELETE FROM TH_CANDOIKHO WHERE J_TH_XUATHANG=" + iXuathang;
                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                    cmd.ExecuteNonQuery();

                    // Stock before this sale, one entry per grid row in row order, unticked rows
                    // included, so _iCacSP[_iter] below lines up with dt.Rows[_iter].
                    int[] _iCacSP = { };
                    dt = (System.Data.DataTable)dtgSP_bg.DataSource;
                    string _chuoiSP = "";
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        _iCacSP = new int[dt.Rows.Count];

                        for (int t = 0; t < dt.Rows.Count; t++)
                        {
                            _dss1 = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt.Rows[t]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                            System.Data.DataTable _dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                            _chuoiSP = _chuoiSP + ftn.ObjectToString(dt.Rows[t]["A_SANPHAM"]) + ",";
                            _iCacSP[t] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                        }
                        // Drops the trailing comma, so keys 5 and 7 give "5,7" for the IN list
                        // below.
                        _chuoiSP = _chuoiSP.Substring(0, _chuoiSP.Length - 1);
                    }

                    // The same snapshot for the dtgKhuyenmai rows, kept in _iKMS by row position.
                    int[] _iKMS = { };
                    string _chuoiKSP = "";
                    dt = (System.Data.DataTable)dtgKhuyenmai.DataSource;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        _iKMS = new int[dt.Rows.Count];

                        for (int t = 0; t < dt.Rows.Count; t++)
                        {
                            _dss1 = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt.Rows[t]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                            System.Data.DataTable _dt = ftn.DT_DataTable(_dss1, k.strKetnoi);
                            _chuoiKSP = _chuoiKSP + ftn.ObjectToString(dt.Rows[t]["A_SANPHAM"]) + ",";
                            _iKMS[t] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                        }
                        _chuoiKSP = _chuoiKSP.Substring(0, _chuoiKSP.Length - 1);
                    }
                    // Reads the current TH_KHOTON rows once, before any update in this stage. Each
                    // new stock figure is this snapshot minus the row's quantity.
                    _dss1 = "SELECT * FROM TH_KHOTON WHERE J_SANPHAM IN(" + _chuoiSP + ") AND ID_KHOHANG=" + ftn.ObjectToInt(cboKho.SelectedValue);
                    System.Data.DataTable dtKhoton = ftn.DT_DataTable(_dss1, k.strKetnoi);
                    dt = (System.Data.DataTable)dtgSP_bg.DataSource;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int _iter = 0; _iter < dt.Rows.Count; _iter++)
                        {
                            if (ftn.ObjectToInt(dt.Rows[_iter]["CHON"]) == 1)
                            {
                                _dss1 = "INSERT INTO TH_XUATHANG_SP(J_TH_XUATHANG,J_SANPHAM,SOLUONG,SOLUONGXUAT,SOLUONGCHENH,DONGIA,THUEVAT,CHIETKHAU,THANHTIEN,SOLUONGTON) VALUES(@J_TH_XUATHANG,@J_SANPHAM,@SOLUONG,@SOLUONGXUAT,@SOLUONGCHENH,@DONGIA,@THUEVAT,@CHIETKHAU,@THANHTIEN,@SOLUONGTON)";
                                cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                cmd.Parameters.Add("@J_TH_XUATHANG", System.Data.SqlDbType.Int, 4, "J_TH_XUATHANG").Value = iXuathang;
                                cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_iter]["A_SANPHAM"]);
                                cmd.Parameters.Add("@SOLUONG", System.Data.SqlDbType.Decimal, 8, "SOLUONG").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONG"]);
                                // The full quantity is recorded as issued, with a difference of 0.
                                cmd.Parameters.Add("@SOLUONGXUAT", System.Data.SqlDbType.Decimal, 8, "SOLUONGXUAT").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONG"]);
                                cmd.Parameters.Add("@SOLUONGCHENH", System.Data.SqlDbType.Decimal, 8, "SOLUONGCHENH").Value = 0;
                                cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 8, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["DONGIA"]);
                                cmd.Parameters.Add("@THUEVAT", System.Data.SqlDbType.Int, 4, "THUEVAT").Value = ftn.ObjectToInt(dt.Rows[_iter]["THUEVAT"]);
                                cmd.Parameters.Add("@CHIETKHAU", System.Data.SqlDbType.Int, 4, "CHIETKHAU").Value = ftn.ObjectToInt(dt.Rows[_iter]["CHIETKHAU"]);
                                cmd.Parameters.Add("@THANHTIEN", System.Data.SqlDbType.Decimal, 8, "THANHTIEN").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["THANHTIEN"]);
                                cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONGTON"]);
                                cmd.ExecuteNonQuery();

                                _dss1 = "INSERT INTO TH_CANDOIKHO(J_TH_XUATHANG,ID_KHOHANG,SOLUONGXUAT,SOLUONGTON,J_SANPHAM,NGAYTHUCHIEN,ID_DTTC,J_TH_DUBAO,DONGIA) VALUES(@J_TH_XUATHANG,@ID_KHOHANG,@SOLUONGXUAT,@SOLUONGTON,@J_SANPHAM,@NGAYTHUCHIEN,@ID_DTTC,@J_TH_DUBAO,@DONGIA)";
                                cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                cmd.Parameters.Add("@J_TH_XUATHANG", System.Data.SqlDbType.Int, 4, "J_TH_XUATHANG").Value = iXuathang;
                                cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                                cmd.Parameters.Add("@SOLUONGXUAT", System.Data.SqlDbType.Decimal, 8, "SOLUONGXUAT").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONG"]);
                                // Ledger SOLUONGTON is stock before minus quantity issued: 38 on
                                // hand and 3 sold gives 35.
                                cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = _iCacSP[_iter] - ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONG"]);
                                cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_iter]["A_SANPHAM"]);
                                cmd.Parameters.Add("@NGAYTHUCHIEN", System.Data.SqlDbType.DateTime, 8, "NGAYTHUCHIEN").Value = ftn.ObjectToDateTime(dtNgay.VparValue);
                                cmd.Parameters.Add("@ID_DTTC", System.Data.SqlDbType.Int, 4, "ID_DTTC").Value = ftn.ObjectToInt(cboDTTC.SelectedValue);
                                cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                                cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 8, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_iter]["DONGIA"]);
                                cmd.ExecuteNonQuery();

                                // Finds the newest TH_NHAPHANG_SP line for the product by
                                // J_TH_NHAPHANG descending. SQL Server rounds TOP (1) PERCENT up,
                                // so any product with import lines returns at least one row, and
                                // Rows[0] is the newest.
                                _dss1 = "SELECT     TOP (1) PERCENT THANGBAOHANH, J_SANPHAM FROM         dbo.TH_NHAPHANG_SP WHERE     (J_SANPHAM = " + ftn.ObjectToInt(dt.Rows[_iter]["A_SANPHAM"]) + ")"
                                    + "  ORDER BY J_TH_NHAPHANG DESC";
                                System.Data.DataTable dtThanggbh = ftn.DT_DataTable(_dss1, k.strKetnoi);
                                if (dtThanggbh != null && dtThanggbh.Rows.Count > 0)
                                {
                                    // A reminder is written only when THANGBAOHANH is above 0.
                                    if (ftn.ObjectToInt(dtThanggbh.Rows[0]["THANGBAOHANH"]) > 0)
                                    {
                                        if (dtThanggbh != null && dtThanggbh.Rows.Count > 0)
                                        {
                                            _dss1 = "INSERT INTO TH_HENLICH(ID_DTTC,J_KHACHHANG,J_TH_XUATHANG,NGAYHEN,NOIDUNG,ID_LOAIHEN,NGUOIDUNG1) VALUES(@ID_DTTC,@J_KHACHHANG,@J_TH_XUATHANG,@NGAYHEN,@NOIDUNG,@ID_LOAIHEN,@NGUOIDUNG1)";
                                            cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                            cmd.Parameters.Add("@ID_DTTC", System.Data.SqlDbType.Int, 4, "ID_DTTC").Value = ftn.ObjectToInt(cboDTTC.SelectedValue);
                                            cmd.Parameters.Add("@J_KHACHHANG", System.Data.SqlDbType.Int, 4, "J_KHACHHANG").Value = iKhachhang;
                                            cmd.Parameters.Add("@J_TH_XUATHANG", System.Data.SqlDbType.Int, 4, "J_TH_XUATHANG").Value = iXuathang;
                                            // The reminder date is the record date plus
                                            // THANGBAOHANH months, sent as short-date text.
                                            // AddMonths keeps the day unless the target month is
                                            // shorter; day 31 plus one month into a 30-day month
                                            // gives day 30.
                                            cmd.Parameters.Add("@NGAYHEN", System.Data.SqlDbType.DateTime, 8, "NGAYHEN").Value = ftn.ObjectToDateTime(dtNgay.VparValue.AddMonths(ftn.ObjectToInt(dtThanggbh.Rows[0]["THANGBAOHANH"]))).ToShortDateString();
                                            cmd.Parameters.Add("@NOIDUNG", System.Data.SqlDbType.NVarChar, 4000, "NOIDUNG").Value = "Hết bảo hành của sản phẩm: " + ftn.ObjectToString(dt.Rows[_iter]["MASANPHAM"]);
                                            cmd.Parameters.Add("@ID_LOAIHEN", System.Data.SqlDbType.Int, 4, "ID_LOAIHEN").Value = 3;
                                            cmd.Parameters.Add("@NGUOIDUNG1", System.Data.SqlDbType.Int, 4, "NGUOIDUNG1").Value = k.intTaikhoan;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                // If several snapshot rows match the product, the last one found
                                // sets the base quantity.
                                decimal _ChenhSoluong = 0;
                                bool _isTem = false;
                                if (dtKhoton != null && dtKhoton.Rows.Count > 0)
                                {
                                    for (int t = 0; t < dtKhoton.Rows.Count; t++)
                                    {
                                        if (ftn.ObjectToInt(dt.Rows[_iter]["A_SANPHAM"]) == ftn.ObjectToInt(dtKhoton.Rows[t]["J_SANPHAM"]))
                                        {
                                            _isTem = true;
                                            _ChenhSoluong = ftn.ObjectToDecimal(dtKhoton.Rows[t]["SOLUONGTON"]);
                                        }
                                    }
                                }
                                // An existing stock row is overwritten with snapshot minus
                                // quantity, e.g. 20 − 3 = 17. A product with no stock row gets one
                                // starting from 0, so selling 3 stores −3.
                                if (_isTem)
                                {
                                    _dss1 = "UPDATE TH_KHOTON SET SOLUONGTON=@SOLUONGTON WHERE J_SANPHAM=@J_SANPHAM AND ID_KHOHANG=@ID_KHOHANG";
                                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                    cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                                    cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = _ChenhSoluong - ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONG"]);
                                    cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_iter]["A_SANPHAM"]);
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    _dss1 = "INSERT INTO TH_KHOTON(J_SANPHAM,SOLUONGTON,ID_KHOHANG) VALUES(@J_SANPHAM,@SOLUONGTON,@ID_KHOHANG)";
                                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                    cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                                    cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = 0 - ftn.ObjectToDecimal(dt.Rows[_iter]["SOLUONG"]);
                                    cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_iter]["A_SANPHAM"]);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // A separate snapshot for the promotion keys, read through ftn before the
                    // promotion updates below.
                    _dss1 = "SELECT * FROM TH_KHOTON WHERE J_SANPHAM IN(" + _chuoiKSP + ") AND ID_KHOHANG=" + ftn.ObjectToInt(cboKho.SelectedValue);
                    dtKhoton = ftn.DT_DataTable(_dss1, k.strKetnoi);

                    dt = (System.Data.DataTable)dtgKhuyenmai.DataSource;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (_i = 0; _i < dt.Rows.Count; _i++)
                        {
                            if (ftn.ObjectToInt(dt.Rows[_i]["CHON"]) == 1)
                            {
                                _dss1 = "INSERT INTO TH_XUATHANG_SP(J_TH_XUATHANG,J_SANPHAM,SOLUONG,SOLUONGXUAT,SOLUONGCHENH,DONGIA,THUEVAT,CHIETKHAU,THANHTIEN,SOLUONGTON) VALUES(@J_TH_XUATHANG,@J_SANPHAM,@SOLUONG,@SOLUONGXUAT,@SOLUONGCHENH,@DONGIA,@THUEVAT,@CHIETKHAU,@THANHTIEN,@SOLUONGTON)";
                                cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                cmd.Parameters.Add("@J_TH_XUATHANG", System.Data.SqlDbType.Int, 4, "J_TH_XUATHANG").Value = iXuathang;
                                cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                                cmd.Parameters.Add("@SOLUONG", System.Data.SqlDbType.Decimal, 8, "SOLUONG").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                cmd.Parameters.Add("@SOLUONGXUAT", System.Data.SqlDbType.Decimal, 8, "SOLUONGXUAT").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                cmd.Parameters.Add("@SOLUONGCHENH", System.Data.SqlDbType.Decimal, 8, "SOLUONGCHENH").Value = 0;
                                cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 8, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_i]["DONGIA"]);
                                // Tax for these rows comes from the VAT column, as in the line
                                // stage.
                                cmd.Parameters.Add("@THUEVAT", System.Data.SqlDbType.Int, 4, "THUEVAT").Value = ftn.ObjectToInt(dt.Rows[_i]["VAT"]);
                                cmd.Parameters.Add("@CHIETKHAU", System.Data.SqlDbType.Int, 4, "CHIETKHAU").Value = ftn.ObjectToInt(dt.Rows[_i]["CHIETKHAU"]);
                                cmd.Parameters.Add("@THANHTIEN", System.Data.SqlDbType.Decimal, 8, "THANHTIEN").Value = ftn.ObjectToDecimal(dt.Rows[_i]["THANHTIEN"]);
                                cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONGTON"]);
                                cmd.ExecuteNonQuery();

                                _dss1 = "INSERT INTO TH_CANDOIKHO(J_TH_XUATHANG,ID_KHOHANG,SOLUONGXUAT,SOLUONGTON,J_SANPHAM,NGAYTHUCHIEN,ID_DTTC,J_TH_DUBAO,DONGIA) VALUES(@J_TH_XUATHANG,@ID_KHOHANG,@SOLUONGXUAT,@SOLUONGTON,@J_SANPHAM,@NGAYTHUCHIEN,@ID_DTTC,@J_TH_DUBAO,@DONGIA)";
                                cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                cmd.Parameters.Add("@J_TH_XUATHANG", System.Data.SqlDbType.Int, 4, "J_TH_XUATHANG").Value = iXuathang;
                                cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                                cmd.Parameters.Add("@SOLUONGXUAT", System.Data.SqlDbType.Decimal, 8, "SOLUONGXUAT").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                // _iKMS[_i] is indexed by row position, like _iCacSP.
                                cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = _iKMS[_i] - ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                                cmd.Parameters.Add("@NGAYTHUCHIEN", System.Data.SqlDbType.DateTime, 8, "NGAYTHUCHIEN").Value = ftn.ObjectToDateTime(dtNgay.VparValue);
                                cmd.Parameters.Add("@ID_DTTC", System.Data.SqlDbType.Int, 4, "ID_DTTC").Value = ftn.ObjectToInt(cboDTTC.SelectedValue);
                                cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                                cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 8, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_i]["DONGIA"]);
                                cmd.ExecuteNonQuery();

                                _dss1 = "SELECT     TOP (1) PERCENT THANGBAOHANH, J_SANPHAM FROM         dbo.TH_NHAPHANG_SP WHERE     (J_SANPHAM = " + ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]) + ")"
                                    + "  ORDER BY J_TH_NHAPHANG DESC";
                                System.Data.DataTable dtThanggbh = ftn.DT_DataTable(_dss1, k.strKetnoi);
                                if (dtThanggbh != null && dtThanggbh.Rows.Count > 0)
                                {
                                    if (ftn.ObjectToInt(dtThanggbh.Rows[0]["THANGBAOHANH"]) > 0)
                                    {
                                        if (dtThanggbh != null && dtThanggbh.Rows.Count > 0)
                                        {
                                            _dss1 = "INSERT INTO TH_HENLICH(ID_DTTC,J_KHACHHANG,J_TH_XUATHANG,NGAYHEN,NOIDUNG,ID_LOAIHEN,NGUOIDUNG1) VALUES(@ID_DTTC,@J_KHACHHANG,@J_TH_XUATHANG,@NGAYHEN,@NOIDUNG,@ID_LOAIHEN,@NGUOIDUNG1)";
                                            cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                            cmd.Parameters.Add("@ID_DTTC", System.Data.SqlDbType.Int, 4, "ID_DTTC").Value = ftn.ObjectToInt(cboDTTC.SelectedValue);
                                            cmd.Parameters.Add("@J_KHACHHANG", System.Data.SqlDbType.Int, 4, "J_KHACHHANG").Value = iKhachhang;
                                            cmd.Parameters.Add("@J_TH_XUATHANG", System.Data.SqlDbType.Int, 4, "J_TH_XUATHANG").Value = iXuathang;
                                            cmd.Parameters.Add("@NGAYHEN", System.Data.SqlDbType.DateTime, 8, "NGAYHEN").Value = ftn.ObjectToDateTime(dtNgay.VparValue.AddMonths(ftn.ObjectToInt(dtThanggbh.Rows[0]["THANGBAOHANH"]))).ToShortDateString();
                                            cmd.Parameters.Add("@NOIDUNG", System.Data.SqlDbType.NVarChar, 4000, "NOIDUNG").Value = "Hết bảo hành của sản phẩm: " + ftn.ObjectToString(dt.Rows[_i]["MASANPHAM"]);
                                            cmd.Parameters.Add("@ID_LOAIHEN", System.Data.SqlDbType.Int, 4, "ID_LOAIHEN").Value = 3;
                                            cmd.Parameters.Add("@NGUOIDUNG1", System.Data.SqlDbType.Int, 4, "NGUOIDUNG1").Value = k.intTaikhoan;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                decimal _ChenhSoluong = 0;
                                bool _isTem = false;
                                if (dtKhoton != null && dtKhoton.Rows.Count > 0)
                                {
                                    for (int t = 0; t < dtKhoton.Rows.Count; t++)
                                    {
                                        if (ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]) == ftn.ObjectToInt(dtKhoton.Rows[t]["J_SANPHAM"]))
                                        {
                                            _isTem = true;
                                            _ChenhSoluong = ftn.ObjectToDecimal(dtKhoton.Rows[t]["SOLUONGTON"]);
                                        }
                                    }
                                }
                                if (_isTem)
                                {
                                    _dss1 = "UPDATE TH_KHOTON SET SOLUONGTON=@SOLUONGTON WHERE J_SANPHAM=@J_SANPHAM AND ID_KHOHANG=@ID_KHOHANG";
                                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                    cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                                    cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = _ChenhSoluong - ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                    cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    _dss1 = "INSERT INTO TH_KHOTON(J_SANPHAM,SOLUONGTON,ID_KHOHANG) VALUES(@J_SANPHAM,@SOLUONGTON,@ID_KHOHANG)";
                                    cmd = new System.Data.SqlClient.SqlCommand(_dss1, cnn, transaction);
                                    cmd.Parameters.Add("@ID_KHOHANG", System.Data.SqlDbType.Int, 4, "ID_KHOHANG").Value = ftn.ObjectToInt(cboKho.SelectedValue);
                                    cmd.Parameters.Add("@SOLUONGTON", System.Data.SqlDbType.Decimal, 8, "SOLUONGTON").Value = 0 - ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                                    cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // Commits the whole last stage at once. Save then stays disabled until
                    // btnNewInV or a tree node starts a new record.
                    transaction.Commit();
                    cnn.Close();
                    btnSaveInV.Enabled = false;
                    // The tree node for the current cboTiemnang_db value is set back to image 1.
                    for (_i = 0; _i < trTable.Nodes.Count; _i++)
                    {
                        if (ftn.ObjectToInt(trTable.Nodes[_i].Name) == ftn.ObjectToInt(cboTiemnang_db.SelectedValue))
                        {
                            trTable.Nodes[_i].ImageIndex = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the goods-issue transaction, or the payment one if it is still open, is
                    // rolled back. The stages already committed stay. The error is shown to the
                    // user.
                    if (transaction.Connection != null) transaction.Rollback();
                    // cnn here is the connection of whichever stage failed.
                    cnn.Close();
                    MessageBox.Show(ex.Message, "Vpar CRM", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Works in two parts. With product rows and plans loaded, it walks dt_KHTTMT and applies
        /// each plan's rule to the totals or to dtgKhuyenmai. Then, if a customer name is shown, it
        /// writes the TH_DUBAO header and its ticked lines the way btnSaveInV's first two stages
        /// do, without the payment or stock stages.
        /// </summary>
        private void btnCheck_Click(object sender, EventArgs e)
        {
            string _dss = "";
            DataTable dt = new DataTable();
            // Plan rules need both products and plans; without them control goes straight to the
            // save part.
            if (dt_SP != null && dt_SP.Rows.Count > 0)
            {
                if (dt_KHTTMT != null && dt_KHTTMT.Rows.Count > 0)
                {
                    // Rebinds the combo to the full plan list so FindValueMember can select
                    // whichever plan applies.
                    cboKehoach_db.ValueMember = "A_KEHOACH";
                    cboKehoach_db.DisplayMember = "TENKEHOACH";
                    cboKehoach_db.DataSource = dt_KHTTMT;
                    // Each plan is tested in turn, and a later plan that applies overwrites the
                    // text, combo and totals an earlier one set.
                    for (int i = 0; i < dt_KHTTMT.Rows.Count; i++)
                    {
                        // A positive TONGKHACHHANGMUCTIEU is used as a percentage off the pre-VAT
                        // amount. It applies only when the payable total reaches
                        // TONGDOANHSOMUCTIEU.
                        if (ftn.ObjectToDecimal(dt_KHTTMT.Rows[i]["TONGKHACHHANGMUCTIEU"]) > 0)
                        {
                            if (ftn.ObjectToDecimal(txtTongtien_db.VparText) >= ftn.ObjectToDecimal(dt_KHTTMT.Rows[i]["TONGDOANHSOMUCTIEU"]))
                            {
                                // Example: pre-VAT 1000 at 5 gives a new payable total of 950 and
                                // a discount of 50. VAT is not added back into this total.
                                decimal _Tongtien = ftn.ObjectToDecimal(txtThanhtienCVAT.Text) - (ftn.ObjectToDecimal(txtThanhtienCVAT.Text) * ftn.ObjectToDecimal(dt_KHTTMT.Rows[i]["TONGKHACHHANGMUCTIEU"]) / 100);
                                txtTongtien_db.VparText = _Tongtien.ToString();
                                decimal chietkhau = ftn.ObjectToDecimal(txtThanhtienCVAT.Text) * ftn.ObjectToDecimal(dt_KHTTMT.Rows[i]["TONGKHACHHANGMUCTIEU"]) / 100;
                                txtTongtienCK_db.Text = chietkhau.ToString();
                                txtChinhsach.VparText = ftn.ObjectToString(dt_KHTTMT.Rows[i]["GHICHUKEHOACH"]);
                                cboKehoach_db.FindValueMember(ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]));
                            }
                        }
                        else if (ftn.ObjectToDecimal(dt_KHTTMT.Rows[i]["TONGDOANHSOMUCTIEU"]) > 0)
                        {
                            _dss = ftn.GetSQLString("SANPHAMKEHOACH", k.strKetnoi);
                            _dss = _dss + " WHERE dbo.TH_KEHOACH_SANPHAM.THANHTIEN=0 AND dbo.TH_KEHOACH_SANPHAM.J_KEHOACH=" + ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]);
                            // Adds a SOLUONGTON column so stock can be written into each row.
                            _dss = _dss.Replace("SELECT", "SELECT CONVERT(INT,0) AS SOLUONGTON,");
                            dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                for (int t = 0; t < dt.Rows.Count; t++)
                                {
                                    string _dss1 = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt.Rows[t]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                                    System.Data.DataTable _dt = ftn.DT_DataTable(_dss1, k.strKetnoi);

                                    // Rows[0] of the stock query is read for each product, as in
                                    // the product search.
                                    dt.Rows[t]["SOLUONGTON"] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                                    dt.Rows[t]["CHON"] = 1;
                                }
                                dtgKhuyenmai.DataSource = dt;
                                grpKhuyenmai.Visible = true;
                                txtChinhsach.VparText = ftn.ObjectToString(dt_KHTTMT.Rows[i]["GHICHUKEHOACH"]);
                                cboKehoach_db.FindValueMember(ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]));
                            }
                        }
                        else
                        {
                            _dss = ftn.GetSQLString("SANPHAMKEHOACH", k.strKetnoi);
                            _dss = _dss + " WHERE  dbo.TH_KEHOACH_SANPHAM.J_KEHOACH=" + ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]);
                            System.Data.DataTable dtSP_KEHOACH = ftn.DT_DataTable(_dss, k.strKetnoi);
                            System.Data.DataTable dt_P = new System.Data.DataTable();
                            System.Data.DataTable dt_PK = new System.Data.DataTable();
                            int _iCheck = 0;
                            _dss = ftn.GetSQLString("SANPHAMKEHOACH", k.strKetnoi);
                            _dss = _dss + " WHERE dbo.TH_KEHOACH_SANPHAM.THANHTIEN=0 AND dbo.TH_KEHOACH_SANPHAM.J_KEHOACH=" + ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]);
                            _dss = _dss.Replace("SELECT", "SELECT CONVERT(INT,0) AS SOLUONGTON,");
                            dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // dt_P refers to the same table as dt_SP, so GetValuePlan rewrites
                                // prices in the grid's rows even when the check fails.
                                dt_P = dt_SP;
                                _iCheck = GetValuePlan(dtSP_KEHOACH, ref dt_P, ref dt_PK);
                                // The zero-THANHTIEN rows are shown in dtgKhuyenmai only when
                                // every priced plan row was met.
                                if (_iCheck == 1)
                                {
                                    for (int t = 0; t < dt.Rows.Count; t++)
                                    {
                                        string _dss1 = "SELECT     SUM(SOLUONGNHAP) - SUM(SOLUONGXUAT) AS SOLUONGTON FROM         dbo.TH_CANDOIKHO  WHERE  (J_SANPHAM =" + ftn.ObjectToInt(dt.Rows[t]["A_SANPHAM"]) + ") AND (ID_KHOHANG =" + ftn.ObjectToInt(cboKho.SelectedValue) + ")";
                                        System.Data.DataTable _dt = ftn.DT_DataTable(_dss1, k.strKetnoi);

                                        dt.Rows[t]["SOLUONGTON"] = ftn.ObjectToInt(_dt.Rows[0]["SOLUONGTON"]);
                                        dt.Rows[t]["CHON"] = 1;
                                    }
                                    dtgKhuyenmai.DataSource = dt;
                                    grpKhuyenmai.Visible = true;
                                    txtChinhsach.VparText = ftn.ObjectToString(dt_KHTTMT.Rows[i]["GHICHUKEHOACH"]);
                                    cboKehoach_db.FindValueMember(ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]));
                                }
                            }
                            else
                            {
                                // With no zero-THANHTIEN rows, the plan's prices are still applied
                                // to dt_SP and the grid is rebound. The plan is marked in the text
                                // and combo only when GetValuePlan returns 1.
                                dt_P = dt_SP;
                                _iCheck = GetValuePlan(dtSP_KEHOACH, ref dt_P, ref dt_PK);
                                dt_SP = dt_P;
                                dtgSP_bg.DataSource = dt_SP;
                                dt_SP.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.DT_SP_ColumnChanged);

                                if (_iCheck == 1)
                                {
                                    txtChinhsach.VparText = ftn.ObjectToString(dt_KHTTMT.Rows[i]["GHICHUKEHOACH"]);
                                    cboKehoach_db.FindValueMember(ftn.ObjectToInt(dt_KHTTMT.Rows[i]["A_KEHOACH"]));
                                }
                            }
                        }
                    }
                }
            }
            // The save part runs only when a customer name is shown.
            if (txtTenKH_hskh.VparText == "")
            {
                return;
            }
            // From here the header and lines are written as in btnSaveInV's first two stages,
            // without its confirmation or its forced defaults.
            bool bTemp = false;
            System.Data.SqlClient.SqlConnection cnn2 = new System.Data.SqlClient.SqlConnection(k.strKetnoi);
            cnn2.Open();
            System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand();
            cmd2.Connection = cnn2;
            System.Data.SqlClient.SqlTransaction transaction2 = cnn2.BeginTransaction();
            cmd2.Transaction = transaction2;
            _dss = ftn.GetSQLQueryFromControl(grpDH, k, "TH_DUBAO", "SODONHANG=N'" + SqlText(txtSoDH.VparText) + "'", ref bTemp, true);
            cmd2 = new System.Data.SqlClient.SqlCommand(_dss, cnn2, transaction2);
            cmd2.ExecuteNonQuery();
            int _i = 0;
            // The header commit sits outside the try below, so it stays even if the line stage
            // fails.
            transaction2.Commit();

            cnn2.Close();
            if (!bTemp)
            {
                _dss = "SELECT     A_TH_DUBAO AS DUBAO FROM         dbo.TH_DUBAO WHERE SODONHANG=N'" + SqlText(txtSoDH.VparText) + "'";
                dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                if (dt != null && dt.Rows.Count > 0)
                {
                    iDubao = ftn.ObjectToInt(dt.Rows[0]["DUBAO"]);
                }
            }
            System.Data.SqlClient.SqlConnection cnn = new System.Data.SqlClient.SqlConnection(k.strKetnoi);
            cnn.Open();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.Connection = cnn;
            System.Data.SqlClient.SqlTransaction transaction = cnn.BeginTransaction();
            cmd.Transaction = transaction;
            try
            {
                if (ch_vnddb.Checked)
                {
                    _dss = "UPDATE TH_DUBAO SET ID_LOAITIEN=@ID_LOAITIEN WHERE A_TH_DUBAO=@A_TH_DUBAO";
                    cmd = new System.Data.SqlClient.SqlCommand(_dss, cnn, transaction);
                    cmd.Parameters.Add("@ID_LOAITIEN", System.Data.SqlDbType.Int, 4, "ID_LOAITIEN").Value = 6;
                    cmd.Parameters.Add("@A_TH_DUBAO", System.Data.SqlDbType.Int, 4, "A_TH_DUBAO").Value = iDubao;
                    cmd.ExecuteNonQuery();
                }
                // Deleting first lets a repeated check replace this header's lines rather than
                // duplicate them.
                _dss = "DELETE FROM TH_DUBAO_SANPHAM WHERE J_TH_DUBAO =" + iDubao;
                cmd = new System.Data.SqlClient.SqlCommand(_dss, cnn, transaction);
                cmd.ExecuteNonQuery();

                dt = (System.Data.DataTable)dtgSP_bg.DataSource;
                if (dt != null && dt.Rows.Count > 0)
                {
                    _dss = "INSERT INTO TH_DUBAO_SANPHAM(J_TH_DUBAO,J_SANPHAM,SOLUONG,DONGIA,THUEVAT,CHIETKHAU,THANHTIEN) VALUES(@J_TH_DUBAO,@J_SANPHAM,@SOLUONG,@DONGIA,@THUEVAT,@CHIETKHAU,@THANHTIEN)";
                    for (_i = 0; _i < dt.Rows.Count; _i++)
                    {
                        if (ftn.ObjectToInt(dt.Rows[_i]["CHON"]) == 1)
                        {
                            cmd = new System.Data.SqlClient.SqlCommand(_dss, cnn, transaction);
                            cmd.Parameters.Add("@J_TH_DUBAO", System.Data.SqlDbType.Int, 4, "J_TH_DUBAO").Value = iDubao;
                            cmd.Parameters.Add("@J_SANPHAM", System.Data.SqlDbType.Int, 4, "J_SANPHAM").Value = ftn.ObjectToInt(dt.Rows[_i]["A_SANPHAM"]);
                            cmd.Parameters.Add("@SOLUONG", System.Data.SqlDbType.Decimal, 9, "SOLUONG").Value = ftn.ObjectToDecimal(dt.Rows[_i]["SOLUONG"]);
                            cmd.Parameters.Add("@DONGIA", System.Data.SqlDbType.Decimal, 9, "DONGIA").Value = ftn.ObjectToDecimal(dt.Rows[_i]["DONGIA"]);
                            cmd.Parameters.Add("@THUEVAT", System.Data.SqlDbType.Int, 4, "THUEVAT").Value = ftn.ObjectToInt(dt.Rows[_i]["THUEVAT"]);
                            cmd.Parameters.Add("@CHIETKHAU", System.Data.SqlDbType.Decimal, 9, "CHIETKHAU").Value = ftn.ObjectToDecimal(dt.Rows[_i]["CHIETKHAU"]);
                            cmd.Parameters.Add("@THANHTIEN", System.Data.SqlDbType.Decimal, 9, "THANHTIEN").Value = ftn.ObjectToDecimal(dt.Rows[_i]["THANHTIEN"]);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                transaction.Commit();
                cnn.Close();
            }
            catch (Exception ex)
            {
                // The error is shown to the user. The header committed above stays in place.
                transaction.Rollback();
                cnn.Close();
                MessageBox.Show(ex.Message, "Vpar CRM", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies the note from the bottom strip into txtGhichu in grpDH, the group the header
        /// statement is built from. Validated fires only after focus leaves the box and validation
        /// passes.
        /// </summary>
        private void vparlblEditBox1_Validated(object sender, EventArgs e)
        {
            txtGhichu.VparText = vparlblEditBox1.VparText;
        }

        /// <summary>
        /// Copies the date the same way; dtNgay is the value the save stages read.
        /// </summary>
        private void vparlblCalendarCombo1_Validated(object sender, EventArgs e)
        {
            dtNgay.VparValue = vparlblCalendarCombo1.VparValue;
        }

        /// <summary>
        /// Change owed is the amount given minus the payable total: 500 on 420 shows 80, and 400
        /// shows −20. It is recomputed only when this box's value changes.
        /// </summary>
        private void txtTienkhachdua_ValueChanged(object sender, EventArgs e)
        {
            decimal _dd = ftn.ObjectToDecimal(txtTienkhachdua.Text) - ftn.ObjectToDecimal(txtTongtien_db.VparText);
            txtTientralai.Text = _dd.ToString();
        }

        /// <summary>
        /// Selecting a node first resets to image 1 every node named on a sold TH_DUBAO row
        /// (ID_HANHVI=1) of this account. It then loads the unsold THAIDO=1, ID_THAIDO=1 record
        /// tied to the chosen node. If there is none, it starts a blank record preset for that
        /// node.
        /// </summary>
        private void trTable_AfterSelect(object sender, TreeViewEventArgs e)
        {
            string _dss = "SELECT * FROM TH_DUBAO WHERE ID_DTTC=" + k.intTaikhoan + " AND ID_TIEMNANG!=0 AND ID_HANHVI=1";
            DataTable dt = ftn.DT_DataTable(_dss, k.strKetnoi);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < trTable.Nodes.Count; j++)
                    {
                        if (ftn.ObjectToInt(dt.Rows[i]["ID_TIEMNANG"]) == ftn.ObjectToInt(trTable.Nodes[j].Name))
                        {
                            trTable.Nodes[j].ImageIndex = 1;
                        }
                    }
                }
            }
            // Only unsold records with THAIDO=1 and ID_THAIDO=1 can be reopened from the tree.
            _dss = "SELECT * FROM TH_DUBAO WHERE ID_DTTC=" + k.intTaikhoan + " AND ID_TIEMNANG!=0 AND THAIDO=1 AND ID_THAIDO=1 AND ID_HANHVI!=1";
            dt = ftn.DT_DataTable(_dss, k.strKetnoi);
            bool _isTem = false;
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // If several such records share the selected node, each is loaded in turn and
                    // the last one stays on screen.
                    if (ftn.ObjectToInt(e.Node.Name) == ftn.ObjectToInt(dt.Rows[i]["ID_TIEMNANG"]))
                    {
                        _isTem = true;
                        // The header fields and iDubao come from the record, but iKhachhang is not
                        // changed, and only the customer name is loaded into the customer group.
                        ftn.DR_DataReader(grpDH, dt.Rows[i], true);
                        iDubao = ftn.ObjectToInt(dt.Rows[i]["A_TH_DUBAO"]);
                        _dss = "SELECT * FROM TH_HOSOKHACHHANG WHERE A_HOSOKHACHHANG=" + ftn.ObjectToInt(dt.Rows[i]["J_HOSOKHACHHANG"]);
                        System.Data.DataTable dtKH = ftn.DT_DataTable(_dss, k.strKetnoi);
                        if (dtKH != null && dtKH.Rows.Count > 0)
                        {
                            txtTenKH_hskh.VparText = ftn.ObjectToString(dtKH.Rows[0]["TENKHACHHANG"]);
                        }
                        // When the record's plan exists, the combo is rebound to just that plan;
                        // otherwise it keeps its earlier list.
                        _dss = "SELECT * FROM TH_KEHOACH WHERE A_KEHOACH=" + ftn.ObjectToInt(dt.Rows[i]["J_KEHOACH"]);
                        System.Data.DataTable dtKEHOACH = ftn.DT_DataTable(_dss, k.strKetnoi);
                        if (dtKEHOACH != null && dtKEHOACH.Rows.Count > 0)
                        {
                            cboKehoach_db.DisplayMember = "TENKEHOACH";
                            cboKehoach_db.ValueMember = "A_KEHOACH";
                            cboKehoach_db.DataSource = dtKEHOACH;
                            txtChinhsach.VparText = ftn.ObjectToString(dtKEHOACH.Rows[0]["GHICHUKEHOACH"]);
                        }
                        _dss = ftn.GetSQLString("SANPHAMBANAN", k.strKetnoi);
                        _dss = _dss + " WHERE dbo.TH_DUBAO_SANPHAM.J_TH_DUBAO=" + iDubao;
                        // The SANPHAMBANAN lines for this record replace dt_SP and the grid. The
                        // totals below follow the same rules as DT_SP_ColumnChanged.
                        dt_SP = ftn.DT_DataTable(_dss, k.strKetnoi);
                        dtgSP_bg.DataSource = dt_SP;
                        decimal _iTongtien = 0;
                        decimal Tongtien_ck = 0;
                        decimal Tongtien_Vat = 0;
                        decimal _Tongtien = 0;

                        System.Data.DataTable dtSanPham = (System.Data.DataTable)dtgSP_bg.DataSource;
                        for (int b = 0; b < dtSanPham.Rows.Count; b++)
                        {
                            if (ftn.ObjectToInt(dtSanPham.Rows[b]["CHON"]) == 1)
                            {
                                _Tongtien = _Tongtien + ftn.ObjectToDecimal(dtSanPham.Rows[b]["THANHTIEN"]);
                                if (chChietKhau_db.Checked)
                                {
                                    Tongtien_ck = Tongtien_ck + ftn.ObjectToDecimal(dtSanPham.Rows[b]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[b]["DONGIA"]) * ftn.ObjectToDecimal(dtSanPham.Rows[b]["CHIETKHAU"]) / 100;
                                }
                                else
                                {
                                    Tongtien_ck = Tongtien_ck + ftn.ObjectToDecimal(dtSanPham.Rows[b]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[b]["CHIETKHAU"]);
                                }
                                _iTongtien = _iTongtien + ftn.ObjectToDecimal(dtSanPham.Rows[b]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[b]["DONGIA"]);
                                Tongtien_Vat = Tongtien_Vat + ftn.ObjectToDecimal(dtSanPham.Rows[b]["SOLUONG"]) * ftn.ObjectToDecimal(dtSanPham.Rows[b]["DONGIA"]) * ftn.ObjectToDecimal(dtSanPham.Rows[b]["THUEVAT"]) / 100;
                            }
                        }
                        if (chChietkhautong_db.Checked)
                        {
                            _Tongtien = _Tongtien - ftn.ObjectToDecimal(txtTongtienCK_db.Text);
                            txtTongtien_db.VparText = _Tongtien.ToString();
                            txtThanhtienCVAT.Text = _iTongtien.ToString();
                            txtThueVAT.Text = Tongtien_Vat.ToString();
                        }
                        else
                        {
                            txtTongtien_db.VparText = _Tongtien.ToString();
                            txtTongtienCK_db.Text = Tongtien_ck.ToString();
                            txtThanhtienCVAT.Text = _iTongtien.ToString();
                            txtThueVAT.Text = Tongtien_Vat.ToString();
                        }
                        dt_SP.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.DT_SP_ColumnChanged);
                    }
                    // Every node with an open record is marked with image 2, whether selected or
                    // not.
                    for (int j = 0; j < trTable.Nodes.Count; j++)
                    {
                        if (ftn.ObjectToInt(dt.Rows[i]["ID_TIEMNANG"]) == ftn.ObjectToInt(trTable.Nodes[j].Name))
                        {
                            trTable.Nodes[j].ImageIndex = 2;
                        }
                    }
                }
            }
            // No record for the node: the form is cleared like btnNewInV, but with different
            // defaults. cboHanhVi_db goes to its first entry with chHanhvi_db unticked;
            // chThaido_db and chChietKhau_db are ticked; the thaido combo is set to value 1,
            // tiemnang to the node, and the customer text to 0.
            if (!_isTem)
            {
                _dss = "SELECT TIENTODH FROM HT_HETHONG";
                dt = ftn.DT_DataTable(_dss, k.strKetnoi);
                btnSaveInV.Enabled = true;
                ftn.ClearControl(grpDH, true);
                ftn.ClearControl(pnlKH, true);
                dtgSP_bg.DataSource = null;
                dt_SP = null;
                dtgKhuyenmai.DataSource = null;
                grpKhuyenmai.Visible = false;
                cboLoaiTien_db.FindValueMember(6);
                cboDTTC.SelectedIndex = 0;
                cboHanhVi_db.SelectedIndex = 0;
                chHanhvi_db.Checked = false;
                chThaido_db.Checked = true;
                chChietKhau_db.Checked = true;
                cboThaiDo_db.FindValueMember(1);
                cboTiemnang_db.FindValueMember(ftn.ObjectToInt(e.Node.Name));
                txtKhachhang_db.VparText = "0";
                // A new SODONHANG from the same account.TIENTODH prefix that btnNewInV uses.
                txtSoDH.VparText = ftn.GetNewIdInTable("TH_DUBAO", "A_TH_DUBAO", "SODONHANG", k.intTaikhoan.ToString() + "." + ftn.ObjectToString(dt.Rows[0]["TIENTODH"]), "", k.strKetnoi, 1);
            }

        }

        /// <summary>
        /// F2 runs the customer search and F3 the product search by calling the finders' button
        /// handlers. KeyPreview from the constructor lets this fire while any child control has
        /// focus.
        /// </summary>
        private void frmMainClient_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                vFindKhachhang.btnTimkiem_Click(sender, e);
            }
            else if (e.KeyCode == Keys.F3)
            {
                vFindSP.btnTimkiem_Click(sender, e);
            }
        }
    }
}
