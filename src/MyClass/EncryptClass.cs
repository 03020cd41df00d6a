using System.Security.Cryptography;
using System.Text;

namespace seltalor.MyClass
{
    /// <summary>
    /// MD5 helpers: content fingerprints (GetMd5) and the machine/verification codes sent to the
    /// licence server (GetMC, GetVC).
    /// </summary>
    public class EncryptClass
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text; intLength 16 gives the middle 16 characters.
        /// </summary>
        public static string GetMd5(string strText, int intLength = 32)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytHash = md5.ComputeHash(Encoding.UTF8.GetBytes(strText ?? ""));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytHash) sb.Append(b.ToString("x2"));
                string strHash = sb.ToString();
                return intLength == 16 ? strHash.Substring(8, 16) : strHash;
            }
        }

        /// <summary>
        /// Machine code of this computer, from the serial number and model of its hard disk.
        /// </summary>
        public static string GetMC(string strDiskSN, string strDiskModel)
        {
            return GetMd5((strDiskSN ?? "").Trim() + "|" + (strDiskModel ?? "").Trim()).ToUpper();
        }

        /// <summary>
        /// Verification code sent with a registration: binds the software id, machine code,
        /// software serial number and disk serial number together.
        /// </summary>
        public static string GetVC(string strSoftwareID, string strMC, string strSoftwareSN, string strDiskSN)
        {
            return GetMd5(strSoftwareID + "|" + strMC + "|" + strSoftwareSN + "|" + strDiskSN).ToUpper();
        }
    }
}
