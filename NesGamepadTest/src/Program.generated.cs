/*
 * Boots the program on a FEZSpider mainboard, then calls module setup, ProgramStarted and the
 * Gadgeteer run loop, in that order.
 */
using GT = Gadgeteer;
using Gadgeteer.Modules.DraraTro;

namespace NesGamepadTest
{
    public partial class Program : GT.Program
    {
        public static void Main()
        {
            Mainboard = new GHIElectronics.Gadgeteer.FEZSpider();

            Program program = new Program();
            program.InitializeModules();
            program.ProgramStarted();
            program.Run();
        }

        /// <summary>
        /// Empty, so no modules are created before ProgramStarted runs.
        /// </summary>
        private void InitializeModules()
        {
        }
    }
}
