/*
 * Edits the proxy settings kept in the Proxy section of Config\Proxy.ini. The constructor fills
 * the form from that file. Two handlers switch the four input fields between an enabled state and
 * a cleared, disabled one. Saving either tests the proxy by opening BaseUrl from Config\App.ini
 * before writing anything, or records the proxy as unused and goes back. The stored password
 * passes through protectPassword on write and unprotectPassword on read, so the two must stay
 * paired.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using JalraLio.Model;
using JalraLio.ViewModel;
using FirstFloor.ModernUI.Windows.Navigation;

namespace JalraLio.View.Settings
{
    /// <summary>
    /// Logique d'interaction pour ProxySettings.xaml
    /// </summary>
    public partial class ProxySettings : UserControl
    {
        public ProxySettings()
        {
            InitializeComponent();
            initializeProxy();
        }

        /// <summary>
        /// When Proxy.ini does not exist, nothing here runs and the controls keep their XAML
        /// defaults.
        /// </summary>
        private void initializeProxy()
        {
            if (File.Exists(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini"))
            {
                IniFile MyIni = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
                // The value is lower-cased before comparing, so "True" and "TRUE" also count as in
                // use.
                if (MyIni.Read("ProxyUsed", "Proxy").ToLower().Equals("true"))
                {
                    string ProxyAddress = MyIni.Read("ProxyAddress", "Proxy");
                    string ProxyPort = MyIni.Read("ProxyPort", "Proxy");
                    string ProxyUserName = MyIni.Read("ProxyUserName", "Proxy");
                    string ProxyPwd = Tools.Tools.unprotectPassword(MyIni.Read("ProxyPwd", "Proxy"));

                    // All four values must be non-empty for the form to show the proxy as in use;
                    // if any is empty, the form shows it as unused and cleared, even though
                    // ProxyUsed is true.
                    if (ProxyAddress != "" && ProxyPort != "" && ProxyUserName != "" && ProxyPwd != "")
                    {
                        this.ProxyAddress.IsEnabled = true;
                        this.ProxyAddress.Background = Brushes.Azure;
                        this.ProxyPort.IsEnabled = true;
                        this.ProxyPort.Background = Brushes.Azure;
                        this.ProxyUserName.IsEnabled = true;
                        this.ProxyUserName.Background = Brushes.Azure;
                        this.ProxyPwd.IsEnabled = true;
                        this.ProxyPwd.Background = Brushes.Azure;
                        this.proxyUsed.IsChecked = true;
                        this.proxyNonUsed.IsChecked = false;
                        this.ProxyAddress.Text = ProxyAddress;
                        this.ProxyPort.Text = ProxyPort;
                        this.ProxyUserName.Text = ProxyUserName;
                        this.ProxyPwd.Password = ProxyPwd;
                    }
                    else
                    {
                        this.proxyNonUsed.IsChecked = true;
                        this.proxyUsed.IsChecked = false;
                        this.ProxyAddress.IsEnabled = false;
                        this.ProxyPort.IsEnabled = false;
                        this.ProxyUserName.IsEnabled = false;
                        this.ProxyPwd.IsEnabled = false;
                        this.ProxyAddress.Text = "";
                        this.ProxyPort.Text = "";
                        this.ProxyUserName.Text = "";
                        this.ProxyPwd.Password = "";
                    }
                }
                else
                {
                    // Unlike the branch above, this one does not clear the field texts.
                    this.proxyNonUsed.IsChecked = true;
                    this.proxyUsed.IsChecked = false;
                    this.ProxyAddress.IsEnabled = false;
                    this.ProxyPort.IsEnabled = false;
                    this.ProxyUserName.IsEnabled = false;
                    this.ProxyPwd.IsEnabled = false;
                }
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Matches any run of non-digit characters; setting Handled rejects the typed text, so
            // typing "a" into the port box is dropped while "8" is kept.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Navigate(object sender, RoutedEventArgs e)
        {
            Tools.NavigationService.NavigateBack(NavigationHelper.FindFrame("_top", this));
        }

        /// <summary>
        /// If any of these controls is still null, the NullReferenceException is swallowed and the
        /// remaining fields keep their previous state.
        /// </summary>
        private void isProxy(object sender, EventArgs e)
        {
            try
            {
                ProxyAddress.IsEnabled = true;
                ProxyAddress.Background = Brushes.Azure;
                ProxyPort.IsEnabled = true;
                ProxyPort.Background = Brushes.Azure;
                ProxyUserName.IsEnabled = true;
                ProxyUserName.Background = Brushes.Azure;
                ProxyPwd.IsEnabled = true;
                ProxyPwd.Background = Brushes.Azure;
            }
            catch (NullReferenceException)
            {

            }
        }

        /// <summary>
        /// Clears and greys out all four fields; the same swallowed NullReferenceException stops
        /// the sequence part way if a control is null.
        /// </summary>
        private void isNotProxy(object sender, EventArgs e)
        {
            try
            {
                ProxyAddress.Text = "";
                ProxyAddress.IsEnabled = false;
                ProxyAddress.Background = Brushes.LightGray;
                ProxyPort.Text = "";
                ProxyPort.IsEnabled = false;
                ProxyPort.Background = Brushes.LightGray;
                ProxyUserName.Text = "";
                ProxyUserName.IsEnabled = false;
                ProxyUserName.Background = Brushes.LightGray;
                ProxyPwd.Password = "";
                ProxyPwd.IsEnabled = false;
                ProxyPwd.Background = Brushes.LightGray;
            }
            catch (NullReferenceException)
            {

            }
        }

        /// <summary>
        /// Settings are written only after checks pass; each failed check shows a red message for
        /// five seconds and leaves the file unchanged.
        /// </summary>
        private async void saveProxyData(object sender, RoutedEventArgs e)
        {
            IniFile MyIni = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\Proxy.ini");
            string url = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\App.ini").Read("BaseUrl", "URL");
            // These ServicePointManager settings apply to the whole process, not only to this
            // client, and they limit it to TLS 1.2.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            WebClient client = new WebClient();
            if (proxyUsed.IsChecked == true)
            {
                string ProxyAddress = this.ProxyAddress.Text;
                string ProxyPort = this.ProxyPort.Text;
                string ProxyUserName = this.ProxyUserName.Text;
                string ProxyPwd = this.ProxyPwd.Password.ToString();
                int port;
                // The port must parse as an int no greater than 65535: "8080" passes, while "" or
                // "70000" show the address/port message.
                if (ProxyAddress != "" && int.TryParse(ProxyPort, out port) && port <= 65535)
                {
                    client.Proxy = new WebProxy(ProxyAddress, port);

                    // A user name and a password are both required whenever a proxy is used.
                    if (ProxyUserName != "" && ProxyPwd != "")
                    {
                        client.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPwd);

                        // Only a successful request through the configured proxy leads to saving
                        // and navigating back.
                        if (CheckForInternetConnection(client, url))
                        {
                            MyIni.Write("ProxyUsed", "true", "Proxy");
                            MyIni.Write("ProxyAddress", ProxyAddress, "Proxy");
                            MyIni.Write("ProxyPort", ProxyPort, "Proxy");
                            MyIni.Write("ProxyUserName", ProxyUserName, "Proxy");
                            MyIni.Write("ProxyPwd", Tools.Tools.protectPassword(ProxyPwd), "Proxy");
                            Tools.NavigationService.NavigateBack(NavigationHelper.FindFrame("_top", this));
                        }
                        else
                        {
                            this.message.Foreground = new SolidColorBrush(Colors.Red);
                            this.message.BBCode = JalraLio.Resources.Resource.PROXY_PARAM_ERROR;
                            // Awaiting the delay keeps the UI responsive while the message stays
                            // visible; it is cleared afterwards.
                            await Task.Delay(5000);
                            this.message.BBCode = String.Empty;
                        }
                    }
                    else
                    {
                        this.message.Foreground = new SolidColorBrush(Colors.Red);
                        this.message.BBCode = JalraLio.Resources.Resource.PROXY_USERNAME_PASSWORD_REQ;
                        await Task.Delay(5000);
                        this.message.BBCode = String.Empty;
                    }

                }
                else
                {
                    this.message.Foreground = new SolidColorBrush(Colors.Red);
                    this.message.BBCode = JalraLio.Resources.Resource.PROXY_ADDRESS_PORT_REQ;
                    await Task.Delay(5000);
                    this.message.BBCode = String.Empty;
                }
            }
            else
            {
                // The current field values are still written with ProxyUsed set to false. The
                // fields are normally empty here because isNotProxy cleared them.
                MyIni.Write("ProxyUsed", "false", "Proxy");
                MyIni.Write("ProxyAddress", ProxyAddress.Text, "Proxy");
                MyIni.Write("ProxyPort", ProxyPort.Text, "Proxy");
                MyIni.Write("ProxyUserName", ProxyUserName.Text, "Proxy");
                MyIni.Write("ProxyPwd", Tools.Tools.protectPassword(ProxyPwd.Password.ToString()), "Proxy");
                ProxyAddress.Text = "";
                ProxyPort.Text = "";
                ProxyUserName.Text = "";
                ProxyPwd.Password = "";
                Tools.NavigationService.NavigateBack(NavigationHelper.FindFrame("_top", this));
            }
            // Reached on every path; on failure paths it runs only after the five-second delay.
            client.Dispose();
        }

        /// <summary>
        /// Returns true only if OpenRead on baseURL succeeds through the client's proxy. The stream
        /// is disposed at once without being read. Any exception, such as an unreachable host,
        /// rejected credentials or a malformed URL, yields false.
        /// </summary>
        public static bool CheckForInternetConnection(WebClient client, string baseURL)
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
    }
}
