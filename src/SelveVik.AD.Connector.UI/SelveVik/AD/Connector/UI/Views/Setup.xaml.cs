/*
 * Drives the setup screen. It binds a SetupViewModel, loads the stored settings when the control
 * loads and checks each field as the user types. Save validates the hub secret key, then the
 * Active Directory bind on a worker thread, writes the completed settings to the registry,
 * restarts the connector service and polls the hub before switching the main window to the
 * dashboard. Clear calls RegistryHelper.ClearHubConnection, restarts the same service and reloads
 * the settings. Each long action shows the Loading overlay and dims or hides formPanel, and its
 * finally block restores both.
 */
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Models;
using SelveVik.AD.Connector.UI.Validators;
using SelveVik.AD.Connector.UI.ViewModels;
using SelveVik.ActiveDirectory.Exceptions;
using SelveVik.ActiveDirectory.Implementations;
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;

namespace SelveVik.AD.Connector.UI.Views
{
    /// <summary>
    /// Interaction logic for Setup.xaml
    /// </summary>
    public partial class Setup : UserControl
    {
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in the constructor but set as DataContext only in UserControl_Loaded, so
        /// bindings see it from that point on.
        /// </summary>
        private SetupViewModel _viewModel = null;
        private HubConnectionValidator _validator = null;

        public Setup()
        {
            InitializeComponent();
            _viewModel = new SetupViewModel();
            _validator = new HubConnectionValidator();

            // Runs before UserControl_Loaded fills in the registry settings, so this tests the
            // HubAddress of the view model's initial HubConnection.
            if (string.IsNullOrEmpty(_viewModel.HubConnection.HubAddress))
            {
                HubAddress.Focus();
            }
        }

