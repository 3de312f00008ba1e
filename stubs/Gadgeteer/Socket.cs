// Stand-in for the Gadgeteer core's sockets, modules and digital interfaces. A socket pin keeps the
// level written to it; an input with pull-up that nothing drives reads high.
using System;
using System.Collections.Generic;
using Gadgeteer.Modules;

namespace Gadgeteer
{
    public class Socket
    {
        /// <summary>
        /// Only pins six to nine exist here; the Gadgeteer core's Socket.Pin runs from One to Ten.
        /// </summary>
        public enum Pin { Six = 6, Seven, Eight, Nine }

        public class InvalidSocketException : Exception
        {
            public InvalidSocketException(string message)
                : base(message)
            {
            }
        }

        readonly int _socketNumber;
        readonly string _types;
        readonly Dictionary<Pin, bool> _levels = new Dictionary<Pin, bool>();
        NesPads _pads;

        internal Socket(int socketNumber, string types, string serialPortName)
        {
            _socketNumber = socketNumber;
            _types = types;
            SerialPortName = serialPortName;
        }

        public string SerialPortName { get; private set; }

        public static Socket GetSocket(int socketNumber, bool throwIfNotFound, Module module, string socketLabel)
        {
            Socket socket;
            if (Program.Mainboard != null && Program.Mainboard.Sockets.TryGetValue(socketNumber, out socket))
                return socket;
            if (throwIfNotFound)
                throw new InvalidSocketException("Socket " + socketNumber + " is not on the mainboard.");
            return null;
        }

        public bool SupportsType(char type)
        {
            return _types.IndexOf(type) >= 0;
        }

        // What reads a socket's data pins is the pair of NES pads on it: they answer once an input is made.
        internal void AttachPads()
        {
            lock (_levels)
                if (_pads == null)
                    _pads = new NesPads(_socketNumber);
        }

        internal void Write(Pin pin, bool level)
        {
            lock (_levels)
                _levels[pin] = level;
            if (_pads != null)
                _pads.PinWritten(pin, level);
        }

        internal bool Read(Pin pin, bool pullUp)
        {
            bool? driven = _pads == null ? null : _pads.Level(pin);
            if (driven.HasValue)
                return driven.Value;
            bool level;
            lock (_levels)
                if (_levels.TryGetValue(pin, out level))
                    return level;
            return pullUp;
        }
    }
}

namespace Gadgeteer.Modules
{
    public abstract class Module
    {
        public bool DebugPrintEnabled { get; set; }

        protected void DebugPrint(string message)
        {
            if (DebugPrintEnabled)
                Microsoft.SPOT.Debug.Print(GetType().Name + ": " + message);
        }
    }
}

namespace Gadgeteer.Interfaces
{
    public enum GlitchFilterMode { Off, On }

    public enum ResistorMode { Disabled, PullUp }

    public class DigitalOutput
    {
        readonly Socket _socket;
        readonly Socket.Pin _pin;

        /// <summary>
        /// No pin is reserved, so two interfaces can share a pin here, unlike the Gadgeteer core,
        /// which throws on a pin conflict.
        /// </summary>
        public DigitalOutput(Socket socket, Socket.Pin pin, bool initialState, Module module)
        {
            _socket = socket;
            _pin = pin;
            Write(initialState);
        }

        public void Write(bool state)
        {
            _socket.Write(_pin, state);
        }
    }

    public class DigitalInput
    {
        readonly Socket _socket;
        readonly Socket.Pin _pin;
        readonly bool _pullUp;

        /// <summary>
        /// The glitch filter mode is ignored here, while the Gadgeteer core passes it to the port.
        /// </summary>
        public DigitalInput(Socket socket, Socket.Pin pin, GlitchFilterMode glitchFilterMode, ResistorMode resistorMode, Module module)
        {
            _socket = socket;
            _pin = pin;
            _pullUp = resistorMode == ResistorMode.PullUp;
            socket.AttachPads();
        }

        public bool Read()
        {
            return _socket.Read(_pin, _pullUp);
        }
    }
}
