using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OpenCvSharp;
using ZXing;

namespace LormeDor.Front.Plugins.Calteza.UI
{
    /// <summary>
    /// Shows the webcam picture and decodes QR codes from its frames. The first decoded text goes
    /// to QrCode and closes the window; closed by hand, the window leaves QrCode null.
    /// </summary>
    public partial class QrWindow : System.Windows.Window
    {
        private readonly VideoCapture _capture = new VideoCapture(0);
        private readonly BarcodeReaderGeneric _reader = new BarcodeReaderGeneric();
        private readonly DispatcherTimer _timer;

        public QrWindow()
        {
            InitializeComponent();
            _reader.Options.PossibleFormats = new[] { BarcodeFormat.QR_CODE };
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal, ReadFrame, Dispatcher);
            // The camera is released however the window closes.
            Closed += (sender, e) =>
            {
                _timer.Stop();
                _capture.Dispose();
            };
        }

        public string QrCode { get; private set; }

        private void ReadFrame(object sender, EventArgs e)
        {
            using (var frame = new Mat())
            {
                if (!_capture.Read(frame) || frame.Empty())
                    return;
                // Camera frames are continuous 8-bit BGR rows.
                var stride = (int)frame.Step();
                var pixels = new byte[stride * frame.Rows];
                Marshal.Copy(frame.Data, pixels, 0, pixels.Length);
                CameraImage.Source = BitmapSource.Create(frame.Cols, frame.Rows, 96, 96, PixelFormats.Bgr24, null, pixels, stride);
                var result = _reader.Decode(new RGBLuminanceSource(pixels, frame.Cols, frame.Rows, RGBLuminanceSource.BitmapFormat.BGR24));
                if (result == null)
                    return;
                QrCode = result.Text;
                Close();
            }
        }
    }
}
