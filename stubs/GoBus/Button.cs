// Stand-in for the Netduino Go button module, in Go socket 1: a typed "press 1" presses it.
using StandIn;

namespace NetduinoGo
{
    public class Button
    {
        public delegate void ButtonEventHandler(object sender, bool buttonState);

        public Button()
        {
            Panel.Handle(OnPanelLine);
        }

        public event ButtonEventHandler ButtonPressed;

        bool OnPanelLine(string[] words)
        {
            if (words.Length != 2 || words[1] != "1" || (words[0] != "press" && words[0] != "release"))
                return false;
            ButtonEventHandler handler = ButtonPressed;
            if (words[0] == "press" && handler != null)
                handler(this, true);
            return true;
        }
    }
}