        /// <summary>
        /// Each step returns early on failure, and the finally block still restores the overlay and
        /// the form. Nothing is written to the registry unless both the hub check and the directory
        /// check pass.
        /// </summary>
        private async void btnSetupSave_Click(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Visible;
            formPanel.Opacity = 0.1;

            _viewModel.IsWorkInProgress = true;

            try
            {
                _viewModel.WorkInProgressMessage = "Validating Hub Connection...";
                await Task.Delay(500);

                (bool isSuccess, string message, HubConnection hubConnection) = await HttpClientHelper.IsHubSecretKeyValid(_viewModel.HubConnection);
                if (!isSuccess)
                {
                    HandyControl.Controls.MessageBox.Error(message, "Hub Connection Error");
                    return;
                }

                _viewModel.WorkInProgressMessage = "Validating Active Directory Connection...";
                await Task.Delay(500);

                // Runs on the thread pool so the directory bind does not block the UI thread.
                // LdapPort must hold an integer: a value such as "abc" makes int.Parse throw a
                // FormatException, which the general catch shows to the user.
                var directoryDomain = await Task.Run(() => new OnPremiseConnectionValidator().ValidateOnPremiseADAsync(_viewModel.HubConnection.LdapServer, _viewModel.HubConnection.LdapDomain, int.Parse(_viewModel.HubConnection.LdapPort), _viewModel.HubConnection.LdapUsername, _viewModel.HubConnection.LdapPassword, _viewModel.HubConnection.LdapUseSSL));
                if (!directoryDomain.IsConnected)
                {
                    HandyControl.Controls.MessageBox.Error("Failed to validate Active Directory Connection.", "Active Directory Connection Error");
                    return;
                }

                string binding = directoryDomain.BindType;
                _viewModel.WorkInProgressMessage = $"Binding {binding} passed";
                await Task.Delay(1000);

                log.Info($"Bind passed on {binding}");

                // The domain always comes from the bind result. A container the user typed is
                // kept, and only an empty one takes the container the bind found.
                _viewModel.HubConnection.LdapDomain = directoryDomain.Domain;
                _viewModel.HubConnection.LdapContainer = string.IsNullOrEmpty(_viewModel.HubConnection.LdapContainer) ? directoryDomain.Container : _viewModel.HubConnection.LdapContainer;
                _viewModel.HubConnection.LdapDnsHostName = directoryDomain.DnsHostName;

                // The write comes before the restart below, so the settings stay stored even if
                // the restart or the hub verification fails.
                RegistryHelper.SetHubConnection(_viewModel.HubConnection);

                // The service to restart is named in the application configuration under
                // ConnectorServiceName.
                string serviceName = ConfigurationManager.AppSettings["ConnectorServiceName"];
                _viewModel.WorkInProgressMessage = "Restarting AD Connector...";
                await Task.Delay(500);

                await Task.Run(() => ServiceHelper.RestartService(serviceName));

                // If the service is not running after the restart, the user is told so; the
                // settings stay saved.
                if (ServiceHelper.IsServiceRunning(serviceName))
                {
                    _viewModel.WorkInProgressMessage = "Verifying with GateKeeper Hub...";
                    await Task.Delay(500);

                    bool connected = false;
                    // With counter running 1 to 4 and stopping at 5, this makes four attempts
                    // about one second apart. An exception in an attempt, also one from updating
                    // the hub, counts as not connected, skips its delay and moves straight to the
                    // next attempt.
                    for (int counter = 1; counter != 5; counter++)
                    {
                        try
                        {
                            connected = await HttpClientHelper.IsConnectorConnected(_viewModel.HubConnection);
                            if (connected)
                            {
                                // The hub is updated only once the connector is seen as connected.
                                // If this call throws, the catch resets connected to false, so the
                                // next attempt runs both calls again.
                                await HttpClientHelper.UpdateHubAsync(_viewModel.HubConnection);
                                _viewModel.IsConnectedToHub = true;

                                break;
                            }

                            await Task.Delay(1000);
                        }
                        catch (Exception ex)
                        {
                            connected = false;
                            log.Error($"Error while verifying the connection with the hub. Reason:{ex.Message}");
                        }
                    }

                    if (!connected)
                    {
                        HandyControl.Controls.MessageBox.Error("Could not verify established connection to Hub. Please try again.", "Connection Error");
                        return;
                    }

                    // Expects the application's main window to be a MainWindow. The dashboard
                    // replaces the setup content, and the first tab is selected.
                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    mainWindow.contentPresenter.Content = new Dashboard();
                    mainWindow.NavTab.SelectedIndex = 0;

                    _viewModel.IsWorkInProgress = false;
                    _viewModel.WorkInProgressMessage = string.Empty;

                    HandyControl.Controls.MessageBox.Success("Successfully connected to Hub.", "Hub Connection Success");
                }
                else
                {
                    HandyControl.Controls.MessageBox.Error("The settings were saved, but the AD Connector service is not running. Please start it and try again.", "AD Connector Error");
                }
            }
            catch (DirectoryException ex)
            {
                // The DirectoryException catch must stay before the general one. Its
                // ExceptionMessage is shown to the user, while its Message goes to the log.
                HandyControl.Controls.MessageBox.Error($"{ex.ExceptionMessage}", "Connection Error");
                log.Error($"Error while validating connector parameters. Reason:{ex.Message}");
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Error($"{ex.Message}", "Connection Error");
                log.Error($"Error while validating connector parameters. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;

                Loading.Visibility = Visibility.Hidden;
                formPanel.Opacity = 1;
            }
        }

        /// <summary>
        /// Shows the overlay with the form collapsed while settings load, and makes the form
        /// visible again in finally whether or not loading succeeded. LoadSettings runs on the
        /// thread pool, and its exceptions come back through the await into the catch.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Visible;
            formPanel.Visibility = Visibility.Collapsed;

            DataContext = _viewModel;
            _viewModel.IsWorkInProgress = true;

            try
            {
                _viewModel.WorkInProgressMessage = "Loading...";
                await Task.Delay(200);

                await Task.Run(() => { _viewModel.LoadSettings(); });
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Error($"{ex.Message}", "Error while loading settings.");
                log.Error($"Error while loading settings from registry. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;

                Loading.Visibility = Visibility.Hidden;
                formPanel.Visibility = Visibility.Visible;
            }
        }

        private async void btnClearConnection_Click(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Visible;
            formPanel.Opacity = 0.3;

            _viewModel.IsWorkInProgress = true;

            try
            {
                _viewModel.WorkInProgressMessage = "Clearing Hub Connection...";
                // Cleared first, so if the restart below fails the registry stays cleared and the
                // error is shown.
                RegistryHelper.ClearHubConnection();

                string serviceName = ConfigurationManager.AppSettings["ConnectorServiceName"];

                _viewModel.WorkInProgressMessage = "Restarting AD Connector...";
                await Task.Delay(500);

                await Task.Run(() => ServiceHelper.RestartService(serviceName));

                // Rereads the cleared settings so the form and CanRemoveConnection follow the
                // registry. This runs on the UI thread, unlike the load in UserControl_Loaded.
                _viewModel.LoadSettings();

                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;
                HandyControl.Controls.MessageBox.Success("Successfully removed AD connection", "Hub Connection Success");
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Error($"{ex.Message}", "Connection Error");
                log.Error($"Error while validating connector parameters. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;

                Loading.Visibility = Visibility.Hidden;
                formPanel.Opacity = 1;
            }
        }

        /// <summary>
        /// Validates the whole HubConnection on each key release and picks the error whose
        /// PropertyName equals the control's Name. A field's error shows only if its control is
        /// named after a HubConnection property. The save button follows the validity of the whole
        /// object, not just this field. Example: a valid HubAddress clears its own error, yet save
        /// stays disabled while another field is invalid.
        /// </summary>
        private async void Text_KeyUp(object sender, KeyEventArgs e)
        {
            var element = e.Source as HandyControl.Controls.TextBox;
            var result = await _validator.ValidateAsync(_viewModel.HubConnection);
            var error = result.Errors.FirstOrDefault(x => x.PropertyName == element.Name);
            if (error != null && !string.IsNullOrEmpty(error.ErrorMessage))
            {
                this.ApplyStyle(element);

                element.IsError = true;
                element.ErrorStr = error.ErrorMessage;
            }
            else
            {
                element.IsError = false;
                element.ErrorStr = string.Empty;
            }

            btnSetupSave.IsEnabled = result.IsValid;
        }

        /// <summary>
        /// Applies the same checks as Text_KeyUp to the HandyControl password boxes.
        /// </summary>
        private async void Password_KeyUp(object sender, KeyEventArgs e)
        {
            var element = e.Source as HandyControl.Controls.PasswordBox;
            var result = await _validator.ValidateAsync(_viewModel.HubConnection);
            var error = result.Errors.FirstOrDefault(x => x.PropertyName == element.Name);
            if (error != null && !string.IsNullOrEmpty(error.ErrorMessage))
            {
                this.ApplyStyle(element);

                element.IsError = true;
                element.ErrorStr = error.ErrorMessage;
            }
            else
            {
                element.IsError = false;
                element.ErrorStr = string.Empty;
            }

            btnSetupSave.IsEnabled = result.IsValid;
        }

        /// <summary>
        /// Searches the element's children for a TextBlock named TextBlockError and right-aligns
        /// it. If none is found, nothing changes. It is called only when an error is about to be
        /// shown.
        /// </summary>
        private void ApplyStyle(DependencyObject dependencyObject)
        {
            var errorTextBlock = Helper.FindChild<TextBlock>(dependencyObject, "TextBlockError");
            if (errorTextBlock != null)
            {
                if (errorTextBlock.HorizontalAlignment != HorizontalAlignment.Right)
                {
                    errorTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }
        }
    }
}
