/*
 * Starts a Gadgeteer program on a FEZ Spider mainboard, creating a button and a MIDI module before
 * calling ProgramStarted and Run.
 */
using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;

namespace GadgeteerMidiLoopbackTest
{
    public partial class Program : Gadgeteer.Program
    {
        private GTM.GHIElectronics.Button button;
        private GTM.DraraTro.MidiModule midi;

        public static void Main()
        {
            // Set the mainboard in use before any modules are created.
            Mainboard = new GHIElectronics.Gadgeteer.FEZSpider();

            Program program = new Program();
            // InitializeModules runs before ProgramStarted so the button and midi fields are
            // already set when it is called.
            program.InitializeModules();
            program.ProgramStarted();
            program.Run();
        }

        private void InitializeModules()
        {
            // The arguments are mainboard socket numbers: 4 for the button, 11 for the MIDI
            // module.
            button = new GTM.GHIElectronics.Button(4);
            midi = new GTM.DraraTro.MidiModule(11);
        }
    }
}
