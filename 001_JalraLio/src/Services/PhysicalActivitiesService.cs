/*
 * Retrieves the list of physical activities with a GET that carries a bearer token and the
 * bx-application header, and returns the unexamined RestSharp response. Each call rereads
 * Config\App.ini, Config\BX.ini and Config\Proxy.ini, so edits to those files take effect on the
 * next request.
 */
using System;
using RestSharp;
using System.Net;
using JalraLio.Model;
using System.Text.RegularExpressions;
using System.IO;

namespace JalraLio.Services {
     class PhysicalActivitiesService {
        public IRestResponse PhysicalActivities(String token) {

            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            IniFile language = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            String culture = language.Read("CultureValue", "CultureInfo");
            string delimiter = "-";
            // Only the text before the first hyphen is kept: "es-ES" becomes the path segment
            // "es", and a culture with no hyphen is used in full.
            String[] substrings = Regex.Split(culture, delimiter);
            String baseUrl = ini.Read("BaseUrl", "URL");
            String url = baseUrl + "/" + substrings[0] + ini.Read("PhysicalActivities", "URL");

            var client = new RestClient(url);

            IniFile iniProxy = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string ProxyAddress = iniProxy.Read("ProxyAddress", "Proxy");
            string ProxyPort = iniProxy.Read("ProxyPort", "Proxy");
            string ProxyUserName = iniProxy.Read("ProxyUserName", "Proxy");
            string ProxyPwd = Tools.Tools.unprotectPassword(iniProxy.Read("ProxyPwd", "Proxy"));

            // "true" in any letter case enables the proxy, and int.Parse throws on a non-numeric
            // ProxyPort.
            if (iniProxy.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
            {
                client.Proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
                client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);
            }

            var request = new RestRequest(Method.GET);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("bx-application", "WinApp");
            request.AddHeader("authorization", "Bearer " + token);

            return client.Execute(request);
        }
    }
}
