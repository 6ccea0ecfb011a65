// The maker's control library VparControls, written for this project: the search panel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace VparControls
{
    /// <summary>
    /// Search panel: one labelled text box per field listed in the XML file sDuongdan
    /// (&lt;DinhDangTimKiem&gt;&lt;Truong Cot="COLUMN" TieuDe="caption" /&gt;...), and a search button.
    /// Enter in a field, the button or btnTimkiem_Click raise FindButtonCick with the kept query,
    /// capped by TOP (1000) and filtered by COLUMN LIKE N'%value%' for every field filled in.
    /// </summary>
    public class VparFindPanel : UserControl
    {
        public delegate void VparEventArgs(object sender, EventArgs e, string SQLQuery, string FormName, string Parameter);
        public event VparEventArgs FindButtonCick;
        public string sDuongdan;

        private readonly Panel pnlFields = new Panel();
        private readonly Button btnTimkiem = new Button();
        private readonly List<KeyValuePair<string, TextBox>> fields = new List<KeyValuePair<string, TextBox>>();
        private string sql = "";

        public VparFindPanel()
        {
            pnlFields.Dock = DockStyle.Fill;
            pnlFields.AutoScroll = true;
            btnTimkiem.Dock = DockStyle.Bottom;
            btnTimkiem.Height = 23;
            btnTimkiem.Click += btnTimkiem_Click;
            Controls.Add(pnlFields);
            Controls.Add(btnTimkiem);
            Size = new System.Drawing.Size(195, 80);
        }

        public string VparButtonsText { get { return btnTimkiem.Text; } set { btnTimkiem.Text = value; } }
        /// <summary>Kept for the designer; the search button is always shown.</summary>
        public bool VparButtonsShow { get; set; }
        public string FormName { get; set; }
        public string Parameter { get; set; }

        /// <summary>Keeps the query and builds the search fields from the XML file sDuongdan.</summary>
        public void InitData(string sql, string strKetnoi, string formName, string name, int i)
        {
            this.sql = sql ?? "";
            FormName = formName;
            Control[] old = new Control[pnlFields.Controls.Count];
            pnlFields.Controls.CopyTo(old, 0);
            pnlFields.Controls.Clear();
            foreach (Control c in old) c.Dispose();
            fields.Clear();
            XmlDocument doc = LoadXml(sDuongdan);
            if (doc == null) return;
            List<XmlElement> list = new List<XmlElement>();
            int w = 0; // caption width: the widest caption, at most half the panel
            foreach (XmlElement f in doc.SelectNodes("//Truong"))
            {
                if (f.GetAttribute("Cot").Length == 0) continue;
                list.Add(f);
                w = Math.Max(w, TextRenderer.MeasureText(f.GetAttribute("TieuDe"), Font).Width + 4);
            }
            foreach (XmlElement f in list)
            {
                string col = f.GetAttribute("Cot");
                VparlblEditBox box = new VparlblEditBox();
                box.Name = col; // the field is found with Controls.Find(col, true)
                box.VparCaption = f.GetAttribute("TieuDe");
                box.VparWidth = Math.Min(w, Width / 2);
                box.Dock = DockStyle.Top;
                box.Editor.KeyDown += Field_KeyDown;
                pnlFields.Controls.Add(box);
                box.BringToFront(); // Dock Top stacks the last front-most control lowest: keeps file order
                fields.Add(new KeyValuePair<string, TextBox>(col, box.Editor));
            }
        }

        // The path is built with backslashes; open it through System.IO, trying '/' if it is not found as is.
        private static XmlDocument LoadXml(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (!File.Exists(path)) path = path.Replace('\\', Path.DirectorySeparatorChar);
            try
            {
                XmlDocument doc = new XmlDocument();
                using (Stream s = File.OpenRead(path)) doc.Load(s);
                return doc;
            }
            catch (IOException) { return null; }       // no search fields: the search runs unfiltered
            catch (UnauthorizedAccessException) { return null; }
            catch (XmlException) { return null; }
        }

        private void Field_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            e.Handled = e.SuppressKeyPress = true;
            btnTimkiem_Click(sender, e);
        }

        public void btnTimkiem_Click(object sender, EventArgs e)
        {
            if (FindButtonCick != null) FindButtonCick(sender, e, BuildQuery(), FormName, Parameter);
        }

        private string BuildQuery()
        {
            // SELECT [DISTINCT] ... -> SELECT [DISTINCT] TOP (1000) ...
            string q = new Regex(@"^(\s*SELECT\s+(DISTINCT\s+)?)", RegexOptions.IgnoreCase).Replace(sql, "$1TOP (1000) ", 1);
            List<string> conds = new List<string>();
            foreach (KeyValuePair<string, TextBox> f in fields)
            {
                string v = f.Value.Text.Trim();
                if (v.Length > 0) conds.Add(f.Key + " LIKE N'%" + v.Replace("'", "''") + "%'");
            }
            if (conds.Count == 0) return q;
            bool hasWhere = Regex.IsMatch(q, @"\bWHERE\b", RegexOptions.IgnoreCase);
            return q + (hasWhere ? " AND " : " WHERE ") + string.Join(" AND ", conds.ToArray());
        }
    }
}
