namespace DraraTro.MidiUtilities
{
    /// <summary>
    /// A note's place within its octave, from C = 0 to B = 11, as MidiUtility adds it to the octave.
    /// </summary>
    public enum MusicalNote
    {
        C = 0,
        Db = 1,
        D = 2,
        Eb = 3,
        E = 4,
        F = 5,
        Gb = 6,
        G = 7,
        Ab = 8,
        A = 9,
        Bb = 10,
        B = 11
    }
}
