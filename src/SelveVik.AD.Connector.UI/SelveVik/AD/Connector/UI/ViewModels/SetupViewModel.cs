/*
 * Holds the hub and directory connection settings for the setup screen and decides whether there
 * is a stored connection the user could remove. LoadSettings is called by the owning view. It
 * reads the connection from the registry and then recomputes CanRemoveConnection from it. Setters
 * raise change notifications so bound controls refresh.
 */
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Models;

namespace SelveVik.AD.Connector.UI.ViewModels
{
    /// <summary>
    /// This SetupViewModel class provides the following functionality:
    /// Implements INotifyPropertyChanged interface.
    /// Declared public properties that the UI binding can implemented.
    /// </summary>
	public class SetupViewModel : ViewModelBase
	{
        #region Private Properties

        private HubConnection _hubConnection = new HubConnection();
        private bool _canRemoveConnection;
        private string _workInProgressMessage;
        private bool _isWorkInProgress;
        private bool _isConnectedToHub;

        #endregion

        #region Public Properties

        public bool CanRemoveConnection
        {
            get { return _canRemoveConnection; }
            set
            {
                _canRemoveConnection = value;
                OnPropertyChanged(nameof(CanRemoveConnection));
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

            // Runs after the assignment, so the flag reflects the settings just read. A registry
            // error propagates to the caller, which in the setup view is the load or clear
            // handler.
            CanRemoveConnectionSetting();
        }

        /// <summary>
        /// True as soon as any of the six listed fields holds text; other fields such as LdapDomain
        /// or LdapPort do not count. Example: only LdapServer filled in gives true; all six null or
        /// empty gives false.
        /// </summary>
        private void CanRemoveConnectionSetting()
        {
            CanRemoveConnection = !string.IsNullOrEmpty(HubConnection.HubAddress)
             || !string.IsNullOrEmpty(HubConnection.SecretKey)
             || !string.IsNullOrEmpty(HubConnection.LdapContainer)
             || !string.IsNullOrEmpty(HubConnection.LdapServer)
             || !string.IsNullOrEmpty(HubConnection.LdapPassword)
             || !string.IsNullOrEmpty(HubConnection.LdapUsername);
        }

        #endregion
	}
}
