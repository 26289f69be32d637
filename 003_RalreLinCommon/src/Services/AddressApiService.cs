using System;
using System.Collections.Generic;
using System.Net;
using RalreLin.Common.Authentication;
using RalreLin.Services.Contracts;

namespace RalreLin.Common.Services
{
    /// <summary>
    /// Client of the address APIs: GET {url}status gives the API's definition and POST
    /// {url}entries/search with an EntryFilter gives the matching entries. Sources with
    /// AuthRequired get the signed-in user's bearer token.
    /// </summary>
    public class AddressApiService : IAddressApiService
    {
        private readonly IAuthenticationContext _authenticationContext;

        public AddressApiService(IAuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
        }

        public ApiDefinition GetStatus(string url)
        {
            var baseUrl = WithSlash(url);
            var request = JsonRequest.Create(baseUrl + "status", "GET");
            var definition = Call<ApiDefinition>(request);

            if (definition == null)
            {
                throw new ApiException(ApiErrorCode.InvalidResponseException, "Empty status of " + baseUrl);
            }

            definition.Url = url;
            return definition;
        }

        public List<Entry> Search(ApiDefinition apiDefinition, EntryFilter filter)
        {
            var token = apiDefinition.AuthRequired ? _authenticationContext.AccessToken : null;
            var request = JsonRequest.Create(WithSlash(apiDefinition.Url) + "entries/search", "POST", token);
            JsonRequest.WriteBody(request, filter);

            return Call<List<Entry>>(request) ?? new List<Entry>();
        }

        /// <summary>
        /// No answer at all is a ConnectionException, an error status or a body that is not
        /// JSON an InvalidResponseException.
        /// </summary>
        private static T Call<T>(HttpWebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                {
                    return JsonRequest.Read<T>(response);
                }
            }
            catch (WebException e) when (e.Response == null)
            {
                throw new ApiException(ApiErrorCode.ConnectionException, e.Message, e);
            }
            catch (WebException e)
            {
                e.Response.Dispose();
                throw new ApiException(ApiErrorCode.InvalidResponseException, e.Message, e);
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                throw new ApiException(ApiErrorCode.InvalidResponseException, e.Message, e);
            }
        }

        private static string WithSlash(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("No address of the API.", nameof(url));
            }

            url = url.Trim();
            return url.EndsWith("/") ? url : url + "/";
        }
    }
}
