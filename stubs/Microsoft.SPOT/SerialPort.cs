// Stand-in for the .NET Micro Framework's System.IO.Ports: a serial port whose written bytes go to
// the stand-in device attached to its name, or else are printed as "PORT TX .." (and, with
// LOOPBACK=1, arrive back on the same port, as through a TX-RX jumper). A typed "rx PORT HEX.."
// arrives as received bytes. DataReceived is raised on the port's own thread, one event at a time,
// and raised again while bytes wait after a handler that read some.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using StandIn;

namespace System.IO.Ports
{
    public enum Parity { None }

    public enum StopBits { One }

    public enum SerialData { Chars, Eof }

    public class SerialDataReceivedEventArgs : Microsoft.SPOT.EventArgs
    {
        public SerialData EventType { get; internal set; }
    }

    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

    public class SerialPort
    {
        static readonly Dictionary<string, SerialPort> _opened = new Dictionary<string, SerialPort>();
        static readonly bool _loopback = Environment.GetEnvironmentVariable("LOOPBACK") == "1";

        readonly string _portName;
        readonly Queue<byte> _received = new Queue<byte>();
        readonly AutoResetEvent _arrived = new AutoResetEvent(false);

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            _portName = portName;
        }

        public event SerialDataReceivedEventHandler DataReceived;

        public void Open()
        {
            lock (_opened)
            {
                if (_opened.Count == 0)
                    Panel.Handle(OnPanelLine);
                _opened[_portName] = this;
            }
            new Thread(RaiseDataReceived) { IsBackground = true }.Start();
        }

        public void Close()
        {
            lock (_opened)
                if (Opened(_portName) == this)
                    _opened.Remove(_portName);
        }

        public int BytesToRead
        {
            get { lock (_received) return _received.Count; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (_received)
            {
                int read = 0;
                while (read < count && _received.Count > 0)
                    buffer[offset + read++] = _received.Dequeue();
                return read;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(buffer, offset, bytes, 0, count);

            Action<byte[]> device = SerialLines.DeviceOn(_portName);
            if (device != null)
            {
                device(bytes);
                return;
            }
            Console.WriteLine(_portName + " TX " + BitConverter.ToString(bytes).Replace('-', ' '));
            if (_loopback)
                Arrive(bytes);
        }

        public void Flush()
        {
        }

        internal static SerialPort Opened(string portName)
        {
            SerialPort port;
            lock (_opened)
                _opened.TryGetValue(portName, out port);
            return port;
        }

        internal void Arrive(byte[] bytes)
        {
            lock (_received)
                foreach (byte b in bytes)
                    _received.Enqueue(b);
            _arrived.Set();
        }

        void RaiseDataReceived()
        {
            while (true)
            {
                _arrived.WaitOne();
                SerialDataReceivedEventHandler handler;
                int waiting;
                while ((handler = DataReceived) != null && (waiting = BytesToRead) > 0)
                {
                    handler(this, new SerialDataReceivedEventArgs { EventType = SerialData.Chars });
                    if (BytesToRead >= waiting)
                        break;
                }
            }
        }

        static bool OnPanelLine(string[] words)
        {
            if (words[0] != "rx" || words.Length < 3 || Opened(words[1]) == null)
                return false;
            byte[] bytes = new byte[words.Length - 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(words[i + 2], NumberStyles.HexNumber);
            Opened(words[1]).Arrive(bytes);
            return true;
        }
    }
}

namespace StandIn
{
    /// <summary>
    /// The wires between the stand-in serial ports and the stand-in devices on them.
    /// </summary>
    public static class SerialLines
    {
        static readonly Dictionary<string, Action<byte[]>> _devices = new Dictionary<string, Action<byte[]>>();

        /// <summary>What a port of this name writes goes to the device instead of being printed.</summary>
        public static void Attach(string portName, Action<byte[]> device)
        {
            lock (_devices)
                _devices[portName] = device;
        }

        internal static Action<byte[]> DeviceOn(string portName)
        {
            Action<byte[]> device;
            lock (_devices)
                _devices.TryGetValue(portName, out device);
            return device;
        }

        /// <summary>Bytes a device sends arrive on the open port of this name.</summary>
        public static void Arrive(string portName, byte[] bytes)
        {
            System.IO.Ports.SerialPort port = System.IO.Ports.SerialPort.Opened(portName);
            if (port != null)
                port.Arrive(bytes);
        }
    }
}
