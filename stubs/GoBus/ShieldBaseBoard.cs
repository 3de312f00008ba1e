// Stand-in for the shield base board in a bound Go socket, on that socket's serial port. It answers
// each CR LF line: an empty line with a ">" prompt line, a command with its reply line and then ">".
// It keeps the state of its pins, tristate ports, PWM channels, analog inputs and reserved pins,
// answers what it can't do with an "ERROR ..." line, is silent while the socket's power is off, and
// prints each command with its reply. A typed "pin NAME 0|1" puts a level on an input pin from
// outside; "analog N VALUE" sets the raw value of analog channel N.
using System;
using System.Collections.Generic;
using System.Text;
using StandIn;

namespace GoBus
{
    internal class ShieldBaseBoard
    {
        const int FirstChannel = 1000;
        const int ChannelCount = 6;
        const int FirstAnalogPin = 1014;
        const string Precisions = "8,10,12";

        class PinPort
        {
            public string Kind;
            public bool Level;
            public bool PullUp;
            public bool Active;
        }

        class PwmChannel
        {
            public uint Period;
            public uint Duration;
            public uint Scale;
            public bool Running;
        }

        readonly GoSocket _socket;
        readonly StringBuilder _line = new StringBuilder();
        readonly Dictionary<string, PinPort> _ports = new Dictionary<string, PinPort>();
        readonly Dictionary<string, bool> _outsideLevels = new Dictionary<string, bool>();
        readonly HashSet<string> _reserved = new HashSet<string>();
        readonly Dictionary<int, PwmChannel> _pwms = new Dictionary<int, PwmChannel>();
        readonly HashSet<int> _analogInputs = new HashSet<int>();
        readonly int[] _analogValues = new int[ChannelCount];

        internal ShieldBaseBoard(GoSocket socket)
        {
            _socket = socket;
            SerialLines.Attach(socket.SerialPortName, Receive);
            Panel.Handle(OnPanelLine);
        }

        void Receive(byte[] bytes)
        {
            if (!_socket.Powered)
                return;
            lock (_line)
            {
                _line.Append(Encoding.UTF8.GetString(bytes));
                string text = _line.ToString();
                int end;
                while ((end = text.IndexOf("\r\n")) >= 0)
                {
                    string command = text.Substring(0, end);
                    text = text.Substring(end + 2);
                    string reply = "";
                    if (command.Length > 0)
                    {
                        reply = Answer(command);
                        Console.WriteLine("shield base: " + command + " -> " + reply);
                        reply += "\r\n";
                    }
                    SerialLines.Arrive(_socket.SerialPortName, Encoding.UTF8.GetBytes(reply + ">\r\n"));
                }
                _line.Clear().Append(text);
            }
        }

