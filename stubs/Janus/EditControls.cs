// Stand-in for the Janus edit controls (NumericEditBox, UIGroupBox) and OfficeFormAdorner: a small
// replacement built on Windows Forms, holding only the members that this project calls. Not the real library.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Janus.Windows.GridEX.EditControls
{
    /// <summary>A numeric text box whose Value and Text stay in step.</summary>
    public class NumericEditBox : TextBox
    {
        private decimal value;

        public event EventHandler ValueChanged;

        public VisualStyle VisualStyle { get; set; }

        public NumericEditValueType ValueType { get; set; }

        public decimal Value
        {
            get { return value; }
            set { Text = value.ToString(CultureInfo.CurrentCulture); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            decimal parsed;
            if (!decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out parsed)) parsed = 0;
            if (ValueType == NumericEditValueType.Int32) parsed = decimal.Truncate(parsed);
            base.OnTextChanged(e);
            if (parsed != value)
            {
                value = parsed;
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}

namespace Janus.Windows.EditControls
{
    /// <summary>A captioned group box.</summary>
    public class UIGroupBox : GroupBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace Janus.Windows.Ribbon
{
    /// <summary>Draws the Office look on a form in the real library; here it only holds its settings.</summary>
    public class OfficeFormAdorner : Component, ISupportInitialize
    {
        public OfficeFormAdorner(IContainer container)
        {
            container.Add(this);
        }

        public Form Form { get; set; }
        public Color Office2007CustomColor { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
