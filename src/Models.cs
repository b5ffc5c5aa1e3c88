/*
 * Sends registration and trial requests as JSON POSTs to one licensing endpoint and maps a
 * successful reply to a registration model. Both request methods build a Registration and
 * serialize it without null properties. They post it through the inherited PostHttpResponse,
 * deserialize the body on a success status code, and otherwise return null.
 */
using Newtonsoft.Json;
using System;

namespace IxviVex
{
    class Registrations : RestAPI
    {
        private static string baseUrl = "https://api.licensing.example/Registrations/";

        public static async System.Threading.Tasks.Task<Models.Registration> RegisterSerialNumber(string emailAddress, string serialNumber, string productId = "<PRODUCT_ID>")
        {
            var url = $"{baseUrl}Registration";

            var requestData = new Registration
            {
                emailAddress = emailAddress,
                serialNumber = serialNumber,
                productId = productId
            };

            // Ignoring nulls keeps unset fields such as hadTrial, expiryDate or token out of the
            // request body, so only the identifying fields that were given are sent.
            var jsonData = JsonConvert.SerializeObject(requestData
                            , Formatting.None
                            , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            var response = await PostHttpResponse(url, null, jsonData);

            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Models.Registration>(json);
            }
            return null;
        }

        /// <summary>
        /// Leaves serialNumber unset, so with nulls ignored the posted body carries just the email
        /// address and product id.
        /// </summary>
        public static async System.Threading.Tasks.Task<Models.Registration> StartTrial(string emailAddress, string productId = "<PRODUCT_ID>")
        {
            var url = $"{baseUrl}Registration";

            var requestData = new Registration
            {
                emailAddress = emailAddress,
                productId = productId
            };

            var jsonData = JsonConvert.SerializeObject(requestData
                            , Formatting.None
                            , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            var response = await PostHttpResponse(url, null, jsonData);

            string json = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<Models.Registration>(json);
            }

            return null;
        }

        public static void ValidateRegistration(string encryptedToken)
        {

        }
    }

    /// <summary>
    /// Serves as both request payload and reply shape for registration calls. Its flags and dates
    /// are nullable so a request can leave them null, and serialization with nulls ignored then
    /// drops them from the body.
    /// </summary>
    public class Registration
    {
        public string emailAddress { get; set; }
        public string serialNumber { get; set; }
        public string productId { get; set; }
        public bool? hadTrial { get; set; }
        public DateTime? expiryDate { get; set; }
        public string supportContact { get; set; }
        public string supportCompany { get; set; }
        public string supportEmail { get; set; }
        public bool? isActive { get; set; }
        public DateTime? lastNotificationSentDate { get; set; }
        public string token { get; set; }
        public string error { get; set; }
    }
}
