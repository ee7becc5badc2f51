/*
 * Validates a license string through a native library. The string is converted to a
 * zero-terminated ASCII char array, and the native routine reports its result as a bool while
 * filling in the expiry flag, license type and days to expiry through the ref parameters. Any
 * exception produces a false result.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    public static class PowerSaveLiscenseManager
    {
        [DllImport("PSTVC.dll", EntryPoint = "ValidateLicense", SetLastError = false, 
        CharSet = CharSet.Ansi, ExactSpelling = false)]
        private static extern bool ValidateLicense(
        char[] i_plicense ,ref bool bExpired, ref int nLicenseType, ref int nLicenseExpiryDays);


        public static bool _ValidateLicense(string i_strlicense, ref bool o_bExpired, ref int o_nLicenseType, ref int o_nLicenseExpiryDays )
        {
            bool bRetVal = false;
            // If conversion or the native call throws, for example on a null string or an
            // unloadable library, bRetVal stays false.
            try
            {
                char[] charlicense = UnicodeToAnsiString(i_strlicense);
                bRetVal = ValidateLicense(charlicense, ref o_bExpired, ref o_nLicenseType, ref o_nLicenseExpiryDays);
                
            }
            catch (System.Exception e)
            {
                String msg = e.Message;
            }

            return bRetVal;
        }

        private static char[] UnicodeToAnsiString(string strUnicodeString)
        {
            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();

            System.Text.Encoder enc = ascii.GetEncoder();

            // One extra slot keeps the last byte zero as a terminator; for "ABC" the buffer holds
            // four bytes, the last being 0.
            Byte[] bytes = new Byte[strUnicodeString.Length + 1];

            var charArray = strUnicodeString.ToCharArray();
            // ASCIIEncoding replaces characters above 127 with '?'.
            enc.GetBytes(charArray, 0, strUnicodeString.Length, bytes, 0, true);

            return ascii.GetChars(bytes);
        }
    }
}
