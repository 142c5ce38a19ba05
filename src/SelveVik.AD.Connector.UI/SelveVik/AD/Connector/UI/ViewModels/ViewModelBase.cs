using System.ComponentModel;

namespace SelveVik.AD.Connector.UI.ViewModels
{
    /// <summary>
    /// Tells the bindings when a property of the view model changes.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
