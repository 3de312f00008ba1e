/*
 * Checks MidiUtility's conversions between a note name with octave and a MIDI note number at both
 * ends of the 0 to 127 range, where C(-1) is 0 and each octave adds 12.
 */
using System;
using DraraTro.MidiUtilities;
using Xunit;

namespace Tests
{
    public class MidiUtilityTests
    {
        [Fact]
        public void NoteNamesConvertToNumbersAtBothEndsOfTheRange()
        {
            Assert.Equal(0, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, -1));
            // A(4) is 12 × (4 + 1) + 9 = 69, and G(9) is 12 × 10 + 7 = 127.
            Assert.Equal(69, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.A, 4));
            Assert.Equal(127, MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.G, 9));
        }

        [Fact]
        public void NumbersConvertToNoteNamesAndOctavesAtBothEndsOfTheRange()
        {
            int octave;
            Assert.Equal(MusicalNote.C, MidiUtility.MidiNoteNumberToNameAndOctave(0, out octave));
            Assert.Equal(-1, octave);
            // Note 11 is B, the last note of octave -1, just before 12 starts octave 0.
            Assert.Equal(MusicalNote.B, MidiUtility.MidiNoteNumberToNameAndOctave(11, out octave));
            Assert.Equal(-1, octave);
            Assert.Equal(MusicalNote.G, MidiUtility.MidiNoteNumberToNameAndOctave(127, out octave));
            Assert.Equal(9, octave);
        }

        [Fact]
        public void AnOctaveOutsideTheRangeThrows()
        {
            // C(-2) would be -12 and C(10) would be 132, both outside 0 to 127.
            Assert.Throws<ArgumentException>(() => MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, -2));
            Assert.Throws<ArgumentException>(() => MidiUtility.NoteNameToMidiNoteNumber(MusicalNote.C, 10));
        }
    }
}
