using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class GadgeteerProgramTests
    {
        static string[] Sent(string output)
        {
            // Trimming removes the carriage return of Windows line ends, so the lines compare
            // equal to plain literals.
            return output.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("COM2 TX")).ToArray();
        }

        [Fact]
        public void PerformanceTestMakesAHundredRoundTrips()
        {
            using (var program = new RunningProgram("GadgeteerMidiPerformanceTest", loopback: true, ready: "Program Started"))
            {
                string output = program.WaitFor("% time spent sending");
                Assert.Contains("Correct: 100, Errors: 0", output);
                // 0x90 is note on for channel 1, 0x45 = 69 the note and 0x7F = 127 the velocity;
                // exactly 100 of them means one send per round trip.
                Assert.Equal(100, Sent(output).Count(line => line == "COM2 TX 90 45 7F"));
            }
        }

        [Fact]
        public void GadgeteerLoopbackButtonSendsNoteThatComesBackCorrect()
        {
            using (var program = new RunningProgram("GadgeteerMidiLoopbackTest", loopback: true, ready: "Program Started"))
            {
                // The button sits on pin 4; its note 0x21 = 33 at velocity 127 comes back through
                // the loopback and is checked field by field.
                program.Type("press 4");
                // Dropping carriage returns lets the expected text below use bare \n line ends.
                string output = program.WaitFor("velocity received.").Replace("\r", "");
                Assert.Contains("COM2 TX 90 21 7F", output);
                Assert.Contains("Correct channel received.\nCorrect note received.\nCorrect velocity received.\n", output);
            }
        }

        [Fact]
        public void MidiTestPrintsTheNoteConversionTableAtStart()
        {
            // Waiting for MIDI 120 = C(9), since 120 = 12 × (9 + 1), means the table has printed
            // at least that far.
            using (var program = new RunningProgram("GadgeteerMidiTest", ready: "MIDI 120 = C(9)"))
            {
                // With C(-1) at 0 and twelve notes per octave, Db(5) is 60 + 12 + 1 = 73, and MIDI
                // 64 is four semitones above C(4), so E(4).
                Assert.Contains("C(4) = 60", program.Output);
                Assert.Contains("Db(5) = 73", program.Output);
                Assert.Contains("MIDI 64 = E(4)", program.Output);
            }
        }

        [Fact]
        public void MidiTestButtonStartsAndStopsTheSequence()
        {
            using (var program = new RunningProgram("GadgeteerMidiTest", ready: "MIDI 120 = C(9)"))
            {
                program.Type("press 4");
                // Note 0x43 = 67 is not among the first five messages, so waiting for it lets the
                // sequence run past step 2 before the second press stops it.
                program.WaitFor("COM2 TX 90 43 64");
                program.Type("press 4");
                Thread.Sleep(600);
                string[] sent = Sent(program.Output);
                // Steps 0, 1 and 2: C5, Bb4, C5, each silenced before the next.
                Assert.Equal(new[] { "COM2 TX 90 48 64", "COM2 TX 80 48 00", "COM2 TX 90 46 64", "COM2 TX 80 46 00", "COM2 TX 90 48 64" }, sent.Take(5));
                // The last write is a note off, so the stop leaves no note sounding.
                Assert.StartsWith("COM2 TX 80", sent.Last());
                // A brief wait for text that never comes returns the output once more; an
                // unchanged count of sent lines shows nothing was written after the stop.
                Assert.Equal(sent.Length, Sent(program.WaitFor("never", 1)).Length);
            }
        }

        [Fact]
        public void MidiTestButtonReleaseSendsTheNextProgramChange()
        {
            using (var program = new RunningProgram("GadgeteerMidiTest", ready: "MIDI 120 = C(9)"))
            {
                // Presses on pin 8 send nothing, and each release sends the next program change,
                // 0xC0 on channel 1 with program 1 and then 2; the exact list below proves no
                // other line was written.
                program.Type("press 8");
                program.Type("release 8");
                program.Type("press 8");
                program.Type("release 8");
                program.WaitFor("COM2 TX C0 02");
                Assert.Equal(new[] { "COM2 TX C0 01", "COM2 TX C0 02" }, Sent(program.Output));
            }
        }

        [Fact]
        public void MidiTestShowsEchoesAndPrintsWhatArrives()
        {
            using (var program = new RunningProgram("GadgeteerMidiTest", ready: "MIDI 120 = C(9)"))
            {
                // This run passes no loopback, so each COM2 TX line is the program's echo of a
                // typed rx line; 90 3C 64 is note on, channel 1, note 60, velocity 100, as the
                // printed line reads.
                program.Type("rx COM2 90 3C 64");
                program.WaitFor("LED7R light 1 on");
                program.Type("rx COM2 80 3C 00");
                program.WaitFor("LED7R light 1 off");
                program.Type("rx COM2 B0 07 64");
                string output = program.WaitFor("LED7R light 2 on");
                Assert.Contains("LED7R light 2 on", output);
                Assert.Equal(new[] { "COM2 TX 90 3C 64", "COM2 TX 80 3C 00", "COM2 TX B0 07 64" }, Sent(output));
                Assert.Contains("MidiModule: Received ChannelNoteOn on Channel01: 60, 100", output);
            }
        }

        [Fact]
        public void NesGamepadTestPrintsEachChangeAndPollsThePads()
        {
            using (var program = new RunningProgram("NesGamepadTest", ready: "Program Started"))
            {
                // Holds Start on pad A; the next line releases it and the one after holds Up, Left
                // and Select on pad B.
                program.Type("pad 9 A start");
                program.WaitFor("A Start Pressed");
                program.Type("pad 9 A");
                program.Type("pad 9 B up left select");
                string output = program.WaitFor("B: Select Pressed");
                Assert.Contains("A Start Released", output);
                Assert.Contains("B Select Pressed", output);
                Assert.Contains("B Direction changed. Up:True Down:False Left:True Right:False", output);
                Assert.Contains("B: Up Pressed", output);
                // Start was pressed once, so its change line appears once even though the program
                // keeps polling the pads.
                Assert.Single(output.Split('\n'), line => line.Trim() == "A Start Pressed");
            }
        }
    }
}
