/*
 * The sign-in button copies the form fields, disables itself, shows the spinner and starts a
 * BackgroundWorker. The worker calls the login service off the UI thread and keeps the reply in a
 * field. RunWorkerCompleted reads that reply back on the UI thread. It re-enables the form and
 * then either stores the user and opens the home page or shows an error.
 */
using JalraLio.Model;
using JalraLio.Resources;
using JalraLio.Services;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using RestSharp;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace JalraLio.View
{
    /// <summary>
    /// Sign-in: the credentials go to the web service, and the reply's token and user are kept in Config\User.ini.
    /// </summary>
    public partial class AuthentificationWindow : UserControl
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly AuthService _auth = new AuthService();
        private AuthModel _credentials;
        private IRestResponse _response;

        public AuthentificationWindow()
        {
            InitializeComponent();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void connect_click(object sender, RoutedEventArgs e)
        {
            // The controls are read here on the UI thread, because worker_DoWork runs on another
            // thread and may only use this copy.
            _credentials = new AuthModel { email = TextEmail.Text, password = TextPassword.Password };
            connect.IsEnabled = false;
            spinner.Visibility = Visibility.Visible;
            // RunWorkerAsync throws while the worker is busy, so a new run starts only after the
            // previous one has completed.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            _response = _auth.login_check(_credentials);
        }

        /// <summary>
        /// A reply that never completed, or a request that could not be made, means the service was not reached.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            connect.IsEnabled = true;
            spinner.Visibility = Visibility.Hidden;
            // e.Error is set when login_check threw, and then _response cannot be relied on, so it
            // is checked first.
            if (e.Error == null && Tools.Tools.IsSuccessful(_response))
            {
                AuthResponse auth = new AuthResponse(_response.Content);
                // Each Write rereads and rewrites the file, so these four calls mean four full
                // passes over User.ini.
                IniFile user = new IniFile(Directory.GetCurrentDirectory() + "\\Config\\User.ini");
                user.Write("Email", auth.email, "User");
                user.Write("Name", auth.name, "User");
                user.Write("Token", auth.token, "UserToken");
                // IsChecked is a nullable bool, so an unset box is stored as "false".
                user.Write("Keep", rememberMe.IsChecked == true ? "true" : "false", "RememberMe");
                // This gives one data folder per email; CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Data\\" + auth.email);
                // The value authMessage returns is discarded, so navigation does not wait for the
                // message.
                _ = Tools.Tools.authMessage(auth.name, true, message);
                Tools.NavigationService.NavigateTo("/View/TaskWindow.xaml", NavigationHelper.FindFrame("_top", this));
            }
            else
            {
                // If the request completed but was not successful, the credentials are reported as
                // wrong. An exception or any other ResponseStatus is reported as no connection.
                bool reached = e.Error == null && _response.ResponseStatus == ResponseStatus.Completed;
                _ = Tools.Tools.authMessage(reached ? Resource.AUTH_ERROR_INCORRECT : Resource.AUTH_ERROR_NO_CONNETION, false, message);
            }
        }

        /// <summary>
        /// The reset page has no way back of its own, so it opens in its own window.
        /// </summary>
        private void forget_password_click(object sender, RoutedEventArgs e)
        {
            // Show opens the window without an owner and without blocking, so the sign-in page
            // stays usable.
            new ModernWindow
            {
                Style = (Style)Application.Current.Resources["BlankWindow"],
                Title = Resource.AUTH_FORGET_PASSWORD,
                Width = 480,
                Height = 240,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new ForgetPasswordwindow()
            }.Show();
        }
    }
}
