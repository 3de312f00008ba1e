// Stand-in for the .NET Micro Framework's Microsoft.SPOT.Hardware: the processor's pins, channels and
// ports. An interrupt port's button is pressed by a typed "press N" for its pin N.
using System;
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

    public static class PWM
    {
        public enum ScaleFactor : uint { Milliseconds = 1000, Microseconds = 1000000, Nanoseconds = 1000000000 }
    }

    public class Port
    {
        public enum ResistorMode { Disabled, PullDown, PullUp }

        public enum InterruptMode { InterruptEdgeLow }

        protected readonly Cpu.Pin _pin;

        protected Port(Cpu.Pin pin)
        {
            _pin = pin;
        }
    }

    public class InputPort : Port
    {
        public InputPort(Cpu.Pin portId, bool glitchFilter, ResistorMode resistor)
            : base(portId)
        {
        }
    }

    public class InterruptPort : InputPort
    {
        public InterruptPort(Cpu.Pin portId, bool glitchFilter, ResistorMode resistor, InterruptMode interrupt)
            : base(portId, glitchFilter, resistor)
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
