/*
 * Creates a patient by POSTing a newMeasurement object as JSON to the NewPatient endpoint, with
 * the same bearer-token and bx-application headers as the measurement upload. The response is
 * returned unexamined, so the caller handles the status and body.
 */
using System;
using JalraLio.Model;
using RestSharp;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace JalraLio.Services
{
    class newPatientService
    {
        public IRestResponse newPatient(newMeasurement _newMeasurement, String token)
        {
            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            IniFile language = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            String culture = language.Read("CultureValue", "CultureInfo");
            string delimiter = "-";
            String[] substrings = Regex.Split(culture, delimiter);
            String baseUrl = ini.Read("BaseUrl", "URL");
            // The URL is BaseUrl, a slash, the language code and the NewPatient path. The language
            // code is CultureValue before its first hyphen, so "pt-BR" gives "pt".
            String url = baseUrl + "/" + substrings[0] + ini.Read("NewPatient", "URL");

            var client = new RestClient(url);

            IniFile iniProxy = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string ProxyAddress = iniProxy.Read("ProxyAddress", "Proxy");
            string ProxyPort = iniProxy.Read("ProxyPort", "Proxy");
            string ProxyUserName = iniProxy.Read("ProxyUserName", "Proxy");
            string ProxyPwd = Tools.Tools.unprotectPassword(iniProxy.Read("ProxyPwd", "Proxy"));

            // The proxy applies only when ProxyUsed is "true" in any letter case, and int.Parse
            // throws on a non-numeric ProxyPort.
            if (iniProxy.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
            {
                client.Proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
                client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);
            }


            var request = new RestRequest(Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("bx-application", "WinApp");
            request.AddHeader("authorization", "Bearer " + token);
            // The whole newMeasurement object is serialized as the body, not just its patient
            // fields.
            request.AddJsonBody(_newMeasurement);

            return client.Execute(request);
        }
    }
}
