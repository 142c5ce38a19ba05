using System.Windows;
using System.Windows.Media;

namespace SelveVik.AD.Connector.UI.Helpers
{
    public static class Helper
    {
        /// <summary>
        /// The first descendant of type T with the given name in the visual tree, or null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                {
                    return element;
                }

                var descendant = FindChild<T>(child, name);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }
    }
}
