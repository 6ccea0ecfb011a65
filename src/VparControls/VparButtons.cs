// The maker's control library VparControls, written for this project: check box, button and grid.
using System.Drawing;
using System.Windows.Forms;

namespace VparControls
{
    /// <summary>A check box whose ToolTipText is shown as a tool tip.</summary>
    public class VparCheckBox : CheckBox
    {
        private ToolTip tip;
        private string toolTipText;

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                if (tip == null) tip = new ToolTip();
                tip.SetToolTip(this, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && tip != null) tip.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A button showing its Icon as a small image left of the text.</summary>
    public class VparButton : Button
    {
        private Icon icon;

        public VparButton()
        {
            ImageAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public Icon Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                Image old = Image;
                Image = null;
                if (value != null)
                    using (Bitmap b = value.ToBitmap()) Image = new Bitmap(b, 16, 16);
                if (old != null) old.Dispose();
            }
        }
    }

    /// <summary>The Janus grid as it is.</summary>
    public class VparGridEX : Janus.Windows.GridEX.GridEX
    {
    }
}
