// The maker's library VparFromD: the error and message dialogs and the processor id, written for this project.
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace VparFromD
{
    /// <summary>
    /// The caller sets the public fields before showing the dialog; the controls are built in
    /// OnLoad, so they take the values present when the form first loads.
    /// </summary>
    public class frmError : Form
    {
        public string sError;
        public string sNoidung;
        public string sMaKH;

        protected override void OnLoad(EventArgs e)
        {
            Text = "Lỗi V par";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 240);
            Button btnDong = new Button { Name = "btnDong", Text = "Đóng", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // The Fill text box is added first so it is laid out last, taking only the space that
            // the top and bottom bars leave.
            Controls.Add(new TextBox { Name = "txtError", Text = sError, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill });
            Controls.Add(new Label { Name = "lblNoidung", Text = sNoidung, Dock = DockStyle.Top, Height = 40 });
            // The label and the button are both docked Bottom; the button, added after it, is laid
            // out first and sits at the very bottom, with this label just above it.
            Controls.Add(new Label { Name = "lblMaKH", Text = "Mã khách hàng: " + sMaKH, Dock = DockStyle.Bottom, Height = 20 });
            Controls.Add(btnDong);
            // Enter and Esc both close through the one button, and the dialog returns OK.
            AcceptButton = CancelButton = btnDong;
            base.OnLoad(e);
        }
    }

    public class frmMessage : Form
    {
        public string sMessage;
        public string sTieude;
        public string sNamePath;

        protected override void OnLoad(EventArgs e)
        {
            Text = sTieude;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 140);
            Button btnOK = new Button { Name = "btnOK", Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(new Label { Name = "lblMessage", Text = sMessage, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
            // Any failure opening or decoding the picture only leaves the dialog without one; the
            // message is still shown.
            try
            {
                // File.OpenRead honours MONO_IOMAP (Image.FromFile does not); the stream stays with the image.
                MemoryStream ms = new MemoryStream();
                using (FileStream fs = File.OpenRead(sNamePath)) fs.CopyTo(ms);
                Controls.Add(new PictureBox { Name = "picMessage", Image = Image.FromStream(ms), SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Left, Width = 100 });
            }
            catch { }
            Controls.Add(btnOK);
            AcceptButton = CancelButton = btnOK;
            base.OnLoad(e);
        }
    }

    public class getCPU
    {
        /// <summary>
        /// The field names as written in /proc/cpuinfo; their order sets the order of the hashed
        /// text, so reordering or adding names changes every id.
        /// </summary>
        private static readonly string[] Keys = { "vendor_id", "cpu family", "model", "model name", "stepping",
            "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision", "Hardware", "Serial" };

        /// <summary>Windows: WMI ProcessorId. Elsewhere: a 16-hex-digit hash of the processor's identity
        /// fields in /proc/cpuinfo, else of /etc/machine-id, else of the machine name.</summary>
        public string GetCPUId()
        {
            string id = "";
            // Any exception, such as no WMI or no /proc/cpuinfo, leaves id "" and moves on to the
            // next source.
            try { id = Environment.OSVersion.Platform == PlatformID.Win32NT ? Wmi() : Hash(CpuInfo()); } catch { }
            if (id == "") try { id = Hash(File.ReadAllText("/etc/machine-id").Trim()); } catch { }
            // The last resort always yields an id, because the hashed text is never empty.
            return id != "" ? id : Hash(Environment.MachineName + "/" + Environment.ProcessorCount);
        }

        private static string Wmi()
        {
            using (var s = new System.Management.ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                foreach (var o in s.Get()) return Convert.ToString(o["ProcessorId"]).Trim();
            return "";
        }

        /// <summary>The first value of each identity field (not flags, BogoMIPS or microcode, which change).</summary>
        private static string CpuInfo()
        {
            string[] vals = new string[Keys.Length];
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                int i = line.IndexOf(':');
                // Only lines with a colon after their first character are read; the key is
                // trimmed, so "model name" still matches when tabs come before the colon.
                int k = i > 0 ? Array.IndexOf(Keys, line.Substring(0, i).Trim()) : -1;
                // The first value wins: each core repeats these fields, and repeats from later
                // cores are ignored.
                if (k >= 0 && vals[k] == null) vals[k] = line.Substring(i + 1).Trim();
            }
            StringBuilder sb = new StringBuilder();
            // Fields that are missing or empty are left out, giving text such as
            // "vendor_id=X;model=Y;".
            for (int k = 0; k < Keys.Length; k++) if (!string.IsNullOrEmpty(vals[k])) sb.Append(Keys[k]).Append('=').Append(vals[k]).Append(';');
            return sb.ToString();
        }

        private static string Hash(string text)
        {
            // Empty input gives "", which GetCPUId treats as a failed source.
            if (string.IsNullOrEmpty(text)) return "";
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text)), 0, 8).Replace("-", "");
        }
    }
}
