/*
 * Sends a top-up result to a remote HTTP API. GetLoginToken exchanges the user name and password
 * from app settings for a bearer token, and GuiKetQuaNapTienViettelPay calls it first, then posts
 * its input with that token. Both methods read the base address from the API_RootPath setting,
 * build a new HttpClient on each call, and block on every asynchronous call through .Result.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net;
using System.Web;
using Business.CommonBusiness.DichVuTCDV;
using Model;
using Dapper;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Business.Business.DichVuTCDV
{
    public class TcdvApiBusiness : GenericBussiness<Object>
    {
        public string GetLoginToken()
        {
            string APIRootPaPath = System.Configuration.ConfigurationManager.AppSettings["API_RootPath"];
            string APIUserName = System.Configuration.ConfigurationManager.AppSettings["API_UserName"];
            string APIPassWord = System.Configuration.ConfigurationManager.AppSettings["API_PassWord"];

            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(APIRootPaPath);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The credentials go as a form-encoded body with the fields username and password,
            // posted to the relative path auth.
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", APIUserName),
                new KeyValuePair<string, string>("password", APIPassWord)
            });
            HttpResponseMessage result = client.PostAsync("auth", content).Result;
            if (result.IsSuccessStatusCode)
            {
                var jsonKetQua = result.Content.ReadAsStringAsync().Result;
                // The token is read from data.token of the JSON reply, which is deserialized as
                // KET_QUA_DANG_NHAP.
                return JsonConvert.DeserializeObject<KET_QUA_DANG_NHAP>(jsonKetQua).data.token;
            }
            // Any non-success status returns null instead of throwing, and
            // GuiKetQuaNapTienViettelPay passes that value on unchecked as the bearer value.
            return null;
        }
        public bool GuiKetQuaNapTienViettelPay(NapTienVTPayInput input)
        {
            var token = GetLoginToken();
            string APIRootPaPath = System.Configuration.ConfigurationManager.AppSettings["API_RootPath"];

            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(APIRootPaPath);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage result = client.PostAsJsonAsync("payment/naptien_vtpay", input).Result;
            if (result.IsSuccessStatusCode)
            {
                var jsonKetQua = result.Content.ReadAsStringAsync().Result;
                log.Error("response message" + jsonKetQua);
                JObject joResponse = JObject.Parse(jsonKetQua);
                // Success depends on the body as well as the status: a 2xx reply whose code field
                // is 200 still gives false, and only code 100 gives true.
                if ((int)joResponse["code"] == 100)
                {
                    return true;
                }
                else
                    return false;
            }
            // Non-success statuses are logged and reported as false, the same result as a rejected
            // code.
            log.Error("Status code" + result.StatusCode.ToString());
            return false;
        }


    }
}
