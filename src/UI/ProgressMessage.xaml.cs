using System.Windows;

namespace LormeDor.Front.Plugins.Calteza.UI
{
    /// <summary>
    /// A borderless window with a text alone; the caller closes it when the work is done.
    /// </summary>
    public partial class ProgressMessage : Window
    {
        public ProgressMessage(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }
    }
}
