namespace VPAR
{
    partial class frmFindCus
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        // Phương thức InitializeComponent được tạo tự động bởi Windows Form Designer.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout dtgSP_bg_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFindCus));
            this.officeFormAdorner1 = new Janus.Windows.Ribbon.OfficeFormAdorner(this.components);
            this.pnlBttInV = new System.Windows.Forms.Panel();
            this.btnChon = new VparControls.VparButton();
            this.dtgSP_bg = new VparControls.VparGridEX();
            ((System.ComponentModel.ISupportInitialize)(this.officeFormAdorner1)).BeginInit();
            this.pnlBttInV.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dtgSP_bg)).BeginInit();
            this.SuspendLayout();
            // 
            // officeFormAdorner1
            // 
            this.officeFormAdorner1.Form = this;
            this.officeFormAdorner1.Office2007CustomColor = System.Drawing.Color.Empty;
            // 
            // pnlBttInV
            // 
            this.pnlBttInV.Controls.Add(this.btnChon);
            this.pnlBttInV.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBttInV.Location = new System.Drawing.Point(0, 456);
            this.pnlBttInV.Name = "pnlBttInV";
            this.pnlBttInV.Size = new System.Drawing.Size(817, 24);
            this.pnlBttInV.TabIndex = 21;
            // 
            // btnChon
            // 
            this.btnChon.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnChon.Icon = ((System.Drawing.Icon)(resources.GetObject("btnChon.Icon")));
            this.btnChon.Location = new System.Drawing.Point(739, 0);
            this.btnChon.Name = "btnChon";
            this.btnChon.Size = new System.Drawing.Size(78, 24);
            this.btnChon.TabIndex = 2;
            this.btnChon.Text = "Chọn";
            this.btnChon.Click += new System.EventHandler(this.btnChon_Click);
            // 
            // dtgSP_bg
            // 
            dtgSP_bg_DesignTimeLayout.LayoutString = resources.GetString("dtgSP_bg_DesignTimeLayout.LayoutString");
            this.dtgSP_bg.DesignTimeLayout = dtgSP_bg_DesignTimeLayout;
            this.dtgSP_bg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtgSP_bg.GroupByBoxVisible = false;
            this.dtgSP_bg.Location = new System.Drawing.Point(0, 0);
            this.dtgSP_bg.Name = "dtgSP_bg";
            this.dtgSP_bg.RecordNavigator = true;
            this.dtgSP_bg.Size = new System.Drawing.Size(817, 456);
            this.dtgSP_bg.TabIndex = 22;
            this.dtgSP_bg.TreeLineColor = System.Drawing.SystemColors.Highlight;
            this.dtgSP_bg.UpdateMode = Janus.Windows.GridEX.UpdateMode.CellUpdate;
            this.dtgSP_bg.DoubleClick += new System.EventHandler(this.dtgSP_bg_DoubleClick);
            // 
            // frmFindCus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(817, 480);
            this.ControlBox = false;
            this.Controls.Add(this.dtgSP_bg);
            this.Controls.Add(this.pnlBttInV);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmFindCus";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Tìm khách hàng";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmFindCus_KeyDown);
            this.Load += new System.EventHandler(this.frmFindCus_Load);
            ((System.ComponentModel.ISupportInitialize)(this.officeFormAdorner1)).EndInit();
            this.pnlBttInV.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dtgSP_bg)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
