/*
 * Drives a MIDI module from two buttons. The left button starts and stops a 32-step StepSequencer
 * filled with notes. Each release of the right button sends the next program change number.
 * Received MIDI messages switch lights on an LED7R according to the message type, and at startup a
 * set of MidiUtility note conversions is printed to the debug output. Main builds the modules
 * before ProgramStarted wires their events.
 */
using System;
using Microsoft.SPOT;
using Microsoft.SPOT.Presentation;
using Microsoft.SPOT.Presentation.Controls;
using Microsoft.SPOT.Presentation.Media;
using Microsoft.SPOT.Touch;

using Gadgeteer.Networking;
using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;
using GHI.Networking;
using GHI.IO;
using GHI.IO.Storage;

using Gadgeteer.Modules.GHIElectronics;
using Button = Gadgeteer.Modules.GHIElectronics.Button;
using Gadgeteer.Modules.DraraTro;
using DraraTro.MidiUtilities;
using GHI.Pins;
using Microsoft.SPOT.Hardware;

namespace GadgeteerMidiTest
{
    public class Program : Gadgeteer.Program
    {
        /// <summary>
        /// Every sequencer step and every program change goes out on this one channel.
        /// </summary>
        const Gadgeteer.Modules.DraraTro.MidiChannel Channel = Gadgeteer.Modules.DraraTro.MidiChannel.Channel01;

        Button leftButton;
        Button rightButton;
        MidiModule midi;
        private LED7R lED7R;

        /// <summary>
        /// Records whether Start or Stop was called last; the sequencer itself is never asked.
        /// </summary>
        bool _sequencePlaying = false;

        StepSequencer _sequencer = null;
        /// <summary>
        /// The last program number sent, kept within 0–127 by the increment in
        /// OnRightButtonReleased.
        /// </summary>
        int _currentProgramNumber = 0;

        /// <summary>
        /// Order matters: the mainboard is assigned before any module constructor looks up its
        /// socket, and InitializeModules runs before ProgramStarted uses the module fields.
        /// </summary>
        public static void Main()
        {
            // This is auto generated from the designer.
            Mainboard = new GHIElectronics.Gadgeteer.FEZSpider();

            // Initialize the program.
            Program program = new Program();

            // Initialize the modules.
            program.InitializeModules();

            // Entry point into the program.
            program.ProgramStarted();

            // Start things running
            program.Run();
        }

        void InitializeModules()
        {
            // toggle sequence playback
            this.leftButton = new Button(4);
            // Lights 1 and 2 on this module report received MIDI messages in
            // OnMidiMessageReceived.
            this.lED7R = new LED7R(5);

            // change program number
            this.rightButton = new Button(8);

            // MIDI module
            this.midi = new MidiModule(11);
        }

        void ProgramStarted()
        {
            Debug.Print("Program Started");

            // toggle sequencer playback
            this.leftButton.ButtonPressed += new Button.ButtonEventHandler(OnLeftButtonPressed);
            this.leftButton.ButtonReleased += new Button.ButtonEventHandler(OnLeftButtonReleased);

            // change program number
            this.rightButton.ButtonPressed += new Button.ButtonEventHandler(OnRightButtonPressed);
            this.rightButton.ButtonReleased += new Button.ButtonEventHandler(OnRightButtonReleased);

            // Turn on debug info to see any debug output from the module
            this.midi.DebugPrintEnabled = true;

            // bypass soft thru in GS module
            this.midi.SoftThru = true;

            // register to listen for MIDI events received
            this.midi.MessageReceived += new MidiModule.MidiMessageReceivedEventHandler(OnMidiMessageReceived);

            // enable the receiver
            this.midi.EnableReceiver();

            // setup the MIDI sequence to play
            this.SetupSequence();

            // Runs once at startup and only prints; it touches neither the sequencer nor the MIDI
            // output.
            this.TestNoteConversionUtility();
        }

