/*
 * Collects serial data from a port manager, cuts the accumulated text into fixed-width measurement
 * fields, and posts the resulting record to a language-specific endpoint with a bearer token. The
 * constructor wires the data event to a handler that appends every chunk to _dataRecieved. The
 * buffer grows across events until parsedataReceived reads it and resets it to empty. start picks
 * the current port from Tools.Tools.setPort and begins listening, and close stops and disposes the
 * manager.
 */
using JalraLio.Model;
using JalraLio.Tools;
using System;
using ListenerBluetooth;
using RestSharp;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace JalraLio.Services
{
    class NewMeasurementService : MainWindow
    {

        public ListenerBluetooth.SerialPortManager _spManager;
        /// <summary>
        /// Raw text buffer that the serial event handler appends to and parsedataReceived empties
        /// at its end. It stays null until the first chunk arrives.
        /// </summary>
        public string _dataRecieved;

        public NewMeasurementService()
        {
            _spManager = new ListenerBluetooth.SerialPortManager();
            _spManager.NewSerialDataRecieved += new EventHandler<SerialDataEventArgs>(_spManager_NewSerialDataRecieved);
            // The port is chosen once here and checked again in start, in case setPort returns a
            // different name by then.
            _spManager.CurrentSerialSettings.PortName = Tools.Tools.setPort();
        }

        private void _spManager_NewSerialDataRecieved(object sender, SerialDataEventArgs e)
        {
            // Chunks are joined in arrival order, so a message split across several events is
            // rebuilt here.
            _dataRecieved += e.Data;
        }

        public void start()
        {
            // Either branch ends with the port name equal to setPort(), and it is reassigned only
            // when it is empty or differs.
            if (_spManager.CurrentSerialSettings.PortName == "")
            {
                _spManager.CurrentSerialSettings.PortName = Tools.Tools.setPort();
            }
            else
            {
                if (_spManager.CurrentSerialSettings.PortName != Tools.Tools.setPort())
                {
                    _spManager.CurrentSerialSettings.PortName = Tools.Tools.setPort();
                }
            }

            _spManager.StartListening();
        }

        public void close()
        {
            // Disposing releases the port; the next start opens it anew.
            _spManager.StopListening();
            _spManager.Dispose();
        }

        /// <summary>
        /// Optional values are copied only when they are non-null, and patientId only when it is
        /// non-zero, so otherwise those fields keep their defaults. The device fields come from
        /// fixed positions in _dataRecieved, which must therefore hold at least 49 characters: the
        /// battery level at index 5, then ten 4-character values from index 9 through 48.
        /// </summary>
        public newMeasurement parsedataReceived(int patientId, string patientName, string weight, string groupName = null, BodyMeasurement bodyMeasurement = null, string physicalActivity = null, NewPatient newPatient= null)
        {
            newMeasurement _newMeasurement = new newMeasurement();

            if(bodyMeasurement != null)
            {
                _newMeasurement.measurement = bodyMeasurement;
            }
            if(newPatient != null)
            {
                _newMeasurement.newPatient = newPatient;
            }
            if (patientId != 0)
            {
                _newMeasurement.patientId = patientId;
            }

            if (patientName != null)
            {
                _newMeasurement.patientName = patientName;
            }

            if (patientName != null)
            {
                _newMeasurement.patientName = patientName;
            }

            if (weight != null)
            {
                _newMeasurement.weight = weight;
            }

             if (physicalActivity != null)
             {
                _newMeasurement.physicalActivity = physicalActivity;
             }

            _newMeasurement.batteryLevel = _dataRecieved.Substring(5, 1);

            // Each 4-character field loses at most one leading zero: "0012" becomes "012", and
            // "1234" stays as is.
            _newMeasurement.z5 = _dataRecieved.Substring(9, 4);
            if (_newMeasurement.z5[0].ToString() == "0")
            {
                _newMeasurement.z5 = _newMeasurement.z5.Remove(0, 1);
            }

            _newMeasurement.a5 = _dataRecieved.Substring(13, 4);
            if (_newMeasurement.a5[0].ToString() == "0")
            {
                _newMeasurement.a5 = _newMeasurement.a5.Remove(0, 1);
            }

            _newMeasurement.z20 = _dataRecieved.Substring(17, 4);
            if (_newMeasurement.z20[0].ToString() == "0")
            {
                _newMeasurement.z20 = _newMeasurement.z20.Remove(0, 1);
            }

            _newMeasurement.a20 = _dataRecieved.Substring(21, 4);
            if (_newMeasurement.a20[0].ToString() == "0")
            {
                _newMeasurement.a20 = _newMeasurement.a20.Remove(0, 1);
            }

            _newMeasurement.z50 = _dataRecieved.Substring(25, 4);
            if (_newMeasurement.z50[0].ToString() == "0")
            {
                _newMeasurement.z50 = _newMeasurement.z50.Remove(0, 1);
            }

            // a50 feeds the phase angle further down. When a50 keeps all four digits, only the
            // first three are used, so "1234" gives 12.3.
            _newMeasurement.a50 = _dataRecieved.Substring(29, 4);
            if (_newMeasurement.a50[0].ToString() == "0")
            {
                _newMeasurement.a50 = _newMeasurement.a50.Remove(0, 1);
            }

            _newMeasurement.z100 = _dataRecieved.Substring(33, 4);
            if (_newMeasurement.z100[0].ToString() == "0")
            {
                _newMeasurement.z100 = _newMeasurement.z100.Remove(0, 1);
            }


            _newMeasurement.a100 = _dataRecieved.Substring(37, 4);
            if (_newMeasurement.a100[0].ToString() == "0")
            {
                _newMeasurement.a100 = _newMeasurement.a100.Remove(0, 1);
            }

            _newMeasurement.z200 = _dataRecieved.Substring(41, 4);
            if (_newMeasurement.z200[0].ToString() == "0")
            {
                _newMeasurement.z200 = _newMeasurement.z200.Remove(0, 1);
            }

            _newMeasurement.a200 = _dataRecieved.Substring(45, 4);
            if (_newMeasurement.a200[0].ToString() == "0")
            {
                _newMeasurement.a200 = _newMeasurement.a200.Remove(0, 1);
            }

            // Reads the first three characters of a50 after the zero is trimmed and divides by 10.
            // For a50 "0065", trimmed to "065", this gives 6.5.
            _newMeasurement.phaseAngle = (float.Parse(_newMeasurement.a50.Substring(0, 3)) / 10).ToString();

            // The timestamp is the PC's local time at parsing, not a time read from the device
            // data.
            _newMeasurement.deviceDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            _newMeasurement.appName = "JalraLio WinApp";
            _newMeasurement.appVersion = Tools.Tools.getVersion();
            // The raw buffer is stored before the reset below clears it, so the posted record
            // keeps the full received text.
            _newMeasurement.dataReceived = _dataRecieved;
            _newMeasurement.groupName = groupName;

            // Clearing the buffer makes the next parse see only data received after this one.
            _dataRecieved = String.Empty;
            return _newMeasurement;
        }

        /// <summary>
        /// Sends the record as JSON to BaseUrl, then "/", then the language, then the
        /// NewMeasurement path. The language is the part of CultureValue in Config\BX.ini before
        /// the first hyphen, so "fr-FR" gives "fr". The response is returned unexamined.
        /// </summary>
        public IRestResponse postNewMeasurement(newMeasurement newMeasurement, String token)
        {

            IniFile ini = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            IniFile language = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\BX.ini");
            String culture = language.Read("CultureValue", "CultureInfo");
            string delimiter = "-";
            String[] substrings = Regex.Split(culture, delimiter);
            String baseUrl = ini.Read("BaseUrl", "URL");
            String url = baseUrl + "/" + substrings[0] + ini.Read("NewMeasurement", "URL");
            var client = new RestClient(url);

            IniFile iniProxy = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string ProxyAddress = iniProxy.Read("ProxyAddress", "Proxy");
            string ProxyPort = iniProxy.Read("ProxyPort", "Proxy");
            string ProxyUserName = iniProxy.Read("ProxyUserName", "Proxy");
            string ProxyPwd = Tools.Tools.unprotectPassword(iniProxy.Read("ProxyPwd", "Proxy"));

            // The proxy is used only for "true" in any letter case, and a non-numeric ProxyPort
            // makes int.Parse throw.
            if (iniProxy.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
            {
                client.Proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
                client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);
            }

            var request = new RestRequest(Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("bx-application", "WinApp");
            // The token is placed after "Bearer " with no check here.
            request.AddHeader("authorization", "Bearer "+token);
            request.AddJsonBody(newMeasurement);


           return client.Execute(request);
        }
    }
}
