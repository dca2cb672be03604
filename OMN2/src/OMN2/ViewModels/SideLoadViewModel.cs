/*
 * Lets the user start and stop a local side-loading server after registering its address with a
 * cloud service. Start runs StartServer on a BackgroundWorker. StartServer posts the host's IP and
 * port with the stored credentials and, only if the cloud accepts them, starts a SideLoadService
 * that serves the packages folder. StartServer records any failure in the shared Error property
 * instead of throwing. The worker's completion handler reads Error to pick the status text and to
 * tear the server down. The bindable IP and port properties share their fields with the network
 * calls, so editing them changes where registration and listening happen.
 */
using OMN2.Commands;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;

namespace OMN2.ViewModels
{
    public class SideLoadViewModel : BaseViewModel
    {
        /// <summary>
        /// Default port, exposed through PortNo; StartServer both registers it with the cloud and
        /// listens on it.
        /// </summary>
        private int port_number = 6067;
        /// <summary>
        /// Parsed form of ip. ServerIP and StartServer read this one field, so setting IP changes
        /// the address the server binds to.
        /// </summary>
        private IPAddress ipAddress;
        /// <summary>
        /// Non-null only while a server has been started; StopServer treats null as having nothing
        /// to stop.
        /// </summary>
        private SideLoadService sideLoadService;
        private string _Message = "Side Loading";
        private string ip;
        private ObservableCollection<string> localMapFolders;
        private bool _StartButtonIsEnabled = true;
        private BackgroundWorker sendIPPortWorker;
        private MessagesService messagesService;
        private string _CmbDrivesSelectedItem;
        private bool _CmbDrivesIsEnabled;
        private string _BasePath;
        private string currentPath;
        private bool _StopButtonIsEnabled;

        public SideLoadViewModel()
            : base(ServiceLocator.Instance)
        {
            IPAddress[] ipAddresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // Takes the second-to-last host address, or index 0 when there is only one. With three
            // addresses [a, b, c], Max(3 - 2, 0) = 1, so b is used.
            ipAddress = ipAddresses[Math.Max(ipAddresses.Length - 2, 0)];
            ip = ipAddress.ToString();
            localMapFolders = PackagesViewModel.GetAvaliableLocalMapFolder();
            messagesService = serviceLocator.GetService<MessagesService>();
            StartCommand = new RelayCommand(Start);
            StopCommand = new RelayCommand(Stop);
            WalkthroughCommand = new RelayCommand(Walkthrough);
            FreqQuesCommand = new RelayCommand(FreqQues);
        }

        private void StartServerInBackground()
        {
            CmbDrivesIsEnabled = false;
            // A new worker is created on each start. Cancellation is off, so once started the
            // registration runs to completion.
            sendIPPortWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = false };
            sendIPPortWorker.DoWork += SendIPPort;
            sendIPPortWorker.RunWorkerCompleted += IPPortSent;
            sendIPPortWorker.RunWorkerAsync(IP + ":" + PortNo);
            // This is set as soon as RunWorkerAsync returns, before the request finishes;
            // IPPortSent overwrites it with the outcome.
            Message = messagesService.GetMessage("WaitContactingMelvatraCloud");
        }

        public async Task<bool> StartServer()
        {
            bool success = false;
            // Clearing Error first keeps a failure from an earlier attempt from being reported for
            // this one.
            Error = null;
            try
            {
                success = await WebService.SendIPPort(StaticSettings.Credentials, ipAddress + ":" + port_number);
                if (success)
                {
                    // Stops any server left from a previous start, so only one SideLoadService
                    // runs at a time.
                    StopServer();
                    sideLoadService = serviceLocator.GetService<SideLoadService>();
                    // Combine with a single element yields that element, so CurrentPath is just
                    // the packages folder.
                    CurrentPath = System.IO.Path.Combine(new string[] { StaticSettings.PackagesFolder });
                    sideLoadService.Init(ipAddress, port_number, CurrentPath);
                    sideLoadService.StartServer();
                }
                else
                    Error = new CustomError("Melvatra Cloud did not accept " + ipAddress + ":" + port_number);
            }
            catch (Exception ex)
            {
                // Network or start-up exceptions become Error, so the worker does not fault and
                // IPPortSent can show the message.
                Error = new CustomError(ex.Message);
            }
            return success;
        }

