// Stand-in for the maker's QR-scanner library (LormeDor.Devices.CscKeyboardListener), a device that
// no registry serves. The scanner types a code like a keyboard and ends it with Enter, so this
// stand-in reads standard input on a background thread: each ended line is one scan.
using System;
using System.Text;
using System.Threading;

namespace LormeDor.Devices.CscKeyboardListener
{
    public class NewStringEventArgs : EventArgs
    {
        public NewStringEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class NewGuidEventArgs : EventArgs
    {
        public NewGuidEventArgs(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    /// <summary>
    /// Raises QrGuidReceived for a scanned line that parses as a Guid and QrCardReceived for any
    /// other non-empty line.
    /// </summary>
    public sealed class CscKeyboardListener : IDisposable
    {
        private readonly StringBuilder _line = new StringBuilder();
        private volatile bool _disposed;

        public CscKeyboardListener()
        {
            new Thread(Listen) { IsBackground = true, Name = "CscKeyboardListener" }.Start();
        }

        public event EventHandler<NewStringEventArgs> QrCardReceived;

        public event EventHandler<NewGuidEventArgs> QrGuidReceived;

        /// <summary>
        /// Drops what is buffered of a line not yet ended with Enter.
        /// </summary>
        public void Clear()
        {
            lock (_line)
            {
                _line.Clear();
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void Listen()
        {
            int symbol;
            while (!_disposed && (symbol = Console.In.Read()) >= 0)
            {
                string text;
                lock (_line)
                {
                    if (symbol != '\n')
                    {
                        if (symbol != '\r')
                            _line.Append((char)symbol);
                        continue;
                    }
                    text = _line.ToString().Trim();
                    _line.Clear();
                }
                if (_disposed || text.Length == 0)
                    continue;
                if (Guid.TryParse(text, out var guid))
                    QrGuidReceived?.Invoke(this, new NewGuidEventArgs(guid));
                else
                    QrCardReceived?.Invoke(this, new NewStringEventArgs(text));
            }
        }
    }
}
