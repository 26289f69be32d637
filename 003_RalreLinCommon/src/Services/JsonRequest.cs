/*
 * Shared helpers for speaking JSON over HttpWebRequest. Create builds a request with its method,
 * accept header, timeout and an optional bearer token. WriteBody serialises an object into the
 * request body, and Read turns the response into a typed object. Sending and reading use the same
 * SerializerSettings, so property names are cased the same both ways.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// JSON over HttpWebRequest for the sign-in and address APIs: bodies and answers in camel
    /// case, null properties left out.
    /// </summary>
    internal static class JsonRequest
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public static HttpWebRequest Create(string url, string method, string accessToken = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            // The timeout is in milliseconds, so this is 30 seconds.
            request.Timeout = 30000;

            // A null or empty token leaves the request with no Authorization header.
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
            }

            return request;
        }

        public static void WriteBody(HttpWebRequest request, object body)
        {
            request.ContentType = "application/json; charset=utf-8";
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, SerializerSettings));
            // ContentLength is the UTF-8 byte count, not the character count, and it is set before
            // the stream is opened. WriteBody has to run before the response is requested.
            request.ContentLength = bytes.Length;

            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public static T Read<T>(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), SerializerSettings);
            }
        }
    }
}
