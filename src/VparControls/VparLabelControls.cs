// The maker's control library VparControls, written for this project: the labelled editors (caption + editor).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Janus.Windows.GridEX.EditControls;

namespace VparControls
{
    /// <summary>A caption label docked left beside an editor docked fill.</summary>
    public abstract class VparLabelControl : UserControl
    {
        /// <summary>
        /// The caption column that every labelled editor shares; VparWidth, VparCaption and
        /// VparLabelTextAlign all read and write this one label.
        /// </summary>
        protected readonly Label lbl = new Label();

        /// <summary>
        /// Each subclass passes its editor in through a private constructor that also keeps it in a
        /// typed field, so the base adds that same instance to Controls. Being internal, it can
        /// only be derived from inside this assembly.
        /// </summary>
        internal VparLabelControl(Control editor)
        {
            lbl.TextAlign = ContentAlignment.MiddleLeft;
            lbl.Dock = DockStyle.Left;
            // The default caption width of 60 pixels; the search panel overrides it through
            // VparWidth with the width of the widest caption.
            lbl.Width = 60;
            editor.Dock = DockStyle.Fill;
            Controls.Add(editor); // the fill control must come first: docking runs in reverse order
            Controls.Add(lbl);
            // With the default 60-pixel label, the editor docked Fill gets the remaining 140 of
            // the 200 pixels.
            Size = new Size(200, 21);
            // No hook needed for Validated: the UserControl raises it itself when focus leaves its editor.
        }

        public string VparCaption { get { return lbl.Text; } set { lbl.Text = value; } }
        /// <summary>
        /// A negative width is stored as 0, so VparWidth = -5 gives a zero-width label and the
        /// editor fills the whole control.
        /// </summary>
        public int VparWidth { get { return lbl.Width; } set { lbl.Width = Math.Max(0, value); } }
        public ContentAlignment VparLabelTextAlign { get { return lbl.TextAlign; } set { lbl.TextAlign = value; } }
        public string VparTagLabel { get; set; }
    }

    public class VparlblEditBox : VparLabelControl
    {
        private readonly TextBox txt;

        public VparlblEditBox() : this(new TextBox()) { }
        private VparlblEditBox(TextBox t) : base(t) { txt = t; }

        /// <summary>
        /// Internal so the search panel in this assembly can hook KeyDown on the inner text box
        /// without exposing the box to other assemblies.
        /// </summary>
        internal TextBox Editor { get { return txt; } }
        public string VparText { get { return txt.Text; } set { txt.Text = value; } }
        public bool VparMultiline
        {
            get { return txt.Multiline; }
            // The scroll bar follows Multiline: on gives a vertical bar, and off removes it, so
            // the two never get out of step.
            set { txt.Multiline = value; txt.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None; }
        }
    }

    public class VparlblComboBox : VparLabelControl
    {
        private readonly ComboBox cbo;
        private string displayMember = "", valueMember = "";

        public VparlblComboBox() : this(new ComboBox()) { }
        private VparlblComboBox(ComboBox c) : base(c)
        {
            cbo = c;
            // DropDownList lets the user pick only listed items, so typed text never becomes a
            // value and VparText can only select an existing item.
            cbo.DropDownStyle = ComboBoxStyle.DropDownList;
            // Re-raises the inner combo's event with this wrapper as sender, so handlers receive
            // the labelled control and not the inner ComboBox.
            cbo.SelectedValueChanged += (s, e) => { if (SelectedValueChanged != null) SelectedValueChanged(this, e); };
        }

        public event EventHandler SelectedValueChanged;
        public string TableName { get; set; }
        public string SQLQuery { get; set; }
        /// <summary>
        /// Read-only is shown by disabling the combo, so a read-only combo can neither take focus
        /// nor drop down.
        /// </summary>
        public bool VparReadOnly { get { return !cbo.Enabled; } set { cbo.Enabled = !value; } }

        public object DataSource
        {
            get { return cbo.DataSource; }
            set
            {
                cbo.DataSource = value;
                // Clearing the source leaves the kept member names alone; they are applied the
                // next time a non-null source is set.
                if (value == null) return;
                Bind(displayMember, valueMember);
            }
        }

        // Members may be set before or after DataSource; they are kept and applied once there is a source.
        public string DisplayMember
        {
            get { return displayMember; }
            set { displayMember = value ?? ""; if (cbo.DataSource != null) Bind(displayMember, valueMember); }
        }

        public string ValueMember
        {
            get { return valueMember; }
            set { valueMember = value ?? ""; if (cbo.DataSource != null) Bind(displayMember, valueMember); }
        }

        /// <summary>
        /// Any member the current source lacks is replaced by "" before it reaches the ComboBox,
        /// which rejects an unknown ValueMember. Each member is assigned only when it differs,
        /// which avoids a needless re-bind.
        /// </summary>
        private void Bind(string dm, string vm)
        {
            if (!HasMember(dm)) dm = "";
            if (!HasMember(vm)) vm = "";
            if (cbo.DisplayMember != dm) cbo.DisplayMember = dm;
            if (cbo.ValueMember != vm) cbo.ValueMember = vm;
        }

        private bool HasMember(string member)
        {
            // An empty name or a missing source counts as present; otherwise the name is looked up
            // case-insensitively among the list's item properties, so "ten" matches a DataTable
            // column "TEN".
            return member.Length == 0 || cbo.DataSource == null
                || ListBindingHelper.GetListItemProperties(cbo.DataSource).Find(member, true) != null;
        }

