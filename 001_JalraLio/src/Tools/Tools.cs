/*
 * Static helpers for a desktop client that works with Bluetooth measuring devices. They find
 * serial ports through WMI and the registry, keep settings in INI files under Config, and keep
 * per-user data under a Data folder named by the stored email. They also check and save weight and
 * height input, add measurements to JSON files per patient, test connectivity with a ping or a web
 * request (optionally through a proxy), and show timed status messages. Paths are rebuilt on each
 * call from Directory.GetCurrentDirectory() and getEmail(), so the working directory and the
 * User.ini Email value must not change between related calls. get_serial_coms depends on
 * fetch_serial_coms writing COM.json before it reads that file back.
 */
using JalraLio.Model;
using JalraLio.Resources;
using JalraLio.Services;
using FirstFloor.ModernUI.Windows.Controls;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalraLio.Tools
{
    /// <summary>
    /// Holds only static members and keeps no state in memory: anything that must last between
    /// calls goes through the INI and JSON files.
    /// </summary>
    class Tools
    {
        /// <summary>
        /// Refreshes COM.json and then reads it back. Because fetch_serial_coms swallows its
        /// errors, a failed scan leaves the previous file, and its older list is returned; null
        /// comes back only when the file was never written.
        /// </summary>
        public static List<Com> get_serial_coms()
        {
            fetch_serial_coms();
            if (File.Exists(Directory.GetCurrentDirectory() + "\\COM.json"))
            {
               return JsonConvert.DeserializeObject<List<Com>>(File.ReadAllText(Directory.GetCurrentDirectory() + "\\COM.json"));
            }
            return null;
        }

        /// <summary>
        /// Any exception from the WMI scan, the registry lookup or the file write is discarded, so
        /// COM.json is either fully rewritten or left as it was.
        /// </summary>
        public static void fetch_serial_coms()
        {
            try
            {
                string serialized = JsonConvert.SerializeObject(GetBluetoothPort());
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\COM.json", serialized);
            }
            catch (Exception ex) { }
       }

      /// <summary>
      /// Walks every Plug and Play entity and builds a Com for each one that passes three checks:
      /// its ClassGuid equals a fixed GUID, its DeviceID holds an address, and its Bluetooth name
      /// has an accepted prefix.
      /// </summary>
      internal static List<Com> GetBluetoothPort()
      {
        Regex re = new Regex(@"(COM\d+)");
        List<Com> ss = new List<Com>();
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
        using (ManagementObjectCollection collection = searcher.Get())
        foreach (ManagementObject mo in collection)
        {
           Com s = new Com();
            var name = mo["Name"] as String;
            var desc = mo["ClassGuid"] as String;
            var deviceId = mo["DeviceID"] as String;

            // The GUID comparison is exact and case-sensitive, so the same GUID written in upper
            // case would not match.
            if (desc != null && deviceId != null && String.Equals(desc, "{4d36e978-e325-11ce-bfc1-08002be10318}", StringComparison.InvariantCulture))
            {
              // The address is the fifth '&'-separated part of the DeviceID, cut at the first '_';
              // for example, a fifth part "0012AB34CD56_C00000000" gives "0012AB34CD56". IDs with
              // fewer than five parts are skipped.
              var pattern = deviceId.Split('&');
              if (pattern.Length > 4)
              {
                var add = pattern[4].Split('_');
                s.DeviceAdrr = add[0];
                // Extract port number like COM5 from Name using RegExp
                var m = re.Match(name);

                // When Name holds no COMn text, DevicePort keeps its default value and the device
                // can still be added.
                if (m.Success)
                {
                  s.DevicePort = m.Groups[1].ToString();
                }
                // The address must parse as hexadecimal; a value of zero is skipped, and text that
                // is not hexadecimal throws, which ends the whole scan inside fetch_serial_coms.
                if (Convert.ToUInt64(s.DeviceAdrr, 16) > 0)
                {
                  s.Name =  GetBluetoothRegistryName(s.DeviceAdrr);
                  // A device with no registry name gets "" from GetBluetoothRegistryName and fails
                  // all three prefix tests, so only named devices with these prefixes are kept.
                  if (s.Name.StartsWith("BIA") || s.Name.StartsWith("XPERT") || s.Name.StartsWith("BIO"))
                  {
                    ss.Add(s);
                  }


                }


              }
            }
        }
        return ss;

      }

      /// <summary>
      /// Looks up the paired device under the Bluetooth service's Devices key in HKLM, using the
      /// address text as the subkey name, and decodes its binary Name value as ASCII. It returns ""
      /// when the key or the value is missing.
      /// </summary>
      private static string GetBluetoothRegistryName(string address)
      {
        string NAME = "";
        string programmaticName = @"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices";
        string lookupName = string.Format(@"{0}\{1}", programmaticName, address);

        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(lookupName))
        {
          if (rk != null)
          {
            byte[] bytes = rk.GetValue("Name") as byte[];
            if (bytes != null)
            {
              NAME = Encoding.ASCII.GetString(bytes);
            }
          }
        }

        return NAME;
      }

      /// <summary>
      /// Returns false only when a token is stored and the patient-list request finishes without
      /// success. A missing token, or any exception during the check, counts as a valid session.
      /// </summary>
      public static bool checkSession()
        {
          PatientListService ps = new PatientListService();

          IniFile user_conf = new IniFile(Directory.GetCurrentDirectory() + @"\Config\User.ini");
          try
          {
            if (user_conf.KeyExists("Token", "UserToken"))
            {
              if (IsSuccessful(ps.PatientList(getToken())))
              {
                return true;
              }
              else
                return false;
            }
            return true;
          }
          catch
          {
            return true;
          }


        }
        /// <summary>
        /// Stricter than checkSession: the RememberMe flag, a stored token and a successful
        /// patient-list request are all required. An exception during the request gives false.
        /// </summary>
        public static bool keep_Me_SignedIn()
        {
          PatientListService ps = new PatientListService();

          IniFile user_conf = new IniFile(Directory.GetCurrentDirectory() + @"\Config\User.ini");
          if (keepMesignedIn())
          {
            if (user_conf.KeyExists("Token", "UserToken"))
            {
              try
              {
                if (IsSuccessful(ps.PatientList(getToken())))
                {
                  return true;
                }
                else
                  return false;
              }
              catch
              {
                return false;
              }

            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }



        }
        /// <summary>
        /// Needs both HTTP 200 and a completed transfer, so any other 2xx status such as 201 counts
        /// as a failure.
        /// </summary>
        public static bool IsSuccessful(IRestResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK && response.ResponseStatus == ResponseStatus.Completed)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Pings the host part of BaseUrl from App.ini with a 3-second timeout, a 32-byte zero
        /// buffer, TTL 64 and don't-fragment set. A successful reply hides msg, and an exception
        /// shows it in red. A reply with any other status, such as a timeout, leaves msg as it was.
        /// </summary>
        public static async Task CheckInternetAsync(BBCodeBlock msg)
        {

            Ping pingSender = new Ping();
            try
            {
                // new Uri throws on a missing or relative BaseUrl; that exception lands in the
                // catch below and shows the message.
                PingReply reply = await pingSender.SendPingAsync(new Uri(new IniFile(Directory.GetCurrentDirectory() + @"\Config\App.ini").Read("BaseUrl", "URL")).Host, 3000, new byte[32], new PingOptions(64, true));
            if (reply.Status == IPStatus.Success)
            {
                msg.Visibility = Visibility.Hidden;
            }
            }
            catch
            {
                msg.Foreground = new SolidColorBrush(Colors.Red);
                msg.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Returns the language part of the stored culture, for example "en-GB" gives "en", and
        /// falls back to "fr" when no culture is stored. validWeight and the limit checks use this
        /// value to pick the decimal separator.
        /// </summary>
        public static string getLocal()
        {


            IniFile bx = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
        if (bx.KeyExists("CultureValue","CultureInfo"))
        {
          return bx.Read("CultureValue", "CultureInfo").Split(new char[] { '-' })[0];
        }
        else
        {
          return "fr";
        }

        }
        /// <summary>
        /// Reads from the per-user raf.ini, the same file rafSave writes patient fields into.
        /// </summary>
        public static string getGroupName()
        {

            IniFile raf = new IniFile(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\raf.ini");
        
          return  raf.Read("Name", "GroupName");
        

            
                
        }
        /// <summary>
        /// Always turns '.' into ',' whatever the stored language is, and only tests that the text
        /// parses under the thread's current culture; range checks are left to validLimitsHeight.
        /// </summary>
        public static bool validHeight(string height)
        {
            height = height.Replace('.', ',');
            float h;
            if (float.TryParse(height, out h))
            {

                return true;
            }

            else
                return false;
        }
        /// <summary>
        /// Changes the separator to match getLocal before parsing: with "en", "72,5" becomes
        /// "72.5", and with any other language "72.5" becomes "72,5". Parsing still follows the
        /// thread's current culture, not the stored one.
        /// </summary>
        public static bool validWeight(string weight)
        {
            if (getLocal() == "en")
                weight = weight.Replace(',', '.');
            else
                weight = weight.Replace('.', ',');
            float w;
            if (float.TryParse(weight, out w))
            {
              return true;
                
            }

            else
                return false;
        }
        /// <summary>
        /// Uses float.Parse, which throws on text that does not parse, so validWeight is meant to
        /// pass first. The range is inclusive: "14" and "250" are accepted, "13.9" is not.
        /// </summary>
        public static bool validLimitsWeight(string weight)
        {
            if (getLocal() == "en")
                weight = weight.Replace(',', '.');
            else
                weight = weight.Replace('.', ',');

            float w = float.Parse(weight);
            if (w >= 14 && w <= 250)
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Same pattern as validLimitsWeight with an inclusive range of 100 to 220; the text has to
        /// parse, or float.Parse throws.
        /// </summary>
        public static bool validLimitsHeight(string height)
        {
            if (getLocal() == "en")
                height = height.Replace(',', '.');
            else
                height = height.Replace('.', ',');
            float h = float.Parse(height);
            if (h >= 100 && h <= 220)
            {
                return true;
            }
            else
                return false;
        }



        /// <summary>
        /// Subtracts the years, then removes one if this year's birthday is still ahead. Someone
        /// born in June has a year difference of 30 in March of the year they turn 30, which gives
        /// 30 - 1 = 29. For a 29 February birthday, AddYears gives 28 February in non-leap years,
        /// so the year counts from then.
        /// </summary>
        public static int GetAge(DateTime birthday)
        {
            DateTime today = DateTime.Today;
            int age = today.Year - birthday.Year;
            if (today < birthday.AddYears(age)) age--;

            return age;
        }
        /// <summary>
        /// Reads the raw text of the file for patient id 0 in the per-user patientData folder;
        /// File.ReadAllText throws if that file does not exist.
        /// </summary>
        public static string getMeasurementByName()
        {
            return System.IO.File.ReadAllText(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData\0.json");

        }

        /// <summary>
        /// Counts measurements by loading every file in patientData as a JSON array, the format
        /// dataSave writes, and adding their lengths. When the folder is missing, it creates it and
        /// returns 0.
        /// </summary>
        public static int getMeasurementCount()
        {
            int cpt = 0;
            if (Directory.Exists(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData"))
            {
                foreach (string file in getFiles())
                {
                    List<newMeasurement> pd = JsonConvert.DeserializeObject<List<newMeasurement>>(File.ReadAllText(file));
                    cpt += pd.Count();
                }
                return cpt;
            }
            else
            {
                Directory.CreateDirectory(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData");
                return 0;
            }
        }

        /// <summary>
        /// This value names the per-user folder under Data, so all patient paths move when it
        /// changes; an empty value puts them directly in Data\.
        /// </summary>
        public static string getEmail()
        {
          IniFile config_user = new IniFile(Directory.GetCurrentDirectory() + @"\Config\User.ini");
          return config_user.Read("Email", "User");
        }
        public static string getToken()
        {
          IniFile config_user = new IniFile(Directory.GetCurrentDirectory() + @"\Config\User.ini");
          return config_user.Read("Token", "UserToken");
        }
        /// <summary>
        /// Returns the file version stored in the running assembly's version resource.
        /// </summary>
        public static string getVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
         /// <summary>
         /// Returns "" instead of reading when the key is absent.
         /// </summary>
         public static string getName()
        {
            IniFile config_user = new IniFile(Directory.GetCurrentDirectory() + @"\Config\User.ini");
            if (config_user.KeyExists("Name", "User"))
            {
                return config_user.Read("Name", "User");
            }
            else
                return "";
        }
        public static string getPatientName()
        {
            IniFile config_patient = new IniFile(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\raf.ini");
            return config_patient.Read("PatientName", "Patient");

        }
        /// <summary>
        /// int.Parse throws when PatientId is missing or not numeric, so rafSave must have stored a
        /// number first.
        /// </summary>
        public static int getPatientId()
        {
            IniFile config_patient = new IniFile(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\raf.ini");
           
            return int.Parse(config_patient.Read("PatientId", "Patient"));

        }
        public static string getPatientWeight()
        {
            IniFile config_patient = new IniFile(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\raf.ini");
            return config_patient.Read("PatientWeight", "Patient");

        }

        /// <summary>
        /// Returns the culture stored in BX.ini. On the first call without one, it saves the
        /// thread's UI culture name and its getIndex position; for example, "de-DE" stores index 4.
        /// After that, getLocal and getCultureIndex find values.
        /// </summary>
        public static string getCulture()
        {
         
            IniFile bx = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
            System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
            if (bx.KeyExists("CultureValue","CultureInfo"))
            {
                return bx.Read("CultureValue", "CultureInfo");
            }
            else
            {
                bx.Write("CultureIndex", Tools.getIndex(cultureInfo.Name).ToString(), "CultureInfo");
                bx.Write("CultureValue", cultureInfo.Name, "CultureInfo"); return cultureInfo.Name; 
            }
           
            
        }
        /// <summary>
        /// Gives the position of an exact, case-sensitive match in this fixed list of 25 culture
        /// names, for example "fr-FR" gives 8. Any name not in the list, such as "en-US" or
        /// "fr-fr", falls back to 7.
        /// </summary>
        public static int getIndex(string cultureName)
        {
            string[] lang = new string[25] {
                       "bg-BG",
                       "es-ES",
                       "cs-CZ",
                       "da-DK",
                       "de-DE",
                       "et-EE",
                       "el-GR",
                       "en-GB",
                       "fr-FR",
                       "ga-IE",
                       "hr-HR",
                       "it-IT",
                       "lv-LV",
                       "lt-LT",
                       "hu-HU",
                       "mt-MT",
                       "nl-NL",
                       "pl-PL",
                       "pt-PT",
                       "ro-RO",
                       "sk-SK",
                       "sl-SI",
                       "fi-FI",
                       "sv-SE",
                       "tr-TR"
                   };
            for (int i = 0; i < lang.Length; i++)
            {
                if (cultureName == lang[i])
                {
                    return i;
                }

            }
            return 7; // en-GB by default
        }
        /// <summary>
        /// Returns -1 when no index has been stored yet; a stored value that is not numeric makes
        /// int.Parse throw.
        /// </summary>
        public static int getCultureIndex()
        {

            IniFile bx = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
            if (bx.KeyExists("CultureIndex","CultureInfo"))
            {
                return int.Parse(bx.Read("CultureIndex", "CultureInfo" ));
            }
            else
                return -1;
        }

        /// <summary>
        /// Reads the device name kept in the Bluetooth section of BX.ini.
        /// </summary>
        public static string getDeviceName()
        {

          IniFile bx = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
          return bx.Read("DeviceName", "Bluetooth");

        }

        /// <summary>
        /// The key name is spelled "DeviceMacAdress" in BX.ini, and readers and writers must use
        /// that exact spelling.
        /// </summary>
        public static string getDeviceAddress()
        {

          IniFile bx = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
          return bx.Read("DeviceMacAdress", "Bluetooth");

        }

        /// <summary>
        /// Marks the per-user raf.ini as not synchronized and stores the current patient.
        /// getPatientName, getPatientId and getPatientWeight read these three values back.
        /// </summary>
        public static void rafSave(string patientId, string patienName, string weight)
        {
            IniFile raf = new IniFile(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\raf.ini");
            raf.Write("Synchro", "0", "Synchronized");
            raf.Write("PatientId", patientId, "Patient");
            raf.Write("PatientName", patienName, "Patient");
            raf.Write("PatientWeight", weight, "Patient");
        }

        /// <summary>
        /// np.json holds one measurement and is overwritten on each call; getNewPatientData reads
        /// it back and deleteNewPatientData removes it.
        /// </summary>
        public static void saveNewPatientData(newMeasurement nm)
        {
            string serialized = JsonConvert.SerializeObject(nm);
            File.WriteAllText(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\np.json", serialized);
        }

        public static void deleteNewPatientData()
        {
            if (File.Exists(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\np.json"))
            {
                File.Delete(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\np.json");
            }

        }
        /// <summary>
        /// Returns null when np.json is absent, so callers can tell there is no pending new-patient
        /// data.
        /// </summary>
        public static newMeasurement getNewPatientData()
        {
            if (File.Exists(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\np.json"))
            {
                return JsonConvert.DeserializeObject<newMeasurement>(File.ReadAllText(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\np.json"));
            }
            else
                return null;

        }
        /// <summary>
        /// Loads activities from PhysicalActivity.json in the working directory; it throws if the
        /// file is missing or unreadable.
        /// </summary>
        public static List<PhysicalActivity> setPA()
        {

            return JsonConvert.DeserializeObject<List<PhysicalActivity>>(File.ReadAllText(Directory.GetCurrentDirectory() + @"\PhysicalActivity.json"));


        }

        /// <summary>
        /// Turns the service response into a list of activities. An unsuccessful request gives an
        /// empty list, and any exception gives null, so callers must handle both.
        /// </summary>
        public static List<PhysicalActivity> getPA()

        {
            try
            {

                List<PhysicalActivity> pq = new List<PhysicalActivity>();
                PhysicalActivitiesService pa = new PhysicalActivitiesService();
                IRestResponse response = pa.PhysicalActivities(getToken());
            if (Tools.IsSuccessful(response))
            {
                // Serializes the whole response object and reads its Content property back through
                // a dynamic JObject, then parses that text as a JSON array.
                dynamic r = JObject.Parse(JsonConvert.SerializeObject(response));
#pragma warning disable CS0618 // Type or member is obsolete
                var physicalActivities = JArray.Parse((string)r.Content);
#pragma warning restore CS0618 // Type or member is obsolete
                foreach (JObject content in physicalActivities.Children<JObject>())
                {
                    PhysicalActivity p = new PhysicalActivity();
                    // Only id, name and athletic_name are copied; other fields in each element are
                    // ignored.
                    p.id = (string)content["id"];
                    p.name = (string)content["name"];
                    p.athleticName = (string)content["athletic_name"];
                    pq.Add(p);
                }

            }
                return pq;
            }
            catch (Exception ex)
            {
                return null;
            }


        }



        /// <summary>
        /// Keeps one JSON array file per patient id under patientData. The first measurement
        /// creates a one-element array; later ones read the whole file, append, and rewrite it.
        /// CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public static void dataSave(newMeasurement nm)
        {

        Directory.CreateDirectory(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData");

        if (!File.Exists(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData\" + nm.patientId + ".json"))
        {
          string serialized = JsonConvert.SerializeObject(new List<newMeasurement>() { nm }.ToArray());
          File.WriteAllText(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData\" + nm.patientId + ".json", serialized);
        }
        else
        {
          List<newMeasurement> pd = JsonConvert.DeserializeObject<List<newMeasurement>>(File.ReadAllText(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData\" + nm.patientId + ".json"));
          pd.Add(nm);
          File.WriteAllText(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData\" + nm.patientId + ".json", JsonConvert.SerializeObject(pd.ToArray()));

        }


        }

        //Start Bluetooth devices scanning

        public static List<BluetoothDeviceInfo> startScan()
        {
            // Asks for up to 10 devices that are authenticated or remembered, leaving unknown ones
            // out, and logs each to the console. It returns an empty list when none are found, and
            // null only when the platform has no supported Bluetooth stack. Other exception types
            // reach the caller.
            List<BluetoothDeviceInfo> devices = new List<BluetoothDeviceInfo>();
            try
            {
                using (BluetoothClient bluetooth = new BluetoothClient())
                if (bluetooth != null)
                {
                    BluetoothDeviceInfo[] infos = bluetooth.DiscoverDevices(10, true, true, false);
                    if (infos.Length > 0)
                    {
                        foreach (var info in infos)
                        {
                            Console.WriteLine(string.Format("- DeviceName: {0}{1}"
                                                            + "  Connected: {2}{1}  Address: {3}{1}"
                                                            + "  Last seen: {4}{1}  Last used: {5}{1}",
                                                            info.DeviceName, Environment.NewLine,
                                                            info.Connected, info.DeviceAddress,
                                                            info.LastSeen, info.LastUsed)
                                              + string.Format("  Class of device{0}"
                                                              + "   Device: {1}{0}   Major Device: {2}{0}"
                                                              + "   Service: {3}",
                                                              Environment.NewLine,
                                                              info.ClassOfDevice.Device,
                                                              info.ClassOfDevice.MajorDevice,
                                                              info.ClassOfDevice.Service)
                                             );
                            Console.WriteLine();
                            devices.Add(info);
                        }
                    }
                }
            }
            catch (PlatformNotSupportedException ex)
            {
                Console.WriteLine("startScan - exception: " + ex);
                devices = null;
            }
            return devices;
        }

        /// <summary>
        /// Treats a successful service-record query as proof the device can be reached. A
        /// SocketException with MessageSize also counts as in range, any other socket error counts
        /// as out of range, and other exception types reach the caller.
        /// </summary>
        public static bool IsInRange(BluetoothDeviceInfo device)
        {
            Guid spp = new Guid("{4d36e978-e325-11ce-bfc1-08002be10318}");

            try
            {
                device.GetServiceRecords(spp);
                return true;
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.MessageSize)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Opens a read on BaseUrl and reports whether it succeeded. Any failure, including an
        /// invalid proxy port in int.Parse, gives false.
        /// </summary>
        public static bool CheckForInternetConnection(System.Timers.Timer timer)
        {
            Console.WriteLine("CheckForInternetConnection: "+ DateTime.Now);
            IniFile app = new IniFile(Directory.GetCurrentDirectory() + @"\Config\App.ini");
            IniFile prox = new IniFile(Directory.GetCurrentDirectory() + @"\Config\Proxy.ini");
            var baseURL = app.Read("BaseUrl", "URL");

            try
            {
                // These ServicePointManager settings apply to the whole process, so later web
                // requests also use TLS 1.2 and Expect100Continue.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


                using (var client = new WebClient())
                {
                    // ProxyUsed is compared without regard to case, so "True" and "TRUE" also turn
                    // the proxy on.
                    if (prox.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
                    {
                        var proxyAddress = prox.Read("ProxyAddress", "Proxy");
                        var proxyPort = prox.Read("ProxyPort", "Proxy");
                        var proxyUserName = prox.Read("ProxyUserName", "Proxy");
                        // The stored password goes through unprotectPassword, so values saved with
                        // protectPassword and older plain-text values both work.
                        var proxyPassword = unprotectPassword(prox.Read("ProxyPwd", "Proxy"));

                        client.Proxy = new WebProxy(proxyAddress, int.Parse(proxyPort));
                        client.Proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);


                    }
                    try
                    {
                        using (client.OpenRead(baseURL))
                            return true;
                    }
                    catch
                    {
                        return false;
                    }

                }

            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// True only when patientData exists and holds at least one file of any kind, not only
        /// measurement JSON.
        /// </summary>
        public static bool hasData()
        {
            if (Directory.Exists(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData") && Directory.GetFiles(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData").Length != 0)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Throws if patientData is missing; getMeasurementCount checks that the folder exists
        /// before calling this.
        /// </summary>
        public static string[] getFiles()
        {
            return Directory.GetFiles(Directory.GetCurrentDirectory() + @"\Data\" + getEmail() + @"\patientData");
           
        }
        /// <summary>
        /// Returns the saved device port, or an empty string when BX.ini has none.
        /// </summary>
        public static string setPort()
        {
            string device_port = string.Empty;
            IniFile dt = new IniFile(Directory.GetCurrentDirectory() + @"\Config\BX.ini");
            if (dt.KeyExists("DevicePort", "Bluetooth")) { device_port = dt.Read("DevicePort", "Bluetooth"); } else { device_port = string.Empty; }
            return device_port;
        }

        /// <summary>
        /// Only the exact lower-case text "true" counts, unlike ProxyUsed, which is compared
        /// without regard to case.
        /// </summary>
        public static bool keepMesignedIn()

        {
            IniFile config_user = new IniFile(Directory.GetCurrentDirectory() + @"\Config\User.ini");
            if (config_user.KeyExists("Keep", "RememberMe"))
            {
                if (config_user.Read("Keep", "RememberMe") == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
        public static void SetFullControlPermissionsToCurrentUser(string path)
        {
            // Only the account that runs the program gets the rights, not every local user.
            var usersIdentity = WindowsIdentity.GetCurrent().User;
            // Setup the new permission and access.
            var permission = new FileSystemAccessRule(
               usersIdentity,
               FileSystemRights.FullControl,
               InheritanceFlags.None,
               PropagationFlags.NoPropagateInherit,
               AccessControlType.Allow);


            // Apply permission to folder and child objects.
            var pathInfo = new DirectoryInfo(path);
            // Both rule changes are made on this in-memory copy and are written only by
            // SetAccessControl at the end, so a failure that throws before then leaves the
            // folder's access list unchanged.
            var security = pathInfo.GetAccessControl(AccessControlSections.Access);
            bool result;
            // Set replaces the user's existing allow rules on the folder itself with this
            // full-control rule, which does not pass down to children.
            security.ModifyAccessRule(AccessControlModification.Set, permission, out result);
            if (!result)
                throw new InvalidOperationException("Failed to give full-control permission to the current user for path " + path);
            // A second, inherit-only rule gives the same rights to subfolders and files without
            // changing the folder's own entry, so the folder and its contents are covered
            // together.
            var inheritedPermission = new FileSystemAccessRule(
               usersIdentity,
               FileSystemRights.FullControl,
               InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
               PropagationFlags.InheritOnly,
               AccessControlType.Allow);
            bool inheritedResult;
            security.ModifyAccessRule(AccessControlModification.Add, inheritedPermission, out inheritedResult);
            if (!inheritedResult)
                throw new InvalidOperationException("Failed to give full-control permission inheritance to the current user for " + path);
            pathInfo.SetAccessControl(security);
        }

        /// <summary>
        /// The proxy password as Config\Proxy.ini keeps it: encrypted for the current Windows user, in base64.
        /// </summary>
        public static string protectPassword(string password)
        {
            // An empty password stays empty. Other passwords can be read back only by
            // unprotectPassword running as the same Windows user.
            return password == "" ? "" : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reverses protectPassword. If decoding or decryption fails for any reason, including text
        /// encrypted by another user, the stored text is used as the password.
        /// </summary>
        public static string unprotectPassword(string stored)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                // A password saved before it was encrypted is read as it was written.
                return stored;
            }
        }

        /// <summary>
        /// Uses the caller's client, including its proxy settings, and does not dispose it.
        /// </summary>
        public static bool CheckForInternetConnection(WebClient client, String baseURL)
        {
            try
            {
                using (client.OpenRead(baseURL))
                    return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// On success, shows the welcome text with msg in black. On failure, checks the proxy
        /// settings to pick the message: a reachable server through the proxy shows msg, an
        /// unreachable one shows the proxy parameter error, and an incomplete proxy setup shows the
        /// configuration error. Without a proxy, it shows msg. In every case the text is cleared
        /// after five seconds.
        /// </summary>
        public static async Task authMessage(string msg, Boolean status, BBCodeBlock message)
        {
            if (status)
            {
                message.Foreground = new SolidColorBrush(Colors.Black);
                message.BBCode = Resource.WELCOME + msg;
            }
            else
            {
                IniFile prox = new IniFile(Directory.GetCurrentDirectory() + @"\Config\Proxy.ini");
                var baseURL = new IniFile(Directory.GetCurrentDirectory() + @"\Config\App.ini").Read("BaseUrl", "URL");

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebClient client = new WebClient();
                if (prox.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
                {
                    var proxyAddress = prox.Read("ProxyAddress", "Proxy");
                    var proxyPort = prox.Read("ProxyPort", "Proxy");
                    var proxyUserName = prox.Read("ProxyUserName", "Proxy");
                    var proxyPassword = unprotectPassword(prox.Read("ProxyPwd", "Proxy"));
                    // All four proxy values must be non-empty before a connection is tried;
                    // otherwise, the configuration error is shown without any network call.
                    if (proxyAddress != "" && proxyPort != "" && proxyUserName != "" && proxyPassword != "")
                    {
                        client.Proxy = new WebProxy(proxyAddress, int.Parse(proxyPort));
                        client.Proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);

                        if (Tools.CheckForInternetConnection(client, baseURL))
                        {
                            message.Foreground = new SolidColorBrush(Colors.Red);
                            message.BBCode = msg;
                        }
                        else
                        {
                            message.Foreground = new SolidColorBrush(Colors.Red);
                            message.BBCode = Resource.PROXY_PARAM_ERROR;
                        }
                    }
                    else
                    {
                        message.Foreground = new SolidColorBrush(Colors.Red);
                        message.BBCode = Resource.PROXY_CONF_ERROR;

                    }

                }
                else
                {

                    message.Foreground = new SolidColorBrush(Colors.Red);
                    message.BBCode = msg;
                }
                client.Dispose();
            }

            // The await resumes on the caller's context, so when called from the UI thread, the
            // clearing below runs on that thread too; the message stays visible for five seconds.
            await Task.Delay(5000);
            message.BBCode = string.Empty;
        }
}
}