        public void StopServer()
        {
            if (sideLoadService != null)
            {
                sideLoadService.StopServer();
                sideLoadService = null;
            }
            Message = "Side Loading";
        }

        private void SendIPPort(object sender, DoWorkEventArgs e)
        {
            // Blocks the worker thread until the async call ends, so RunWorkerCompleted fires only
            // after success or Error is final.
            StartServer().Wait();
        }

        private void IPPortSent(object sender, RunWorkerCompletedEventArgs e)
        {

            // A non-empty Error means registration or start failed, so any server that did start
            // is stopped before the error is shown.
            if (Error != null && !String.IsNullOrEmpty(Error.Error))
            {
                StopServer();
                Message = "Error: " + Error.Error;
            }
            else
            {
                Message = messagesService.GetMessage("SideLoadRunningOn") + " " + IP + ":" + PortNo;
            }
            // Re-enables the drive list that StartServerInBackground disabled, whatever the
            // outcome.
            CmbDrivesIsEnabled = true;
        }

        public ObservableCollection<string> LocalMapFolders
        {
            get
            {
                return localMapFolders;
            }
        }

        public bool HasDrives
        {
            get
            {
                // False both when the folder list is null and when it is empty.
                if (localMapFolders != null && localMapFolders.Count > 0) return true;
                else return false;
            }
        }

        public string IP
        {
            get { return ip; }
            set
            {
                SetProperty(ref ip, value);
                // Parsing happens after the field is stored. An unparseable string leaves ip
                // changed, IPAddress.Parse throws, and ServerIP keeps its old value.
                ServerIP = IPAddress.Parse(ip);
            }
        }

        public IPAddress ServerIP
        {
            get
            {
                return ipAddress;
            }
            set
            {
                SetProperty(ref ipAddress, value);
            }
        }
        public int PortNo
        {
            get
            {
                return port_number;
            }
            set
            {
                SetProperty(ref port_number, value);
            }
        }

        private void CmbDriveChanged()
        {
        }

        public string CmbDrivesSelectedItem
        {
            get { return _CmbDrivesSelectedItem; }
            set
            {
                // CmbDriveChanged runs only when SetProperty reports that the value changed.
                if (SetProperty(ref _CmbDrivesSelectedItem, value)) CmbDriveChanged();
            }
        }

        public bool CmbDrivesIsEnabled
        {
            get { return _CmbDrivesIsEnabled; }
            set
            {
                SetProperty(ref _CmbDrivesIsEnabled, value);
            }
        }

        public string Message
        {
            get { return _Message; }
            set { SetProperty(ref _Message, value); }
        }

        public string BasePath
        {
            get { return _BasePath; }
            set { SetProperty(ref _BasePath, value); }
        }
        public string CurrentPath
        {
            get { return currentPath; }
            set { SetProperty(ref currentPath, value); }
        }
        public bool StartButtonIsEnabled
        {
            get { return _StartButtonIsEnabled; }
            set { SetProperty(ref _StartButtonIsEnabled, value); }
        }

        public bool StopButtonIsEnabled
        {
            get { return _StopButtonIsEnabled; }
            set { SetProperty(ref _StopButtonIsEnabled, value); }
        }

        /// <summary>
        /// Help the user on side loading
        /// Link to the community site
        /// </summary>
        public ICommand WalkthroughCommand { get; set; }

        private void Walkthrough()
        {
            Process.Start("http://community.mapmaker.example/entries/38592293-Side-Loading");
        }

        /// <summary>
        /// Frequently asked questions
        /// Link to the community site
        /// </summary>
        public ICommand FreqQuesCommand { get; set; }

        private void FreqQues()
        {
            Process.Start("http://community.mapmaker.example/entries/38592373-Side-Loading-Frequently-Asked-Questions");
        }

        /// <summary>
        /// Send IP and Port number to the Cloud
        /// When the Cloud accepts them the server is started
        /// </summary>
        public ICommand StartCommand { get; set; }

        private void Start()
        {
            StartButtonIsEnabled = false;
            StartServerInBackground();
            // Stop becomes available as soon as the worker is queued, before the cloud replies.
            StopButtonIsEnabled = true;
        }

        public ICommand StopCommand { get; set; }

        private void Stop()
        {
            StopButtonIsEnabled = false;
            // StopServer skips a null service, so Stop does nothing harmful when no server is
            // running.
            StopServer();
            StartButtonIsEnabled = true;

        }
    }
}
