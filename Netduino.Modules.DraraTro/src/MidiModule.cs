/*
 * Sends and receives MIDI over a serial port. Each send checks the channel and 7-bit data bytes,
 * ORs the message ID with the channel to make the status byte, and writes everything in one call,
 * flushing only when AutoFlushSerialOutput is set. After EnableReceiver, OnSerialDataReceived
 * copies up to 128 bytes into a shared buffer, optionally echoes them, and passes them to
 * ParseBuffer. The parser keeps its message and state in fields, so a message split across two
 * serial events completes on the next one.
 */
using System;
using Microsoft.SPOT;
using System.IO.Ports;

namespace Netduino.Modules.DraraTro
{
	public class MidiModule : IDisposable
	{
		/// <summary>
		/// Says which data byte is expected next for the message being built.
		/// </summary>
		private enum ParseState
		{
			FirstByte = 0,
			SecondByteOrNextMessage = 1
		}
		
		public delegate void MidiMessageReceivedEventHandler(MidiModule sender, MidiMessageRecievedEventArgs args);
		
		/// <summary>
		/// Opened in the constructor and closed by Dispose. Every read and write uses this port,
		/// including the active-sensing reply and the SoftThru echo, both written from inside the
		/// receive handler.
		/// </summary>
		private SerialPort _serial;
		private const int MaxBufferSize = 128;
		/// <summary>
		/// Guards EnableReceiver and DisableReceiver so the handler is attached at most once.
		/// </summary>
		private bool _receiveEnabled = false;
		
		/// <summary>
		/// Null means no message is in progress, so data bytes are skipped until the next status
		/// byte arrives.
		/// </summary>
		private MidiMessage _currentMessage = null;
		private ParseState _currentParseState = ParseState.FirstByte;
		
		/// <summary>
		/// Reused by every receive call; ParseBuffer reads only the first byteCount entries.
		/// </summary>
		private byte[] _buffer = new byte[MaxBufferSize];
		
		public MidiModule(String portName)
		{
			// 31250 baud, 8 data bits, no parity and one stop bit is the standard MIDI serial
			// format.
			_serial = new SerialPort(portName, 31250, Parity.None, 8, StopBits.One);
			
			// Set before the port opens, so incoming active-sensing bytes are answered unless a
			// caller changes this.
			ActiveSenseMode = MidiActiveSenseMode.AutomaticallyRespond;
			AutoFlushSerialOutput = false;
			
			_serial.Open();
		}
		
		public void Dispose()
		{
			_serial.Close();
		}
		
		/// <summary>
		/// Status bytes have the top bit set (0x80–0xFF); IsDataByte accepts the rest, 0x00–0x7F.
		/// </summary>
		protected bool IsStatusByte(byte b)
		{
			return ((b & 0x80) != 0);
		}
		
		protected bool IsDataByte(byte b)
		{
			return ((b & 0x80) == 0); 
		}
		
		public MidiActiveSenseMode ActiveSenseMode { get; set; }
		
		public bool AutoFlushSerialOutput { get; set; }
		
		public bool SoftThru { get; set; }
		
		/// <summary>
		/// The low nibble is the channel: 0x93 gives Channel04. A system byte such as 0xFE also
		/// yields a real channel (0x0E, Channel15). Data bytes give ChannelInvalid.
		/// </summary>
		protected MidiChannel MidiChannelFromRawStatus(byte status)
		{
			if (IsStatusByte(status))
				return (MidiChannel)(status & 0x0F);
			else
				return MidiChannel.ChannelInvalid;
		}
		
		/// <summary>
		/// Channel statuses keep only the high nibble, so 0x93 gives ChannelNoteOn. Statuses 0xF0
		/// and above are cast whole, even when MidiMessageId has no member with that value. Data
		/// bytes and the four listed statuses 0xF4, 0xF5, 0xF6 and 0xFD give Invalid.
		/// </summary>
		protected MidiMessageId MidiMessageIdFromRawStatus(byte status)
		{
			if (status >= 0x80)
			{
				if (!((status == 0xF4) ||
					(status == 0xF5) ||
					(status == 0xF6) ||
					(status == 0xFD)))
				{
					if (status >= 0xF0)
						return (MidiMessageId)(status);
					else
						return (MidiMessageId)(status & 0xF0);
				}
			}
			
			return MidiMessageId.Invalid;
		}
		
