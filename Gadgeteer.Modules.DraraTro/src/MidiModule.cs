/*
 * Wraps the Netduino MIDI driver for a Gadgeteer 'U' socket. Properties and send methods forward
 * straight to the driver, casting the channel enum by its numeric value. Each inbound driver
 * message is copied field by field into this namespace's MidiMessage and queued. Subscribers
 * therefore never run inside the driver's serial callback and never receive the driver's own
 * message object.
 */
using Gadgeteer;
using NetduinoMidi = Netduino.Modules.DraraTro;

namespace Gadgeteer.Modules.DraraTro
{
    /// <summary>
    /// Values 0x00–0x0F match the Netduino MidiChannel values, and the numeric casts in both
    /// directions rely on that; unlike the driver's enum, this one has no invalid member.
    /// </summary>
    public enum MidiChannel
    {
        Channel01 = 0x00,
        Channel02 = 0x01,
        Channel03 = 0x02,
        Channel04 = 0x03,
        Channel05 = 0x04,
        Channel06 = 0x05,
        Channel07 = 0x06,
        Channel08 = 0x07,
        Channel09 = 0x08,
        Channel10 = 0x09,
        Channel11 = 0x0A,
        Channel12 = 0x0B,
        Channel13 = 0x0C,
        Channel14 = 0x0D,
        Channel15 = 0x0E,
        Channel16 = 0x0F
    }

    public class MidiMessage
    {
        /// <summary>
        /// Let callers compare ID with note-on and note-off without referring to the Netduino
        /// namespace.
        /// </summary>
        public const NetduinoMidi.MidiMessageId IDVoiceNoteOn = NetduinoMidi.MidiMessageId.ChannelNoteOn;
        public const NetduinoMidi.MidiMessageId IDVoiceNoteOff = NetduinoMidi.MidiMessageId.ChannelNoteOff;

        public MidiChannel Channel;
        public NetduinoMidi.MidiMessageId ID;
        public byte DataByte1;
        public byte DataByte2;
    }

    /// <summary>
    /// The MIDI module on a Gadgeteer 'U' socket. The MIDI work is the Netduino MidiModule's, opened on
    /// the socket's serial port; received messages are raised on the Gadgeteer dispatcher.
    /// </summary>
    public class MidiModule : Module
    {
        /// <summary>
        /// Created once in the constructor; every property and send method below forwards to it.
        /// </summary>
        private NetduinoMidi.MidiModule _midi;

        public delegate void MidiMessageReceivedEventHandler(MidiModule sender, MidiMessage message);

        public MidiModule(int socketNumber)
        {
            Socket skt = Socket.GetSocket(socketNumber, true, this, null);

            // Rejects a socket without the 'U' type before any serial port is opened, and puts the
            // socket number in the exception text.
            if (!skt.SupportsType('U'))
            {
                throw new Socket.InvalidSocketException("Socket '" + socketNumber + "' does not support the MIDI module. Please plug the module into a socket labeled 'U'.");
            }

            _midi = new NetduinoMidi.MidiModule(skt.SerialPortName);
            // Subscribed here, but no messages arrive until EnableReceiver attaches the driver's
            // serial data handler.
            _midi.MessageReceived += new NetduinoMidi.MidiModule.MidiMessageReceivedEventHandler(OnMidiMessageReceived);
        }

        public event MidiMessageReceivedEventHandler MessageReceived;

        public bool AutoFlushSerialOutput
        {
            get { return _midi.AutoFlushSerialOutput; }
            set { _midi.AutoFlushSerialOutput = value; }
        }

        public bool SoftThru
        {
            get { return _midi.SoftThru; }
            set { _midi.SoftThru = value; }
        }

        public void EnableReceiver()
        {
            _midi.EnableReceiver();
        }

        public void SendNoteOn(MidiChannel channel, byte noteNumber, byte velocity)
        {
            _midi.SendNoteOn((NetduinoMidi.MidiChannel)channel, noteNumber, velocity);
        }

        public void SendNoteOff(MidiChannel channel, byte noteNumber, byte velocity)
        {
            _midi.SendNoteOff((NetduinoMidi.MidiChannel)channel, noteNumber, velocity);
        }

        public void SendProgramChange(MidiChannel channel, byte program)
        {
            _midi.SendProgramChange((NetduinoMidi.MidiChannel)channel, program);
        }

        /// <summary>
        /// Runs on whichever thread raises the driver event. It copies four fields and leaves out
        /// DataByteCount, which this MidiMessage does not have.
        /// </summary>
        private void OnMidiMessageReceived(NetduinoMidi.MidiModule sender, NetduinoMidi.MidiMessageRecievedEventArgs args)
        {
            MidiMessage message = new MidiMessage();
            message.Channel = (MidiChannel)args.Message.Channel;
            message.ID = args.Message.ID;
            message.DataByte1 = args.Message.DataByte1;
            message.DataByte2 = args.Message.DataByte2;

            // Queues RaiseMessageReceived with this module and the copy, so this method returns
            // without running any subscriber code.
            Program.BeginInvoke(new MidiMessageReceivedEventHandler(RaiseMessageReceived), this, message);
        }

        private void RaiseMessageReceived(MidiModule sender, MidiMessage message)
        {
            DebugPrint("Received " + message.ID + " on " + message.Channel + ": " + message.DataByte1 + ", " + message.DataByte2);

            // With no subscribers, nothing happens after the debug line.
            if (MessageReceived != null)
                MessageReceived(this, message);
        }
    }
}
