namespace DraraTro.MidiUtilities
{
    using System;

    public class MidiUtility
    {
        /// <summary>
        /// The middle C MIDI note number, 60.
        /// </summary>
        public const byte MiddleCNoteNumber = 60;

        /// <summary>
        /// The MIDI note number for pitch A440, 69.
        /// </summary>
        public const byte A440NoteNumber = 69;

        /// <summary>
        /// The minimum MIDI octave, -1.
        /// </summary>
        public const int MinimumOctave = -1;

        /// <summary>
        /// The maximum MIDI octave, 9.
        /// </summary>
        public const int MaximumOctave = 9;

        /// <summary>
        /// The minimum MIDI note number, 0.
        /// </summary>
        public const byte MinimumNoteNumber = 0;

        /// <summary>
        /// The maximum MIDI note number, 127.
        /// </summary>
        public const byte MaximumNoteNumber = 127;

        /// <summary>
        /// Converts a note and octave into its corresponding MIDI note number.
        /// </summary>
        /// <param name="note">The note for which to get the MIDI note.</param>
        /// <param name="octave">The octave within which the note is being played.</param>
        /// <returns>The note number that corresponds with the given note and octave.</returns>
        public static byte NoteNameToMidiNoteNumber(MusicalNote note, int octave)
        {
            if ((octave < MidiUtility.MinimumOctave) || (octave > MidiUtility.MaximumOctave))
            {
                throw new ArgumentException("Octave must be between " + MidiUtility.MinimumOctave + 
                                            " and " + MidiUtility.MaximumOctave + ".", "octave");
            };

            if (((octave + 1) * 12) + (byte)note > MidiUtility.MaximumNoteNumber)
            {
                throw new ArgumentException("Note must be between " + MidiUtility.MinimumNoteNumber +
                                            " and " + MidiUtility.MaximumNoteNumber + ".", "note");
            }

            // The MIDI note number is calculated by multiplying the number of notes per octave times 
            // the number of octaves, then adding the resulting value to the note's position within 
            // the current octave.
            return (byte)(((octave + 1) * 12) + (byte)note);
        }

        /// <summary>
        /// Converts a MIDI note number into its corresponding musical note and octave.
        /// </summary>
        /// <param name="midiNoteNumber">The MIDI note number to convert.</param>
        /// <param name="octave">The octave in which the MIDI note number falls.</param>
        /// <returns>The musical note corresponding with the MIDI note number.</returns>
        public static MusicalNote MidiNoteNumberToNameAndOctave(byte midiNoteNumber, out int octave)
        {
            if ((midiNoteNumber < MidiUtility.MinimumNoteNumber) || (midiNoteNumber > MidiUtility.MaximumNoteNumber))
            {
                throw new ArgumentException("Note must be between " + MidiUtility.MinimumNoteNumber +
                                            " and " + MidiUtility.MaximumNoteNumber + ".", "midiNoteNumber");
            }

            // The octave is calculated by dividing the MIDI note number by the number of notes per octave.  
            // The note name is calculated by determining the remainder after the division operation above - that 
            // remainder is the note's position within the current octave.
            octave = (midiNoteNumber / 12) - 1;
            return (MusicalNote)(midiNoteNumber % 12);
        }
    }
}
