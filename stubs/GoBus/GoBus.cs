// Stand-in for the Netduino Go bus: the eight Go sockets, the modules bound to them and the bus
// manager with which a shield base registers. A module bound to a socket is a shield base board
// (ShieldBaseBoard), answering on the socket's serial port: COM1 for sockets 1-4, COM2 for 5-8.
using System.Threading;
using Microsoft.SPOT.Hardware;

namespace GoBus
{
    public class GoSocket
    {
        readonly int _socketNumber;

        internal GoSocket(int socketNumber)
        {
            _socketNumber = socketNumber;
            Powered = true;
        }

        internal bool Bound { get; set; }

        internal bool Powered { get; set; }

        internal string SerialPortName
        {
            get { return _socketNumber <= 4 ? "COM1" : "COM2"; }
        }

        public void GetPhysicalResources(out Cpu.Pin interruptPin, out SPI.SPI_module spiModule, out Cpu.Pin spiChipSelect)
        {
            interruptPin = (Cpu.Pin)_socketNumber;
            spiChipSelect = (Cpu.Pin)(_socketNumber + 8);
            spiModule = _socketNumber <= 4 ? SPI.SPI_module.SPI_mod1 : SPI.SPI_module.SPI_mod2;
        }
    }

    public static class GoSockets
    {
        public static readonly GoSocket Socket1 = new GoSocket(1), Socket2 = new GoSocket(2), Socket3 = new GoSocket(3), Socket4 = new GoSocket(4),
            Socket5 = new GoSocket(5), Socket6 = new GoSocket(6), Socket7 = new GoSocket(7), Socket8 = new GoSocket(8);
    }

    public abstract class GoModule
    {
        GoSocket _socket;

        protected bool BindSocket(GoSocket socket)
        {
            if (socket.Bound)
                return false;
            socket.Bound = true;
            _socket = socket;
            new ShieldBaseBoard(socket);
            return true;
        }

        protected void SetSocketPowerState(bool powerState)
        {
            _socket.Powered = powerState;
        }
    }

    public static class GoBusManager
    {
        static object _shieldBase;

        internal static bool RegisterShieldBase(object shieldBase)
        {
            return Interlocked.CompareExchange(ref _shieldBase, shieldBase, null) == null;
        }

        internal static void DeregisterShieldBase()
        {
            _shieldBase = null;
        }
    }
}
