/*
 * Plain data shapes for registration records, serial numbers and licence tokens, which Newtonsoft
 * fills by property name. Token.DecryptToken turns a Base64 licence string into a Token: it loads
 * RSA key parameters from an embedded XML-serialized RSAParameters, decrypts, reads the bytes as
 * UTF-16 text and deserializes that JSON.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace IxviVex.Models
{
    public class Registration
    {
        public string emailAddress { get; set; }
        public string serialNumber { get; set; }
        public bool? hadTrial { get; set; }
        public DateTime? expiryDate { get; set; }
        public string supportContact { get; set; }
        public string supportCompany { get; set; }
        public string supportEmail { get; set; }
        public bool isActive { get; set; }
        public DateTime? lastNotificationSentDate { get; set; }
        public string token { get; set; }

        public string error { get; set; }
    }

    public class SerialNumber
    {
        public string domain { get; set; }
        public string serialNumber { get; set; }
        public DateTime? expiryDate { get; set; }
        public int? durationMonths { get; set; }
        public DateTime? createDate { get; set; }
        public bool isActive { get; set; }
        public string error { get; set; }
    }

    public class Token
    {
        public string serialNumber { get; set; }
        public string emailAddress { get; set; }
        public DateTime? expiryDate { get; set; }
        
        public static Token DecryptToken(string cypherText)
        {
            // The 4096 size only seeds a temporary key; ImportParameters replaces it with the
            // embedded one.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(4096);
            var stringReader = new System.IO.StringReader("<?xml version=\"1.0\" encoding=\"utf-16\"?><RSAParameters xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><Exponent>AQAB</Exponent><Modulus>YOUR_PUBLIC_KEY_MODULUS</Modulus></RSAParameters>");
            var serializer = new XmlSerializer(typeof(RSAParameters));
            RSAParameters rsaParams = (RSAParameters)serializer.Deserialize(stringReader);
            rsa.ImportParameters(rsaParams);
            // The false argument selects PKCS#1 v1.5 padding rather than OAEP; invalid Base64, a
            // wrong key or bad padding throws and nothing here catches it, and the plaintext must
            // be UTF-16 JSON.
            string decryptedString = Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(cypherText), false));
            return JsonConvert.DeserializeObject<Token>(decryptedString);
        }
    }
}
