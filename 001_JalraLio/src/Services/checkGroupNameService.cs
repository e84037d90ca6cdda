/*
 * Asks the server about a group name by POSTing a Model.Group as JSON with a bearer token, and
 * returns the raw RestSharp response for the caller to interpret. Every call rebuilds the client
 * from the ini files under Config in the current working directory, so a different working
 * directory changes which files are read.
 */
using System;
using JalraLio.Model;
using RestSharp;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace JalraLio.Services
{
    class checkGroupNameService
    {
        public IRestResponse checkGroupName(Model.Group groupName, String token)
        {

            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            IniFile language = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            String culture = language.Read("CultureValue", "CultureInfo");
            string delimiter = "-";
            String[] substrings = Regex.Split(culture, delimiter);
            String baseUrl = ini.Read("BaseUrl", "URL");
            // The language segment is CultureValue up to its first hyphen, so "nl-NL" gives "nl",
            // and the CheckGroupName value is appended directly after it.
            String url = baseUrl + "/" + substrings[0] + ini.Read("CheckGroupName", "URL");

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

            var request = new RestRequest(Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("bx-application", "WinApp");
            // The token is inserted after "Bearer " without any check here.
            request.AddHeader("authorization", "Bearer " + token);
            request.AddJsonBody(groupName);

            return client.Execute(request);
        }
    }
}