        private void SetupSequence()
        {
            // Built with 32 and a 250 ms TimeSpan; indices 0 to 31 are each assigned below, so the
            // count and the assignments must stay in agreement.
            _sequencer = new StepSequencer(this.midi, 32, new TimeSpan(0, 0, 0, 0, 250));

            // Steps 0–6 and 8–14 hold the same seven notes, each at velocity 100.
            _sequencer[0] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 100);
            _sequencer[1] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Bb, 4), 100);
            
            _sequencer[2] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 100);

            _sequencer[3] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.G, 4), 100);

            _sequencer[4] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Eb, 4), 100);

            _sequencer[5] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.G, 4), 100);

            _sequencer[6] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 4), 100);

            // Indices 7, 15 and 31 hold no step; each is set to null explicitly.
            _sequencer[7] = null;

            _sequencer[8] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 100);
            _sequencer[9] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Bb, 4), 100);

            _sequencer[10] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 100);

            _sequencer[11] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.G, 4), 100);

            _sequencer[12] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Eb, 4), 100);

            _sequencer[13] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.G, 4), 100);

            _sequencer[14] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 4), 100);

            _sequencer[15] = null;

            // Steps 16–30 mix velocities 100 and 127, both inside the 0–127 range the driver
            // accepts for data bytes.
            _sequencer[16] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 100);

            _sequencer[17] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.D, 5), 127);

            _sequencer[18] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Eb, 5), 100);

            _sequencer[19] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.D, 5), 127);

            _sequencer[20] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Eb, 5), 100);

            _sequencer[21] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 127);

            _sequencer[22] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.D, 5), 127);

            _sequencer[23] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 100);

            _sequencer[24] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.D, 5), 127);

            _sequencer[25] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Bb, 4), 100);

            _sequencer[26] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 127);

            _sequencer[27] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Bb, 4), 100);

            _sequencer[28] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 127);

            _sequencer[29] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Ab, 4), 127);

            _sequencer[30] = new SequencerStep(Channel, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 5), 127);

            _sequencer[31] = null;
        }

        /// <summary>
        /// Each press chooses Stop or Start from the local flag, so the first press starts
        /// playback; the release handler below does nothing.
        /// </summary>
        void OnLeftButtonPressed(Button sender, Button.ButtonState state)
        {
            if (_sequencePlaying)
                _sequencer.Stop();
            else
                _sequencer.Start();

            _sequencePlaying = !_sequencePlaying;
        }

        void OnLeftButtonReleased(Button sender, Button.ButtonState state)
        {

        }

        void OnRightButtonReleased(Button sender, Button.ButtonState state)
        {
            // Wraps after 127 back to 0, so the byte cast is always a valid data byte. The first
            // release sends 1, and 0 goes out again only after the wrap.
            _currentProgramNumber = (_currentProgramNumber + 1) % 128;
           
            // Sent on release rather than press; the press handler is empty.
            midi.SendProgramChange(Channel, (byte)_currentProgramNumber);
        }

        void OnRightButtonPressed(Button sender, Button.ButtonState state)
        {
            
        }

        /// <summary>
        /// Only the message ID is checked, so a note-on with velocity 0 still turns light 1 on.
        /// Light 2 is turned on for every other ID, and nothing in this program turns it off, so
        /// once lit it shows that some other kind of message has arrived.
        /// </summary>
        void OnMidiMessageReceived(MidiModule sender, MidiMessage message)
        {
            if (message.ID == MidiMessage.IDVoiceNoteOn)
            {
                lED7R.TurnLightOn(1);
            }
            else if (message.ID == MidiMessage.IDVoiceNoteOff)
            {
                lED7R.TurnLightOff(1);
            }
            else
            {
                lED7R.TurnLightOn(2);
            }
        }

        void TestNoteConversionUtility()
        {
            int octave = 0;

            Debug.Print("C(-1) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, -1));
            Debug.Print("C(0) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 0));
            Debug.Print("A(2) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.A, 2));
            Debug.Print("C(4) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 4));
            // This line and the next make the same Db call, so both print the same number under
            // different labels.
            Debug.Print("C#(5) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Db, 5));
            Debug.Print("Db(5) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.Db, 5));
            Debug.Print("C(9) = " + MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 9));

            // Steps by 8, so the 16 note numbers 0, 8, …, 120 are converted back to a note and an
            // octave; each fits the byte cast.
            for (int i = 0; i < 128; i += 8)
            {
                MusicalNote note = MidiUtility.MidiNoteNumberToNameAndOctave((byte)i, out octave);
                Debug.Print("MIDI " + i + " = " + note + "(" + octave + ")");

            }
        }


    }
}
