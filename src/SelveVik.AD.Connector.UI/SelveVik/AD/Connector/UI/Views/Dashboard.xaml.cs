using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.ViewModels;
using log4net;
using System;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SelveVik.AD.Connector.UI.Views
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : UserControl
    {
        /// <summary>
        /// Shared by every Dashboard, so each log line carries this class name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each Dashboard has its own view model, so settings and monitor state are not shared with
        /// MainWindow.
        /// </summary>
        private DashboardViewModel _viewModel = new DashboardViewModel();

        public Dashboard()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        /// <summary>
        /// The monitor is stopped before the view is swapped so it does not keep running for a view
        /// that is no longer shown.
        /// </summary>
        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            _viewModel.StopMonitor();
            mainWindow.contentPresenter.Content = new Setup();
        }

        /// <summary>
        /// The status panel stays hidden until the checks finish, and the finally block always
        /// shows it again, even on error or early return.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Visible;
            statusPanel.Visibility = Visibility.Hidden;
            _viewModel.IsWorkInProgress = true;

            try
            {
                // if there are no settings, this means it's a fresh install - redirect to setup page
                if (string.IsNullOrEmpty(_viewModel.HubConnection.LdapServer) && string.IsNullOrEmpty(_viewModel.HubConnection.HubAddress))
                {
                    // When both LDAP server and hub address are empty, setup is shown instead; the
                    // early return still runs the finally block.
                    MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                    _viewModel.StopMonitor();
                    mainWindow.contentPresenter.Content = new Setup();

                    return;
                }

                // delay just to visually let the user know we're doing something
                _viewModel.WorkInProgressMessage = "Please wait...";
                await Task.Delay(300);

                // only check if it's not currently connected 
                if (!_viewModel.IsConnectedToHub)
                {
                    // CheckConnection is skipped when already connected so it does not run a
                    // second time on each load.
                    await _viewModel.CheckConnection();
                }

                // The monitor starts only after the first check, so it begins from a known
                // connection state.
                _viewModel.StartMonitor();
            }
            catch (Exception ex)
            {
                log.Error($"Error while checking if connector is connected to Hub. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;
                statusPanel.Visibility = Visibility.Visible;
                Loading.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The order matters: stop the monitor, restart the service, reload settings, check the
        /// connection, then start the monitor again. Monitoring during the restart would report
        /// false disconnects.
        /// </summary>
        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Visible;
            _viewModel.IsWorkInProgress = true;
            statusPanel.Opacity = 0.1;

            try
            {
                _viewModel.StopMonitor(); // stop monitoring as the service will be restarted
                _viewModel.WorkInProgressMessage = "Refreshing, please wait...";

                string serviceName = ConfigurationManager.AppSettings["ConnectorServiceName"];

                // delay just to visually let the user know we're doing something
                await Task.Delay(500);

                // restart the service
                await Task.Run(() => ServiceHelper.RestartService(serviceName));

                // reload the settings from registry into viewmodel
                _viewModel.LoadSettings();

                // finally, check connection
                await _viewModel.CheckConnection();

                // start the monitoring service again
                _viewModel.StartMonitor();
            }
            catch (Exception ex)
            {
                _viewModel.WorkInProgressMessage = "Error while restarting the service...";
                // This overwrites the line above straight away, so only the exception message is
                // shown during the 5 second pause.
                _viewModel.WorkInProgressMessage = ex.Message;
                // The pause keeps the error on screen before the finally block clears the message.
                await Task.Delay(5000);
                log.Error($"Error while refreshing the service. Reason:{ex.Message}");

                // the monitor was stopped above, so it is started again to keep tracking the hub
                _viewModel.StartMonitor();
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;
                Loading.Visibility = Visibility.Hidden;
                statusPanel.Opacity = 1.0;
            }
        }
    }
}
