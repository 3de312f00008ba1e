/*
 * Drives an expansion board over a serial link taken from a GoBus socket. The constructor picks
 * COM1 or COM2 from the socket's SPI module and registers itself with the bus manager through
 * reflection. It then opens the port at 115200 baud and waits for the board's ">" prompt,
 * power-cycling the socket between failed attempts. Each pin, PWM and analog operation becomes one
 * text command line sent by ExecuteCommand, which waits for a prompt, writes the command and reads
 * one reply line. Reads go byte by byte and block on an event that the DataReceived handler
 * signals, so all traffic shares one port and one wait object. Pins and channels are named by the
 * numbers in Const and exposed through the Pins, AnalogChannels and PWMChannels objects.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;

using GoBus;
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;
using Port = Microsoft.SPOT.Hardware.Port;

namespace NetduinoGo
{
    /// <summary>
    /// A module bound to one socket. Every board operation goes through the private command methods
    /// below, and each is a blocking request and reply over _serialPort.
    /// </summary>
    public class ShieldBase : GoModule
    {
        /// <summary>
        /// Opened once in the constructor; every command and reply travels over this port.
        /// </summary>
        SerialPort _serialPort;
        /// <summary>
        /// Set by serialPort_DataReceived and waited on by SerialReadByte, so a reader sleeps until
        /// bytes arrive or its timeout ends instead of polling. It starts unsignalled and resets
        /// after releasing one wait, so a burst of data wakes a single read and later bytes are
        /// found through BytesToRead.
        /// </summary>
        AutoResetEvent _serialPortReadWaitObject = new AutoResetEvent(false);

        /// <summary>
        /// These give callers the board's pin and channel numbers from Const as properties; for
        /// example, Pins.GPIO_PIN_D3 is (Cpu.Pin)1003.
        /// </summary>
        public ShieldBase.ShieldBase_Pins Pins = new ShieldBase.ShieldBase_Pins();
        public ShieldBase.ShieldBase_AnalogChannels AnalogChannels = new ShieldBase.ShieldBase_AnalogChannels();
        public ShieldBase.ShieldBase_PWMChannels PWMChannels = new ShieldBase.ShieldBase_PWMChannels();

        /// <summary>
        /// Order matters here. The socket is bound and its resources read before the serial port is
        /// chosen, registration happens before the port opens, and the DataReceived handler is
        /// attached before GetPrompt so that its waits can be released. Throws ArgumentException if
        /// the socket cannot be bound, and a plain Exception if registration returns false or no
        /// prompt comes.
        /// </summary>
        public ShieldBase(GoSocket socket)
        {
            if (!BindSocket(socket))
                throw new ArgumentException();

            Cpu.Pin di;
            SPI.SPI_module spi;
            Cpu.Pin channelSelect;

            // Only the SPI module is used from these outputs; it decides which UART name is opened
            // below.
            socket.GetPhysicalResources(out di, out spi, out channelSelect);

            string serialPortName = "";

            // SPI_mod1 maps to COM1 and SPI_mod2 to COM2.
            if (spi == SPI.SPI_module.SPI_mod1)
            {
                serialPortName = "COM1";
            }
            else if (spi == SPI.SPI_module.SPI_mod2)
            {
                serialPortName = "COM2";
            }

            // Registration happens before the port is opened, so a refused second board never
            // touches the serial link.
            if (!RegisterSelf())
                throw new Exception("Only one shield base can be used simultaneously in this beta.");

            // 115200 baud, no parity, 8 data bits and 1 stop bit; the board must use the same
            // framing.
            _serialPort = new SerialPort(serialPortName, 115200, Parity.None, 8, StopBits.One);
            _serialPort.Open();
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);

            // Give the processor a few tries to see if it is alive
            int RETRY_COUNT = 3;
            // Up to three prompt attempts are made, and each GetPrompt can take about five
            // seconds. The socket is powered off for 1 s and on for 1 s only after the first and
            // second failures, so the third failure is not followed by a power cycle.
            for (int retriesUsed = 0; retriesUsed < RETRY_COUNT; retriesUsed++)
            {
                if (GetPrompt(_serialPort))
                {
                    return;
                }
                else
                {
                    if (retriesUsed < RETRY_COUNT - 1)
                    {
                        SetSocketPowerState(false);
                        Thread.Sleep(1000);
                        SetSocketPowerState(true);
                        Thread.Sleep(1000);
                    }
                }
            }

            // No prompt after the last try: the port and the registration are given back.
            _serialPort.Close();
            DeregisterSelf();
            throw new Exception("The shield base did not answer.");
        }

        /// <summary>
        /// Runs on the serial driver's thread. It only signals the event and leaves the actual
        /// reading to the thread waiting in SerialReadByte.
        /// </summary>
        void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            _serialPortReadWaitObject.Set();
        }

        /// <summary>
        /// Looks up the internal static GoBusManager.RegisterShieldBase by name through reflection
        /// and passes this instance. Returns false if the type or method cannot be found; otherwise
        /// it returns the method's own result. The constructor treats false as a refusal.
        /// </summary>
        bool RegisterSelf()
        {
            Type busManager = Type.GetType("GoBus.GoBusManager, GoBus");
            if (busManager != null)
            {
                MethodInfo registerMethod = busManager.GetMethod("RegisterShieldBase", BindingFlags.NonPublic | BindingFlags.Static);
                if (registerMethod != null)
                    return (bool)registerMethod.Invoke(null, new object[] { this });
            }

            return false;
        }

        /// <summary>
        /// Counterpart of RegisterSelf: it calls the internal DeregisterShieldBase with no
        /// arguments and does nothing if the type or method cannot be found.
        /// </summary>
        void DeregisterSelf()
        {
            Type busManager = Type.GetType("GoBus.GoBusManager, GoBus");
            if (busManager != null)
            {
                MethodInfo deregisterMethod = busManager.GetMethod("DeregisterShieldBase", BindingFlags.NonPublic | BindingFlags.Static);
                if (deregisterMethod != null)
                    deregisterMethod.Invoke(null, new object[] { });
            }
        }

        /// <summary>
        /// Sends "CreateInputPort &lt;name&gt; &lt;0|1&gt; &lt;resistor&gt;"; for example, D2 with
        /// the glitch filter and pull-up becomes "CreateInputPort D2 1 PULLUP". Any reply other
        /// than "OK" throws, including the null returned when no prompt or reply arrives.
        /// </summary>
        void CreateInputPort(Cpu.Pin portId, bool glitchFilter, Port.ResistorMode resistor)
        {
            string port = ConvertPinToShortName(portId);

            // A resistor mode outside the three cases below leaves this field empty in the
            // command.
            string resistorString = "";
            switch (resistor)
            {
                case Port.ResistorMode.Disabled:
                    resistorString = "DISABLED";
                    break;

                case Port.ResistorMode.PullDown:
                    resistorString = "PULLDOWN";
                    break;

                case Port.ResistorMode.PullUp:
                    resistorString = "PULLUP";
                    break;
            }

            if (ExecuteCommand(_serialPort, "CreateInputPort " + port + " " + (glitchFilter ? "1" : "0") + " " + resistorString) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// For example, D13 starting high is sent as "CreateOutputPort D13 1"; any reply but "OK"
        /// throws.
        /// </summary>
        void CreateOutputPort(Cpu.Pin portId, bool initialState)
        {
            string port = ConvertPinToShortName(portId);

            if (ExecuteCommand(_serialPort, "CreateOutputPort " + port + " " + (initialState ? "1" : "0")) != "OK")
                throw new Exception();
        }

        void CreateTristatePort(Cpu.Pin portId, bool initialState, bool glitchFilter, Port.ResistorMode resistor)
        {
            string port = ConvertPinToShortName(portId);

            // The fields go in the order initial state, glitch filter, resistor; for example,
            // "CreateTristatePort D4 0 1 PULLDOWN".
            string resistorString = "";
            switch (resistor)
            {
                case Port.ResistorMode.Disabled:
                    resistorString = "DISABLED";
                    break;

                case Port.ResistorMode.PullDown:
                    resistorString = "PULLDOWN";
                    break;

                case Port.ResistorMode.PullUp:
                    resistorString = "PULLUP";
                    break;
            }

            if (ExecuteCommand(_serialPort, "CreateTristatePort " + port + " " + (initialState ? "1" : "0") + " " + (glitchFilter ? "1" : "0") + " " + resistorString) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// The channel goes as its integer value. PWM_1 with period 20000, duration 1500 and invert
        /// false becomes "CreatePWM 1001 20000 1500 &lt;scale&gt; 0", where &lt;scale&gt; is the
        /// ScaleFactor's numeric value.
        /// </summary>
        void CreatePWM(Cpu.PWMChannel channel, uint period, uint duration, PWM.ScaleFactor scale, bool invert)
        {
            if (ExecuteCommand(_serialPort, "CreatePWM " + (int)channel + " " + period + " " + duration + " " + (uint)scale + " " + (invert ? "1" : "0")) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// StartPWM, StopPWM and the three setters below each send one line keyed by the channel's
        /// integer value, and throw unless the reply is exactly "OK".
        /// </summary>
        void StartPWM(Cpu.PWMChannel channel)
        {
            if (ExecuteCommand(_serialPort, "StartPWM " + (int)channel) != "OK")
                throw new Exception();
        }

        void StopPWM(Cpu.PWMChannel channel)
        {
            if (ExecuteCommand(_serialPort, "StopPWM " + (int)channel) != "OK")
                throw new Exception();
        }

        void SetPwmPeriod(Cpu.PWMChannel channel, uint period)
        {
            if (ExecuteCommand(_serialPort, "SetPwmPeriod " + (int)channel + " " + period) != "OK")
                throw new Exception();
        }

        void SetPwmDuration(Cpu.PWMChannel channel, uint duration)
        {
            if (ExecuteCommand(_serialPort, "SetPwmDuration " + (int)channel + " " + duration) != "OK")
                throw new Exception();
        }

        void SetPwmScale(Cpu.PWMChannel channel, PWM.ScaleFactor scale)
        {
            if (ExecuteCommand(_serialPort, "SetPwmScale " + (int)channel + " " + (uint)scale) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// Unlike the create and set commands, the reply here is read but not checked, so disposal
        /// never throws on a board error reply.
        /// </summary>
        void DisposePWM(Cpu.PWMChannel channel, bool disposing)
        {
            ExecuteCommand(_serialPort, "DisposePWM " + (int)channel + " " + (disposing ? "1" : "0"));
        }

        /// <summary>
        /// Scale and offset are written with double's default ToString formatting, and precision is
        /// written as a plain integer.
        /// </summary>
        void CreateAnalogInput(Cpu.AnalogChannel channel, double scale, double offset, int precisionInBits)
        {
            if (ExecuteCommand(_serialPort, "CreateAnalogInput " + (int)channel + " " + scale + " " + offset + " " + precisionInBits) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// The reply is parsed as a decimal integer and cast straight to Cpu.Pin.
        /// </summary>
        Cpu.Pin GetAnalogPinForChannel(Cpu.AnalogChannel channel)
        {
            return (Cpu.Pin)int.Parse(ExecuteCommand(_serialPort, "GetAnalogPinForChannel " + (int)channel));
        }

        /// <summary>
        /// The board replies with a comma-separated list. For example, "8,10,12" yields 8 first,
        /// leaves "10,12", then yields 10, and the last entry, 12, goes through the else branch. An
        /// empty reply gives an empty array.
        /// </summary>
        int[] GetAvailablePrecisionInBitsForAnalogChannel(Cpu.AnalogChannel channel)
        {
            string availablePrecisions = ExecuteCommand(_serialPort, "GetAvailablePrecisionInBitsForAnalogChannel " + (int)channel).Trim();

            ArrayList precisionList = new ArrayList();
            // Each pass removes one entry from the front of the string, so the loop ends once the
            // last entry has been taken.
            while (availablePrecisions.Length > 0)
            {
                if (availablePrecisions.IndexOf(",") >= 0)
                {
                    string precision = availablePrecisions.Substring(0, availablePrecisions.IndexOf(","));
                    precisionList.Add(int.Parse(precision));

                    // Trimming after each comma lets spaces following a comma pass through.
                    availablePrecisions =
                        availablePrecisions.Substring(availablePrecisions.IndexOf(",") + 1).Trim();
                }
                else
                {
                    precisionList.Add(int.Parse(availablePrecisions));
                    availablePrecisions = "";
                }
            }

            // ToArray with typeof(int) unboxes the ArrayList into a typed int[].
            return (int[])precisionList.ToArray(typeof(int));
        }

        void TristateActiveSet(Cpu.Pin portId, bool value)
        {
            string port = ConvertPinToShortName(portId);

            if (ExecuteCommand(_serialPort, "TristateActiveSet " + port + " " + (value ? "1" : "0")) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// Only "1" or "0" is accepted after trimming; any other reply, including an error text,
        /// throws.
        /// </summary>
        bool TristateActiveGet(Cpu.Pin portId)
        {
            string port = ConvertPinToShortName(portId);

            string result = ExecuteCommand(_serialPort, "TristateActiveGet " + port).Trim();
            switch (result)
            {
                case "1":
                    return true;

                case "0":
                    return false;

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Sends "WriteOutputPort &lt;name&gt; &lt;0|1&gt;"; any reply but "OK" throws.
        /// </summary>
        void WriteOutputPort(Cpu.Pin portId, bool state)
        {
            string port = ConvertPinToShortName(portId);

            if (ExecuteCommand(_serialPort, "WriteOutputPort " + port + " " + (state ? "1" : "0")) != "OK")
                throw new Exception();
        }

        /// <summary>
        /// Uses the same "1"/"0" reply rule as TristateActiveGet; anything else throws.
        /// </summary>
        bool ReadPort(Cpu.Pin portId)
        {
            string port = ConvertPinToShortName(portId);

            string result = ExecuteCommand(_serialPort, "ReadPort " + port).Trim();
            switch (result)
            {
                case "1":
                    return true;

                case "0":
                    return false;

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// The reply is parsed as a decimal integer and returned unchanged, with no scale or offset
        /// applied.
        /// </summary>
        int ReadRawAnalogInput(Cpu.AnalogChannel channel)
        {
            return int.Parse(ExecuteCommand(_serialPort, "ReadRawAnalogInput " + (int)channel));
        }

        /// <summary>
        /// The reply is not checked, so a board error here never throws.
        /// </summary>
        void DisposePort(Cpu.Pin portId, bool disposing)
        {
            string port = ConvertPinToShortName(portId);

            ExecuteCommand(_serialPort, "DisposePort " + port + " " + (disposing ? "1" : "0"));
        }

        /// <summary>
        /// Returns true only for a reply of exactly "1". A reply of "0", any other text and null
        /// all give false, and unlike ReadPort the reply is not trimmed first.
        /// </summary>
        bool ReservePin(Cpu.Pin pin, bool fReserve)
        {
            string port = ConvertPinToShortName(pin);

            string result = ExecuteCommand(_serialPort, "ReservePin " + port + " " + (fReserve ? "1" : "0"));
            switch (result)
            {
                case "0":
                    break;

                case "1":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Like DisposePort and DisposePWM, this sends the command and ignores the reply.
        /// </summary>
        void DisposeAnalogInput(Cpu.AnalogChannel analogChannel, bool disposing)
        {
            ExecuteCommand(_serialPort, "DisposeAnalogInput " + (int)analogChannel + " " + (disposing ? "1" : "0"));
        }

        /// <summary>
        /// Each exchange is prompt, then command line, then reply line. When no prompt appears,
        /// nothing is written and null is returned, so callers comparing against "OK" throw.
        /// </summary>
        string ExecuteCommand(SerialPort serialPort, string command)
        {
            if (GetPrompt(serialPort))
            {
                SerialWriteLine(serialPort, command);
                return GetResponse(serialPort);
            }

            return null;
        }

        /// <summary>
        /// First does a 50 ms read in case a prompt line is already waiting. Otherwise it sends up
        /// to five empty lines, each a bare CR LF, and waits up to 1 s after each for a "&gt;"
        /// line, so the worst case is about 5.05 s. Any non-prompt lines read along the way are
        /// discarded.
        /// </summary>
        bool GetPrompt(SerialPort serialPort)
        {
            string response = SerialReadLine(serialPort, 50);
            if ((response != null) && (response == ">"))
                return true;

            for (int retry = 0; retry < 5; retry++)
            {
                SerialWriteLine(serialPort, "");
                response = SerialReadLine(serialPort, 1000);
                if ((response != null) && (response == ">"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads lines against one 5000 ms budget, skipping any "&gt;" prompt lines, until a
        /// different line arrives. Returns null if the budget runs out; for example, a "&gt;" read
        /// after 1200 ms leaves 3800 ms for the next read.
        /// </summary>
        string GetResponse(SerialPort serialPort)
        {
            const int TIMEOUT = 5000;

            Stopwatch timeoutWatch = Stopwatch.StartNew();

            string result = null;

            int remainingTimeout = TIMEOUT;
            while ((remainingTimeout > 0) && ((result == null) || (result == ">")))
            {
                // The value is clamped at 0 so that an overrun budget ends the loop instead of
                // passing a negative timeout.
                remainingTimeout = Math.Max(TIMEOUT - (int)timeoutWatch.ElapsedMilliseconds, 0);

                result = SerialReadLine(serialPort, remainingTimeout);
            }

            return result;
        }

        void SerialWriteLine(SerialPort serialPort, string s)
        {
            // The CR LF terminator matches what SerialReadLine waits for on the board's replies.
            SerialWrite(serialPort, s + "\r\n");
        }

        void SerialWrite(SerialPort serialPort, string s)
        {
            // UTF-8 encoding of the command text, written in a single call.
            byte[] buffer = Encoding.UTF8.GetBytes(s);
            serialPort.Write(buffer, 0, buffer.Length);
        }

        void SerialWrite(SerialPort serialPort, byte[] b)
        {
            serialPort.Write(b, 0, b.Length);
        }

        int SerialReadByte(SerialPort serialPort)
        {
            return SerialReadByte(serialPort, -1);
        }

        /// <summary>
        /// Returns the next byte as 0 to 255, or -1 if none arrives. It waits on the event only
        /// when the buffer is empty, the timeout is positive and the port is _serialPort, so a
        /// timeout of 0 or -1 just checks the buffer once.
        /// </summary>
        int SerialReadByte(SerialPort serialPort, int timeout)
        {
            if (serialPort.BytesToRead == 0)
            {
                if (timeout > 0)
                {
                    if (serialPort.Equals(_serialPort))
                        _serialPortReadWaitObject.WaitOne(timeout, false);
                }
            }

            // Checked again after the wait, because the wait may have ended by timeout with
            // nothing received.
            if (serialPort.BytesToRead == 0)
                return -1;

            byte[] buffer = new byte[1];
            int bytesRead = serialPort.Read(buffer, 0, buffer.Length);
            if (bytesRead > 0)
                return buffer[0];

            return -1;
        }

        string SerialReadLine(SerialPort serialPort)
        {
            return SerialReadLine(serialPort, -1);
        }

        /// <summary>
        /// Decodes one byte at a time and stops as soon as the text contains CR LF, returning it
        /// without those two characters; for example, the bytes '&gt;', CR, LF give "&gt;". Returns
        /// null once the deadline passes without a full line, and any partial text is dropped.
        /// </summary>
        string SerialReadLine(SerialPort serialPort, int timeout)
        {
            Stopwatch timeoutWatch = Stopwatch.StartNew();

            string result = string.Empty;

            int remainingTimeout = timeout;

            while (true)
            {
                // Recomputed each pass so the whole line shares one deadline instead of each byte
                // getting the full timeout.
                remainingTimeout = Math.Max(timeout - (int)timeoutWatch.ElapsedMilliseconds, 0);

                int b = SerialReadByte(serialPort, remainingTimeout);
                if (b != -1)
                {
                    try
                    {
                        result += new string(Encoding.UTF8.GetChars(new byte[] { (byte)b }));
                    }
                    catch
                    {
                        // ignore if we get a char not in the UTF-8 character set.
                    }

                    if (result.IndexOf("\r\n") >= 0)
                        break;
                }

                // Tested after the read attempt, so the read made at the deadline still gets a
                // chance to finish the line before null is returned.
                if (remainingTimeout == 0)
                    return null;
            }

            // CR LF is always at the end here, because the loop breaks as soon as it appears.
            return result.Substring(0, result.Length - "\r\n".Length);
        }

        /// <summary>
        /// Maps the numbers from Const.Pin to the names the board expects. Any other pin value
        /// becomes an empty string and goes out as an empty field in the command.
        /// </summary>
        static string ConvertPinToShortName(Cpu.Pin pin)
        {
            switch (pin)
            {
                case Const.Pin.D0: return "D0";
                case Const.Pin.D1: return "D1";
                case Const.Pin.D2: return "D2";
                case Const.Pin.D3: return "D3";
                case Const.Pin.D4: return "D4";
                case Const.Pin.D5: return "D5";
                case Const.Pin.D6: return "D6";
                case Const.Pin.D7: return "D7";
                case Const.Pin.D8: return "D8";
                case Const.Pin.D9: return "D9";
                case Const.Pin.D10: return "D10";
                case Const.Pin.D11: return "D11";
                case Const.Pin.D12: return "D12";
                case Const.Pin.D13: return "D13";
                case Const.Pin.A0: return "A0";
                case Const.Pin.A1: return "A1";
                case Const.Pin.A2: return "A2";
                case Const.Pin.A3: return "A3";
                case Const.Pin.A4: return "A4";
                case Const.Pin.A5: return "A5";
                case Const.Pin.SOCKET3: return "SOCKET3";
                case Const.Pin.SOCKET6: return "SOCKET6";
                case Const.Pin.SOCKET7: return "SOCKET7";
                case Const.Pin.SOCKET8: return "SOCKET8";
                case Const.Pin.SOCKET9: return "SOCKET9";
                case Const.Pin.RESET: return "RESET";
                case Const.Pin.POWERHEADERS: return "POWERHEADERS";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Consecutive numbers from 1000 identify board pins and channels. Pins are sent by name
        /// through ConvertPinToShortName, while analog and PWM channels are sent as these integers;
        /// for example, ANALOG_3 is sent as 1003.
        /// </summary>
        static class Const
        {
            public static class Pin
            {
                public const Cpu.Pin D0 = (Cpu.Pin)1000;
                public const Cpu.Pin D1 = (Cpu.Pin)1001;
                public const Cpu.Pin D2 = (Cpu.Pin)1002;
                public const Cpu.Pin D3 = (Cpu.Pin)1003;
                public const Cpu.Pin D4 = (Cpu.Pin)1004;
                public const Cpu.Pin D5 = (Cpu.Pin)1005;
                public const Cpu.Pin D6 = (Cpu.Pin)1006;
                public const Cpu.Pin D7 = (Cpu.Pin)1007;
                public const Cpu.Pin D8 = (Cpu.Pin)1008;
                public const Cpu.Pin D9 = (Cpu.Pin)1009;
                public const Cpu.Pin D10 = (Cpu.Pin)1010;
                public const Cpu.Pin D11 = (Cpu.Pin)1011;
                public const Cpu.Pin D12 = (Cpu.Pin)1012;
                public const Cpu.Pin D13 = (Cpu.Pin)1013;
                public const Cpu.Pin A0 = (Cpu.Pin)1014;
                public const Cpu.Pin A1 = (Cpu.Pin)1015;
                public const Cpu.Pin A2 = (Cpu.Pin)1016;
                public const Cpu.Pin A3 = (Cpu.Pin)1017;
                public const Cpu.Pin A4 = (Cpu.Pin)1018;
                public const Cpu.Pin A5 = (Cpu.Pin)1019;
                public const Cpu.Pin SOCKET3 = (Cpu.Pin)1020;
                public const Cpu.Pin SOCKET6 = (Cpu.Pin)1021;
                public const Cpu.Pin SOCKET7 = (Cpu.Pin)1022;
                public const Cpu.Pin SOCKET8 = (Cpu.Pin)1023;
                public const Cpu.Pin SOCKET9 = (Cpu.Pin)1024;
                public const Cpu.Pin RESET = (Cpu.Pin)1025;
                public const Cpu.Pin POWERHEADERS = (Cpu.Pin)1026;
            }

            public static class AnalogChannel
            {
                public const Cpu.AnalogChannel ANALOG_0 = (Cpu.AnalogChannel)1000;
                public const Cpu.AnalogChannel ANALOG_1 = (Cpu.AnalogChannel)1001;
                public const Cpu.AnalogChannel ANALOG_2 = (Cpu.AnalogChannel)1002;
                public const Cpu.AnalogChannel ANALOG_3 = (Cpu.AnalogChannel)1003;
                public const Cpu.AnalogChannel ANALOG_4 = (Cpu.AnalogChannel)1004;
                public const Cpu.AnalogChannel ANALOG_5 = (Cpu.AnalogChannel)1005;
            }

            public static class PWMChannel
            {
                public const Cpu.PWMChannel PWM_0 = (Cpu.PWMChannel)1000;
                public const Cpu.PWMChannel PWM_1 = (Cpu.PWMChannel)1001;
                public const Cpu.PWMChannel PWM_2 = (Cpu.PWMChannel)1002;
                public const Cpu.PWMChannel PWM_3 = (Cpu.PWMChannel)1003;
                public const Cpu.PWMChannel PWM_4 = (Cpu.PWMChannel)1004;
                public const Cpu.PWMChannel PWM_5 = (Cpu.PWMChannel)1005;
            }
        }

        /// <summary>
        /// The new members use EditorBrowsable(Never) to hide the object methods, so code
        /// completion on Pins lists only the pin properties; each one just forwards to the object
        /// method. The SOCKET, RESET and POWERHEADERS pins are likewise hidden from completion but
        /// still usable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class ShieldBase_Pins
        {
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new Type GetType()
            {
                return base.GetType();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new string ToString()
            {
                return base.ToString();
            }

            public Cpu.Pin GPIO_PIN_A0
            {
                get { return Const.Pin.A0; }
            }

            public Cpu.Pin GPIO_PIN_A1
            {
                get { return Const.Pin.A1; }
            }

            public Cpu.Pin GPIO_PIN_A2
            {
                get { return Const.Pin.A2; }
            }

            public Cpu.Pin GPIO_PIN_A3
            {
                get { return Const.Pin.A3; }
            }

            public Cpu.Pin GPIO_PIN_A4
            {
                get { return Const.Pin.A4; }
            }

            public Cpu.Pin GPIO_PIN_A5
            {
                get { return Const.Pin.A5; }
            }

            public Cpu.Pin GPIO_PIN_D0
            {
                get { return Const.Pin.D0; }
            }

            public Cpu.Pin GPIO_PIN_D1
            {
                get { return Const.Pin.D1; }
            }

            public Cpu.Pin GPIO_PIN_D2
            {
                get { return Const.Pin.D2; }
            }

            public Cpu.Pin GPIO_PIN_D3
            {
                get { return Const.Pin.D3; }
            }

            public Cpu.Pin GPIO_PIN_D4
            {
                get { return Const.Pin.D4; }
            }

            public Cpu.Pin GPIO_PIN_D5
            {
                get { return Const.Pin.D5; }
            }

            public Cpu.Pin GPIO_PIN_D6
            {
                get { return Const.Pin.D6; }
            }

            public Cpu.Pin GPIO_PIN_D7
            {
                get { return Const.Pin.D7; }
            }

            public Cpu.Pin GPIO_PIN_D8
            {
                get { return Const.Pin.D8; }
            }

            public Cpu.Pin GPIO_PIN_D9
            {
                get { return Const.Pin.D9; }
            }

            public Cpu.Pin GPIO_PIN_D10
            {
                get { return Const.Pin.D10; }
            }

            public Cpu.Pin GPIO_PIN_D11
            {
                get { return Const.Pin.D11; }
            }

            public Cpu.Pin GPIO_PIN_D12
            {
                get { return Const.Pin.D12; }
            }

            public Cpu.Pin GPIO_PIN_D13
            {
                get { return Const.Pin.D13; }
            }

            /// <summary>
            /// These pins still map to names in ConvertPinToShortName, so commands using them are
            /// sent like any other pin.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_SOCKET3
            {
                get { return Const.Pin.SOCKET3; }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_SOCKET6
            {
                get { return Const.Pin.SOCKET6; }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_SOCKET7
            {
                get { return Const.Pin.SOCKET7; }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_SOCKET8
            {
                get { return Const.Pin.SOCKET8; }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_SOCKET9
            {
                get { return Const.Pin.SOCKET9; }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_RESET
            {
                get { return Const.Pin.RESET; }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public Cpu.Pin GPIO_PIN_POWERHEADERS
            {
                get { return Const.Pin.POWERHEADERS; }
            }
        }

        /// <summary>
        /// Follows the same pattern as ShieldBase_Pins: hidden object members and one property per
        /// Const.AnalogChannel value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class ShieldBase_AnalogChannels
        {
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new Type GetType()
            {
                return base.GetType();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new string ToString()
            {
                return base.ToString();
            }

            public Cpu.AnalogChannel ANALOG_0
            {
                get { return Const.AnalogChannel.ANALOG_0; }
            }

            public Cpu.AnalogChannel ANALOG_1
            {
                get { return Const.AnalogChannel.ANALOG_1; }
            }

            public Cpu.AnalogChannel ANALOG_2
            {
                get { return Const.AnalogChannel.ANALOG_2; }
            }

            public Cpu.AnalogChannel ANALOG_3
            {
                get { return Const.AnalogChannel.ANALOG_3; }
            }

            public Cpu.AnalogChannel ANALOG_4
            {
                get { return Const.AnalogChannel.ANALOG_4; }
            }

            public Cpu.AnalogChannel ANALOG_5
            {
                get { return Const.AnalogChannel.ANALOG_5; }
            }
        }

        /// <summary>
        /// Follows the same pattern as ShieldBase_Pins: hidden object members and one property per
        /// Const.PWMChannel value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class ShieldBase_PWMChannels
        {
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new Type GetType()
            {
                return base.GetType();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new string ToString()
            {
                return base.ToString();
            }

            public Cpu.PWMChannel PWM_0
            {
                get { return Const.PWMChannel.PWM_0; }
            }

            public Cpu.PWMChannel PWM_1
            {
                get { return Const.PWMChannel.PWM_1; }
            }

            public Cpu.PWMChannel PWM_2
            {
                get { return Const.PWMChannel.PWM_2; }
            }

            public Cpu.PWMChannel PWM_3
            {
                get { return Const.PWMChannel.PWM_3; }
            }

            public Cpu.PWMChannel PWM_4
            {
                get { return Const.PWMChannel.PWM_4; }
            }

            public Cpu.PWMChannel PWM_5
            {
                get { return Const.PWMChannel.PWM_5; }
            }
        }
    }
}
