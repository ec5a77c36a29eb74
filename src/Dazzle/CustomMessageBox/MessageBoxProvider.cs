using System.Windows;

namespace Dazzle.CustomMessageBox
{
    public static class MessageBoxProvider
    {
        /// <summary>
        /// Shows the message with the brand name as caption.
        /// </summary>
        public static MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(message, ConfigUtils.GetBrandName(), button, icon);
        }
    }
}