		/// <summary>
		/// Works in two passes: the first sizes the array as one status byte plus DataByteCount per
		/// message, the second fills it. Checks run while filling, so a bad channel or data byte
		/// throws before anything is written. A message with DataByteCount 0 adds only its status
		/// byte.
		/// </summary>
		public void SendMultipleMessages(params MidiMessage[] messages)
		{
			byte[] bytes;
			int byteCount = 0;
			
			foreach (MidiMessage message in messages)
				byteCount += message.DataByteCount + 1;
				
			bytes = new byte[byteCount];
			int index = 0;
		
			foreach (MidiMessage message in messages)
			{
				AssertValidMidiChannelForOutput(message.Channel);
				bytes[index++] = BuildChannelMessageByte(message.Channel, message.ID);
				if (message.DataByteCount >= 1)
				{
					AssertValidMidiDataByte(message.DataByte1, "DataByte1");
					bytes[index++] = message.DataByte1;
				}
				if (message.DataByteCount == 2)
				{
					AssertValidMidiDataByte(message.DataByte2, "DataByte2");
					bytes[index++] = message.DataByte2;
				}
			}
					
			_serial.Write(bytes, 0, byteCount);
			if (AutoFlushSerialOutput)
				_serial.Flush();
		}
		
		/// <summary>
		/// Writes status, data1 and data2 as one three-byte message; the two overloads below do the
		/// same with two bytes and with one.
		/// </summary>
		public void SendChannelMessage(MidiChannel channel, MidiMessageId id, byte data1, byte data2)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(data1, "data1");
			AssertValidMidiDataByte(data2, "data2");
			
			byte statusByte = BuildChannelMessageByte(channel, id);
			
			_serial.Write(new byte[] { statusByte, data1, data2 }, 0, 3);
			
			if (AutoFlushSerialOutput)
				_serial.Flush();
		}
		
		public void SendChannelMessage(MidiChannel channel, MidiMessageId id, byte data1)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(data1, "data1");
			
			byte statusByte = BuildChannelMessageByte(channel, id);
			
			_serial.Write(new byte[] { statusByte, data1 }, 0, 2);
			
