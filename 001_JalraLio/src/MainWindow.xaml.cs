/*
 * A main application window that, while it is being built, gives the current user full control
 * over the Config and Data folders under the working directory, sets the UI culture from
 * Tools.Tools.getCulture, and starts two background workers. One worker runs
 * Tools.Tools.fetch_serial_coms. The other loads the physical activity list into _ph and, when it
 * finishes, writes that list as JSON to PhysicalActivity.json in the working directory. Once the
 * window has loaded, it navigates straight to the task view if keep_Me_SignedIn returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JalraLio.Resources;
using FirstFloor.ModernUI.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Globalization;
using Infralution.Localization.Wpf;
using JalraLio.Services;
using System.Security.AccessControl;
using JalraLio.Tools;

namespace JalraLio
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        PatientListService _getPatientList = new PatientListService();
        /// <summary>
        /// setPAworker writes this on a background thread in DoWork and reads it only in its
        /// completion handler, which runs after DoWork has ended, so the two never use it at the
        /// same time.
        /// </summary>
        List<Model.PhysicalActivity> _ph = new List<Model.PhysicalActivity>();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly BackgroundWorker setPAworker = new BackgroundWorker();

        public MainWindow()
        {
            InitializeComponent();
            // The handler is hooked here so the navigation check runs after construction, when the
            // window has finished loading.
            this.Loaded += MainWindow_Loaded;
            Tools.Tools.SetFullControlPermissionsToCurrentUser(Directory.GetCurrentDirectory() + "\\Config");
            Tools.Tools.SetFullControlPermissionsToCurrentUser(Directory.GetCurrentDirectory() + "\\Data");
            CultureManager.UICulture = new CultureInfo(Tools.Tools.getCulture());
            // Both workers start from the constructor, so they run while the window is loading
            // instead of waiting for it.
            initializeWorker();

         }

        private void initializeWorker()
        {
            setPAworker.DoWork += setPAworker_DoWork;
            setPAworker.RunWorkerCompleted += setPAworker_RunWorkerCompleted;
            setPAworker.ProgressChanged += setPAworker_ProgressChanged;

            setPAworker.WorkerReportsProgress = true;
            setPAworker.WorkerSupportsCancellation = true;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            if (!worker.IsBusy)
            {
                    worker.RunWorkerAsync();
            }
            if (!setPAworker.IsBusy)
            {
                setPAworker.RunWorkerAsync();
            }
        }
        private void setPAworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
           
        }

        private void setPAworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If getPA threw, DoWork never replaced _ph, so the initial empty list is written as
            // an empty JSON array; a null result writes nothing, and WriteAllText replaces any
            // earlier file.
            if (_ph != null) 
            {
                var json = JsonConvert.SerializeObject(_ph);
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\PhysicalActivity.json", json);
            }
           
        }
        private void setPAworker_DoWork(object sender, DoWorkEventArgs e)
        {
             _ph = Tools.Tools.getPA();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Tools.Tools.fetch_serial_coms();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Tools.Tools.keep_Me_SignedIn())
            {
                this.ContentSource = new Uri("/View/TaskWindow.xaml", UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// This kills every process named JalraLio, so any other running copies under that name end
        /// as well.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            foreach (var process in Process.GetProcessesByName("JalraLio"))
            {
                process.Kill();
            }
        }
    }
}
