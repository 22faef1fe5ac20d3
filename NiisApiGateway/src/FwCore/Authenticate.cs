using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Business.CommonHelper;
using NiisApiGateway.Models;
using Newtonsoft.Json.Linq;

namespace NiisApiGateway.FwCore
{
    /// <summary>
    /// Gets a login's token from this service's own OAuth endpoint (OAUTH_URL:OAUTH_PORT/oauth/token,
    /// password grant): the client id is the user's id, which the token carries as its userId claim;
    /// the client secret is the subscriber secret, which the token endpoint asks of every caller.
    /// </summary>
    public static class Authenticate
    {
        private static readonly HttpClient Client = new HttpClient();

        public static async Task<LoginResultModel> CreateToken(NguoiDung user, string password)
        {
            var url = HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter + AppSettingsHelper.Get<string>("OAUTH_URL")
                + ":" + AppSettingsHelper.Get<int>("OAUTH_PORT") + "/oauth/token";
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", user.ten_dang_nhap },
                { "password", password ?? string.Empty },
                { "client_id", user.nguoi_dung_id.ToString() },
                { "client_secret", AppSettingsHelper.Get<string>("as:SubscriberSecret") }
            });
            var response = await Client.PostAsync(url, form).ConfigureAwait(false);
            var json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            return new LoginResultModel
            {
                user_info = user,
                Token = (string)json["access_token"],
                TokenType = (string)json["token_type"]
            };
        }
    }
}
