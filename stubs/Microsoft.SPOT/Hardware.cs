// Stand-in for the .NET Micro Framework's Microsoft.SPOT.Hardware: the processor's pins, channels and
// ports. An interrupt port's button is pressed by a typed "press N" for its pin N. The ports, analog
// inputs and PWMs on a Netduino Go shield base's pins and channels (numbered from 1000 up) hand each
// operation to the ShieldBase registered with GoBus.GoBusManager, as the Go firmware does.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using StandIn;

namespace Microsoft.SPOT.Hardware
{
    public delegate void NativeEventHandler(uint data1, uint data2, DateTime time);

    public static class Cpu
    {
        public enum Pin { }

        public enum AnalogChannel { }

        public enum PWMChannel { }
    }

    public static class SPI
    {
        public enum SPI_module { SPI_mod1, SPI_mod2 }
    }

    static class ShieldBasePins
    {
        /// <summary>Calls the registered ShieldBase's private method of that name.</summary>
        internal static object Call(string method, params object[] args)
        {
            Type busManager = Type.GetType("GoBus.GoBusManager, GoBus");
            object shieldBase = busManager == null ? null : busManager.GetField("_shieldBase", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Every pin and channel is handed to the shield base here, whatever its number, so
            // with none registered each operation throws; the Micro Framework's own classes drive
            // the processor's pins without any shield base.
            if (shieldBase == null)
                throw new InvalidOperationException("No shield base is registered for " + args[0] + ".");
            try
            {
                return shieldBase.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shieldBase, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class HardwareProvider
    {
        public static readonly HardwareProvider HwProvider = new HardwareProvider();

        public int[] GetAvailablePrecisionInBitsForAnalogChannel(Cpu.AnalogChannel channel)
        {
            return (int[])ShieldBasePins.Call("GetAvailablePrecisionInBitsForAnalogChannel", channel);
        }
    }

    public class Port : IDisposable
    {
        public enum ResistorMode { Disabled, PullDown, PullUp }

        /// <summary>
        /// Only InterruptEdgeLow is defined here, while the Micro Framework's InterruptMode also
        /// has the other edge and level modes.
        /// </summary>
        public enum InterruptMode { InterruptEdgeLow }

        protected readonly Cpu.Pin _pin;

        protected Port(Cpu.Pin pin)
        {
            _pin = pin;
        }

        public bool Read()
        {
            return (bool)ShieldBasePins.Call("ReadPort", _pin);
        }

        public void Dispose()
        {
            ShieldBasePins.Call("DisposePort", _pin, true);
        }

        public static bool ReservePin(Cpu.Pin pin, bool fReserve)
        {
            return (bool)ShieldBasePins.Call("ReservePin", pin, fReserve);
        }
    }

    public class OutputPort : Port
    {
        public OutputPort(Cpu.Pin portId, bool initialState)
            : base(portId)
        {
            ShieldBasePins.Call("CreateOutputPort", portId, initialState);
        }

        public void Write(bool state)
        {
            ShieldBasePins.Call("WriteOutputPort", _pin, state);
        }
    }

    public class InputPort : Port
    {
        public InputPort(Cpu.Pin portId, bool glitchFilter, ResistorMode resistor)
            : base(portId)
        {
            ShieldBasePins.Call("CreateInputPort", portId, glitchFilter, resistor);
        }
    }

    public class TristatePort : Port
    {
        public TristatePort(Cpu.Pin portId, bool initialState, bool glitchFilter, ResistorMode resistor)
            : base(portId)
        {
            ShieldBasePins.Call("CreateTristatePort", portId, initialState, glitchFilter, resistor);
        }

        public bool Active
        {
            get { return (bool)ShieldBasePins.Call("TristateActiveGet", _pin); }
            set { ShieldBasePins.Call("TristateActiveSet", _pin, value); }
        }
    }

    public class AnalogInput : IDisposable
    {
        readonly Cpu.AnalogChannel _channel;

        public AnalogInput(Cpu.AnalogChannel channel)
            : this(channel, 1.0, 0.0, -1)
        {
        }

        public AnalogInput(Cpu.AnalogChannel channel, double scale, double offset, int precisionInBits)
        {
            _channel = channel;
            ShieldBasePins.Call("CreateAnalogInput", channel, scale, offset, precisionInBits);
        }

        public Cpu.Pin Pin
        {
            get { return (Cpu.Pin)ShieldBasePins.Call("GetAnalogPinForChannel", _channel); }
        }

        public int ReadRaw()
        {
            return (int)ShieldBasePins.Call("ReadRawAnalogInput", _channel);
        }

        public void Dispose()
        {
            ShieldBasePins.Call("DisposeAnalogInput", _channel, true);
        }
    }

    public class PWM : IDisposable
    {
        public enum ScaleFactor : uint { Milliseconds = 1000, Microseconds = 1000000, Nanoseconds = 1000000000 }

        readonly Cpu.PWMChannel _channel;
        uint _period;
        uint _duration;
        ScaleFactor _scale;

        public PWM(Cpu.PWMChannel channel, uint period, uint duration, ScaleFactor scale, bool invert)
        {
            ShieldBasePins.Call("CreatePWM", channel, period, duration, scale, invert);
            _channel = channel;
            _period = period;
            _duration = duration;
            _scale = scale;
        }

        public uint Period
        {
            get { return _period; }
            set { ShieldBasePins.Call("SetPwmPeriod", _channel, value); _period = value; }
        }

        public uint Duration
        {
            get { return _duration; }
            set { ShieldBasePins.Call("SetPwmDuration", _channel, value); _duration = value; }
        }

        public ScaleFactor Scale
        {
            get { return _scale; }
            set { ShieldBasePins.Call("SetPwmScale", _channel, value); _scale = value; }
        }

        public void Start()
        {
            ShieldBasePins.Call("StartPWM", _channel);
        }

        public void Stop()
        {
            ShieldBasePins.Call("StopPWM", _channel);
        }

        public void Dispose()
        {
            ShieldBasePins.Call("DisposePWM", _channel, true);
        }
    }

    public class InterruptPort : Port
    {
        /// <summary>
        /// The glitch filter, resistor and interrupt mode are ignored, and only a typed press for
        /// this pin raises OnInterrupt, always with 0 as data2; the Micro Framework raises it from
        /// the pin's own edges as the mode selects and passes the pin state in data2.
        /// </summary>
        public InterruptPort(Cpu.Pin portId, bool glitchFilter, ResistorMode resistor, InterruptMode interrupt)
            : base(portId)
        {
            Panel.Handle(OnPanelLine);
        }

        public event NativeEventHandler OnInterrupt;

        bool OnPanelLine(string[] words)
        {
            if (words.Length != 2 || words[1] != ((int)_pin).ToString() || (words[0] != "press" && words[0] != "release"))
                return false;
            // The button pulls the pin low: pressing it is the low edge.
            NativeEventHandler handler = OnInterrupt;
            if (words[0] == "press" && handler != null)
                handler((uint)_pin, 0, DateTime.Now);
            return true;
        }
    }
}
