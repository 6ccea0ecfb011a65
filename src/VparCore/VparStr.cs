// The maker's library VparCore (the session of a logged-in account), written for this project.
using System;
using System.Data.SqlClient;
using System.IO;

namespace VparCore
{
    public struct VparStr
    {
        public string strKetnoi;   // connection string; names the \SQLEXPRESS instance (Program may remove it)
        public int intTaikhoan;    // ID_DTTC of the logged-in account
        public string strDuongdan; // language folder, set by Program
        public int iMau;           // colour chosen at login

        public VparStr(string Taikhoan, string strPath, int iMau)
        {
            this.iMau = iMau;
            strDuongdan = "";
            strKetnoi = ReadKetnoi(strPath);
            intTaikhoan = 0;
            using (SqlConnection cnn = new SqlConnection(strKetnoi))
            using (SqlCommand cmd = new SqlCommand("SELECT ID_DTTC FROM DM_DTTC WHERE TAIKHOAN=@TAIKHOAN", cnn))
            {
                cmd.Parameters.AddWithValue("@TAIKHOAN", Taikhoan ?? "");
                cnn.Open();
                intTaikhoan = new VparLib.VparFunction().ObjectToInt(cmd.ExecuteScalar());
            }
        }

        /// <summary>Builds the connection string from the settings file: lines Key=Value (Server,
        /// Database, User, Password, or any other SqlClient keyword); '#' starts a comment line.</summary>
        internal static string ReadKetnoi(string strPath)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            foreach (string line in File.ReadAllLines(strPath))
            {
                int i = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || i <= 0) continue;
                string key = line.Substring(0, i).Trim();
                b[key.Equals("User", StringComparison.OrdinalIgnoreCase) ? "User ID" : key] = line.Substring(i + 1).Trim();
            }
            return b.ConnectionString;
        }
    }
}

namespace Encrypt
{
    public class Encrypt
    {
    }
}
