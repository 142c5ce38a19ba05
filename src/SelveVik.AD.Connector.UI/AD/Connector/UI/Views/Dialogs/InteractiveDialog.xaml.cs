/*
 * Dialog that asks for a URL and reports whether the user confirmed it. Each edit rechecks the
 * text with UrlChecker, shows a message and enables OK only for a valid URL; the caller reads OK
 * and ResponseText after the window closes.
 */
using SelveVik.AD.Connector.UI.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace AD.Connector.UI.Views.Dialogs
{
    public partial class InteractiveDialog: Window
    {
        public InteractiveDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays false unless the OK button closed the window, so closing from the title bar reads
        /// as a cancel.
        /// </summary>
        public bool OK { get; set; }

        public string ResponseText
        {
            get { return ResponseTextBox.Text; }
            // Setting the text fires TextChanged, so validation and the OK button state update as
            // well.
            set { ResponseTextBox.Text = value; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            OK = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OK = false;
            Close();
        }

        private void ResponseTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text disables OK without calling the URL check.
            if (string.IsNullOrEmpty(ResponseText))
            {
                txtError.Text = "Enter valid URL";
                btnOK.IsEnabled = false;
            }
            else
            {
                var result = UrlChecker.IsValidUrl(ResponseText);

                if (!result)
                {
                    txtError.Text = "URL is not valid";
                    btnOK.IsEnabled = false;
                }
                else
                {
                    txtError.Text = string.Empty;
                    btnOK.IsEnabled = true;
                }
            }
        }
    }
}
