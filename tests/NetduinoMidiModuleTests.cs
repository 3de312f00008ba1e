using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Netduino.Modules.DraraTro;
using StandIn;
using Xunit;

namespace Tests
{
    public class NetduinoMidiModuleTests
    {
        readonly List<string> _written = new List<string>();
        /// <summary>
        /// Messages are raised on the serial port's own event thread, so a blocking collection
        /// hands them over to the test thread.
        /// </summary>
        readonly BlockingCollection<MidiMessage> _received = new BlockingCollection<MidiMessage>();

        MidiModule Open(string portName)
        {
            // One entry per Write call, so a message written in pieces would show up as several
            // entries.
            SerialLines.Attach(portName, bytes => { lock (_written) _written.Add(BitConverter.ToString(bytes)); });
            var midi = new MidiModule(portName);
            midi.MessageReceived += (sender, args) => _received.Add(args.Message);
            return midi;
        }

        string[] Written
        {
            get { lock (_written) return _written.ToArray(); }
        }

        /// <summary>
        /// TryTake leaves message at its default, null, when nothing arrives within the wait, which
        /// the receiver-disabled check relies on.
        /// </summary>
        MidiMessage Next(int milliseconds = 5000)
        {
            MidiMessage message;
            _received.TryTake(out message, milliseconds);
            return message;
        }

        [Fact]
        public void EachSendWritesItsMessageBytesInOneWrite()
        {
            MidiModule midi = Open("SEND");
            midi.SendNoteOn(MidiChannel.Channel01, 60, 100);
            midi.SendNoteOff(MidiChannel.Channel02, 60, 0);
            midi.SendPolyphonicAftertouch(MidiChannel.Channel03, 60, 5);
            midi.SendControlChange(MidiChannel.Channel04, 7, 100);
            midi.SendProgramChange(MidiChannel.Channel05, 9);
            midi.SendChannelAftertouch(MidiChannel.Channel16, 3);
            // The pitch value is sent as 7-bit halves: 0x2001 & 0x7F = 0x01 first, then 0x2001 >>
            // 7 = 0x40, giving E0-01-40.
            midi.SendPitchWheelChange(MidiChannel.Channel01, 0x2001);
            midi.SendChannelAllSoundOff(MidiChannel.Channel01);
            midi.SendChannelResetAllControllers(MidiChannel.Channel01);
            midi.SendChannelLocalControl(MidiChannel.Channel01, true);
            midi.SendChannelAllNotesOff(MidiChannel.Channel01);
            midi.SendChannelOmniMode(MidiChannel.Channel01, true);
            midi.SendChannelOmniMode(MidiChannel.Channel01, false);
            midi.SendChannelMonoModeOn(MidiChannel.Channel01, 4);
            midi.SendChannelPolyModeOn(MidiChannel.Channel01);
            midi.SendMultipleMessages(
                new MidiMessage { Channel = MidiChannel.Channel01, ID = MidiMessageId.ChannelNoteOn, DataByteCount = 2, DataByte1 = 60, DataByte2 = 100 },
                new MidiMessage { Channel = MidiChannel.Channel02, ID = MidiMessageId.ChannelProgramChange, DataByteCount = 1, DataByte1 = 5 });

            // The low nibble of each status byte is the channel (0x81 is note off on channel 2,
            // 0xDF is aftertouch on channel 16); the channel mode sends are control changes 0x78
            // to 0x7F on B0, with local control on as 0x7F, and the two messages passed together
            // go out in one write.
            Assert.Equal(new[] {
                "90-3C-64", "81-3C-00", "A2-3C-05", "B3-07-64", "C4-09", "DF-03", "E0-01-40",
                "B0-78-00", "B0-79-00", "B0-7A-7F", "B0-7B-00", "B0-7D-00", "B0-7C-00", "B0-7E-04", "B0-7F-00",
                "90-3C-64-C1-05" }, Written);
        }

        [Fact]
        public void AnInvalidChannelOrDataByteThrowsBeforeAnythingIsWritten()
        {
            MidiModule midi = Open("CHECK");
            Assert.Throws<ArgumentException>(() => midi.SendNoteOn(MidiChannel.ChannelInvalid, 60, 100));
            Assert.Throws<ArgumentException>(() => midi.SendControlChange(MidiChannel.Channel01, 7, 128));
            // The second message's data byte 200 is above 127, so the valid first message must not
            // be written either.
            Assert.Throws<ArgumentException>(() => midi.SendMultipleMessages(
                new MidiMessage { Channel = MidiChannel.Channel01, ID = MidiMessageId.ChannelNoteOn, DataByteCount = 2, DataByte1 = 60, DataByte2 = 100 },
                new MidiMessage { Channel = MidiChannel.Channel01, ID = MidiMessageId.ChannelNoteOn, DataByteCount = 2, DataByte1 = 200, DataByte2 = 100 }));
            // Each invalid call was rejected before any byte was written.
            Assert.Empty(Written);
        }

