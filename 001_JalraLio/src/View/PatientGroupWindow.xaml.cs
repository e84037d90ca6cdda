/*
 * Lets the user enter a patient group name and has a remote service check it before moving on. The
 * check button or Enter copies the text into a Group object and starts a background worker. The
 * worker tests the connection, calls the service with the stored token, and keeps the HTTP status
 * and the returned flag in fields. The completion handler reads those fields on the UI thread and
 * then sends the user to authentication, saves the name and opens the new patient screen, or shows
 * a dialog. Separately, a timer tests the connection every 20 seconds and shows or hides a
 * disconnect message.
 */
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLio.Assets;
using JalraLio.Model;
using JalraLio.Services;
using RestSharp;
using JalraLio.Tools;
using System;
using System.Timers;

namespace JalraLio.View
{
    /// <summary>
    /// Interaction logic for PatientGroupWindow.xaml
    /// </summary>
    public partial class PatientGroupWindow : UserControl
    {
        private ModernDialog _Mdlg;
        private Model.Group _groupName = new Group();
        private checkGroupNameService _check = new checkGroupNameService();
        private Timer timer;
        private String groupName = null;
        /// <summary>
        /// Written by the worker thread and read by the completion handler; it is assigned only
        /// when the reply status is OK.
        /// </summary>
        private Boolean status;
        /// <summary>
        /// Result of the last check, handed from the worker thread to the completion handler;
        /// RequestTimeout here means no connection was found, not a real server timeout.
        /// </summary>
        private HttpStatusCode response;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        public PatientGroupWindow()
        {
            InitializeComponent();
            // Interval is in milliseconds, so 20000 gives a connection check every 20 seconds;
            // Elapsed fires on a thread-pool thread, which is why its handler goes through the
            // Dispatcher.
            timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(timerEvent);
            timer.Interval = 20000;
            timer.Enabled = true;
            this.Loaded += PatientGroupWindow_Loaded;
            // Leaving the screen by any route stops the checks; Loaded starts them again.
            this.Unloaded += (s, e) => timer.Stop();
            // KeyDown is attached to the whole control, so pressing Enter in any focused child
            // submits the name.
            this.KeyDown += new System.Windows.Input.KeyEventHandler(enterKeyPass);
            initializeWorker();
        }

        /// <summary>
        /// Handlers are attached once here, so every later check reuses the same worker.
        /// </summary>
        private void initializeWorker()
        {
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
           
        }


