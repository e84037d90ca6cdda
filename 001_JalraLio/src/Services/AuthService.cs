/*
 * Posts login credentials as JSON to a URL read from Config\App.ini and returns the raw RestSharp
 * response. When Config\Proxy.ini switches the proxy on, the request goes through it. Nothing here
 * inspects the status or the body.
 */
using System;
using JalraLio.Model;
using RestSharp;
using System.Net;
using System.Net.Http;
using System.IO;

namespace JalraLio.Services
{
    class AuthService
    {
        public IRestResponse login_check(AuthModel auth) {
            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            string IniUrl = ini.Read("BaseUrl", "URL");
            string IniCheck = ini.Read("Login_Check", "URL");
            // BaseUrl and Login_Check are joined with no separator and no language segment, unlike
            // the URLs built by the other service calls.
            var client = new RestClient(IniUrl + IniCheck);

            IniFile iniProxy = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string ProxyAddress = iniProxy.Read("ProxyAddress", "Proxy");
            string ProxyPort = iniProxy.Read("ProxyPort", "Proxy");
            string ProxyUserName = iniProxy.Read("ProxyUserName", "Proxy");
            string ProxyPwd = Tools.Tools.unprotectPassword(iniProxy.Read("ProxyPwd", "Proxy"));

            // Only "true" in any letter case turns the proxy on, and int.Parse throws if ProxyPort
            // is not numeric.
            if (iniProxy.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
            {
                client.Proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
                client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);
            }

            var request = new RestRequest(Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");
            request.AddJsonBody(auth);

            return client.Execute(request);
        }
    }
}
