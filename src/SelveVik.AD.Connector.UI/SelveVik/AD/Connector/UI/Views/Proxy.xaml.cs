/*
 * Drives the proxy settings form. On load it binds its ProxyViewModel and reads stored settings on
 * a worker thread. Each key press re-runs ProxyValidator over the whole proxy model, which flags
 * the edited field and enables or disables saving. Saving first checks the proxy against the hub
 * with HttpClientHelper, asking for a hub address in a dialog when none is stored. It then marks
 * the proxy enabled, writes the connection to the registry, restarts the connector service named
 * in configuration and reloads settings. Clearing blanks and disables the proxy, then follows the
 * same write, restart and reload steps.
 */
using AD.Connector.UI.Views.Dialogs;
using FluentValidation.Results;
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.Validators;
using SelveVik.AD.Connector.UI.ViewModels;
using HandyControl.Controls;
using log4net;
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = HandyControl.Controls.MessageBox;
using ValidationResult = FluentValidation.Results.ValidationResult;

namespace SelveVik.AD.Connector.UI.Views
{
    /// <summary>
    /// Interaction logic for Proxy.xaml
    /// </summary>
    public partial class Proxy : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in the constructor but only set as DataContext on Loaded, so bindings see it
        /// from then on.
        /// </summary>
        private ProxyViewModel _viewModel;
        private ProxyValidator _validator;

        public Proxy()
        {
            InitializeComponent();
            _viewModel = new ProxyViewModel();
            _validator = new ProxyValidator();
        }

