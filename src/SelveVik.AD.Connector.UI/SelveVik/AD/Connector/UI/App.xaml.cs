/*
 * Runs the WPF application's lifetime hooks. Startup claims a named system mutex so that a second
 * copy asks to shut down, then loads log4net settings from log4net.config and logs a start banner.
 * Exit logs a stop banner and shuts log4net down. Unhandled exceptions on the UI dispatcher are
 * logged and marked handled, so they do not end the process.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using log4net;

namespace SelveVik.AD.Connector.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the whole run; the first
        /// instance owns it because initiallyOwned is passed as true.
        /// </summary>
        private static Mutex _mutex = null;

        public App()
        {
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // ensure only 1 instance of this app is running
            _mutex = new Mutex(true, "AD.Connector.UI", out bool createdNew);
            if (!createdNew)
            {
                // app is already running! Exiting the application
                Application.Current.Shutdown();
            }

            // configure and start logging
            log4net.Config.XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), new FileInfo("log4net.config"));
            log.Info("        =============  Started Logging  =============        ");

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            log.Info("        =============  Stopped Logging  =============        ");
            log4net.LogManager.Shutdown();

            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            log.Error($"Global error: Reason: {e.Exception.Message}. {e.Exception.InnerException?.Message}");

            // Marking the exception handled keeps the dispatcher running, so the UI stays open
            // after a logged error.
            e.Handled = true;
        }
    }
}
