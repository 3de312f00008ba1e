/*
 * Checks the shield base on Go socket 1 through the port, PWM and analog classes, and through the
 * ShieldBaseExample program, whose log lines are asserted. Pin and analog inputs are set by typed
 * commands such as "pin D3 0" or "analog 2 300". Panel.Type sends them in-process and
 * RunningProgram.Type sends them to the child. The in-process tests share the static Board, so pin
 * reservations and port state carry over between them.
 */
using System;
using GoBus;
using Microsoft.SPOT.Hardware;
using NetduinoGo;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so these tests never touch the
    /// shared board at the same time.
    /// </summary>
    [Collection("Stand-in devices")]
    public class ShieldBaseTests
    {
        // One shield base can be registered at a time: the tests share the one in Go socket 1.
        static readonly ShieldBase Board = new ShieldBase(GoSockets.Socket1);

        [Fact]
        public void ExampleLedFollowsTheButtonAndPrintsTheAnalogReading()
        {
            // Waiting for the first reading replaces the fixed half-second pause, so typing starts
            // only once the example is running.
            using (var program = new RunningProgram("ShieldBaseExample", ready: "ANALOG_0 0"))
            {
                program.Type("pin D2 0");
                program.Type("analog 0 512");
                // D2 driven to 0 reads low and analog channel 0 reports 512, which shows that both
                // typed inputs reached the example.
                string output = program.WaitFor("D2 low, ANALOG_0 512");
                Assert.Contains("shield base: CreateOutputPort D13 0 -> OK", output);
                Assert.Contains("shield base: CreatePWM 1003 20000 1500 1000000 0 -> OK", output);
                Assert.Contains("shield base: WriteOutputPort D13 1 -> OK", output);
            }
        }

        [Fact]
        public void ASecondShieldBaseOrABoundSocketIsRefused()
        {
            // Board already holds socket 1, so that socket is refused as an argument. Free socket
            // 8 still fails because a shield base already exists.
            Assert.Throws<ArgumentException>(() => new ShieldBase(GoSockets.Socket1));
            Exception refused = Assert.Throws<Exception>(() => new ShieldBase(GoSockets.Socket8));
            Assert.StartsWith("Only one shield base can be used", refused.Message);
        }

        [Fact]
        public void DigitalPortsWriteReadAndGoTristate()
        {
            var output = new OutputPort(Board.Pins.GPIO_PIN_D13, false);
            Assert.False(output.Read());
            output.Write(true);
            Assert.True(output.Read());
            output.Dispose();
            // A disposed port throws when written.
            Assert.Throws<Exception>(() => output.Write(false));

            // The pull-up makes the pin read high until the command drives it to 0.
            var input = new InputPort(Board.Pins.GPIO_PIN_D3, true, Port.ResistorMode.PullUp);
            Assert.True(input.Read());
            Panel.Type("pin D3 0");
            Assert.False(input.Read());

            // Created inactive, the port reads false. Once active, it drives its initial true
            // state.
            var tristate = new TristatePort(Board.Pins.GPIO_PIN_D4, true, false, Port.ResistorMode.PullDown);
            Assert.False(tristate.Active);
            Assert.False(tristate.Read());
            tristate.Active = true;
            Assert.True(tristate.Active);
            Assert.True(tristate.Read());
        }

        [Fact]
        public void PinsAreReservedOnceUntilReleased()
        {
            Assert.True(Port.ReservePin(Board.Pins.GPIO_PIN_D7, true));
            Assert.False(Port.ReservePin(Board.Pins.GPIO_PIN_D7, true));
            // Passing false releases the reservation, so the pin can be reserved again.
            Assert.True(Port.ReservePin(Board.Pins.GPIO_PIN_D7, false));
            Assert.True(Port.ReservePin(Board.Pins.GPIO_PIN_D7, true));
        }

        [Fact]
        public void PwmRunsUntilDisposed()
        {
            var pwm = new PWM(Board.PWMChannels.PWM_1, 20000, 1500, PWM.ScaleFactor.Microseconds, false);
            pwm.Start();
            pwm.Period = 10000;
            pwm.Duration = 500;
            pwm.Scale = PWM.ScaleFactor.Milliseconds;
            pwm.Stop();
            pwm.Dispose();
            Assert.Throws<Exception>(() => pwm.Start());
            Assert.Throws<Exception>(() => new PWM((Cpu.PWMChannel)7, 20000, 1500, PWM.ScaleFactor.Microseconds, false));
        }

        [Fact]
        public void AnalogInputReadsItsChannelUntilDisposed()
        {
            // Only 8, 10 and 12 bits are offered, so asking for 9 throws.
            Assert.Equal(new[] { 8, 10, 12 }, HardwareProvider.HwProvider.GetAvailablePrecisionInBitsForAnalogChannel(Board.AnalogChannels.ANALOG_2));
            Assert.Throws<Exception>(() => new AnalogInput(Board.AnalogChannels.ANALOG_2, 1.0, 0.0, 9));

            var analog = new AnalogInput(Board.AnalogChannels.ANALOG_2, 1.0, 0.0, 10);
            Panel.Type("analog 2 300");
            // ReadRaw returns the typed value of 300 as it was set.
            Assert.Equal(300, analog.ReadRaw());
            Assert.Equal(Board.Pins.GPIO_PIN_A2, analog.Pin);
            analog.Dispose();
            Assert.Throws<FormatException>(() => analog.ReadRaw());
        }
    }
}
