// A shield base in Go socket 5: the LED on D13 follows the button on D2 (pulled up, pressed low),
// ANALOG_0 is read, and a servo pulse runs on PWM_3. Every second it prints what it reads.
using System.Threading;
using GoBus;
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;
using NetduinoGo;

namespace ShieldBaseExample
{
    public class Program
    {
        public static void Main()
        {
            ShieldBase shieldBase = new ShieldBase(GoSockets.Socket5);

            OutputPort led = new OutputPort(shieldBase.Pins.GPIO_PIN_D13, false);
            InputPort button = new InputPort(shieldBase.Pins.GPIO_PIN_D2, false, Port.ResistorMode.PullUp);
            AnalogInput analog = new AnalogInput(shieldBase.AnalogChannels.ANALOG_0);
            PWM servo = new PWM(shieldBase.PWMChannels.PWM_3, 20000, 1500, PWM.ScaleFactor.Microseconds, false);
            servo.Start();

            while (true)
            {
                bool released = button.Read();
                led.Write(!released);
                Debug.Print("D2 " + (released ? "high" : "low") + ", ANALOG_0 " + analog.ReadRaw());
                Thread.Sleep(1000);
            }
        }
    }
}
