using Microsoft.SPOT;
using Microsoft.SPOT.Presentation;
using Microsoft.SPOT.Presentation.Controls;
using Microsoft.SPOT.Presentation.Media;
using Microsoft.SPOT.Touch;

using Gadgeteer.Networking;
using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;
using GadgeteerMidiLoopbackTest;
using GHI.Premium.Hardware;
using Gadgeteer.Modules.DraraTro;

namespace GadgeteerMidiLoopbackTest
{
    public partial class Program
    {
        // This test is designed to send MIDI messages and test the device to see if the 
        // sent MIDI message loops back to itself.
        
        // Place the MIDI Module on Socket 11.
        // Place the Button Module on Socket 4.

        // jumper Pins 12 and 13 on the MIU. This connects the UART pins ON TX and RX to each other for the loopback test.
        // 12 - tx
        // 13 - rx


        byte _note = 0x21;
        byte _velocity = 0x7f;
        MidiChannel _channel = MidiChannel.Channel01;

        void ProgramStarted()
        {
            Debug.Print("Program Started");

            midi.MessageReceived += midi_MessageReceived;
            midi.EnableReceiver(); // You deff need to enable the receiver to receive mesages.

            button.ButtonPressed += button_ButtonPressed;

        }

        void button_ButtonPressed(GTM.GHIElectronics.Button sender, GTM.GHIElectronics.Button.ButtonState state)
        {
            Debug.Print("Button Pressed"); // Test to see if the button is pressed.
            midi.SendNoteOn(_channel, _note, _velocity); // Send out the MIDI message to be received by the MIDI Module and message_received event handler.
            Debug.Print("MIDI Message Sent ============== "); // verify a MIDI message has been sent
        }

        void midi_MessageReceived(MidiModule sender, MidiMessage message)
        {
            Debug.Print("MIDI Message Received ============== "); //verify a MIDI message has been received.

            bool success = message.Channel == _channel; // Checks to verify if the corect data has been sent.
            if (!success) Debug.Print("Incorrect Channel Received: " + message.Channel); else Debug.Print("Correct channel received.");

            success = message.DataByte1 == _note;
            if (!success) Debug.Print("Incorrect note received: " + message.DataByte1); else Debug.Print("Correct note received.");

            success = message.DataByte2 == _velocity;
            if (!success) Debug.Print("Incorrect velocity received: " + message.DataByte2); else Debug.Print("Correct velocity received.");
        }
    }
}
