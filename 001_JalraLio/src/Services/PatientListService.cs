/*
 * Fetches the patient list with an authenticated GET and returns the raw RestSharp response
 * without checking its status. The URL is BaseUrl from Config\App.ini, a slash, the language code
 * and the PatientList path. The language code is the part of CultureValue in Config\BX.ini before
 * the first hyphen, so "de-DE" yields "de", and a value with no hyphen is used whole. Proxy
 * settings from Config\Proxy.ini apply only when ProxyUsed reads "true" in any letter case.
 */
using System;
using RestSharp;
using System.Net;
using JalraLio.Model;
using System.Text.RegularExpressions;
using System.IO;

namespace JalraLio.Services {
     class PatientListService {
        public IRestResponse PatientList(String token) {

            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            IniFile language = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            String culture = language.Read("CultureValue", "CultureInfo");
            string delimiter = "-";
            String[] substrings = Regex.Split(culture, delimiter);
            String baseUrl = ini.Read("BaseUrl", "URL");
            String url = baseUrl + "/" + substrings[0] + ini.Read("PatientList", "URL");

            var client = new RestClient(url);

            IniFile iniProxy = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string ProxyAddress = iniProxy.Read("ProxyAddress", "Proxy");
            string ProxyPort = iniProxy.Read("ProxyPort", "Proxy");
            string ProxyUserName = iniProxy.Read("ProxyUserName", "Proxy");
            string ProxyPwd = Tools.Tools.unprotectPassword(iniProxy.Read("ProxyPwd", "Proxy"));

            if (iniProxy.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
            {
                client.Proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
                client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);
            }

            var request = new RestRequest(Method.GET);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("bx-application", "WinApp");
            // The token goes after "Bearer " unchecked, and the request carries no body.
            request.AddHeader("authorization", "Bearer " + token);

            return client.Execute(request);
        }
    }

   
}
