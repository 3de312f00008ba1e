// Stand-in for the two NES pads on a socket, wired as the NES gamepad module wires them: pin 6 latch,
// pin 9 clock, pin 7 pad A data, pin 8 pad B data; a held button reads low. While the latch is high
// each pad loads its buttons, and keeps what it loaded once the latch falls: A first, then B, Select,
// Start, Up, Down, Left, Right, each rising clock edge shifting out the next. A typed "pad S A|B [BUTTON..]" sets what a pad on socket S holds now.
using System;
using StandIn;

namespace Gadgeteer
{
    internal class NesPads
    {
        static readonly string[] Order = { "a", "b", "select", "start", "up", "down", "left", "right" };

        readonly int _socketNumber;
        readonly bool[][] _held = { new bool[8], new bool[8] };
        bool[][] _loaded = { new bool[8], new bool[8] };
        bool _latch;
        bool _clock;
        int _position;

        internal NesPads(int socketNumber)
        {
            _socketNumber = socketNumber;
            Panel.Handle(OnPanelLine);
        }

        internal void PinWritten(Socket.Pin pin, bool level)
        {
            lock (_held)
            {
                if (pin == Socket.Pin.Six)
                {
                    _latch = level;
                    _loaded = new[] { _held[0], _held[1] };
                    _position = 0;
                }
                else if (pin == Socket.Pin.Nine)
                {
                    if (level && !_clock && !_latch)
                        _position++;
                    _clock = level;
                }
            }
        }

        internal bool? Level(Socket.Pin pin)
        {
            int pad = pin == Socket.Pin.Seven ? 0 : pin == Socket.Pin.Eight ? 1 : -1;
            if (pad < 0)
                return null;
            lock (_held)
                return !(_position < Order.Length && (_latch ? _held : _loaded)[pad][_position]);
        }

        bool OnPanelLine(string[] words)
        {
            if (words[0] != "pad" || words.Length < 3 || words[1] != _socketNumber.ToString() || (words[2] != "A" && words[2] != "B"))
                return false;
            bool[] held = new bool[Order.Length];
            for (int i = 3; i < words.Length; i++)
            {
                int button = Array.IndexOf(Order, words[i].ToLowerInvariant());
                if (button < 0)
                    return false;
                held[button] = true;
            }
            lock (_held)
                _held[words[2] == "A" ? 0 : 1] = held;
            return true;
        }
    }
}
