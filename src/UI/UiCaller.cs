/*
 * Opens dialogs on the WPF application's dispatcher so they can be started from any thread. The
 * message box and QR scanner block the caller until their window closes, while the progress dialog
 * is queued and returns at once, staying open until its cancellation token fires. All three return
 * early, doing nothing, when there is no dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LormeDor.Front.Plugins.Calteza.UI
{
    internal static class UiCaller
    {
        public static void ShowMessageBox(string message)
        {
            if (Application.Current.Dispatcher == null)
                return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new MessageBox(message);
                dialog.Owner = null;
                dialog.ShowDialog();
            });
        }

        public static DispatcherOperation ShowProgressOperation(string message, CancellationToken cancellationToken)
        {
            if (Application.Current.Dispatcher == null)
                return null;
            // If the token is cancelled before this queued action runs, the operation is aborted
            // and the dialog never appears.
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var dialog = new ProgressMessage(message);
                dialog.AllowsTransparency = true;
                dialog.Owner = null;
                dialog.Show();
                // Closing is queued back to the dispatcher on cancellation, so the dispatcher
                // thread stays free to paint the dialog meanwhile.
                cancellationToken.Register(() => dialog.Dispatcher.InvokeAsync(dialog.Close));
            }, DispatcherPriority.Normal, cancellationToken);
        }

        public static string ScanQrFromWebCam()
        {
            if (Application.Current.Dispatcher == null)
                return null;
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new QrWindow();
                dialog.ShowDialog();
                // The caller receives QrCode as it stands once the window has closed.
                return dialog.QrCode;
            });
        }
    }
}
