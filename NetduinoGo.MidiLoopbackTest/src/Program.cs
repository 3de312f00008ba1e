using System.Threading;
using Microsoft.SPOT;
using Netduino.Modules.DraraTro;

namespace NetduinoGo.MidiLoopbackTest
{
	public class Program
	{
		#region Fields

		private static MidiModule _midi;
		private static byte _note = 0x45;
		private static byte _velocity = 0x7F;
		private static MidiChannel _channel = MidiChannel.Channel01;
		private static Button _button;
		#endregion

		public static void Main()
		{
			// on Netduino Go COM2 is always the Expansion Port if you are using a HAT
			// it doesn't matter which HAT slot you are using, the port is always COM2.
			_midi = new MidiModule("COM2");
			// wire up the MIDI receiver
			// this event handler is called when a MIDI messages is received
			_midi.MessageReceived += OnMidiMessageReceived;
			// enable the receiver.  This is opt'in because it takes over COM2
			_midi.EnableReceiver();

			_button = new Button();
			_button.ButtonPressed += OnButtonPressed;

			Thread.Sleep(Timeout.Infinite);
		}

		private static void OnButtonPressed(object sender, bool buttonState)
		{
			Debug.Print("Button Pressed.");
			// send note
			_midi.SendNoteOn(_channel, _note, _velocity);
			Debug.Print("MIDI Message Sent ============== ");
		}

		/// <summary>
		/// Event handler for when a MIDI message is received.
		/// </summary>
		/// <param name="sender">MidiModule that raised the event.</param>
		/// <param name="args">MidiMessageRecievedEventArgs containing the MIDI message received.</param>
		private static void OnMidiMessageReceived(MidiModule sender, MidiMessageRecievedEventArgs args)
		{
			Debug.Print("MIDI Message Received ============== ");
			if (args.Message.Channel == _channel) Debug.Print("Correct channel received.");
			else Debug.Print("Incorrect Channel Received: " + args.Message.Channel);
			if (args.Message.DataByte1 == _note) Debug.Print("Correct note received.");
			else Debug.Print("Incorrect note received: " + args.Message.DataByte1);
			if (args.Message.DataByte2 == _velocity) Debug.Print("Correct velocity received.");
			else Debug.Print("Incorrect velocity received: " + args.Message.DataByte2);
		}
	}
}
