using System.Windows;

namespace LormeDor.Front.Plugins.Calteza.UI
{
    /// <summary>
    /// Shows a text with an OK button that closes the window.
    /// </summary>
    public partial class MessageBox : Window
    {
        public MessageBox(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
