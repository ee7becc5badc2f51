using System;
using System.Security.Cryptography;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// Helper class that handles encryption and decryption of local data for the current user.
	/// </summary>
	///
	internal class DataStoreCryptoHelper
	{
		private const string errStringDecrypt = "Unable to decrypt ConnectionInfo data, probably the data has been corrupted. Exception message: {0}.";
		private const string errStringNullField = "Unable to retrieve ConnectionInfo data: there was an empty field that shouldn't have been null. Probably the stored data has been corrupted.";

		/// <summary>
		/// Decrypt using ProtectedData
		/// </summary>
		/// <param name="encrypted">data to decrypt</param>
		/// <returns>decrypted unencrypted</returns>
		public static bool GetDecrypted(byte[] encrypted, out string unencrypted)
		{
			// Returns false with a null output when the input is null or cannot be decrypted;
			// other exception types are not caught.
			bool result = false;
			unencrypted = null;
			//Decrypt the password
			if (encrypted != null)
			{
				try
				{
					// Needs the same entropy, this console's GUID, and the same user that
					// encrypted the data, so a changed ConsoleGuid makes stored data unreadable.
					byte[] unencryptedDatastream = ProtectedData.Unprotect(encrypted, GetThisMachineGuid(), DataProtectionScope.CurrentUser);

					// UTF-8 on both sides, so non-ASCII characters round-trip and ASCII-only
					// data reads the same as before.
					unencrypted = Encoding.UTF8.GetString(unencryptedDatastream);
					result = true;
				}
				catch (CryptographicException e)
				{
					m_tracing.Warning(string.Format(errStringDecrypt, e.Message));
				}
			}
			return result;
		}

		/// <summary>
		/// Encrypt using ProtectedData
		/// </summary>
		/// <param name="toEncrypt"></param>
		/// <returns></returns>
		public static byte[] GetEncrypted(String toEncrypt)
		{
			// A null input returns null instead of throwing.
			byte[] result = null;
			if (toEncrypt != null)
			{
				byte[] bsToEncrypt = Encoding.UTF8.GetBytes(toEncrypt);
				result = ProtectedData.Protect(bsToEncrypt, GetThisMachineGuid(),
					DataProtectionScope.CurrentUser);
			}
			return result;
		}

		/// <summary>
		/// Get the guid for this machine
		/// </summary>
		/// <returns>The GUID of this machine</returns>
		protected static byte[] GetThisMachineGuid()
		{
			// The ASCII bytes of the GUID's string form are used as the DPAPI entropy, so the
			// string format must stay the same between encrypt and decrypt.
			WorkstationId consoleGuid = ConsoleConfig.ConsoleGuid;
			return Encoding.ASCII.GetBytes(consoleGuid.ToString());
		}

		private static Tracing m_tracing = new Tracing("DataStoreCryptoHelper", "Enterprise Console"); 
	}
}
