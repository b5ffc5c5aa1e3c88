/*
 * Holds licence state for a registration form and persists licence tokens per product. LoadToken
 * reads the .at file under the app-data License folder and DecryptToken turns it into a Token,
 * while SaveToken stores token text as given. RegisterViewModel keeps the loaded token as
 * currentRegistration and derives a status message and a trial flag from it and the entered email
 * address.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace IxviVex.Register
{
    public class RegisterViewModel
	{
		public string productName { get; set; }
		public string installedVersion { get; set; }

		public string formTitle
		{
			get
			{
				return "Register " + productName + " (v" + installedVersion + ")";
			}
		}

		/// <summary>
		/// The machine name and the given user name are joined with a slash and a trailing space is
		/// kept, so machine PC1 and user user1 give "PC1/user1 ".
		/// </summary>
		public static string GetUsername(string ActUsername)
		{
			return Environment.MachineName + "/" + ActUsername + " ";
		}

		public Token currentRegistration { get; set; }

		/// <summary>
		/// Checks run in order: token email different from the entered one, then expiry before
		/// today, then a current expiry labelled trial or serial by whether a serial number exists;
		/// no token, or a token without expiry, gives "unregistered". The email comparison is exact
		/// and case-sensitive, so a null entered address with a non-blank token email reads as
		/// invalid.
		/// </summary>
		public string registrationStatus
		{
			get
			{
				if (currentRegistration != null)
				{
					if (!String.IsNullOrWhiteSpace(currentRegistration.emailAddress)
						&& !currentRegistration.emailAddress.Equals(emailAddress))
						return "invalid registration token";
					if (currentRegistration.expiryDate.HasValue && (currentRegistration.expiryDate.Value < DateTime.Today))
						return "serial number " + currentRegistration.serialNumber + " expired on " + currentRegistration.expiryDate.Value.ToString("d");
					if (currentRegistration.expiryDate.HasValue)
					{
						if (String.IsNullOrWhiteSpace(currentRegistration.serialNumber))
							return "trial valid until " + currentRegistration.expiryDate.Value.ToString("d");
						else
							return "serial number " + currentRegistration.serialNumber + " valid until " + currentRegistration.expiryDate.Value.ToString("d");
					}
				}
				return "unregistered";
			}
		}

		public bool isInTrial
		{
			get
			{
				if (currentRegistration != null)
				{
					// Trial means an expiry date with no serial number; an expired trial still
					// returns true here.
					if (currentRegistration.expiryDate.HasValue && String.IsNullOrWhiteSpace(currentRegistration.serialNumber))
						return true;
				}
				return false;
			}
		}

		public string productId { get; set; }
		public string emailAddress { get; set; }
		public string newSerialNumber { get; set; }
		public string newRegistrationToken { get; set; }
	}

	public class Token
    {
		public string registrationStatus
		{
			get
			{
				if (!String.IsNullOrWhiteSpace(emailAddress) && !emailAddress.Equals(emailAddress))
					return "invalid registration token";
				// An expiry of today is not earlier than today, so it reports "valid until" rather
				// than expired.
				if (expiryDate.HasValue && (expiryDate.Value < DateTime.Today))
					return "serial number " + serialNumber + " expired on " + expiryDate.Value.ToString("d");
				if (expiryDate.HasValue)
				{
					if (String.IsNullOrWhiteSpace(serialNumber))
						return "trial valid until " + expiryDate.Value.ToString("d");
					else
						return "serial number " + serialNumber + " valid until " + expiryDate.Value.ToString("d");
				}
				return "unregistered";
			}
		}

		public string serialNumber { get; set; }
        public string emailAddress { get; set; }
        public DateTime? expiryDate { get; set; }

        /// <summary>
        /// Three-state result: null when no expiry is set, true only when expiry is after today, so
        /// an expiry of today returns false.
        /// </summary>
        public bool? IsValid()
        {
            if (expiryDate.HasValue)
            {
                if (expiryDate.Value > DateTime.Today)
                    return true;
                return false;
            }
            return null;
        }

        public static Token DecryptToken(string cypherText)
		{
			// Blank input returns null without decrypting; otherwise decryption and JSON errors
			// propagate to the caller.
			if (!string.IsNullOrWhiteSpace(cypherText))
			{
				string decryptedString = DecryptText(cypherText);
				return JsonConvert.DeserializeObject<Token>(decryptedString);
			}
			return null;
		}

		public static Token LoadToken(string productName)
		{
			// The file name is the product name plus .at inside a License folder resolved by
			// getAppDataFileName, the same path SaveToken writes.
			var tokenPath = ActLibrary.getAppDataFileName("License\\" + productName + ".at");
			if (File.Exists(tokenPath))
			{
				string cypherText = File.ReadAllText(tokenPath);
				return DecryptToken(cypherText);
			}
			return null;
		}

		public static void SaveToken(string productName, string tokenText)
		{
			var tokenPath = ActLibrary.getAppDataFileName("License\\" + productName + ".at");
			if (!Directory.Exists(Path.GetDirectoryName(tokenPath))) Directory.CreateDirectory(Path.GetDirectoryName(tokenPath));
			// The text is written as given, with no encryption here, overwriting any earlier token
			// for the product.
			File.WriteAllText(tokenPath, tokenText);
		}

		private static string DecryptText(string cypherText)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(4096);
            var stringReader = new System.IO.StringReader("<?xml version=\"1.0\" encoding=\"utf-16\"?><RSAParameters xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><Exponent>AQAB</Exponent><Modulus>YOUR_KEY_MODULUS</Modulus><P>YOUR_KEY_P</P><Q>YOUR_KEY_Q</Q><DP>YOUR_KEY_DP</DP><DQ>YOUR_KEY_DQ</DQ><InverseQ>YOUR_KEY_INVERSEQ</InverseQ><D>YOUR_KEY_D</D></RSAParameters>");
            var serializer = new XmlSerializer(typeof(RSAParameters));
            RSAParameters rsaParams = (RSAParameters)serializer.Deserialize(stringReader);
            rsa.ImportParameters(rsaParams);
            // Uses PKCS#1 v1.5 padding (the false argument) and reads the plaintext as UTF-16.
            return Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(cypherText), false));
        }
    }
}
