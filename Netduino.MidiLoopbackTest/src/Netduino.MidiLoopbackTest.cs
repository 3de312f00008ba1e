/*
 * Loopback test for a MIDI module: a button press sends a Note On message, and the receive handler
 * checks that the message coming back matches what was sent. Both handlers use the shared static
 * fields, so the module is created and its receiver enabled before the button interrupt is
 * attached.
 */
using System;
using System.Threading;
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;
using Netduino.Modules.DraraTro;

namespace Netduino.MidiLoopbackTest
{
  public class Program
  {
    private static MidiModule _midi;
    private static InterruptPort _button1;
    /// <summary>
    /// These three values are both what is sent and what is expected back, so changing one changes
    /// both sides of the test.
    /// </summary>
    private static byte _note = 69;
    private static byte _velocity = 127;
    private static MidiChannel _channel = MidiChannel.Channel01;

    public static void Main()
    {
      // create the MIDI module object
      _midi = new MidiModule("COM2");
      // set handler for MIDI messages received
      _midi.MessageReceived += new MidiModule.MidiMessageReceivedEventHandler(OnMidiMessageReceived);
      // enable the receiver
      _midi.EnableReceiver();
      // Set up interrupts for buttons
      _button1 = new InterruptPort((Cpu.Pin)29, true, Port.ResistorMode.Disabled, Port.InterruptMode.InterruptEdgeLow);
      // Each falling edge on the pin sends one Note On.
      _button1.OnInterrupt += new NativeEventHandler(OnButton1Pressed);
      // loop forever
      Thread.Sleep(Timeout.Infinite);
    }

    static void OnButton1Pressed(uint data1, uint data2, DateTime time)
    {
      Debug.Print("Button 1 Pressed.");
      _midi.SendNoteOn(_channel, _note, _velocity);
      Debug.Print("MIDI Message Sent ============== ");
    }

    static void OnMidiMessageReceived(MidiModule sender, MidiMessageRecievedEventArgs args)
    {
      Debug.Print("MIDI Message Received ============== ");
      // Each field is checked separately, so one mismatch does not hide the results for the
      // others.
      if (args.Message.Channel != _channel) Debug.Print("Incorrect Channel Received: " + args.Message.Channel);
      else Debug.Print("Correct channel received.");
      if (args.Message.DataByte1 != _note) Debug.Print("Incorrect note received: " + args.Message.DataByte1);
      else Debug.Print("Correct note received.");
      if (args.Message.DataByte2 != _velocity) Debug.Print("Incorrect velocity received: " + args.Message.DataByte2);
      else Debug.Print("Correct velocity received.");
    }
  } // Program
} // Netduino.MidiLoopbackTest
