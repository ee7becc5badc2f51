using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Encrypts the values that are stored or sent as text (passwords, licence keys, install
    /// stamps, task configuration): AES through ConsoleConfig.EncryptData under one fixed
    /// passphrase, as Base64. Each call reports failure instead of throwing, so callers can keep a
    /// value that was never encrypted as it is.
    /// </summary>
    public static class MsiHelper
    {
        private const string m_passphrase = "MSIHELPER_PASSPHRASE_PLACEHOLDER";

        private static Tracing m_tracer = new Tracing("CoreConsole", "MsiHelper");

        public static bool EncryptString(string plainText, out string encryptedText)
        {
            encryptedText = string.Empty;
            try
            {
                encryptedText = ConsoleConfig.EncryptData(plainText, m_passphrase);
                return true;
            }
            catch (Exception ex)
            {
                m_tracer.Trace(ex, "EncryptString failed");
                return false;
            }
        }

        /// <summary>
        /// Leaves decryptedText unchanged when encryptedText is not something EncryptString made.
        /// </summary>
        public static bool DecryptString(string encryptedText, ref string decryptedText)
        {
            try
            {
                decryptedText = ConsoleConfig.DecryptData(encryptedText, m_passphrase);
                return true;
            }
            catch (Exception ex)
            {
                m_tracer.Trace(ex, "DecryptString failed");
                return false;
            }
        }
    }
}
