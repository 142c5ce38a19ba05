/*
 * Hosts the shell window. It binds its own DashboardViewModel, lets the window be dragged,
 * minimized or closed, and replaces the content area with a newly built view whenever the
 * navigation tab changes. On load it asks HttpClientHelper whether a newer version exists; if the
 * user agrees, it fires the update button's click, so both paths launch the updater named in the
 * UpdaterExe app setting. Closing stops the view model's monitor and shuts log4net down.
 */
using SelveVik.AD.Connector.UI.Helpers;
using SelveVik.AD.Connector.UI.ViewModels;
using SelveVik.AD.Connector.UI.Views;
using HandyControl.Controls;
using log4net;
using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MessageBox = HandyControl.Controls.MessageBox;
using Window = System.Windows.Window;

namespace SelveVik.AD.Connector.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This instance is separate from the one each Dashboard view creates, so StopMonitor here
        /// stops only this window's own monitor.
        /// </summary>
        private DashboardViewModel _viewModel = new DashboardViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Any left press that reaches this override starts dragging the whole window.
            DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutDrawer.IsOpen = true;
        }

        /// <summary>
        /// Shows a new view of the selected tab: Dashboard, Setup or Proxy, in that order.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selection builds a new view, so view state is not kept across tab switches. An
            // index outside 0 to 2, such as -1 when nothing is selected, leaves the current
            // content in place.
            switch (NavTab.SelectedIndex)
            {
                case 0:
                    contentPresenter.Content = new Dashboard();
                    break;
                case 1:
                    contentPresenter.Content = new Setup();
                    break;
                case 2:
                    contentPresenter.Content = new Proxy();
                    break;
            }
        }

        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string updatePath = ConfigurationManager.AppSettings["UpdaterExe"];
                // File.Exists returns false for a null or missing path, so an absent UpdaterExe
                // setting goes to the error message branch.
                if (File.Exists(updatePath))
                {
                    try
                    {
                        Process process = Process.Start(updatePath, "/checknow");
                        if (process != null) process.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Error($"{ex.Message}", "Error");
                    }
                }
                else
                {
                    MessageBox.Error("Updater application not found. Please make sure AD Connector \n updater has been installed correctly.", "Updater Error");
                }
            }
            catch (Exception ex)
            {
                // Failures outside the launch itself, such as while reading configuration, are
                // only logged.
                log.Error($"Error while launching AI updater. Message:{ex.Message}");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _viewModel.StopMonitor();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // StopMonitor also runs in Window_Closing, so here it is called a second time, before
            // log4net shuts down.
            _viewModel.StopMonitor();
            LogManager.Shutdown();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (bool updateAvailable, string latestVersion) = await HttpClientHelper.IsUpdateAvailableAsync();
                if (updateAvailable)
                {
                    if (MessageBox.Show($"New AD Connector version {latestVersion} is available. Would you like to update?", $"Update Available {latestVersion}", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        // Raising Click reuses the same launch path and error handling as a manual
                        // click on the update button.
                        btnCheckUpdate.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    }
                }
            }
            catch (Exception ex)
            {
                // In this async void handler, this catch is what stops a failed update check from
                // reaching the dispatcher's global handler.
                log.Error($"Error while checking for updates. Message:{ex.Message}");
            }
        }
    }
}
