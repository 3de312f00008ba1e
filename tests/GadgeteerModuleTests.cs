using System;
using System.Collections.Generic;
using System.Threading;
using Gadgeteer;
using Gadgeteer.Modules.DraraTro;
using GadgeteerMidiTest;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>A FEZ Spider with its dispatcher running, as a Gadgeteer program has it.</summary>
    static class SpiderBoard
    {
        /// <summary>
        /// Runs once, the first time any test touches SpiderBoard, so every test shares one
        /// mainboard and one dispatcher thread.
        /// </summary>
        static SpiderBoard()
        {
            Gadgeteer.Program.Mainboard = new GHIElectronics.Gadgeteer.FEZSpider();
            // The timers tick on the thread pool, which the test runner keeps busy.
            ThreadPool.SetMinThreads(16, 16);
            // Run is started on a background thread so that it neither blocks the test runner nor
            // keeps the process alive after the tests end.
            new Thread(new Gadgeteer.Program().Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Its body is empty; calling it makes the static constructor run before the test builds
        /// any module.
        /// </summary>
        public static void Start()
        {
        }

        public static void Until(Func<bool> condition)
        {
            // Polls every 20 ms for at most 250 tries, about five seconds, and returns quietly if
            // the condition never holds, so the assertions that follow report the failure.
            for (int i = 0; i < 250 && !condition(); i++)
                Thread.Sleep(20);
        }
    }

    [Collection("Stand-in devices")]
    public class GadgeteerModuleTests
    {
        public GadgeteerModuleTests()
        {
            SpiderBoard.Start();
        }

        [Fact]
        public void ModulesRefuseSocketsWithoutTheirType()
        {
            // Socket 9 is where the gamepad tests put the NES module and 11 where the MIDI module
            // works, so each module is refused on the other's socket.
            Assert.Throws<Socket.InvalidSocketException>(() => new MidiModule(9));
            Assert.Throws<Socket.InvalidSocketException>(() => new NesGamepadModule(4));
        }

        [Fact]
        public void SequencerPlaysFromStepZeroOnceStartedSkippingRestsAndWrapsAround()
        {
            var sent = new List<string>();
            // Each write to COM2 lands in sent as hyphenated hex such as "90-3C-64"; the lock is
            // needed because the writes may come from another thread than the test's.
            SerialLines.Attach("COM2", bytes => { lock (sent) sent.Add(BitConverter.ToString(bytes)); });
            // Three steps of 30 ms each; step 1 is never assigned, so it stays a rest.
            var sequencer = new StepSequencer(new MidiModule(11), 3, TimeSpan.FromMilliseconds(30));
            sequencer[0] = new SequencerStep(MidiChannel.Channel01, 60, 100);
            sequencer[2] = new SequencerStep(MidiChannel.Channel02, 62, 90);
            // A new step duration, even zero, starts nothing.
            sequencer.StepDuration = TimeSpan.Zero;
            sequencer.StepDuration = TimeSpan.FromMilliseconds(30);
            Thread.Sleep(100);
            lock (sent)
                Assert.Empty(sent);

            sequencer.Start();
            SpiderBoard.Until(() => { lock (sent) return sent.Count >= 5; });
            sequencer.Stop();
            Thread.Sleep(100);

            lock (sent)
            {
                // Step 0 is 0x90 (note on, channel 1), note 0x3C = 60, velocity 0x64 = 100, then
                // its note off; step 1 sends nothing; step 2 gives 0x91 for channel 2, note 0x3E =
                // 62, velocity 0x5A = 90; the fifth message is the wrap back to step 0.
                Assert.Equal(new[] { "90-3C-64", "80-3C-00", "91-3E-5A", "81-3E-00", "90-3C-64" }, sent.GetRange(0, 5));
                // Stopping ends on a note off (status 0x8n), so no note is left sounding.
                Assert.StartsWith("8", sent[sent.Count - 1]);
                sent.Clear();
            }

            // After Reset the first note on is step 0's again, not that of the step where Stop
            // left off.
            sequencer.Reset();
            sequencer.Start();
            SpiderBoard.Until(() => { lock (sent) return sent.Exists(bytes => bytes.StartsWith("9")); });
            sequencer.Stop();
            lock (sent)
                Assert.Equal("90-3C-64", sent.Find(bytes => bytes.StartsWith("9")));
        }

        [Fact]
        public void GamepadReadsEachButtonInItsPlace()
        {
            var gamepad = new NesGamepadModule(9);
            // Pad A gets B, Start, Down and Right held and pad B the complementary set, so any
            // swapped bit or swapped pad changes one of the arrays below.
            Panel.Type("pad 9 A b start down right");
            Panel.Type("pad 9 B a select up left");
            gamepad.UpdateState();

            NesGamepadState a = gamepad.GamepadAState, b = gamepad.GamepadBState;
            Assert.Equal(new[] { false, true, false, true, false, true, false, true },
                new[] { a.IsButtonAPressed, a.IsButtonBPressed, a.IsSelectPressed, a.IsStartPressed, a.IsDPadUpPressed, a.IsDPadDownPressed, a.IsDPadLeftPressed, a.IsDPadRightPressed });
            Assert.Equal(new[] { true, false, true, false, true, false, true, false },
                new[] { b.IsButtonAPressed, b.IsButtonBPressed, b.IsSelectPressed, b.IsStartPressed, b.IsDPadUpPressed, b.IsDPadDownPressed, b.IsDPadLeftPressed, b.IsDPadRightPressed });
            Panel.Type("pad 9 A");
            Panel.Type("pad 9 B");
        }

        [Fact]
        public void GamepadRaisesOneEventPerChangeUntilEventsAreDisabled()
        {
            var gamepad = new NesGamepadModule(9);
            var events = new List<string>();
            gamepad.ButtonAPressed += (sender, pad) => events.Add(pad + " A pressed");
            gamepad.ButtonAReleased += (sender, pad) => events.Add(pad + " A released");
            gamepad.DirectionChanged += (sender, pad, up, down, left, right) => events.Add(pad + " direction " + up + down + left + right);
            gamepad.EnableEvents(10);

            // Pressing A and Down together on pad B yields two events: A pressed and one direction
            // change.
            Panel.Type("pad 9 B a down");
            SpiderBoard.Until(() => events.Count >= 2);
            Thread.Sleep(100);
            // Releasing A while Down stays held gives only A released; the direction is unchanged,
            // so no second direction event is raised.
            Panel.Type("pad 9 B down");
            SpiderBoard.Until(() => events.Count >= 3);
            gamepad.DisableEvents();
            Thread.Sleep(50);
            // After DisableEvents, releasing Down must raise nothing, which the exact list below
            // checks.
            Panel.Type("pad 9 B");
            Thread.Sleep(100);

            // The direction text is the four booleans up, down, left and right joined, so Down
            // alone reads FalseTrueFalseFalse.
            Assert.Equal(new[] { "B A pressed", "B direction FalseTrueFalseFalse", "B A released" }, events);
        }
    }
}
