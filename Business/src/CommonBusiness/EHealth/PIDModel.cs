/*
 * Request and response shapes for obtaining access tokens. GetTokenHsskInput holds the credential
 * and grant fields. GetTokenHsskOutput holds the token pair, GetTokenHsskOutputNew wraps that with
 * a code, and NGSPToken is a separate token shape.
 */
namespace Business.CommonBusiness.EHealth
{
    public class GetTokenHsskInput
    {
         public string username { get; set; }
        public string password { get; set; }
        public string grant_type { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string code { get; set; }
    }
    public class GetTokenHsskOutput
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
    }
    public class GetTokenHsskOutputResult
    {
        public string id_token { get; set; }
    }
    public class GetTokenHsskOutputNew
    {
        public string code { get; set; }
        /// <summary>
        /// Reuses GetTokenHsskOutput, so both response forms expose the same token fields.
        /// </summary>
        public GetTokenHsskOutput data { get; set; }
    }

    public class NGSPToken
    {
        public string access_token { get; set; }
        public string scope { get; set; }
        public string token_type { get; set; }
        /// <summary>
        /// expires_in is a string, so callers must parse it before treating it as a duration.
        /// </summary>
        public string expires_in { get; set; }
    }
}
