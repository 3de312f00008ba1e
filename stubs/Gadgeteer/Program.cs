// Stand-in for the Gadgeteer core's program, mainboard and timer. Run() runs the dispatcher on the
// calling thread, forever: timer ticks and module events are posted to it and run there one at a
// time, as on the board.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Gadgeteer
{
    public class Program
    {
        static readonly BlockingCollection<Action> _dispatcher = new BlockingCollection<Action>();

        public static Mainboard Mainboard { get; set; }

        public void Run()
        {
            foreach (Action work in _dispatcher.GetConsumingEnumerable())
                work();
        }

        public static void BeginInvoke(Delegate method, params object[] args)
        {
            _dispatcher.Add(() => method.DynamicInvoke(args));
        }
    }

    public abstract class Mainboard
    {
        internal readonly Dictionary<int, Socket> Sockets = new Dictionary<int, Socket>();

        protected void DefineSocket(int socketNumber, string types, string serialPortName)
        {
            Sockets[socketNumber] = new Socket(socketNumber, types, serialPortName);
        }
    }

    public class Timer
    {
        public delegate void TickEventHandler(Timer timer);

        // A started timer stays alive while it runs, as the dispatcher holds it on the board.
        static readonly List<Timer> _started = new List<Timer>();

        readonly System.Threading.Timer _clock;
        bool _running;
        int _tickPending;

        public Timer(int intervalMilliseconds)
            : this(TimeSpan.FromMilliseconds(intervalMilliseconds))
        {
        }

        public Timer(TimeSpan interval)
        {
            Interval = interval;
            _clock = new System.Threading.Timer(OnClock);
        }

        public event TickEventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsRunning
        {
            get { return _running; }
        }

        public void Start()
        {
            lock (_started)
            {
                _running = true;
                _started.Add(this);
            }
            _clock.Change(Interval, Interval);
        }

        public void Stop()
        {
            lock (_started)
            {
                _running = false;
                _started.Remove(this);
            }
            _clock.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        void OnClock(object state)
        {
            // One tick waits in the dispatcher at a time; a tick posted before Stop does not run.
            if (Interlocked.Exchange(ref _tickPending, 1) == 0)
                Program.BeginInvoke(new ThreadStart(RaiseTick));
        }

        void RaiseTick()
        {
            _tickPending = 0;
            TickEventHandler handler = Tick;
            if (_running && handler != null)
                handler(this);
        }
    }
}
