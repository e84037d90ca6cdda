/*
 * Submits a password-reset request as JSON by POST and returns the RestSharp response as is.
 * Unlike the other language-prefixed calls, it sends no authorization or bx-application header,
 * only cache-control and content-type.
 */
using System;
using JalraLio.Model;
using RestSharp;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace JalraLio.Services
{
    class ResetPasswordService
    {
        public IRestResponse resetPassword(ResetPassword req) {
                      

            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            IniFile language = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            String culture = language.Read("CultureValue", "CultureInfo");
            string delimiter = "-";
            String[] substrings = Regex.Split(culture, delimiter);
            String baseUrl = ini.Read("BaseUrl", "URL");
            // The URL is BaseUrl, then "/", then "it" for culture "it-IT", then the ResetPassword
            // value, with no separator added before that last part.
            String url = baseUrl + "/" + substrings[0] + ini.Read("ResetPassword", "URL");

            var client = new RestClient(url);

            IniFile iniProxy = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string ProxyAddress = iniProxy.Read("ProxyAddress", "Proxy");
            string ProxyPort = iniProxy.Read("ProxyPort", "Proxy");
            string ProxyUserName = iniProxy.Read("ProxyUserName", "Proxy");
            string ProxyPwd = Tools.Tools.unprotectPassword(iniProxy.Read("ProxyPwd", "Proxy"));

            // The proxy and its credentials are set only when ProxyUsed is "true" in any letter
            // case. The password goes through Tools.Tools.unprotectPassword before use.
            if (iniProxy.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
            {
                client.Proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
                client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);
            }

            var request = new RestRequest(Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");
            request.AddJsonBody(req);

            return client.Execute(request);
        }
    }
}
