/*
 * Lets the user pick one customer from a table that the caller assigns to dt_Cus before showing
 * the form; Load binds it to the grid. The Chọn button and Esc take the row whose CHON column is
 * 1, while double-click and F2 take the grid's current record. Either path leaves the customer id
 * in iCustomer and the row in dr, and closes with DialogResult.OK.
 */
using System;
using System.Data;
using System.Windows.Forms;
using VparLib;
using VparCore;
using Janus.Windows.GridEX;

namespace VPAR
{
	public partial class frmFindCus : System.Windows.Forms.Form
	{
		public DataTable dt_Cus;
		/// <summary>
		/// btnChon first sets this to a detached NewRow, so when no row is checked the caller gets
		/// an empty row instead of null.
		/// </summary>
		public DataRow dr;
		public int iCustomer;
		private VparLib.VparFunction ftn = new VparFunction();
		private clsFunctionGridEx ftn_g = new clsFunctionGridEx();
		private VparCore.VparStr k = default(VparStr);
		private Janus.Windows.Ribbon.OfficeFormAdorner officeFormAdorner1;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel pnlBttInV;
		private VparControls.VparButton btnChon;
		private VparControls.VparGridEX dtgSP_bg;
		public frmFindCus(VparStr _k)
		{
			this.KeyPreview = true;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.k = _k;
		}

		private void frmFindCus_Load(object sender, System.EventArgs e)
		{
			this.dtgSP_bg.DataSource = dt_Cus;
		}

		private void btnChon_Click(object sender, System.EventArgs e)
		{
			DataTable dtSP = (DataTable)this.dtgSP_bg.DataSource;
			if (dtSP != null && dtSP.Rows.Count>0)
			{
				dr = dtSP.NewRow();
				// Every row is scanned, so the last checked row wins: with rows 2 and 5 checked,
				// iCustomer and dr come from row 5.
				for(int i=0;i<dtSP.Rows.Count;i++)
				{
					if(ftn.ObjectToInt(dtSP.Rows[i]["CHON"]) ==1)
					{
						iCustomer = ftn.ObjectToInt(dtSP.Rows[i]["A_HOSOKHACHHANG"]);
						dr = dtSP.Rows[i];
					}
				}
			}
			// OK is returned even when nothing was chosen, so the caller must inspect iCustomer or
			// dr.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void dtgSP_bg_DoubleClick(object sender, System.EventArgs e)
		{
			GridEXRow cr = this.dtgSP_bg.CurrentRow;
			if(cr!=null && cr.RowType==RowType.Record)
			{
				// After the id is read from the grid cell, the table is searched for that id; with
				// duplicate ids the last match becomes dr.
				iCustomer = ftn.ObjectToInt(cr.Cells["A_HOSOKHACHHANG"].Value);
				DataTable dtSP = (DataTable)this.dtgSP_bg.DataSource;
				if (dtSP != null && dtSP.Rows.Count>0)
				{
					for(int i=0;i<dtSP.Rows.Count;i++)
					{
						if(ftn.ObjectToInt(dtSP.Rows[i]["A_HOSOKHACHHANG"]) ==iCustomer)
						{
							dr = dtSP.Rows[i];
						}
					}
				}
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void frmFindCus_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Esc confirms like Chọn rather than cancelling; KeyPreview, set in the constructor,
			// lets the form see keys before the grid does.
			if(e.KeyCode == Keys.Escape)
			{
				this.btnChon_Click(sender,e);
			}
			else if(e.KeyCode == Keys.F2)
			{
				this.dtgSP_bg_DoubleClick(sender,e);
			}
		}
	}
}
