/*
 * A password-reset panel: the reset button copies the typed email and a fixed "fr" locale into
 * _resetObject, shows the progress indicator and starts a background worker. The worker sends the
 * request through ResetPasswordService and turns the reply into a true or false status. When the
 * worker finishes, it hides the progress indicator and shows a modal dialog with the exception
 * message, the success text or the failure text, and then disposes the worker.
 */
using JalraLio.Model;
using JalraLio.Resources;
using JalraLio.Services;
using JalraLio.Tools;
using FirstFloor.ModernUI.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JalraLio.View
{
    /// <summary>
    /// Logique d'interaction pour ForgetPasswordwindow.xaml
    /// </summary>
    public partial class ForgetPasswordwindow : UserControl
    {
        private FirstFloor.ModernUI.Windows.Controls.ModernDialog _Mdlg;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private ResetPassword _resetObject = new ResetPassword();
        private ResetPasswordService _reset = new ResetPasswordService();
        /// <summary>
        /// The worker thread sets this in DoWork, and the completion handler reads it after DoWork
        /// has ended.
        /// </summary>
        bool status = false;
        public ForgetPasswordwindow()
        {
            InitializeComponent();
            initializeWorker();
        }

        private void initializeWorker()
        {
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

        }
        private void dlgWindow(String content)
        {
            _Mdlg = new FirstFloor.ModernUI.Windows.Controls.ModernDialog();
            _Mdlg.Title = Resource.POPUP_TITLE;
            _Mdlg.Content = content;
            // ShowDialog blocks until the user closes the dialog; the code does not check which
            // button was pressed.
            _Mdlg.Buttons = new[] { _Mdlg.OkButton, _Mdlg.CancelButton };
            _Mdlg.ShowDialog();
        }
        private void Dispose()
        {
            worker.Dispose();
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            status = doReset();
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            resetProgress.Visibility = Visibility.Hidden;
            // Any exception from doReset lands here instead of being thrown, including one from a
            // reply body that has no usable status field.
            if (e.Error != null)
            {
                dlgWindow(e.Error.Message);
            }
            else if (status)
            {
                dlgWindow(Resource.FORGET_PASSWORD_VALID); status = false;
            }
            else
            {
                dlgWindow(Resource.FORGET_PASSWORD_INVALID);
            }
            
            Dispose();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        private Boolean doReset()
        {
            IRestResponse response = _reset.resetPassword(_resetObject);
            if (Tools.Tools.IsSuccessful(response))
            {
                // The response is serialized and parsed again so its Content string can be read
                // dynamically. That string is then parsed as JSON and its status field is cast to
                // bool, which throws if the field is missing.
                dynamic content = JObject.Parse(JsonConvert.SerializeObject(response));
                return ((bool)JObject.Parse((string)content.Content)["status"]);
            }
            return false;
        }
        private void reset_click(object sender, RoutedEventArgs e)
        {
            _resetObject.email = TextEmail.Text.ToString();
            _resetObject.locale = "fr";
            resetProgress.Visibility = Visibility.Visible;
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

    }
}