        [Fact]
        public void ReceivedBytesAreParsedIntoMessages()
        {
            MidiModule midi = Open("PARSE");
            midi.EnableReceiver();
            // A leading data byte is skipped, and a message split across two reads is still parsed.
            SerialLines.Arrive("PARSE", new byte[] { 0x3C, 0x91, 0x3C });
            SerialLines.Arrive("PARSE", new byte[] { 0x64 });
            MidiMessage message = Next();
            // 0x91 gives note on for channel 2, with the data bytes 0x3C = 60 and 0x64 = 100.
            Assert.Equal(MidiChannel.Channel02, message.Channel);
            Assert.Equal(MidiMessageId.ChannelNoteOn, message.ID);
            Assert.Equal(new byte[] { 2, 0x3C, 0x64 }, new[] { message.DataByteCount, message.DataByte1, message.DataByte2 });

            // The trailing 0x08 leaves only an incomplete control change under running status; the
            // null check at the end also shows that it raised no message.
            SerialLines.Arrive("PARSE", new byte[] { 0xB0, 0x07, 0x64, 0x08 });
            Assert.Equal(MidiMessageId.ChannelControlChange, Next().ID);

            midi.DisableReceiver();
            SerialLines.Arrive("PARSE", new byte[] { 0x90, 0x3C, 0x64 });
            // With the receiver disabled, the bytes still reach the port, but no message is raised
            // within 300 ms.
            Assert.Null(Next(300));
        }

        [Fact]
        public void OneByteMessagesRunningStatusAndRealTimeBytesInsideAMessageAreParsed()
        {
            MidiModule midi = Open("RUNNING");
            midi.EnableReceiver();
            // 0x06 reuses the program change status (running status), 0xF8 inside the note on is
            // delivered at once as its own message, and 0x3E 0x64 reuses the note on status.
            SerialLines.Arrive("RUNNING", new byte[] { 0xC1, 0x05, 0x06, 0x90, 0x3C, 0xF8, 0x64, 0x3E, 0x64 });
            var parsed = new List<string>();
            for (int i = 0; i < 5; i++)
            {
                MidiMessage message = Next();
                parsed.Add(message.ID + " " + message.Channel + " " + message.DataByteCount + " " + message.DataByte1 + " " + message.DataByte2);
            }
            // 0xF8 has no named MidiMessageId, so it prints as 248, and its low nibble 8 shows as
            // Channel09; the real-time message comes before the note it interrupted.
            Assert.Equal(new[] {
                "ChannelProgramChange Channel02 1 5 0", "ChannelProgramChange Channel02 1 6 0", "248 Channel09 0 0 0",
                "ChannelNoteOn Channel01 2 60 100", "ChannelNoteOn Channel01 2 62 100" }, parsed);
        }

        [Fact]
        public void ActiveSensingIsAnsweredDispatchedOrDiscardedAsTheModeSays()
        {
            MidiModule midi = Open("SENSE");
            midi.EnableReceiver();
            // In the mode the module starts in, active sensing 0xFE is answered by writing FE back
            // and raises no message, so the next message is the note on.
            SerialLines.Arrive("SENSE", new byte[] { 0xFE });
            SerialLines.Arrive("SENSE", new byte[] { 0x90, 0x3C, 0x64 });
            Assert.Equal(MidiMessageId.ChannelNoteOn, Next().ID);
            Assert.Equal(new[] { "FE" }, Written);

            midi.ActiveSenseMode = MidiActiveSenseMode.DispatchMessageEvent;
            SerialLines.Arrive("SENSE", new byte[] { 0xFE });
            // DispatchMessageEvent raises 0xFE as a message instead.
            Assert.Equal(MidiMessageId.RealTimeActiveSensing, Next().ID);

            midi.ActiveSenseMode = MidiActiveSenseMode.Discard;
            SerialLines.Arrive("SENSE", new byte[] { 0xFE, 0x90, 0x3C, 0x64 });
            Assert.Equal(MidiMessageId.ChannelNoteOn, Next().ID);
            // Neither the dispatch mode nor Discard wrote FE again, and Discard also raised
            // nothing, so the note on was the next message.
            Assert.Single(Written);
        }

        [Fact]
        public void SoftThruEchoesWhatArrives()
        {
            MidiModule midi = Open("THRU");
            // SoftThru is set before the receiver starts, so the arriving note off is both written
            // back in one write and still raised as a message.
            midi.SoftThru = true;
            midi.EnableReceiver();
            SerialLines.Arrive("THRU", new byte[] { 0x80, 0x3C, 0x00 });
            Assert.Equal(MidiMessageId.ChannelNoteOff, Next().ID);
            Assert.Equal(new[] { "80-3C-00" }, Written);
        }
    }
}
