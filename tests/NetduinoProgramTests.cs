/*
 * Runs the built MIDI loopback programs as child processes, types commands on their input and
 * checks what they print. With loopback on, a note sent on COM2 comes back as received. Without
 * it, an rx line feeds a message in directly. Each test waits for the velocity report because it
 * is the last line checked.
 */
using Xunit;

namespace Tests
{
    public class NetduinoProgramTests
    {
        const string Correct = "Correct channel received.\nCorrect note received.\nCorrect velocity received.\n";

        [Fact]
        public void NetduinoLoopbackButtonSendsNoteThatComesBackCorrect()
        {
            using (var program = new RunningProgram("NetduinoMidiLoopbackTest", loopback: true))
            {
                program.Type("press 29");
                string output = program.WaitFor("velocity received.");
                Assert.Contains("Button 1 Pressed.", output);
                // 0x90 is a MIDI note-on on channel 1, 0x45 is note 69 and 0x7F is velocity 127.
                Assert.Contains("COM2 TX 90 45 7F", output);
                // Removing carriage returns lets the expected text, which uses \n only, match
                // whatever line endings the output carries.
                Assert.Contains(Correct, output.Replace("\r", ""));
            }
        }

        [Fact]
        public void NetduinoLoopbackReportsAnIncorrectNote()
        {
            using (var program = new RunningProgram("NetduinoMidiLoopbackTest"))
            {
                program.Type("rx COM2 90 40 7F");
                // 0x40 is 64, so the report shows the received note in decimal.
                Assert.Contains("Incorrect note received: 64", program.WaitFor("velocity received."));
            }
        }

        [Fact]
        public void NetduinoGoLoopbackButtonSendsNoteThatComesBackCorrect()
        {
            using (var program = new RunningProgram("NetduinoGoMidiLoopbackTest", loopback: true))
            {
                program.Type("press 1");
                string output = program.WaitFor("velocity received.");
                Assert.Contains("COM2 TX 90 45 7F", output);
                Assert.Contains(Correct, output.Replace("\r", ""));
            }
        }
    }
}
