/*
 * Records a measurement for a named patient with a weight, saved locally, and later uploads the
 * current account's pending measurements. Saving runs doLocalStorage on one BackgroundWorker and
 * uploading runs doSynchronisation on another. Each worker's completed handler runs back on the UI
 * thread and reads the flags and counters its work left behind to choose a dialog and button
 * states. A 20-second timer shows or hides a disconnection banner; it is stopped before each
 * navigation away, and Loaded re-enables it and resets the counters and controls.
 */
using JalraLio.Model;
using JalraLio.Services;
using JalraLio.Tools;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalraLio.View.Content
{
    public partial class NewPatientContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs doLocalStorage; it is started only from syncNewMeasurement_Click, and only when it
        /// is not already busy.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Runs doSynchronisation; it is started only from transferAllMeasurement, and only when it
        /// is not already busy.
        /// </summary>
        private BackgroundWorker workerAllMeasurement = new BackgroundWorker();
        /// <summary>
        /// Keeps the last dialog built by dlgWindow, so a caller can read its DialogResult after
        /// ShowDialog has returned.
        /// </summary>
        private ModernDialog _Mdlg;
        private newMeasurement _NewMeasurement = new newMeasurement();
        private NewMeasurementService _postNewMeasurement = new NewMeasurementService();
        private bool status = true;
        /// <summary>
        /// These are copied from the text boxes on the UI thread before the worker starts, because
        /// doLocalStorage runs on a worker thread and reads these fields instead of the controls.
        /// </summary>
        private string _weight;
        private string _patientName;
        /// <summary>
        /// Measurements saved since the last Loaded or upload. Only worker_RunWorkerCompleted
        /// increments it; Loaded and doSynchronisation reset it to 0.
        /// </summary>
        private int _count = 0;
        private string[] _files = new string[] { };
        /// <summary>
        /// Set by doSynchronisation on a 401 reply. It ends the upload loop and makes the completed
        /// handler open the authentication page. Only Loaded clears it.
        /// </summary>
        private bool _unauthorized = false;
        /// <summary>
        /// Set by doLocalStorage when saving throws; worker_RunWorkerCompleted reads it and then
        /// clears it.
        /// </summary>
        private bool _noDevice = false;
        private HttpStatusCode _response;
        private System.Timers.Timer timer;
        /// <summary>
        /// Within one upload, _toDelete counts the measurements posted and _deleted counts those
        /// the server accepted. Equal values mean every attempt succeeded.
        /// </summary>
        private int _toDelete;
        private int _deleted;

        public NewPatientContent()
        {
            InitializeComponent();
            timer = new System.Timers.Timer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so timerEvent must reach
            // the banner through the Dispatcher.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timerEvent);
            timer.Interval = 20000; // 20s
            timer.Enabled = true;

            this.Loaded += new RoutedEventHandler(NewPatientContent_Loaded);
            initializeWorker();
            initializeWorkerAllMeasurement();
        }

        private void initializeWorkerAllMeasurement()
        {
            this.workerAllMeasurement.DoWork += new DoWorkEventHandler(workerAllMeasurement_DoWork);
            this.workerAllMeasurement.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerAllMeasurement_RunWorkerCompleted);
            this.workerAllMeasurement.ProgressChanged += new ProgressChangedEventHandler(workerAllMeasurement_ProgressChanged);
            this.workerAllMeasurement.WorkerReportsProgress = true;
            this.workerAllMeasurement.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Dispatcher.Invoke moves the visibility change onto the UI thread, so this works
        /// whichever thread calls it.
        /// </summary>
        private void VerifyInternetConnection()
        {
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnectMsg.Visibility = Visibility.Hidden;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnectMsg.Visibility = Visibility.Visible;
                });
            }
        }
        /// <summary>
        /// Every 20 seconds it re-checks the connection and shows the banner when offline or hides
        /// it when online.
        /// </summary>
        private void timerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnectMsg.Visibility = Visibility.Hidden;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    disconnectMsg.Visibility = Visibility.Visible;
                });
            }
        }
        private void Navigate(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before leaving so the elapsed handler no longer touches this
            // control. Loaded turns it back on when the page is shown again.
            timer.Enabled = false; timer.Stop();
            var frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame("_top", this);
            Tools.NavigationService.NavigateTo("/View/TaskWindow.xaml", frame);
        }

        private void newGroup_Click(object sender, RoutedEventArgs e)
        {
            timer.Enabled = false; timer.Stop();
            var frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame("_top", this);
            Tools.NavigationService.NavigateTo("/View/PatientGroupWindow.xaml", frame);
        }

        #region workerAllMeasurement
        private void workerAllMeasurement_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread once doSynchronisation returns or throws. A thrown exception
        /// arrives here as e.Error.
        /// </summary>
        private void workerAllMeasurement_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.syncAll.Visibility = Visibility.Hidden;
            this.afterSync.Visibility = Visibility.Visible;
            this.syncNewMeasurement.IsEnabled = true;
            if (this._unauthorized)
            {
                timer.Enabled = false; timer.Stop();
                var frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame("_top", this);
                Tools.NavigationService.NavigateTo("/View/AuthentificationWindow.xaml", frame);
            }
            else
            {
                // This is also true when nothing was attempted (0 == 0), so an empty upload shows
                // the success message; an upload that failed with an error shows the failure. The
                // results button is enabled only on this path, so it opens the list for the
                // measurements actually sent.
                if (e.Error == null && this._deleted == this._toDelete)
                {
                    dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_LIST_SUCCESS);
                    this.checkResults.IsEnabled = true;
                }
                else
                {
                    dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_LIST_FAIL);
                }
            }
            // Disabled after every upload, whatever the outcome. Saving another measurement
            // enables it again.
            this.syncAllMeasure.IsEnabled = false;
        }

        private void workerAllMeasurement_DoWork(object sender, DoWorkEventArgs e)
        {
            doSynchronisation();
        }
        #endregion

        #region worker
        private void initializeWorker()
        {
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            this.worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread after doLocalStorage. The text boxes are cleared whether or not
        /// the save worked.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.spinnerProgress.Visibility = Visibility.Hidden;
            this.syncNewMeasurement.IsEnabled = true;
            this.newPatient.Text = "";
            this.weight.Text = "";
            // The counter only changes after a measurement was actually stored; the upload button
            // is enabled again whenever measurements are pending.
            if (_noDevice)
            {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.NEW_PATIENT_CONTENT_MSG_3);
                this.syncAllMeasure.IsEnabled = this._count > 0;
            }
            else
            {
                this._count++;
                this.syncAllMeasure.IsEnabled = true;
                this.measureCount.Text = this._count.ToString();
                if (this._count > 1)
                {
                    this.measureCountMsg.Text = JalraLio.Resources.Resource.NEW_PATIENT_CONTENT_MSG_1;
                }
                else
                {
                    this.measureCountMsg.Text = JalraLio.Resources.Resource.NEW_PATIENT_CONTENT_MSG_2;
                }
            }
            // Cleared here so a failed save does not make the next successful one report no
            // device.
            _noDevice = false;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            doLocalStorage();
        }
        #endregion
        /// <summary>
        /// Resets the count, the flags, the buttons and the sync panels each time the control is
        /// shown, and reloads the group name.
        /// </summary>
        private void NewPatientContent_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Enabled = true;
            Keyboard.Focus(this.newPatient);
            this.newPatient.Text = "";
            this.weight.Text = "";
            this._count = 0;
            this._unauthorized = false;
            this._files = new string[] { };
            this.syncAllMeasure.IsEnabled = false;
            groupeName.Text = Tools.Tools.getGroupName();
            this.measureCount.Text = this._count.ToString();
            this.measureCountMsg.Text = JalraLio.Resources.Resource.NEW_PATIENT_CONTENT_MSG_2;
            this.checkResults.IsEnabled = false;
            this.syncAll.Visibility = Visibility.Visible;
            this.afterSync.Visibility = Visibility.Hidden;
            syncNewMeasurement.IsEnabled = true;
        }

        #region traitement
        /// <summary>
        /// Runs on the worker thread using _patientName and _weight. close is called on both the
        /// success path and the failure path.
        /// </summary>
        private void doLocalStorage()
        {
            try
            {
                _postNewMeasurement.start();
                _NewMeasurement = _postNewMeasurement.parsedataReceived(0, _patientName, _weight, Tools.Tools.getGroupName(), null, null, null);
                _postNewMeasurement.close();
                Tools.Tools.dataSave(_NewMeasurement);
            }
            catch (Exception e)
            {
                _postNewMeasurement.close();
                _noDevice = true;
            }
        }

        /// <summary>
        /// Runs on the upload worker. It resets the counters and _count, then processes only the
        /// file whose path equals the current directory's Data\&lt;email&gt;\patientData\0.json;
        /// any other path from getFiles is skipped.
        /// </summary>
        private void doSynchronisation()
        {
            _toDelete = 0;
            _deleted = 0;
            this._count = 0;
            int i = 0;
            _files = Tools.Tools.getFiles();
            foreach (var item in _files)
            {
                if (item.Equals($"{Directory.GetCurrentDirectory()}\\Data\\{Tools.Tools.getEmail()}\\patientData\\0.json"))
                {
                    // The whole file is loaded as a list. The loop below removes accepted items
                    // from this list, and the file is rewritten from it afterwards.
                    var measurements = JsonConvert.DeserializeObject<List<newMeasurement>>(File.ReadAllText(item));
                    // i advances only past entries that stay in the list. The loop ends when the
                    // list is empty, when i reaches its end, or on a 401 reply.
                    while (measurements.Count != 0 && !_unauthorized && i < measurements.Count)
                    {
                        if (_unauthorized)
                            break;
                        if (measurements[i].newPatient == null)
                        {
                            // Counted before posting, so a request that fails or is refused still
                            // counts toward _toDelete.
                            _toDelete++;
                            var response = _postNewMeasurement.postNewMeasurement(measurements[i], Tools.Tools.getToken());
                            var statusCode = response.StatusCode;
                            switch (statusCode)
                            {
                                case HttpStatusCode.OK:
                                    // The response is serialized to JSON so that its Content, the
                                    // body text, can be read and parsed. An entry counts as
                                    // accepted only when the body's "status" is true.
                                    dynamic result = JObject.Parse(JsonConvert.SerializeObject(response));
                                    if ((bool)JObject.Parse((string)result.Content)["status"])
                                    {
                                        // i is not advanced because the next entry slides into
                                        // index i. For example, with [A, B] and A accepted, the
                                        // list becomes [B] and i stays 0, so B is handled next.
                                        measurements.Remove(measurements[i]);
                                        this._deleted++;
                                    }
                                    else
                                    {
                                        i++;
                                    }
                                    break;
                                // i is left unchanged; the loop condition then stops on the flag.
                                // The list is still written back below.
                                case HttpStatusCode.Unauthorized:
                                    this._unauthorized = true;
                                    break;
                                default:
                                    i++;
                                    break;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
                    // If every entry was sent, the file is deleted; otherwise only the entries
                    // still in the list are written back. If anything above throws, neither
                    // happens and the file keeps its previous content.
                    if (measurements.Count == 0)
                    {
                        File.Delete(item);
                    }
                    else
                    {
                        string json = JsonConvert.SerializeObject(measurements.ToArray());
                        File.WriteAllText(item, json);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Modal: ShowDialog blocks until the user closes the dialog, which has only an OK button.
        /// Content is rendered as BBCode.
        /// </summary>
        private void dlgWindow(string title, string content)
        {
            _Mdlg = new ModernDialog();
            _Mdlg.Title = title;
            _Mdlg.Content = new BBCodeBlock()
            {
                BBCode = content
            };
            _Mdlg.Buttons = new Button[] { _Mdlg.OkButton };
            _Mdlg.ShowDialog();

        }

        private void check_results(object sender, RoutedEventArgs e)
        {
            timer.Enabled = false;
            timer.Stop();
            // The site's base address is the BaseUrl entry read from Config\App.ini next to the
            // working directory.
            IniFile iniFile = new IniFile($"{Directory.GetCurrentDirectory()}\\Config\\App.ini");
            // Opens the measurement list with its page size set to _deleted and sorted by id in
            // descending order, so the measurements just uploaded are listed first. The token is
            // passed in the query string.
            System.Diagnostics.Process.Start($"{iniFile.Read("BaseUrl", "URL")}#/app/patient-manager/measurements?measurementsIsFiltersVisible=false&measurementsPage=1&measurementsCount={this._deleted}&measurementsSorting=%7B%22measurement.id%22:%22desc%22%7D&measurementsFilter=%7B%22measurement.groupName%22:%22%22%7D&token={Tools.Tools.getToken()}");
        }

        private void syncNewMeasurement_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order (name, weight present, device set, weight format, weight
            // limits), and the first one that fails shows its message and stops.
            if (newPatient.Text.ToString() == string.Empty)
            {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.NEW_PATIENT_SET_NAME);
                return;
            }

            if (weight.Text.ToString() == string.Empty)
            {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.WEIGHT_REQUIRED);
                return;
            }

            // An empty device name blocks saving.
            if (Tools.Tools.getDeviceName() == "")
            {
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_LIST_DEVICE_NOT_SET);
                // Because ShowDialog has already returned, _Mdlg is the dialog just shown. If it
                // closed with a true result, the user is taken to the Bluetooth settings.
                if (_Mdlg.DialogResult == true)
                {
                    timer.Enabled = false; timer.Stop();
                    var frame = FirstFloor.ModernUI.Windows.Navigation.NavigationHelper.FindFrame("_top", this);
                    Tools.NavigationService.NavigateTo("/View/Settings/BluetoothSettings.xaml", frame);
                }
            }
            else if (weight.Text != "")
            {
                // Validation works on the raw text. Only after both checks pass is a comma
                // replaced by a dot, so "72,5" is passed on as "72.5".
                if (!Tools.Tools.validWeight(weight.Text.ToString()))
                {
                    dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_LIST_INVALID_WEIGHT);
                    return;
                }
                if (!Tools.Tools.validLimitsWeight(weight.Text.ToString()))
                {
                    dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.PATIENT_INVALID_WEIGHT_LIMITS);
                    return;
                }
                // Si tout est ok, on continue
                _weight = weight.Text.ToString().Replace(',', '.');
                _patientName = newPatient.Text.ToString();
                // Shows the spinner and disables both buttons; worker_RunWorkerCompleted undoes
                // this.
                spinnerProgress.Visibility = Visibility.Visible;
                syncNewMeasurement.IsEnabled = false;
                syncAllMeasure.IsEnabled = false;
                // The worker is started only when idle, and both buttons stay disabled until it
                // completes, so a measurement runs at most once at a time and no upload rewrites
                // the file meanwhile.
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
            else
            {
                _weight = weight.Text.ToString().Replace(',', '.');
                _patientName = newPatient.Text.ToString();
                spinnerProgress.Visibility = Visibility.Visible;
                syncNewMeasurement.IsEnabled = false;
                syncAllMeasure.IsEnabled = false;
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
        }

        private void transferAllMeasurement(object sender, RoutedEventArgs e)
        {
            // The periodic check stops for the duration of the upload. The connection is then
            // tested once here, before anything is sent.
            timer.Enabled = false; timer.Stop();
            if (Tools.Tools.CheckForInternetConnection(timer))
            {
                // Both buttons stay disabled until workerAllMeasurement_RunWorkerCompleted runs.
                spinner_Progress.Visibility = Visibility.Visible;
                this.syncAllMeasure.IsEnabled = false;
                // Saving a measurement waits for the upload, which rewrites the same file.
                this.syncNewMeasurement.IsEnabled = false;
                if (!workerAllMeasurement.IsBusy)
                {
                    workerAllMeasurement.RunWorkerAsync();
                }
            }
            else
            {
                // When offline, nothing is sent and the buttons keep their state.
                dlgWindow(JalraLio.Resources.Resource.POPUP_TITLE, JalraLio.Resources.Resource.DISCONNECT_MSG);
            }
        }

        private void checkResults_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