			if (AutoFlushSerialOutput)
				_serial.Flush();
		}
		
		public void SendChannelMessage(MidiChannel channel, MidiMessageId id)
		{
			AssertValidMidiChannelForOutput(channel);
			
			byte statusByte = BuildChannelMessageByte(channel, id);
			
			_serial.Write(new byte[] { statusByte }, 0, 1);
			
			if (AutoFlushSerialOutput)
				_serial.Flush();
		}
		/// <summary>
		/// A second call attaches nothing, so the DataReceived handler is never attached twice.
		/// </summary>
		public void EnableReceiver()
		{
			if (!_receiveEnabled)
			{
				_serial.DataReceived += new SerialDataReceivedEventHandler(OnSerialDataReceived);
				_receiveEnabled = true;
			}
		}
		
		public void DisableReceiver()
		{
			if (_receiveEnabled)
			{
				// Removing a new delegate works because delegates for the same method on the same
				// instance compare equal.
				_serial.DataReceived -= new SerialDataReceivedEventHandler(OnSerialDataReceived);
				_receiveEnabled = false;
			}
		}
		
		public event MidiMessageReceivedEventHandler MessageReceived;
	
		/// <summary>
		/// Raised synchronously on the thread running OnSerialDataReceived; parsing resumes only
		/// after every handler returns.
		/// </summary>
		private void DispatchMessage(MidiMessage message)
		{
			if (MessageReceived != null)
				MessageReceived(this, new MidiMessageRecievedEventArgs() { Message = message });
		}
		
		private void OnSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (e.EventType == SerialData.Chars)
			{
				// Asks for at most MaxBufferSize bytes so _buffer cannot overrun; only bytesRead
				// entries are echoed and parsed.
				int bytesRead = _serial.Read(_buffer, 0, _serial.BytesToRead > MaxBufferSize ? MaxBufferSize : _serial.BytesToRead);
				
				// The echo comes before parsing, carries the raw bytes including any partial
				// message, and is flushed whatever AutoFlushSerialOutput says.
				if (SoftThru)
				{
					_serial.Write(_buffer, 0, bytesRead);
					_serial.Flush();
				}
				
				ParseBuffer(bytesRead);
			}
			else if (e.EventType == SerialData.Eof)
			{
			}
		}
		
		protected void ParseBuffer(int byteCount)
		{
			int bytePosition = 0;
			
			// Leading data bytes are skipped only when no message is in progress; otherwise they
			// continue the message left over from the previous buffer.
			if (_currentMessage == null) // Start processing with first byte of system common/real time/undefined/status byte
			{
				while ((bytePosition < byteCount) && !IsStatusByte(_buffer[bytePosition]))
					bytePosition++;
			}
				
			while (bytePosition < byteCount)
			{
				// Checked before the general status branch so that a real-time byte falling
				// between a status byte and its data leaves _currentMessage and the parse state
				// untouched.
				if (_buffer[bytePosition] >= 0xF8)
				{
					// real time message: it has no data bytes and may come between a status byte and its data bytes
					
					MidiMessage realTimeMessage = new MidiMessage();
					realTimeMessage.Channel = MidiChannelFromRawStatus(_buffer[bytePosition]);
					realTimeMessage.ID = MidiMessageIdFromRawStatus(_buffer[bytePosition]);
					
					bytePosition++;
					
					// For 0xFE the derived channel is Channel15 (0xFE & 0x0F), which passes the
					// output check, and 0xFE OR 0x0E is 0xFE again, so the automatic reply is the
					// single byte 0xFE. Every other real-time byte is dispatched.
					if (realTimeMessage.ID == MidiMessageId.RealTimeActiveSensing)
					{
						switch (ActiveSenseMode)
						{
						case MidiActiveSenseMode.AutomaticallyRespond:
							SendChannelMessage(realTimeMessage.Channel, MidiMessageId.RealTimeActiveSensing);
							break;
						case MidiActiveSenseMode.DispatchMessageEvent:
							DispatchMessage(realTimeMessage);	
							break;
						case MidiActiveSenseMode.Discard:
							break;
						}
					}
					else
						DispatchMessage(realTimeMessage);
				}
				else if (IsStatusByte(_buffer[bytePosition]))
				{
					// new message
					
					if (_currentMessage == null)
						_currentMessage = new MidiMessage();
					// A new status byte overwrites the channel and ID of any message still in
					// progress.
					_currentMessage.Channel = MidiChannelFromRawStatus(_buffer[bytePosition]);
					_currentMessage.ID = MidiMessageIdFromRawStatus(_buffer[bytePosition]);

					bytePosition++;
					
					// A new status byte restarts at the first data byte, even in the middle of a
					// message.
					_currentParseState = ParseState.FirstByte;
				}
				else
				{
					// data byte
					
					if (_currentMessage == null)
					{
						// A stray data byte with no message in progress is dropped.
						bytePosition++;
						continue;
					}
					
					switch (_currentParseState)
					{
					case ParseState.FirstByte:
						// first data byte
						_currentMessage.DataByte1 = _buffer[bytePosition++];
						_currentMessage.DataByteCount = 1;
					
						_currentParseState = ParseState.SecondByteOrNextMessage;
						
						// program change and channel pressure carry this one data byte only
						if ((_currentMessage.ID == MidiMessageId.ChannelProgramChange) || (_currentMessage.ID == MidiMessageId.ChannelPressure))
						{
							// Dispatched with DataByteCount 1. A fresh object with the same
							// channel and ID replaces it, so the dispatched one is never changed
							// again and more data bytes form new messages.
							DispatchMessage(_currentMessage);
							
							_currentMessage = new MidiMessage() { Channel = _currentMessage.Channel, ID = _currentMessage.ID };
							_currentParseState = ParseState.FirstByte;
						}
						break;
					case ParseState.SecondByteOrNextMessage:
						// second byte
					
						_currentMessage.DataByte2 = _buffer[bytePosition++];
						_currentMessage.DataByteCount = 2;
					
						// Example under running status: 0x90 0x3C 0x64 0x3E 0x64 dispatches two
						// note-ons, the second reusing the first's status byte.
						DispatchMessage(_currentMessage);
						
						// running status: after a channel message, more data bytes make another message of its kind
						_currentMessage = (_currentMessage.ID <= MidiMessageId.ChannelPitchWheel) ? new MidiMessage() { Channel = _currentMessage.Channel, ID = _currentMessage.ID } : null;
						// IDs up to ChannelPitchWheel (0xE0), including Invalid (0x00), keep a
						// fresh object. System IDs above 0xE0 reset to null, so any further data
						// bytes are skipped.
						_currentParseState = ParseState.FirstByte;
					
						break;
					default:
						bytePosition++;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// ChannelInvalid (0x10) is the only value rejected; MidiChannelFromRawStatus returns it
		/// for a data byte.
		/// </summary>
		private void AssertValidMidiChannelForOutput(MidiChannel channel)
		{
			if (channel == MidiChannel.ChannelInvalid)
				throw new ArgumentException("Invalid MIDI channel '" + channel + "'.", "channel");
		}
		
		private void AssertValidMidiDataByte(byte b, string parameterName)
		{
			if (!IsDataByte(b))
				throw new ArgumentException("MIDI data bytes must be between 0 and 127. Value was '" + b + "'", parameterName);
		}
		
		/// <summary>
		/// Example: ChannelNoteOn (0x90) with Channel03 (0x02) gives 0x92.
		/// </summary>
		private byte BuildChannelMessageByte(MidiChannel channel, MidiMessageId id)
		{
			return (byte)((byte)id | (byte)channel);
		}
		
		public void SendNoteOn(MidiChannel channel, byte noteNumber, byte velocity)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(noteNumber, "noteNumber");
			AssertValidMidiDataByte(velocity, "velocity");
			
			SendChannelMessage(channel, MidiMessageId.ChannelNoteOn, noteNumber, velocity);
		}
		
		public void SendNoteOff(MidiChannel channel, byte noteNumber, byte velocity)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(noteNumber, "noteNumber");
			AssertValidMidiDataByte(velocity, "velocity");
			
			SendChannelMessage(channel, MidiMessageId.ChannelNoteOff, noteNumber, velocity);
		}
		
		public void SendPolyphonicAftertouch(MidiChannel channel, byte noteNumber, byte pressure)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(noteNumber, "noteNumber");
			AssertValidMidiDataByte(pressure, "pressure");
			
			SendChannelMessage(channel, MidiMessageId.ChannelPolyPressure, noteNumber, pressure);
		}
		
		public void SendControlChange(MidiChannel channel, byte control, byte value)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(control, "control");
			AssertValidMidiDataByte(value, "value");
			
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, control, value);
		}
		
		public void SendProgramChange(MidiChannel channel, byte program)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(program, "program");
			
			SendChannelMessage(channel, MidiMessageId.ChannelProgramChange, program);
		}
		
		public void SendChannelAftertouch(MidiChannel channel, byte pressure)
		{
			AssertValidMidiChannelForOutput(channel);
			AssertValidMidiDataByte(pressure, "pressure");
			
			SendChannelMessage(channel, MidiMessageId.ChannelPressure, pressure);
		}
		
		/// <summary>
		/// Splits a 14-bit value into its low 7 bits and then its high 7 bits: 8192 (0x2000) sends
		/// 0x00 then 0x40. The masks drop bits above 13, so both bytes always pass the data-byte
		/// check.
		/// </summary>
		public void SendPitchWheelChange(MidiChannel channel, short value)
		{
			AssertValidMidiChannelForOutput(channel);
			
			byte byte1 = (byte)(value & 0x7F);
			byte byte2 = (byte)((value & 0x3F80) >> 7);
			
			SendChannelMessage(channel, MidiMessageId.ChannelPitchWheel, byte1, byte2);
		}
		
		public void SendChannelAllSoundOff(MidiChannel channel)
		{
			AssertValidMidiChannelForOutput(channel);
			
			// Controllers 120 to 127 are the MIDI channel mode messages; this method and the ones
			// below each send one of them.
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, 120, 0);
		}
		
		public void SendChannelResetAllControllers(MidiChannel channel)
		{
			AssertValidMidiChannelForOutput(channel);
			
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, 121, 0);
		}
		
		public void SendChannelLocalControl(MidiChannel channel, bool localControlEnabled)
		{
			AssertValidMidiChannelForOutput(channel);
			
			// Sends 127 to switch local control on and 0 to switch it off.
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, 122, (byte)(localControlEnabled ? 127 : 0));
		}
		
		public void SendChannelAllNotesOff(MidiChannel channel)
		{
			AssertValidMidiChannelForOutput(channel);
			
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, 123, 0);
		}
		
		public void SendChannelOmniMode(MidiChannel channel, bool omniModeEnabled)
		{
			AssertValidMidiChannelForOutput(channel);
			
			// Controller 125 turns omni mode on and 124 turns it off.
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, (omniModeEnabled ? (byte)125 : (byte)124), 0);
		}
		
		public void SendChannelMonoModeOn(MidiChannel channel, byte numberOfChannels)
		{
			AssertValidMidiChannelForOutput(channel);
			
			// numberOfChannels goes out as the value byte, so it must be 0–127 or
			// SendChannelMessage throws.
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, 126, numberOfChannels);
		}
		
		public void SendChannelPolyModeOn(MidiChannel channel)
		{
			AssertValidMidiChannelForOutput(channel);
			
			SendChannelMessage(channel, MidiMessageId.ChannelControlChange, 127, 0);
		}
	}
	
	public class MidiMessage
	{
		public MidiChannel Channel;
		public MidiMessageId ID;
		
		/// <summary>
		/// The parser sets it to 1 or 2 as data bytes arrive; SendMultipleMessages reads it to
		/// decide how many data bytes to write.
		/// </summary>
		public byte DataByteCount;
		public byte DataByte1;
		public byte DataByte2;
	}
	
	public class MidiMessageRecievedEventArgs: Microsoft.SPOT.EventArgs
	{
		/// <summary>
		/// The internal setter means only this assembly fills in the message.
		/// </summary>
		public MidiMessage Message { get; internal set; }
	}
	
	/// <summary>
	/// Chooses what ParseBuffer does with an incoming active-sensing byte.
	/// </summary>
	public enum MidiActiveSenseMode
	{
		AutomaticallyRespond,
		DispatchMessageEvent,
		Discard
	}
	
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
		Channel16 = 0x0F,
		
		/// <summary>
		/// Not a real channel: returned for non-status bytes and rejected by every send.
		/// </summary>
		ChannelInvalid = 0x10
	}
	
	/// <summary>
	/// Channel message IDs are high nibbles to be ORed with a channel, while RealTimeActiveSensing
	/// is a whole status byte. The order matters: ParseBuffer treats every ID at or below
	/// ChannelPitchWheel as a channel message.
	/// </summary>
	public enum MidiMessageId
	{
		Invalid = 0x00,
		
		ChannelNoteOff = 0x80,
		ChannelNoteOn = 0x90,
		ChannelPolyPressure = 0xA0,       //Individual note pressure
		ChannelControlChange = 0xB0,
		ChannelProgramChange = 0xC0,
		ChannelPressure = 0xD0,           //Whole channel aftertouch
		ChannelPitchWheel = 0xE0,
		
		RealTimeActiveSensing = 0xFE,
	}
}