        private async void btnSaveProxy_Click(object sender, RoutedEventArgs e)
        {
            // make ui busy
            Loading.Visibility = Visibility.Visible;
            // Dimming the form and setting IsWorkInProgress mark the busy state; every exit,
            // including the early returns below, restores it in finally.
            formPanel.Opacity = 0.3;
            _viewModel.IsWorkInProgress = true;

            try
            {
                // validate connection params by connecting to hub's connectivity endpoint
                _viewModel.WorkInProgressMessage = "Validating Proxy...";
                bool isValid = false;

                // get the hub address
                if (string.IsNullOrEmpty(_viewModel.HubConnection.HubAddress))
                {
                    InteractiveDialog dialog = new InteractiveDialog
                    {
                        Owner = Application.Current.MainWindow
                    };

                    // ShowDialog blocks this handler until the modal dialog closes, while the
                    // loading indicator is still showing.
                    dialog.ShowDialog();

                    // Did the user clicked cancel or x button?
                    if (!dialog.OK) return;
                    // An empty reply is treated like a cancel, so nothing is validated or saved.
                    if (string.IsNullOrEmpty(dialog.ResponseText)) return;

                    await Task.Delay(300);
                    // The typed address is placed on the shared HubConnection for this one check,
                    // because ValidateProxy receives only that object.
                    _viewModel.HubConnection.HubAddress = dialog.ResponseText;
                    try
                    {
                        isValid = await HttpClientHelper.ValidateProxy(_viewModel.HubConnection);
                    }
                    finally
                    {
                        // The entered address is cleared before saving, even when the check
                        // fails, so only the proxy is saved and the stored hub address stays empty.
                        _viewModel.HubConnection.HubAddress = string.Empty;
                    }
                }
                else
                {
                    // delay just to visually let the user know we're doing something and not just steal their cursor
                    await Task.Delay(300);
                    // With a stored hub address, the proxy is checked against that hub directly.
                    isValid = await HttpClientHelper.ValidateProxy(_viewModel.HubConnection);
                }

                // did validation fail?
                if (!isValid)
                {
                    MessageBox.Error("Failed to validate the proxy settings. Check your inputs and try again.", "Proxy Connection Error");
                    // Returning here leaves the registry and the service unchanged.
                    return;
                }

                _viewModel.WorkInProgressMessage = "Saving Proxy...";
                // Enabled is set only after the check passes, so this handler never saves an
                // unvalidated proxy as enabled.
                _viewModel.HubConnection.Proxy.Enabled = true;

                // The settings are written before the service restart, and LoadSettings afterwards
                // reads them back into the form.
                RegistryHelper.SetHubConnection(_viewModel.HubConnection);

                string serviceName = ConfigurationManager.AppSettings["ConnectorServiceName"];

                // restart the service
                await Task.Run(() => ServiceHelper.RestartService(serviceName));

                _viewModel.LoadSettings();
                // The busy state is cleared before the modal success box opens; finally repeats
                // this for every other exit.
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = "";

                // all good!
                MessageBox.Success("Successfully saved settings.", "Proxy Validation Success");
            }
            catch (Exception ex)
            {
                MessageBox.Error($"{ex.Message}", "Proxy Connection Error");
                log.Error($"Error while validating proxy connection parameters. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;
                Loading.Visibility = Visibility.Hidden;
                formPanel.Opacity = 1.0;
            }
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Visible;
            formPanel.Visibility = Visibility.Collapsed;
            this.DataContext = _viewModel;
            _viewModel.IsWorkInProgress = true;

            try
            {
                // delay just to visually let the user know we're doing something and not just steal their cursor
                _viewModel.WorkInProgressMessage = "Loading...";
                await Task.Delay(300);

                // load from registry
                await Task.Run(() =>
                {
                    // Here LoadSettings runs off the UI thread, while the save and clear handlers
                    // call it on the UI thread.
                    _viewModel.LoadSettings();
                });

                // delay just to visually let the user know we're doing something and not just steal their cursor
                await Task.Delay(200);
            }
            catch (Exception ex)
            {
                MessageBox.Error($"{ex.Message}", "Error while loading settings.");
                log.Error($"Error while loading settings from registry. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;
                Loading.Visibility = Visibility.Hidden;
                // The form is shown even when loading failed, after the error box has been
                // displayed.
                formPanel.Visibility = Visibility.Visible;
            }
        }

        private async void btnClearProxy_Click(object sender, RoutedEventArgs e)
        {
            // make ui busy
            Loading.Visibility = Visibility.Visible;
            formPanel.Opacity = 0.3;
            _viewModel.IsWorkInProgress = true;

            try
            {
                _viewModel.WorkInProgressMessage = "Remove Proxy...";
                // All four credential fields are blanked, not just Enabled turned off, so no old
                // proxy details remain in what is written.
                _viewModel.HubConnection.Proxy.Address = string.Empty;
                _viewModel.HubConnection.Proxy.Domain = string.Empty;
                _viewModel.HubConnection.Proxy.Username = string.Empty;
                _viewModel.HubConnection.Proxy.Password = string.Empty;
                _viewModel.HubConnection.Proxy.Enabled = false;

                RegistryHelper.SetHubConnection(_viewModel.HubConnection);

                string serviceName = ConfigurationManager.AppSettings["ConnectorServiceName"];

                // restart the service
                await Task.Run(() => ServiceHelper.RestartService(serviceName));

                _viewModel.LoadSettings();

                // all good!
                MessageBox.Success("Successfully saved settings.", "Proxy Validation Success");
            }
            catch (Exception ex)
            {
                MessageBox.Error($"{ex.Message}", "Proxy Connection Error");
                log.Error($"Error while validating proxy connection parameters. Reason:{ex.Message}");
            }
            finally
            {
                _viewModel.IsWorkInProgress = false;
                _viewModel.WorkInProgressMessage = string.Empty;
                Loading.Visibility = Visibility.Hidden;
                formPanel.Opacity = 1.0;
            }
        }

        private async void Text_KeyUp(object sender, KeyEventArgs e)
        {
            // e.Source is cast directly, so this handler must only be attached to HandyControl
            // TextBox controls.
            var element = (HandyControl.Controls.TextBox)e.Source;
            // The whole proxy model is validated, not just this field, because the result also
            // decides whether saving is allowed.
            ValidationResult result = await _validator.ValidateAsync(_viewModel.HubConnection.Proxy);
            // Errors are matched by control Name, so each box must be named exactly like the proxy
            // property it edits. For example, a box named Address shows the first failure whose
            // PropertyName is Address, and a box with an unmatched name never shows an error.
            ValidationFailure error = result.Errors.FirstOrDefault(x => x.PropertyName == element.Name);

            if (error != null && !string.IsNullOrEmpty(error.ErrorMessage))
            {
                ApplyStyle(element);
                element.IsError = true;
                element.ErrorStr = error.ErrorMessage;
            }
            else
            {
                element.IsError = false;
                element.ErrorStr = string.Empty;
            }

            // Save stays disabled while any field is invalid, even if the field just edited is
            // fine.
            btnSaveProxy.IsEnabled = result.IsValid;
        }

        private async void Password_KeyUp(object sender, KeyEventArgs e)
        {
            // Follows the same steps as Text_KeyUp, for the HandyControl PasswordBox, whose error
            // text gets the same alignment.
            var element = (HandyControl.Controls.PasswordBox)e.Source;
            ValidationResult result = await _validator.ValidateAsync(_viewModel.HubConnection.Proxy);
            ValidationFailure error = result.Errors.FirstOrDefault(x => x.PropertyName == element.Name);

            if (error != null && !string.IsNullOrEmpty(error.ErrorMessage))
            {
                ApplyStyle(element);
                element.IsError = true;
                element.ErrorStr = error.ErrorMessage;
            }
            else
            {
                element.IsError = false;
                element.ErrorStr = string.Empty;
            }

            btnSaveProxy.IsEnabled = result.IsValid;
        }

        private void ApplyStyle(DependencyObject dependencyObject)
        {
            // The error text block is looked up by the name TextBlockError inside the control;
            // when none is found, nothing changes.
            TextBlock element = Helper.FindChild<TextBlock>(dependencyObject, "TextBlockError");

            // Checking first avoids setting the property again when an earlier error has already
            // right-aligned it.
            if (element != null && element.HorizontalAlignment != HorizontalAlignment.Right)
            {
                element.HorizontalAlignment = HorizontalAlignment.Right;
            }
        }
    }
}
