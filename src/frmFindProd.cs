/*
 * Lets the user check products in a table the caller assigns to dt_Prod before showing the form.
 * On Chọn or Esc it builds an empty table shaped like the HOSOSANPHAMCUAHANG query and copies
 * every checked row into dt_return. iSanpham and dr keep the last checked row, and the form always
 * closes with DialogResult.OK.
 */
using System;
using System.Data;
using System.Windows.Forms;
using VparLib;
using VparCore;

namespace VPAR
{
	public partial class frmFindProd : System.Windows.Forms.Form
	{
		public DataTable dt_Prod;
		/// <summary>
		/// Stays null when the grid has no data source or no rows, since it is only created inside
		/// that branch.
		/// </summary>
		public DataTable dt_return;
		public DataRow dr;
		public int iSanpham;
		private VparLib.VparFunction ftn = new VparFunction();
		private clsFunctionGridEx ftn_g = new clsFunctionGridEx();
		private VparCore.VparStr k = default(VparStr);
		private Janus.Windows.Ribbon.OfficeFormAdorner officeFormAdorner1;
		private System.ComponentModel.IContainer components = null;
		private VparControls.VparGridEX dtgSP_bg;
		private System.Windows.Forms.Panel pnlBttInV;
		private VparControls.VparButton btnChon;
		public frmFindProd(VparStr _k)
		{
			this.KeyPreview = true;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.k = _k;
		}

		private void frmFindProd_Load(object sender, System.EventArgs e)
		{
			this.dtgSP_bg.DataSource = dt_Prod;
		}

		private void btnChon_Click(object sender, System.EventArgs e)
		{
			DataTable dtSP = (DataTable)this.dtgSP_bg.DataSource;
			if (dtSP != null && dtSP.Rows.Count>0)
			{
				dr = dtSP.NewRow();
				string strSql = ftn.GetSQLString("HOSOSANPHAMCUAHANG",k.strKetnoi);
				// Adding TOP (0) makes the query return columns but no rows, giving dt_return a
				// schema to import into.
				strSql = strSql.Replace("SELECT","SELECT TOP (0)");
				dt_return = ftn.DT_DataTable(strSql,k.strKetnoi);
				for(int i=0;i<dtSP.Rows.Count;i++)
				{
					if(ftn.ObjectToInt(dtSP.Rows[i]["CHON"]) ==1)
					{
						iSanpham = ftn.ObjectToInt(dtSP.Rows[i]["A_SANPHAM"]);
						dr = dtSP.Rows[i];
						// ImportRow copies each checked row, so several selections are all kept
						// while iSanpham and dr reflect only the last one.
						dt_return.ImportRow(dr);
					}
				}
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void frmFindProd_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Esc confirms the current checks rather than cancelling.
			if(e.KeyCode == Keys.Escape)
			{
				this.btnChon_Click(sender,e);
			}
		}
	}
}
