/*
 * Measures MIDI round trips: one note-on is sent at startup, and each message that comes back
 * triggers the next send until 100 messages have been counted. Each received message is scored
 * against the sent channel, note and velocity. Time spent inside SendNoteOn is summed apart from
 * total elapsed time so the two can be compared. The next send happens only inside the receive
 * handler, so if nothing comes back the run stops after the first send.
 */
using System;
using Microsoft.SPOT;
using Microsoft.SPOT.Presentation;
using Microsoft.SPOT.Presentation.Controls;
using Microsoft.SPOT.Presentation.Media;
using Microsoft.SPOT.Presentation.Shapes;
using Microsoft.SPOT.Touch;

using Gadgeteer.Networking;
using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;
using GHIElectronics.Gadgeteer;
using Gadgeteer.Modules.DraraTro;

namespace Gadgeteer.MidiPerformanceTest
{
    public class Program : GT.Program
    {
        /// <summary>
        /// Created by the field initializer while `new Program()` runs, which is after Main has
        /// assigned the mainboard.
        /// </summary>
        private MidiModule midi = new MidiModule(11);
        private byte _note = 0x45;
        private byte _velocity = 0x7F;
        private MidiChannel _channel = MidiChannel.Channel01;
        /// <summary>
        /// Counts received messages, the first included, so the 100th receipt ends the run.
        /// </summary>
        private const int _iterations = 100;
        private int _numCorrect = 0;
        private int _numErrors = 0;
        private long _startingTicks;
        /// <summary>
        /// Covers only the sends made from the handler; the first send in ProgramStarted is not
        /// timed here.
        /// </summary>
        private long _totalSendTicks = 0;

        public static void Main()
        {
            GT.Program.Mainboard = new GHIElectronics.Gadgeteer.FEZSpider();
            Program program = new Program();
            program.InitializeModules();
            program.ProgramStarted();
            program.Run();
        }

        private void InitializeModules()
        {
        }

        void ProgramStarted()
        {
            Debug.Print("Program Started");
            midi.MessageReceived += new MidiModule.MidiMessageReceivedEventHandler(midi_MessageReceived);
            midi.EnableReceiver();
            midi.DebugPrintEnabled = false;
            // With this off, SendNoteOn does not call Flush, so the timed span holds no flush.
            midi.AutoFlushSerialOutput = false;
            Debug.Print("Sending first message.");
            _startingTicks = System.DateTime.Now.Ticks;
            Debug.Print("Starting ticks " + _startingTicks);
            midi.SendNoteOn(_channel, _note, _velocity);
        }

        void midi_MessageReceived(MidiModule sender, MidiMessage message)
        {
            // Only the channel and the two data bytes are compared, not the message ID, so any
            // received message with matching bytes counts as correct.
            if (message.Channel == _channel && message.DataByte1 == _note && message.DataByte2 == _velocity)
                _numCorrect++;
            else _numErrors++;
            if (_numCorrect + _numErrors < _iterations)
            {
                var start = System.DateTime.Now.Ticks;
                midi.SendNoteOn(_channel, _note, _velocity);
                _totalSendTicks += (System.DateTime.Now.Ticks - start);
            }
            else
            {
                var endingTicks = System.DateTime.Now.Ticks;
                var elapsed = endingTicks - _startingTicks;
                Debug.Print("Correct: " + _numCorrect + ", Errors: " + _numErrors);
                Debug.Print("Ending ticks " + endingTicks);
                // DateTime ticks are 100 ns units; for example, 3,000,000 elapsed ticks over 100
                // iterations prints 30,000 ticks, which is 3 ms per round trip.
                Debug.Print("Ticks per iteration " + ((double)elapsed / _iterations));
                Debug.Print("** Total elapsed ticks " + elapsed);
                Debug.Print("** Total send ticks " + _totalSendTicks);
                // Example: 500,000 send ticks out of 2,000,000 elapsed prints 25.
                Debug.Print("% time spent sending " + ((double)_totalSendTicks / elapsed * 100));
            }
        }
    }
}
