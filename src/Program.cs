/*
 * Runs a licence check before anything else, then shows the login dialog, builds the session
 * object from its choices and runs the main form. Register reads the registration file under
 * Systems, decrypts the stored CPU id and registration code, and compares that id with the current
 * machine's CPU id. The registration code travels back to Main through a ref parameter and is
 * passed on to the main form. Any exception escaping the login or main-form path is shown in the
 * error form together with that code.
 */
using System;
using System.Windows.Forms;
using VparLib;

namespace VPAR
{
    static class Program
    {   
        /// <summary>
        /// Key passed to ftn.Decrypt for both the registration code and the stored CPU id read from
        /// Ma.bsc.
        /// </summary>
        private const string sPublicKey = "<DECRYPTION_KEY>";

        /// <summary>
        /// Điểm đầu vào chính cho ứng dụng.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Starts empty and is filled by Register through ref, so the error form shows whatever
            // value was reached before a failure.
            string sMaPM="";

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // TrimEnd keeps the backslash from doubling when StartupPath already ends with
                // one; the same path goes to both the login form and VparStr.
                string strPath = Application.StartupPath.TrimEnd('\\') + "\\LOGINSQL.BSC";

                // When Register returns false, Main exits without showing the login form.
                if (!Register(ref sMaPM)) return; //Khai bao thông tin máy chủ

                VparFromD.frmLogin frmLG = new VparFromD.frmLogin(strPath);
                if (frmLG.ShowDialog() == DialogResult.OK)
                {
                    VparCore.VparStr k = new VparCore.VparStr(frmLG.Taikhoan, strPath, frmLG.iMau);
                    // With iSql 0, "\SQLEXPRESS" is removed from the connection string, so the
                    // server name is used without that instance suffix.
                    if (frmLG.iSql == 0)
                    {
                        k.strKetnoi = k.strKetnoi.Replace("\\SQLEXPRESS", "");
                    }
                    // Values 0, 1 and 2 pick the VN, EN and JP folders; any other value leaves
                    // strDuongdan as VparStr set it.
                    if (frmLG.iLanguage == 0)
                    {
                        k.strDuongdan = Application.StartupPath + "\\Language\\VN\\";
                    }
                    else if (frmLG.iLanguage == 1)
                    {
                        k.strDuongdan = Application.StartupPath + "\\Language\\EN\\";
                    }
                    else if (frmLG.iLanguage == 2)
                    {
                        k.strDuongdan = Application.StartupPath + "\\Language\\JP\\";
                    }
                    Application.Run(new frmMainClient(k,sMaPM));
                }
            }
            catch (Exception erro)
            {
                // Catches failures from the login form, VparStr construction and the main form's
                // run; Register handles its own exceptions.
                VparFromD.frmError f = new VparFromD.frmError();
                f.sError = erro.Message;
                f.sNoidung = "Có lổi ở đâu đó"+"\nBạn hảy gửi thông báo đến nhà cung cấp.";

                f.sMaKH = sMaPM;
                f.ShowDialog();
            }
        }
        // KIem tra thong tin ve dang ky bản quyền phần mềm
        static private bool Register(ref string _sMaPM)
        {
            // Returns true only when the CPU id is empty or matches the decrypted id stored in
            // Ma.bsc; every failure path returns false.
            VparLib.VparFunction ftn = new VparFunction();
            bool bCheckReg = false;
            try
            {
                string path = Application.StartupPath + "\\Systems\\Ma.bsc";
                if (!System.IO.File.Exists(path))
                {
                    VparFromD.frmMessage f = new VparFromD.frmMessage();
                    f.sMessage = "V par chưa được đăng ký. Bạn hãy vào \n“ khai bao dang ky “ để thực hiện";
                    f.sTieude = "Thông báo V par DB";
                    f.sNamePath = Application.StartupPath + "\\Images\\1.gif";
                    f.ShowDialog();
                    return false;
                }
                // Tạo hàm mã hóa với mã khóa này
                Encrypt.Encrypt Ct = new Encrypt.Encrypt();
                VparFromD.getCPU cpu = new VparFromD.getCPU();
                string strCPUID = cpu.GetCPUId();
                // An empty CPU id returns true without reading Ma.bsc; _sMaPM is then decrypted
                // from the value the caller passed in.
                if (strCPUID == null || strCPUID.Equals("")) //Loại bỏ máy ảo
                {
                    _sMaPM = ftn.Decrypt(_sMaPM, sPublicKey);
                    bCheckReg = true;
                    return true;
                }

                // Ma.bsc is read line by line: the third line is the encrypted registration code
                // and the fifth the encrypted CPU id; the first, second and fourth lines are read
                // but not used here.
                System.IO.StreamReader fs = System.IO.File.OpenText(path);
                string sMa =  fs.ReadLine();
                string sCpu = fs.ReadLine();
                _sMaPM = fs.ReadLine();
                // Để đăng ký thêm bớt CPU
                string sCpuOld = fs.ReadLine();
                string srtCPUID = fs.ReadLine();
                fs.Close();
                _sMaPM = ftn.Decrypt(_sMaPM, sPublicKey);
                srtCPUID = ftn.Decrypt(srtCPUID, sPublicKey);

                // Comparison ignores case, so "bfebfbff" and "BFEBFBFF" match.
                if (strCPUID.ToUpper().Equals(srtCPUID.ToUpper())) bCheckReg=true;                
                else
                {
                    VparFromD.frmMessage f = new VparFromD.frmMessage();
                    f.sMessage = "V par chưa được đăng ký. Bạn hãy vào \n“ khai bao dang ky “ để thực hiện";
                    f.sTieude = "Thông báo V par DB";
                    f.sNamePath = Application.StartupPath + "\\Images\\1.gif";
                    f.ShowDialog();
                    // On a mismatch the registration program is started by bare file name, and
                    // startup stops.
                    System.Diagnostics.Process.Start("DANGKY.EXE");
                    return false;
                }
                return bCheckReg;
            }
            catch { return bCheckReg; }
        }
    }
}
