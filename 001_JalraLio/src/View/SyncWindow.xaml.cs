/*
 * Reads one measurement from a device, or a saved new-patient record, uploads it on a background
 * worker and shows the outcome on this screen. Showing the control starts a run only while the
 * per-user raf.ini marks the measurement as not yet synchronized, and the Retry and
 * new-measurement buttons start the same worker again. doSynchronisation runs off the UI thread
 * and only fills fields (_response, status, _patientId, _NewMeasurement), which
 * worker_RunWorkerCompleted then reads on the UI thread to choose the panels, texts and buttons to
 * show. Every completed run marks raf.ini as synchronized. Unauthorized, rejected and other failed
 * uploads are saved locally through Tools.dataSave, except the NotFound case.
 */
using JalraLio.Assets;
using JalraLio.Model;
using JalraLio.Services;
using JalraLio.Tools;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace JalraLio.View
{
    /// <summary>
    /// Logique d'interaction pour SyncWindow.xaml
    /// </summary>
    public partial class SyncWindow : UserControl
    {
        /// <summary>
        /// Result of the last run, written by doSynchronisation on the worker thread and read by
        /// worker_RunWorkerCompleted; RequestTimeout means no connection was found, and NotFound
        /// means an exception was caught.
        /// </summary>
        private HttpStatusCode _response;
        /// <summary>
        /// Measurement of the current run; doSynchronisation replaces it and the completion handler
        /// shows or saves it. After a caught exception it can still hold the previous run's data,
        /// which the NotFound branch does not display.
        /// </summary>
        private newMeasurement _NewMeasurement = new newMeasurement();
        private NewMeasurementService _postNewMeasurement = new NewMeasurementService();
        private newPatientService _newPatientService = new newPatientService();
        /// <summary>
        /// The server's "status" flag from an OK reply; it is read only in the OK branch, right
        /// after doSynchronisation has set it.
        /// </summary>
        private bool status;
        private ModernDialog _Mdlg;
        /// <summary>
        /// MeasurementId taken from the server's reply on the last successful upload.
        /// </summary>
        private string _measurementId;
        /// <summary>
        /// Patient id returned by the server, or null; it is written to raf.ini only when the
        /// server reports status true.
        /// </summary>
        private string _patientId;
        /// <summary>
        /// Handed to Tools.CheckForInternetConnection on each run.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// A single worker serves every run; each start is guarded by IsBusy, so a second click or
        /// visibility change during an upload starts nothing.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public SyncWindow()
        {
            InitializeComponent();


            timer = new Timer();

            // Subscribed once, so navigating to this screen is enough to start the upload, with no
            // button press.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SyncWindow_IsVisibleChanged);

            initializeWorker();


        }
        private void SyncWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the screen, or showing it again after a finished sync, keeps what the last
            // run showed; only a pending measurement resets the screen and starts the upload.
            if (new IniFile(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini").Read("Synchro", "Synchronized") != "0" || worker.IsBusy)
            {
                return;
            }

            // Only the spinner shows while the worker runs; the completion handler brings the
            // buttons back.
            close.Visibility = Visibility.Hidden;
            spinnerProgress.Visibility = Visibility.Visible;

            var iniFile = new IniFile(Directory.GetCurrentDirectory() 
                + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini");

            // Stored names use '|' as a separator, so "A|B" shows as "A B".
            patientName.Text = iniFile.Read("PatientName", "Patient").Replace('|', ' ');
            results.Visibility = Visibility.Hidden;
            revive.Visibility = Visibility.Hidden;
            syncNewMeasurement.Visibility = Visibility.Hidden;
            measurementDetails.Visibility = Visibility.Hidden;

            // The worker starts only when the key exists, holds "0", and no run is in progress.
            if (iniFile.KeyExists("Synchro", "Synchronized") 
                &&( iniFile.Read("Synchro", "Synchronized") == "0") 
                && (!worker.IsBusy))
            {
                try
                {
                    worker.RunWorkerAsync();
                }
                catch (Exception ex)
                {

                }
            }
        }


        /// <summary>
        /// Events are wired once, from the constructor; DoWork never reports progress, so the
        /// ProgressChanged handler receives nothing.
        /// </summary>
        private void initializeWorker()
        {

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

        }


        /// <summary>
        /// Maps the device battery code "0" to "3" to icons from empty to charged; any other value,
        /// null included, matches no case and keeps the current image.
        /// </summary>
        private void setBatteryLevel()
        {
            switch (_NewMeasurement.batteryLevel)
            {
                case "0":
                       battery.Source = new BitmapImage(new Uri(@"\Images\battery_empty.png", UriKind.RelativeOrAbsolute));
                    break;

                case "1":
                        battery.Source = new BitmapImage(new Uri(@"\Images\battery_low.png", UriKind.RelativeOrAbsolute));
                    break;
                case "2":
                        battery.Source = new BitmapImage(new Uri(@"\Images\battery_enough.png", UriKind.RelativeOrAbsolute));
                    break;
                case "3":
                        battery.Source = new BitmapImage(new Uri(@"\Images\battery_charged.png", UriKind.RelativeOrAbsolute));
                    break;
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shows a modal dialog with OK and Cancel buttons; the call blocks until the dialog
        /// closes, and which button was pressed is not read.
        /// </summary>
        private void dlgWindow(string title, string content)
        {
            _Mdlg = new ModernDialog();
            _Mdlg.Title = title;
            _Mdlg.Content = content;
            _Mdlg.Buttons = new[] { _Mdlg.OkButton, _Mdlg.CancelButton };
            _Mdlg.ShowDialog();
        }

        /// <summary>
        /// Runs on the UI thread once doSynchronisation returns, so it may change controls. The
        /// Synchronized flag is set whatever the outcome, so later visibility changes do not upload
        /// again; only Retry or the new-measurement button do.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var iniFile = new IniFile(Directory.GetCurrentDirectory() + "\\Data\\" + Tools.Tools.getEmail() + "\\raf.ini");
            iniFile.Write("Synchro", "1", "Synchronized");
            spinnerProgress.Visibility = Visibility.Hidden;

            close.Visibility = Visibility.Visible;
            results.Visibility = Visibility.Visible;
            results.IsEnabled = false;

            switch (_response)
            {

                // The measurement is saved locally before the user is sent to the authentication
                // page, so it survives the new login.
                case HttpStatusCode.Unauthorized:
                    Tools.Tools.dataSave(_NewMeasurement);
                    IInputElement frame = NavigationHelper.FindFrame("_top", this);
                    NavigationService.Unauthorized("/View/AuthentificationWindow.xaml", frame);
                    break;

                // The server answered; status tells whether it accepted the measurement.
                case HttpStatusCode.OK:
                    phName.Visibility = Visibility.Visible;
                    impNames.Visibility = Visibility.Visible;

                    if (status)
                    {
                        // A null id leaves the PatientId already stored in raf.ini as it was.
                        if(_patientId != null)
                        {
                            iniFile.Write("PatientId", _patientId, "Patient");
                        }
                        
                        measurementDetails.Visibility = Visibility.Visible;
                        // Each space in deviceDate becomes " | ", so a value "a b" shows as "a |
                        // b".
                        this.progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_DONE + Environment.NewLine
                            + _NewMeasurement.deviceDate.Replace(" ", " | ") + Environment.NewLine
                            + JalraLio.Resources.Resource.MEASUREMENT_TITLE;
                        this.impValues.BBCode = _NewMeasurement.z200 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z100 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z50 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z20 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z5 + " ohm";
                        this.phValues.BBCode = _NewMeasurement.phaseAngle + "°";
                        // The results button is enabled only here, because the dashboard it opens
                        // needs the server to have accepted the data.
                        results.IsEnabled = true;
                        syncNewMeasurement.Visibility = Visibility.Visible;
                        setBatteryLevel();

                    }
                    else
                    {
                        // The server answered but reported status false, so the measurement is
                        // kept locally and the results button stays disabled.
                        Tools.Tools.dataSave(_NewMeasurement);
                        measurementDetails.Visibility = Visibility.Visible;
                        this.progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_DONE + Environment.NewLine
                            + _NewMeasurement.deviceDate.Replace(" ", " | ") + Environment.NewLine
                            + JalraLio.Resources.Resource.MEASUREMENT_TITLE;
                        this.impValues.BBCode = _NewMeasurement.z200 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z100 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z50 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z20 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z5 + " ohm";
                        this.phValues.BBCode = _NewMeasurement.phaseAngle + "°";
                        syncNewMeasurement.Visibility = Visibility.Visible;
                        setBatteryLevel();
                    }

                    break;

                // The caught-exception result: only the Retry button and the no-device message
                // appear, and the measurement values stay hidden.
                case HttpStatusCode.NotFound:
                    revive.Visibility = Visibility.Visible;
                    results.Visibility = Visibility.Hidden;
                    phName.Visibility = Visibility.Hidden;
                    impNames.Visibility = Visibility.Hidden;

                    this.progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_NO_DEVICE;

                    break;

                // Covers RequestTimeout from a missing connection and every other HTTP status; the
                // measurement is saved locally and shown under the local-storage message, with no
                // Retry button.
                default:
                    Tools.Tools.dataSave(_NewMeasurement);
                    syncNewMeasurement.Visibility = Visibility.Visible;

                    measurementDetails.Visibility = Visibility.Visible;
                    phName.Visibility = Visibility.Visible;
                    impNames.Visibility = Visibility.Visible;


                    this.progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_LOCAL_STORAGE_ERROR
                        + Environment.NewLine
                            + _NewMeasurement.deviceDate.Replace(" ", " | ") + Environment.NewLine
                            + JalraLio.Resources.Resource.MEASUREMENT_TITLE;
                    this.impValues.BBCode = _NewMeasurement.z200 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z100 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z50 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z20 + " ohm" + Environment.NewLine
                                                + _NewMeasurement.z5 + " ohm";
                    this.phValues.BBCode = _NewMeasurement.phaseAngle + "°";
                    setBatteryLevel();

                    break;


            }

            // The new-measurement button needs a patient id, so a stored "0" disables it; this
            // check runs after every branch, the Unauthorized one included.
            if(iniFile.Read("PatientId", "Patient") == "0")
            {
                syncNewMeasurement.IsEnabled = false;
            }else
            {
                syncNewMeasurement.IsEnabled = true;
            }
           

            worker.Dispose();

        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why doSynchronisation only sets fields and
        /// touches no control.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            _response = doSynchronisation();
        }


        /// <summary>
        /// Pings a fixed host with a 3000 ms timeout, a 32-byte zero payload, TTL 64 and
        /// don't-fragment set. Success shows the in-progress text and an exception shows the
        /// disconnected text; any other reply status, such as TimedOut, leaves the text as it was.
        /// </summary>
        public async Task CheckInternetAsync()
        {

            var pingSender = new Ping();

            try
            {
                 PingReply reply = await pingSender.SendPingAsync("measurements.example", 3000, new byte[32], new PingOptions(64, true));

                if (reply.Status == IPStatus.Success)
                {
                    this.progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_IN_PROGRESS;
                }
            }
            catch
            {
                this.progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_IN_PROGRESS_DISCONNECT;
            }
        }

        private HttpStatusCode doSynchronisation()
        {
            // Remembers that the data came from the pending new-patient store, so the catch block
            // can save it back.
            bool pendingNewPatient = false;
            try
            {
                // Pending new-patient data takes precedence over reading the device. It is deleted
                // right after loading, so it is sent once at most; a failure below writes it back
                // for the retry.
                if (Tools.Tools.getNewPatientData() != null)
                {
                    _NewMeasurement = Tools.Tools.getNewPatientData();
                    pendingNewPatient = true;
                    Tools.Tools.deleteNewPatientData();
                }
                else
                {
                    // The device service is opened, parsed and closed in this order; the name
                    // passed on is the part before the first '|', trimmed, so "A | B" becomes "A".
                    _postNewMeasurement.start();
                   
                    _NewMeasurement = _postNewMeasurement.parsedataReceived(
                        Tools.Tools.getPatientId(),
                        Tools.Tools.getPatientName().Split('|')[0].Trim(),
                        Tools.Tools.getPatientWeight(), null, null, null, null);
                    _postNewMeasurement.close();
                }


                // Without a connection nothing is sent; RequestTimeout sends the completion
                // handler to its default branch, which saves the measurement locally.
                if (Tools.Tools.CheckForInternetConnection(timer))
                {

                    IRestResponse response;

                    // Records carrying newPatient go to the patient service and all others to the
                    // measurement endpoint; both calls use the stored token.
                    if (_NewMeasurement.newPatient != null)
                    {
                        response = _newPatientService.newPatient(_NewMeasurement, Tools.Tools.getToken());
                    }
                    else
                    {
                        response = _postNewMeasurement.postNewMeasurement(_NewMeasurement, Tools.Tools.getToken());
                    }

                    if (response.StatusCode == HttpStatusCode.OK && response.ResponseStatus == ResponseStatus.Completed)
                    {
                        // The whole response is serialized to JSON to read Content back as a
                        // string, which is then parsed as the body. A body that is not JSON or
                        // lacks a "status" value throws on the next lines, and the catch turns
                        // that into NotFound.
                        dynamic responseFromServer = JObject.Parse(JsonConvert.SerializeObject(response));
                        string content = responseFromServer.Content;
                        JObject responseResult = JObject.Parse(content);
                        
                       this.status = (bool)responseResult["status"];
                       this._measurementId = (string)responseResult["MeasurementId"];

                        if ((string)responseResult["patientId"]  != null)
                        {
                            this._patientId = (string)responseResult["patientId"];
                        }
                        else
                        {
                            this._patientId = null;
                        }

                        // Both branches return the HTTP status unchanged; only an OK, completed
                        // reply updates status and the ids.
                        return response.StatusCode;
                    }
                    else
                    {
                        return response.StatusCode;
                    }

                   
                }
                else
                {
                    return HttpStatusCode.RequestTimeout;
                }

            }
            catch (Exception ex)
            {
                // Any exception, from the device, the network or the parsing, is reported as
                // NotFound, which shows the Retry button. The device is closed, and pending
                // new-patient data is kept for the retry.
                _postNewMeasurement.close();
                if (pendingNewPatient)
                {
                    Tools.Tools.saveNewPatientData(_NewMeasurement);
                }
                return HttpStatusCode.NotFound;
            }


        }

        /// <summary>
        /// Opens the results dashboard in the default browser: BaseUrl from Config\App.ini, then
        /// the dashboard route with the patient id and the token as a query string.
        /// </summary>
        private void checkForResults(object sender, RoutedEventArgs e)
        {
         
            var iniFile = new IniFile(System.IO.Directory.GetCurrentDirectory() + "\\Config\\App.ini");
            Process.Start(iniFile.Read("BaseUrl", "URL") + "#/app/patient-manager/patients/dashboard/" +Tools.Tools.getPatientId()+"?token="+ Tools.Tools.getToken());

        }
        /// <summary>
        /// Retry handler, reachable only from the NotFound branch; it restarts the same worker, and
        /// the progress text keeps the no-device message until the completion handler replaces it.
        /// </summary>
        private async void reviveSync(object sender, RoutedEventArgs e)
        {

            spinnerProgress.Visibility = Visibility.Visible;
            results.Visibility = Visibility.Hidden;
            revive.Visibility = Visibility.Hidden;
            syncNewMeasurement.Visibility = Visibility.Hidden;
            close.Visibility = Visibility.Hidden;
            if (!worker.IsBusy)
            {
                try
                {
                    worker.RunWorkerAsync();
                }
                catch (Exception exc)
                {

                }

            }


        }

        /// <summary>
        /// Sends the top frame back to the task screen.
        /// </summary>
        private void goToMainPage(object sender, RoutedEventArgs e)
        {
            IInputElement frame = NavigationHelper.FindFrame("_top", this);
            NavigationService.NavigateTo("/View/TaskWindow.xaml", frame);

        }

        /// <summary>
        /// The in-progress text is set here because this path starts the worker directly and skips
        /// SyncWindow_IsVisibleChanged.
        /// </summary>
        private async void syncNewMeasure(object sender, RoutedEventArgs e)
        {
            // Values from the previous run are hidden so they do not stay beside the spinner while
            // the new upload runs.
            measurementDetails.Visibility = Visibility.Hidden;
            spinnerProgress.Visibility = Visibility.Visible;
            results.Visibility = Visibility.Hidden;
            revive.Visibility = Visibility.Hidden;
            syncNewMeasurement.Visibility = Visibility.Hidden;
            close.Visibility = Visibility.Hidden;
            progress.BBCode = JalraLio.Resources.Resource.SYNC_MEASUREMENT_IN_PROGRESS;

            if (!worker.IsBusy)
            {
                try
                {
                    worker.RunWorkerAsync();
                }
                catch (Exception exc)
                {

                }

            }
        }


    }
}