        /// <summary>
        /// Runs on the UI thread after the worker finishes, so it can change controls and navigate
        /// directly. The spinner is hidden first so that it goes away whatever the outcome,
        /// including status codes the switch does not handle.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            spinner_Progress.Visibility = Visibility.Hidden;
            switch (response)
            {
                case HttpStatusCode.Unauthorized:        //TOKEN EXPIRE THEN SEND TO AUTHENTIFICATIONAGAIN
                    // The timer is stopped before leaving so that no more connection checks run
                    // for this screen.
                    timer.Enabled = false;
                    timer.Stop();
                    var con = NavigationHelper.FindFrame("_top", this);
                    NavigationService.NavigateTo(@"/View/AuthentificationWindow.xaml", con);
                    break;
                case HttpStatusCode.OK:
                    if (status == true)
                    {
                        timer.Enabled = false;
                        timer.Stop();
                        // Saves the accepted name to raf.ini, in a folder named by the user's
                        // email under Data in the current directory, before the new patient screen
                        // opens.
                        IniFile ini = new IniFile(Directory.GetCurrentDirectory() + @"\Data\" + Tools.Tools.getEmail() + @"\raf.ini");
                        ini.Write("Name", _groupName.groupName, "GroupName");
                        var next = NavigationHelper.FindFrame("_top", this);
                        NavigationService.NavigateTo(@"/View/Content/NewPatientContent.xaml", next);
                    }
                    else
                    {
                        dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.INVALID_GROUP_NAME);
                    }
                    break;
                case HttpStatusCode.RequestTimeout:       //TIMEOUT BECAUSE OF CONNECTION
                    dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.DISCONNECT_RAF_MSG);
                    break;
            }
        }

        /// <summary>
        /// Runs on a background thread; the result travels through the response field rather than
        /// e.Result.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            response = checkForGroupName();
        }

        private void VerifyInternetConnection()
        {
            if (Tools.Tools.CheckForInternetConnection(timer))            //Check if connected to the internet
            {
                this.Dispatcher.Invoke(() => { disconnectMsg.Visibility = Visibility.Hidden; });
            }
            else
            {
                this.Dispatcher.Invoke(() => { disconnectMsg.Visibility = Visibility.Visible; });
            }
        }

        /// <summary>
        /// Only shows or hides the disconnect banner; it does not retry or cancel a group name
        /// check.
        /// </summary>
        private void timerEvent(Object source, ElapsedEventArgs e)
        {
            if (Tools.Tools.CheckForInternetConnection(timer))            //Check if connected to the internet
            {
                this.Dispatcher.Invoke(() => { disconnectMsg.Visibility = Visibility.Hidden; });
            }
            else
            {
                this.Dispatcher.Invoke(() => { disconnectMsg.Visibility = Visibility.Visible; });
            }
        }

        private void dlgWindow(string title, string content)
        {
            _Mdlg = new ModernDialog
            {
                Title = title,
                Content = new BBCodeBlock { BBCode = content }
            };
            // Only the OK button is offered; ShowDialog blocks until the dialog is closed.
            _Mdlg.Buttons = new[] { _Mdlg.OkButton };
            _Mdlg.ShowDialog();
        }

        /// <summary>
        /// When there is no connection, it returns RequestTimeout without calling the service, and
        /// the completion handler then shows the disconnect dialog.
        /// </summary>
        private HttpStatusCode checkForGroupName()
        {
            if (Tools.Tools.CheckForInternetConnection(timer))            //Check if connected to the internet
            {
                IRestResponse reply = _check.checkGroupName(_groupName, Tools.Tools.getToken());
                if (reply.StatusCode == HttpStatusCode.OK)
                {
                    // The whole response object is serialized to JSON and its Content property is
                    // read back as a string that is itself JSON; its status field, e.g. {"status":
                    // true}, becomes the accept or reject flag.
                    dynamic raw = JObject.Parse(JsonConvert.SerializeObject(reply));
                    JObject result = JObject.Parse((String)raw.Content);
                    status = (Boolean)result["status"];
                }
                // Any status other than OK, such as Unauthorized, is passed on unchanged for the
                // completion handler to act on.
                return reply.StatusCode;
            }
            else
            {
                return HttpStatusCode.RequestTimeout;
            }
        }

        /// <summary>
        /// Goes to the task screen, stopping the timer first.
        /// </summary>
        private void Navigate(object sender, RoutedEventArgs e)
        {
            timer.Enabled = false;
            timer.Stop();
            var con = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo(@"/View/TaskWindow.xaml", con);
        }

        /// <summary>
        /// Only an exactly empty box is refused; text made only of spaces is still sent to the
        /// service.
        /// </summary>
        private void checkPatientGroupName(object sender, RoutedEventArgs e)
        {
            if (patientGroup.Text == "")
            {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_GROUP_NAME_NOT_SET);
            }
            else
            {
                spinner_Progress.Visibility = Visibility.Visible;
                _groupName.groupName = patientGroup.Text.ToString();
                // If a check is still running, this press starts nothing new, and the spinner
                // stays visible until that check completes.
                if (worker.IsBusy != true)
                {
                    worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Performs the same steps as the check button, triggered by Enter.
        /// </summary>
        private void enterKeyPass(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (patientGroup.Text == "")
                {
                    dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_GROUP_NAME_NOT_SET);
                }
                else
                {
                    spinner_Progress.Visibility = Visibility.Visible;
                    _groupName.groupName = patientGroup.Text.ToString();
                    if (worker.IsBusy != true)
                    {
                        worker.RunWorkerAsync();
                    }
                }
            }
        }

        private void PatientGroupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Enabled = true;
            // Clears any name left from an earlier visit and focuses the box so the user can type
            // and press Enter straight away.
            patientGroup.Text = "";
            Keyboard.Focus(patientGroup);
        }

    }
}
