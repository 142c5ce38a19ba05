// Stands in for HandyControl: the controls that the configuration program's views use, as plain
// WPF controls; their looks are in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    /// <summary>
    /// The label shown above an input.
    /// </summary>
    public static class InfoElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(InfoElement));

        public static string GetTitle(DependencyObject element)
        {
            return (string)element.GetValue(TitleProperty);
        }

        public static void SetTitle(DependencyObject element, string value)
        {
            element.SetValue(TitleProperty, value);
        }
    }

    /// <summary>
    /// A text box that shows ErrorStr under itself, in "TextBlockError", while IsError.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register(nameof(IsError), typeof(bool), typeof(TextBox));
        public static readonly DependencyProperty ErrorStrProperty = DependencyProperty.Register(nameof(ErrorStr), typeof(string), typeof(TextBox));

        static TextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }

        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public string ErrorStr
        {
            get { return (string)GetValue(ErrorStrProperty); }
            set { SetValue(ErrorStrProperty, value); }
        }
    }

    /// <summary>
    /// A password box whose typed password and the bindable UnsafePassword follow each other both
    /// ways; it shows ErrorStr under itself, in "TextBlockError", while IsError.
    /// </summary>
    [TemplatePart(Name = "PART_PasswordBox", Type = typeof(System.Windows.Controls.PasswordBox))]
    public class PasswordBox : Control
    {
        public static readonly DependencyProperty UnsafePasswordProperty = DependencyProperty.Register(nameof(UnsafePassword), typeof(string), typeof(PasswordBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUnsafePasswordChanged));
        public static readonly DependencyProperty IsSafeEnabledProperty = DependencyProperty.Register(nameof(IsSafeEnabled), typeof(bool), typeof(PasswordBox), new PropertyMetadata(true));
        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register(nameof(IsError), typeof(bool), typeof(PasswordBox));
        public static readonly DependencyProperty ErrorStrProperty = DependencyProperty.Register(nameof(ErrorStr), typeof(string), typeof(PasswordBox));

        private System.Windows.Controls.PasswordBox _passwordBox;

        static PasswordBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordBox), new FrameworkPropertyMetadata(typeof(PasswordBox)));
        }

        public string UnsafePassword
        {
            get { return (string)GetValue(UnsafePasswordProperty); }
            set { SetValue(UnsafePasswordProperty, value); }
        }

        /// <summary>
        /// Nothing in this stub reads IsSafeEnabled, so UnsafePassword and the typed password stay
        /// in step whatever its value. In HandyControl, UnsafePassword follows the typed password
        /// only while IsSafeEnabled is false.
        /// </summary>
        public bool IsSafeEnabled
        {
            get { return (bool)GetValue(IsSafeEnabledProperty); }
            set { SetValue(IsSafeEnabledProperty, value); }
        }

        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public string ErrorStr
        {
            get { return (string)GetValue(ErrorStrProperty); }
            set { SetValue(ErrorStrProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_passwordBox != null)
            {
                _passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            }
            _passwordBox = GetTemplateChild("PART_PasswordBox") as System.Windows.Controls.PasswordBox;
            if (_passwordBox != null)
            {
                _passwordBox.Password = UnsafePassword ?? string.Empty;
                _passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (UnsafePassword != _passwordBox.Password)
            {
                UnsafePassword = _passwordBox.Password;
            }
        }

        private static void OnUnsafePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = ((PasswordBox)d)._passwordBox;
            var password = (string)e.NewValue ?? string.Empty;
            if (passwordBox != null && passwordBox.Password != password)
            {
                passwordBox.Password = password;
            }
        }
    }

    /// <summary>
    /// Shows its content over the window while IsOpen; a click beside the content closes it.
    /// </summary>
    public class Drawer : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Drawer),
            new PropertyMetadata(false, (d, e) => ((Drawer)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        static Drawer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Drawer), new FrameworkPropertyMetadata(typeof(Drawer)));
            VisibilityProperty.OverrideMetadata(typeof(Drawer), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.OriginalSource is Border border && border.Name == "Mask")
            {
                IsOpen = false;
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A busy sign: an indeterminate progress.
    /// </summary>
    public class LoadingCircle : ProgressBar
    {
        /// <summary>
        /// This stub's LoadingCircle is a flat indeterminate progress bar, fixed at 120 by 6,
        /// unlike HandyControl's, which draws a ring of moving dots.
        /// </summary>
        public LoadingCircle()
        {
            IsIndeterminate = true;
            Width = 120;
            Height = 6;
        }
    }

    /// <summary>
    /// Message boxes over System.Windows.MessageBox.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Error(string message, string caption)
        {
            return System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult Info(string message, string caption)
        {
            return System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(message, caption, button, icon);
        }

        public static MessageBoxResult Success(string message, string caption)
        {
            return System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
