/*
 * Keeps the dashboard's view of the hub link. The hub settings are read from the registry when the
 * view model is built, and the connector's state is then checked through
 * HttpClientHelper.IsConnectorConnected. CheckConnection makes up to five spaced checks and
 * reports its progress through WorkInProgressMessage. StartMonitor and StopMonitor run one check
 * on each five-second DispatcherTimer tick. Both paths write their result to IsConnectedToHub, and
 * every property setter raises a change notification so bound controls follow.
 */
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Models;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SelveVik.AD.Connector.UI.ViewModels
{
    /// <summary>
    /// This DashboardViewModel class provides the following functionality:
    /// Implements INotifyPropertyChanged interface.
    /// Declared public properties that the UI binding can implemented.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {
        #region Private Properties

        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One timer serves the whole life of the view model; StartMonitor and StopMonitor
        /// reconfigure and reuse it.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private HubConnection _hubConnection = new HubConnection();
        /// <summary>
        /// Read once when the instance is created; a later registry change is picked up only if
        /// Version is set again.
        /// </summary>
        private string _version = RegistryHelper.GetApplicationVersion();
        private string _workInProgressMessage;
        private bool _isWorkInProgress;
        private bool _isConnectedToHub;

        #endregion

        #region Public Properties

        public HubConnection HubConnection
        {
            get { return _hubConnection; }
            set
            {
                _hubConnection = value;
                OnPropertyChanged(nameof(HubConnection));
            }
        }
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }
        public string WorkInProgressMessage
        {
            get { return _workInProgressMessage; }
            set
            {
                _workInProgressMessage = value;
                OnPropertyChanged(nameof(WorkInProgressMessage));
            }
        }
        public bool IsWorkInProgress
        {
            get { return _isWorkInProgress; }
            set
            {
                _isWorkInProgress = value;
                OnPropertyChanged(nameof(IsWorkInProgress));
            }
        }
        public bool IsConnectedToHub
        {
            get { return _isConnectedToHub; }
            set
            {
                _isConnectedToHub = value;
                OnPropertyChanged(nameof(IsConnectedToHub));
            }
        }

        #endregion

        public DashboardViewModel()
        {
            // Settings load here, so HubConnection holds the registry values before any check
            // runs; on a read failure it keeps the HubConnection from its field initializer.
            LoadSettings();
        }

        #region Methods

        public void LoadSettings()
        {
            try
            {
                HubConnection = RegistryHelper.GetHubConnection();
            }
            catch (Exception ex)
            {
                log.Error($"Failed load settings from Registry. Reason: {ex.Message}");
            }
        }

        /// <summary>
        /// Each call adds one more TimerEvent subscription and StopMonitor removes one, so the two
        /// must alternate to keep a single check per tick.
        /// </summary>
        public void StartMonitor()
        {
            _timer.Interval = TimeSpan.FromSeconds(5);
            _timer.Tick += this.TimerEvent;

            _timer?.Start();
        }

        public void StopMonitor()
        {
            _timer.Tick -= this.TimerEvent;
            _timer?.Stop();
        }

        /// <summary>
        /// Tries up to five times, one second apart, and stops at the first success. Example:
        /// attempt 1 fails, so IsConnectedToHub becomes false and the loop waits one second;
        /// attempt 2 succeeds, the message becomes "Connection successful" and the method returns
        /// after one more second. After the fifth failure the message changes and the method waits
        /// two seconds in all. Because the catch sits outside the loop, an exception ends all
        /// remaining attempts at once.
        /// </summary>
        public async Task CheckConnection()
        {
            try
            {
                for (int counter = 1; counter <= 5; counter++)
                {
                    WorkInProgressMessage = $"Verifying attempts {counter}/5";
                    bool isConnected = await HttpClientHelper.IsConnectorConnected(HubConnection);
                    if (isConnected)
                    {
                        IsConnectedToHub = true;
                        WorkInProgressMessage = "Connection successful";

                        await Task.Delay(1000);
                        return;
                    }

                    IsConnectedToHub = false;
                    if (counter == 5)
                    {
                        WorkInProgressMessage = "Could not verify the connection";
                        await Task.Delay(1000);
                    }

                    await Task.Delay(1000);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Failed to check connection with Hub. Reason: {ex.Message}");
                IsConnectedToHub = false;
            }
        }

        /// <summary>
        /// Handles each tick as async void, so every exception is caught here and only sets
        /// IsConnectedToHub to false; none leaves the handler.
        /// </summary>
        private async void TimerEvent(object sender, EventArgs e)
        {
            try
            {
                bool isConnected = await HttpClientHelper.IsConnectorConnected(HubConnection);
                if (isConnected)
                {
                    IsConnectedToHub = true;
                    return;
                }

                IsConnectedToHub = false;
            }
            catch (Exception)
            {
                IsConnectedToHub = false;
            }
        }
        #endregion
    }
}
