// The maker's library VparLib (shared data and form functions), written for this project.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using VparControls;
using NumericEditBox = Janus.Windows.GridEX.EditControls.NumericEditBox;

namespace VparLib
{
    public class VparFunction
    {
        /// <summary>
        /// The date that ObjectToDateTime returns when neither culture can parse the text.
        /// </summary>
        private static readonly DateTime DefaultDate = new DateTime(1900, 1, 1);

        // ---- conversions: never throw; decimals truncate to int ----
        public int ObjectToInt(object o)
        {
            // Truncation is toward zero, so 3.9 gives 3 and -3.9 gives -3; a value outside the int
            // range gives 0 instead of overflowing.
            decimal d = decimal.Truncate(ObjectToDecimal(o));
            return d > int.MaxValue || d < int.MinValue ? 0 : (int)d;
        }

        public decimal ObjectToDecimal(object o)
        {
            // Null and DBNull give 0; a bool gives 1 or 0.
            if (o == null || o is DBNull) return 0;
            if (o is bool) return (bool)o ? 1 : 0;
            try
            {
                // Non-string convertibles such as int or double are converted directly; types that
                // cannot convert, such as DateTime, throw inside the try and give 0.
                if (!(o is string) && o is IConvertible) return Convert.ToDecimal(o, CultureInfo.InvariantCulture);
            }
            catch { return 0; }
            string s = o.ToString().Trim();
            decimal d;
            // Current culture first (the forms write decimal.ToString()), then invariant; thousands last.
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            // Number style also allows thousands separators: under a culture using ',' for
            // thousands, "1,234.5" fails both Float parses and gives 1234.5 here.
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out d)) return d;
            return 0;
        }

        public string ObjectToString(object o)
        {
            return o == null || o is DBNull ? "" : o.ToString();
        }

        public DateTime ObjectToDateTime(object o)
        {
            if (o is DateTime) return (DateTime)o;
            DateTime d;
            string s = ObjectToString(o);
            // Text that parses in neither the current nor the invariant culture gives DefaultDate.
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return DefaultDate;
        }

        // ---- database ----
        public DataTable DT_DataTable(string sql, string strKetnoi)
        {
            DataTable dt = new DataTable();
            // The adapter opens and closes the connection itself.
            using (SqlDataAdapter da = new SqlDataAdapter(sql, strKetnoi)) da.Fill(dt);
            return dt;
        }

        public void SQL_ExecuteNonQuery(string sql, string strKetnoi)
        {
            using (SqlConnection cnn = new SqlConnection(strKetnoi))
            using (SqlCommand cmd = new SqlCommand(sql, cnn)) { cnn.Open(); cmd.ExecuteNonQuery(); }
        }

        private DataTable Query(string sql, string strKetnoi, string name, object value)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter da = new SqlDataAdapter(sql, strKetnoi))
            {
                // The single parameter is bound by name, and its SQL type is inferred from the
                // value.
                da.SelectCommand.Parameters.AddWithValue(name, value);
                da.Fill(dt);
            }
            return dt;
        }

        public string GetSQLString(string name, string strKetnoi)
        {
            DataTable dt = Query("SELECT NOIDUNGSQL FROM HT_SQLSTRING WHERE TENSQL=@TENSQL", strKetnoi, "@TENSQL", name ?? "");
            // The first column of the first row, or "" when no row has that TENSQL.
            return dt.Rows.Count > 0 ? ObjectToString(dt.Rows[0][0]) : "";
        }

        /// <summary>The next code prefix + number (4 digits or more) in codeColumn, after the largest
        /// numeric suffix among the codes that start with prefix.</summary>
        public string GetNewIdInTable(string table, string idColumn, string codeColumn, string prefix, string s, string strKetnoi, int i)
        {
            prefix = prefix ?? "";
            // Only the prefix pattern travels as a parameter, with % appended; the table and
            // column names are joined into the text.
            DataTable dt = Query("SELECT " + codeColumn + " FROM " + table + " WHERE " + codeColumn + " LIKE @PREFIX", strKetnoi, "@PREFIX", prefix + "%");
            long max = 0, n;
            foreach (DataRow r in dt.Rows)
            {
                string code = ObjectToString(r[0]).Trim();
                if (!code.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue; // LIKE may over-match a prefix holding _ or [
                string tail = code.Substring(prefix.Length);
                // NumberStyles.None accepts digits only: with prefix "KH", "KH0012" gives 12,
                // while "KH-3" and "KH12A" are skipped.
                if (long.TryParse(tail, NumberStyles.None, CultureInfo.InvariantCulture, out n) && n > max) max = n;
            }
            // If the largest suffix is 12, the result is "KH0013"; 9999 gives "KH10000"; no
            // matching codes give "KH0001".
            return prefix + (max + 1).ToString("D4");
        }

        // ---- tagged controls (Tag "..COLUMN") ----
        private static IEnumerable<Control> Tagged(Control parent)
        {
            // The search is depth-first, and a tagged control's own children are not searched.
            foreach (Control c in parent.Controls)
            {
                string tag = c.Tag as string;
                // The Tag must be a string of two dots followed by at least one character; ".."
                // alone is not tagged.
                if (tag != null && tag.StartsWith("..") && tag.Length > 2) yield return c;
                else foreach (Control t in Tagged(c)) yield return t;
            }
        }

        /// <summary>
        /// The column is the tag without its two dots: "..TEN" gives "TEN".
        /// </summary>
        private static string Column(Control c) { return ((string)c.Tag).Substring(2); }

        /// <summary>
        /// A sentinel kept apart from null, because null is a real value: a combo with nothing
        /// selected writes NULL.
        /// </summary>
        private static readonly object NoValue = new object();
        /// <summary>The control's value: string, object (combo), bool, DateTime or decimal; NoValue for other controls.</summary>
        private static object ValueOf(Control c)
        {
            if (c is VparlblEditBox) return ((VparlblEditBox)c).VparText;
            if (c is VparlblComboBox) return ((VparlblComboBox)c).SelectedValue;
            if (c is VparCheckBox) return ((VparCheckBox)c).Checked;
            if (c is VparlblCalendarCombo) return ((VparlblCalendarCombo)c).VparValue;
            if (c is VparlblNumericEditBox) return ((VparlblNumericEditBox)c).VparText;
            // The wrapped editors are tested first; a bare NumericEditBox gives its numeric Value.
            if (c is NumericEditBox) return ((NumericEditBox)c).Value;
            return NoValue;
        }

        /// <summary>A T-SQL literal for the value, typed by the column: number, bit, date or N'text'.</summary>
        private string Literal(object v, Type t)
        {
            TypeCode tc = Type.GetTypeCode(t);
            if (v == null || v is DBNull) return "NULL";
            // For a bit column, a bool is used as is and anything else is 1 when its number is
            // non-zero, so "abc" gives 0.
            if (tc == TypeCode.Boolean) return (v is bool ? (bool)v : ObjectToDecimal(v) != 0) ? "1" : "0";
            // SByte through Decimal covers every integer and floating type code; invariant
            // formatting gives "1.5" even when the text box held "1,5" under a comma culture.
            if (tc >= TypeCode.SByte && tc <= TypeCode.Decimal) return ObjectToDecimal(v).ToString(CultureInfo.InvariantCulture);
            if (tc == TypeCode.DateTime) return "'" + ObjectToDateTime(v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            string s = v is decimal ? ((decimal)v).ToString(CultureInfo.InvariantCulture) : ObjectToString(v);
            // Single quotes are doubled, so it's becomes N'it''s'.
            return "N'" + s.Replace("'", "''") + "'";
        }

        /// <summary>UPDATE (a row matches where; bTemp = true) or INSERT (bTemp = false) of table from the tagged controls.</summary>
        public string GetSQLQueryFromControl(Control parent, VparCore.VparStr k, string table, string where, ref bool bTemp, bool b)
        {
            // The select supplies the column types for Literal and shows whether a row matching
            // where exists.
            DataTable dt = DT_DataTable("SELECT * FROM " + table + " WHERE " + where, k.strKetnoi);
            List<string> cols = new List<string>(), vals = new List<string>();
            foreach (Control c in Tagged(parent))
            {
                string col = Column(c);
                object v = ValueOf(c);
                // The loop skips controls of an unknown kind, columns the table lacks, and
                // repeated columns; the first tagged control for a column wins, compared
                // case-insensitively.
                if (v == NoValue || !dt.Columns.Contains(col) || cols.Exists(x => x.Equals(col, StringComparison.OrdinalIgnoreCase))) continue;
                cols.Add(col);
                vals.Add(Literal(v, dt.Columns[col].DataType));
            }
            // bTemp tells the caller which statement it got: true for UPDATE, false for INSERT.
            bTemp = dt.Rows.Count > 0;
            if (bTemp)
            {
                List<string> sets = new List<string>();
                for (int i = 0; i < cols.Count; i++) sets.Add(cols[i] + "=" + vals[i]);
                return "UPDATE " + table + " SET " + string.Join(",", sets) + " WHERE " + where;
            }
            return "INSERT INTO " + table + "(" + string.Join(",", cols) + ") VALUES(" + string.Join(",", vals) + ")";
        }

        /// <summary>Fills the tagged controls from the row; controls whose column the row lacks stay as they are.</summary>
        public void DR_DataReader(Control parent, DataRow row, bool b)
        {
            // A null row leaves every control unchanged.
            if (row == null) return;
            foreach (Control c in Tagged(parent))
            {
                string col = Column(c);
                if (!row.Table.Columns.Contains(col)) continue;
                object v = row[col];
                if (c is VparlblEditBox) ((VparlblEditBox)c).VparText = ObjectToString(v);
                else if (c is VparlblComboBox)
                {
                    VparlblComboBox cbo = (VparlblComboBox)c;
                    if (v is DBNull) cbo.SelectedIndex = -1;
                    else if (v is int || v is short || v is long || v is byte) cbo.FindValueMember(ObjectToInt(v));
                    else cbo.SelectedValue = v;
                }
                else if (c is VparCheckBox) ((VparCheckBox)c).Checked = ObjectToDecimal(v) != 0;
                else if (c is VparlblCalendarCombo) ((VparlblCalendarCombo)c).VparValue = v is DBNull ? DateTime.Now : ObjectToDateTime(v);
                else if (c is VparlblNumericEditBox) ((VparlblNumericEditBox)c).VparText = ObjectToDecimal(v).ToString();
                else if (c is NumericEditBox) ((NumericEditBox)c).Value = ObjectToDecimal(v);
            }
        }

        /// <summary>Empties the tagged controls: text "", combo none, unchecked, today, numbers 0.</summary>
        public void ClearControl(Control parent, bool b)
        {
            foreach (Control c in Tagged(parent))
            {
                if (c is VparlblEditBox) ((VparlblEditBox)c).VparText = "";
                else if (c is VparlblComboBox) ((VparlblComboBox)c).SelectedIndex = -1;
                else if (c is VparCheckBox) ((VparCheckBox)c).Checked = false;
                else if (c is VparlblCalendarCombo) ((VparlblCalendarCombo)c).VparValue = DateTime.Now;
                else if (c is VparlblNumericEditBox) ((VparlblNumericEditBox)c).VparText = "0";
                else if (c is NumericEditBox) ((NumericEditBox)c).Value = 0;
            }
        }

        /// <summary>Fills every VparlblComboBox that names a TableName (or an SQLQuery) from the database.</summary>
        public void SetOptions(Form form, VparCore.VparStr k)
        {
            // Every combo on the form is reached by recursing from each top-level control.
            foreach (Control c in form.Controls) Options(c, k);
        }

        private void Options(Control c, VparCore.VparStr k)
        {
            VparlblComboBox cbo = c as VparlblComboBox;
            // SQLQuery, when set, replaces the default SELECT * of TableName; a combo with a
            // TableName ends the recursion on that branch.
            if (cbo != null && !string.IsNullOrEmpty(cbo.TableName))
                cbo.DataSource = DT_DataTable(string.IsNullOrEmpty(cbo.SQLQuery) ? "SELECT * FROM " + cbo.TableName : cbo.SQLQuery, k.strKetnoi);
            else foreach (Control x in c.Controls) Options(x, k);
        }

        /// <summary>TripleDES (ECB, PKCS7) with the MD5 hash of key; Base64 in, UTF-8 out; "" when it cannot decrypt.</summary>
        public string Decrypt(string text, string key)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (TripleDES des = TripleDES.Create())
                {
                    // The 16-byte MD5 hash of the UTF-8 key is used as the TripleDES key.
                    des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.PKCS7;
                    // Invalid Base64, a wrong key that breaks the padding, and any other failure
                    // all give "".
                    byte[] data = Convert.FromBase64String(text);
                    using (ICryptoTransform t = des.CreateDecryptor())
                        return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch { return ""; }
        }
    }

    public class clsFunctionGridEx
    {
    }
}
