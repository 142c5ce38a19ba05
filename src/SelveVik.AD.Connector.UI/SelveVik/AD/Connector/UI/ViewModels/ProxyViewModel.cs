/*
 * Holds the hub connection settings for the proxy screen and works out whether there are stored
 * proxy settings that could be removed. Nothing here calls LoadSettings, so the owner must call
 * it. It reads the connection from the registry and then recomputes CanRemoveProxy from the loaded
 * values. Setters raise change notifications for binding.
 */
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Models;

namespace SelveVik.AD.Connector.UI.ViewModels
{
    /// <summary>
    /// This ProxyViewModel class provides the following functionality:
    /// Implements INotifyPropertyChanged interface.
    /// Declared public properties that the UI binding can implemented.
    /// </summary>
    public class ProxyViewModel : ViewModelBase
    {
        #region Private Properties

        private HubConnection _hubConnection = new HubConnection();
        private bool _canRemoveProxy;
        private string _workInProgressMessage;
        private bool _isWorkInProgress;
        private bool _isConnectedToHub;

        #endregion

        #region Public Properties

        public bool CanRemoveProxy
        {
            get { return _canRemoveProxy; }
            set
            {
                _canRemoveProxy = value;
                OnPropertyChanged(nameof(CanRemoveProxy));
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
        public HubConnection HubConnection
        {
            get { return _hubConnection; }
            set
            {
                _hubConnection = value;
                OnPropertyChanged(nameof(HubConnection));
            }
        }

        #endregion

        #region Methods

        public void LoadSettings()
        {
            HubConnection = RegistryHelper.GetHubConnection();

            // Must come after the assignment above, because the check reads the new HubConnection.
            // Errors from the registry read are not caught here and reach the caller.
            CanRemoveProxySetting();
        }

        /// <summary>
        /// True when any one of the four proxy fields holds text. Example: only Domain set gives
        /// true; all four null or empty gives false. A null Proxy makes this line throw a
        /// NullReferenceException.
        /// </summary>
        private void CanRemoveProxySetting()
        {
            CanRemoveProxy = !string.IsNullOrEmpty(HubConnection.Proxy.Address)
             || !string.IsNullOrEmpty(HubConnection.Proxy.Domain)
             || !string.IsNullOrEmpty(HubConnection.Proxy.Username)
             || !string.IsNullOrEmpty(HubConnection.Proxy.Password);
        }

        #endregion
    }
}