        string Answer(string command)
        {
            string[] w = command.Split(' ');
            try
            {
                lock (_ports)
                {
                    switch (w[0])
                    {
                        case "CreateInputPort":
                            return Create(w[1], new PinPort { Kind = "input", PullUp = w[3] == "PULLUP" });
                        case "CreateOutputPort":
                            return Create(w[1], new PinPort { Kind = "output", Level = w[2] == "1" });
                        case "CreateTristatePort":
                            return Create(w[1], new PinPort { Kind = "tristate", Level = w[2] == "1", PullUp = w[4] == "PULLUP" });
                        case "WriteOutputPort":
                            // An output's level is only stored and read back by ReadPort; no pin
                            // is driven, as it would be on a real shield base.
                            Port(w[1], "output").Level = w[2] == "1";
                            return "OK";
                        case "ReadPort":
                            return Level(w[1], Port(w[1], null)) ? "1" : "0";
                        case "TristateActiveSet":
                            Port(w[1], "tristate").Active = w[2] == "1";
                            return "OK";
                        case "TristateActiveGet":
                            return Port(w[1], "tristate").Active ? "1" : "0";
                        case "DisposePort":
                            Port(w[1], null);
                            _ports.Remove(w[1]);
                            return "OK";
                        case "ReservePin":
                            PinName(w[1]);
                            return (w[2] == "1" ? _reserved.Add(w[1]) : _reserved.Remove(w[1])) ? "1" : "0";
                        case "CreatePWM":
                            // Only the period, duration and scale are recorded, and StartPWM only
                            // sets a flag; no pulses come out, where a real shield base drives the
                            // PWM pin.
                            _pwms[Channel(w[1])] = new PwmChannel { Period = uint.Parse(w[2]), Duration = uint.Parse(w[3]), Scale = uint.Parse(w[4]) };
                            return "OK";
                        case "StartPWM":
                        case "StopPWM":
                            Pwm(w[1]).Running = w[0] == "StartPWM";
                            return "OK";
                        case "SetPwmPeriod":
                            Pwm(w[1]).Period = uint.Parse(w[2]);
                            return "OK";
                        case "SetPwmDuration":
                            Pwm(w[1]).Duration = uint.Parse(w[2]);
                            return "OK";
                        case "SetPwmScale":
                            Pwm(w[1]).Scale = uint.Parse(w[2]);
                            return "OK";
                        case "DisposePWM":
                            Pwm(w[1]);
                            _pwms.Remove(Channel(w[1]));
                            return "OK";
                        case "CreateAnalogInput":
                            if (w[4] != "-1" && Array.IndexOf(Precisions.Split(','), w[4]) < 0)
                                throw new InvalidOperationException("precision " + w[4] + " not available");
                            _analogInputs.Add(Channel(w[1]));
                            return "OK";
                        case "ReadRawAnalogInput":
                            // The raw value is whatever a typed "analog" line last set, zero until
                            // then, not a conversion of a voltage on the pin as on a real shield
                            // base.
                            return _analogValues[AnalogInput(w[1])].ToString();
                        case "GetAnalogPinForChannel":
                            return (FirstAnalogPin + Channel(w[1]) - FirstChannel).ToString();
                        case "GetAvailablePrecisionInBitsForAnalogChannel":
                            Channel(w[1]);
                            return Precisions;
                        case "DisposeAnalogInput":
                            AnalogInput(w[1]);
                            _analogInputs.Remove(Channel(w[1]));
                            return "OK";
                        default:
                            throw new InvalidOperationException("unknown command");
                    }
                }
            }
            catch (Exception e)
            {
                return "ERROR " + e.Message;
            }
        }

        static readonly string[] NamedPins = { "SOCKET3", "SOCKET6", "SOCKET7", "SOCKET8", "SOCKET9", "RESET", "POWERHEADERS" };

        static string PinName(string name)
        {
            int number;
            if (Array.IndexOf(NamedPins, name) >= 0)
                return name;
            if (name.Length < 2 || !int.TryParse(name.Substring(1), out number) || number < 0 || number > (name[0] == 'D' ? 13 : name[0] == 'A' ? 5 : -1))
                throw new FormatException("unknown pin " + name);
            return name;
        }

        string Create(string name, PinPort port)
        {
            _ports[PinName(name)] = port;
            return "OK";
        }

        PinPort Port(string name, string kind)
        {
            PinPort port;
            if (!_ports.TryGetValue(PinName(name), out port) || (kind != null && port.Kind != kind))
                throw new InvalidOperationException("no " + (kind ?? "port") + " on " + name);
            return port;
        }

        bool Level(string name, PinPort port)
        {
            bool outside;
            if (port.Kind == "output" || (port.Kind == "tristate" && port.Active))
                return port.Level;
            return _outsideLevels.TryGetValue(name, out outside) ? outside : port.PullUp;
        }

        static int Channel(string channel)
        {
            int number = int.Parse(channel);
            if (number < FirstChannel || number >= FirstChannel + ChannelCount)
                throw new FormatException("unknown channel " + channel);
            return number;
        }

        PwmChannel Pwm(string channel)
        {
            PwmChannel pwm;
            if (!_pwms.TryGetValue(Channel(channel), out pwm))
                throw new InvalidOperationException("no PWM on channel " + channel);
            return pwm;
        }

        int AnalogInput(string channel)
        {
            if (!_analogInputs.Contains(Channel(channel)))
                throw new InvalidOperationException("no analog input on channel " + channel);
            return Channel(channel) - FirstChannel;
        }

        bool OnPanelLine(string[] words)
        {
            if (words.Length != 3 || (words[0] != "pin" && words[0] != "analog"))
                return false;
            lock (_ports)
            {
                if (words[0] == "pin")
                    _outsideLevels[PinName(words[1])] = words[2] == "1";
                else
                    _analogValues[Channel((FirstChannel + int.Parse(words[1])).ToString()) - FirstChannel] = int.Parse(words[2]);
            }
            return true;
        }
    }
}