        public int SelectedIndex
        {
            get { return cbo.SelectedIndex; }
            set
            {
                // An out-of-range index becomes -1: with 3 items, both 5 and -2 clear the
                // selection instead of throwing.
                int i = value >= 0 && value < cbo.Items.Count ? value : -1;
                cbo.SelectedIndex = i;
                if (i == -1 && cbo.SelectedIndex != -1) cbo.SelectedIndex = -1; // a bound combo needs -1 twice
            }
        }

        public object SelectedItem
        {
            get { return cbo.SelectedItem; }
            // Null goes through SelectedIndex so that the double clear for bound combos applies.
            set { if (value == null) SelectedIndex = -1; else cbo.SelectedItem = value; }
        }

        public object SelectedValue
        {
            // The value comes from the item through ItemValue and the kept valueMember; when the
            // item has no such property, the whole item is returned.
            get { return cbo.SelectedIndex < 0 ? null : ItemValue(cbo.SelectedItem); }
            set { SelectValue(value); }
        }

        /// <summary>The shown text; setting it selects the item shown with that text ("" selects none).</summary>
        public string VparText
        {
            get { return cbo.Text; }
            // FindStringExact gives -1 when no item shows that text, so unknown text clears the
            // selection.
            set { SelectedIndex = string.IsNullOrEmpty(value) ? -1 : cbo.FindStringExact(value); }
        }

        /// <summary>Selects the item whose ValueMember value equals value, or none.</summary>
        public void FindValueMember(int value) { SelectValue(value); }

        private void SelectValue(object value)
        {
            int found = -1;
            // The search stops at the first match; a null value never enters the loop, so null
            // selects no item.
            for (int i = 0; value != null && i < cbo.Items.Count && found < 0; i++)
                if (SameValue(ItemValue(cbo.Items[i]), value)) found = i;
            SelectedIndex = found;
        }

        // Equal values, numbers compared by value whatever their type (int 6 = decimal 6.00).
        private static bool SameValue(object a, object b)
        {
            // Null and DBNull match nothing, not even each other, so a DBNull value leaves no item
            // selected.
            if (a == null || b == null || a == DBNull.Value || b == DBNull.Value) return false;
            if (Equals(a, b)) return true;
            decimal x, y;
            // The fallback formats both values invariantly and parses them as decimals: int 6
            // gives "6" and decimal 6.00 gives "6.00", both parse to 6, so they match; the string
            // "6" also matches 6, while non-numeric text fails to parse and gives false.
            return decimal.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out x)
                && decimal.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out y)
                && x == y;
        }

        private object ItemValue(object item)
        {
            // With no ValueMember, an item is its own value.
            if (item == null || valueMember.Length == 0) return item;
            // Looking the value up through property descriptors also works for DataRowView items,
            // whose columns appear as properties.
            PropertyDescriptor p = TypeDescriptor.GetProperties(item).Find(valueMember, true);
            return p == null ? item : p.GetValue(item);
        }
    }

    public class VparlblCalendarCombo : VparLabelControl
    {
        private readonly DateTimePicker dtp;

        public VparlblCalendarCombo() : this(new DateTimePicker()) { }
        /// <summary>
        /// The short format shows only the date, although Value still carries the time of day.
        /// </summary>
        private VparlblCalendarCombo(DateTimePicker d) : base(d) { dtp = d; dtp.Format = DateTimePickerFormat.Short; }

        public bool VparNullable { get; set; }
        /// <summary>
        /// The value is clamped into the current range instead of reaching the picker out of range,
        /// which would throw; a date past MaxDate is stored as MaxDate.
        /// </summary>
        public DateTime VparValue { get { return dtp.Value; } set { dtp.Value = Clamp(value, dtp.MinDate, dtp.MaxDate); } }

        public DateTime VparMinDate
        {
            get { return dtp.MinDate; }
            // MinDate is kept between the picker's lowest supported date and the current MaxDate,
            // so raising the range past the old maximum needs VparMaxDate set first, or the
            // minimum is held at the old maximum.
            set { dtp.MinDate = Clamp(value, DateTimePicker.MinimumDateTime, dtp.MaxDate); }
        }

        public DateTime VparMaxDate
        {
            get { return dtp.MaxDate; }
            // This mirrors VparMinDate: MaxDate never drops below the current MinDate or rises
            // above the picker's highest supported date.
            set { dtp.MaxDate = Clamp(value, dtp.MinDate, DateTimePicker.MaximumDateTime); }
        }

        private static DateTime Clamp(DateTime v, DateTime min, DateTime max)
        {
            // A v before min yields min, a v after max yields max, and anything else is returned
            // unchanged.
            return v < min ? min : v > max ? max : v;
        }
    }

    public class VparlblNumericEditBox : VparLabelControl
    {
        private readonly NumericEditBox num;

        public VparlblNumericEditBox() : this(new NumericEditBox()) { }
        /// <summary>
        /// Numbers are right-aligned in the editor.
        /// </summary>
        private VparlblNumericEditBox(NumericEditBox n) : base(n) { num = n; num.TextAlign = HorizontalAlignment.Right; }

        /// <summary>
        /// Text is passed through as a string; VparFunction writes decimals here in the current
        /// culture's format and reads them back with that culture first.
        /// </summary>
        public string VparText { get { return num.Text; } set { num.Text = value; } }
        public bool VparReadOnly { get { return num.ReadOnly; } set { num.ReadOnly = value; } }
        public Janus.Windows.GridEX.NumericEditValueType ValueType { get { return num.ValueType; } set { num.ValueType = value; } }
    }
}
