// Stand-in for GHI's FEZ Spider mainboard and its Button and LED7R modules. A button on socket S is
// pressed and released by a typed "press S" / "release S"; the LED7R prints "LED7R light N on|off".
using System;
using Gadgeteer.Modules;
using StandIn;

namespace GHIElectronics.Gadgeteer
{
    public class FEZSpider : global::Gadgeteer.Mainboard
    {
        public FEZSpider()
        {
            // Only five sockets are defined, so any other socket number is not found; a FEZ Spider
            // has sockets 1 to 14.
            DefineSocket(4, "X", null);
            DefineSocket(5, "XY", null);
            DefineSocket(8, "X", null);
            DefineSocket(9, "XY", null);
            DefineSocket(11, "KUX", "COM2");
        }
    }
}

namespace Gadgeteer.Modules.GHIElectronics
{
    public class Button : Module
    {
        public enum ButtonState { Pressed, Released }

        public delegate void ButtonEventHandler(Button sender, ButtonState state);

        readonly string _socketNumber;

        public Button(int socketNumber)
        {
            _socketNumber = socketNumber.ToString();
            Panel.Handle(OnPanelLine);
        }

        public event ButtonEventHandler ButtonPressed;

        public event ButtonEventHandler ButtonReleased;

        bool OnPanelLine(string[] words)
        {
            if (words.Length != 2 || words[1] != _socketNumber || (words[0] != "press" && words[0] != "release"))
                return false;
            Program.BeginInvoke(new ButtonEventHandler(Raise), this, words[0] == "press" ? ButtonState.Pressed : ButtonState.Released);
            return true;
        }

        void Raise(Button sender, ButtonState state)
        {
            ButtonEventHandler handler = state == ButtonState.Pressed ? ButtonPressed : ButtonReleased;
            if (handler != null)
                handler(this, state);
        }
    }

    public class LED7R : Module
    {
        /// <summary>
        /// The socket number is ignored, unlike GHI's LED7R, which drives its lights through that
        /// socket's pins.
        /// </summary>
        public LED7R(int socketNumber)
        {
        }

        public void TurnLightOn(int lightNumber)
        {
            Console.WriteLine("LED7R light " + lightNumber + " on");
        }

        public void TurnLightOff(int lightNumber)
        {
            Console.WriteLine("LED7R light " + lightNumber + " off");
        }
    }
}

namespace Gadgeteer.Networking { internal class Placeholder { } }
namespace GHI.Premium.Hardware { internal class Placeholder { } }
namespace GHI.Networking { internal class Placeholder { } }
namespace GHI.IO { internal class Placeholder { } }
namespace GHI.IO.Storage { internal class Placeholder { } }
namespace GHI.Pins { internal class Placeholder { } }
