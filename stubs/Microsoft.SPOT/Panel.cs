// Stand-in for the buttons, jumpers and wires around the board: the lines typed on standard input.
// The first device that needs input starts the reader; each line goes to the devices in turn until
// one handles its word, and a line that none handles is answered with one line saying so.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    public static class Panel
    {
        static readonly List<Func<string[], bool>> _handlers = new List<Func<string[], bool>>();
        static Thread _reader;

        public static void Handle(Func<string[], bool> handler)
        {
            lock (_handlers)
            {
                _handlers.Add(handler);
                if (_reader == null)
                {
                    _reader = new Thread(Read) { IsBackground = true };
                    _reader.Start();
                }
            }
        }

        static void Read()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                Type(line);
        }

        /// <summary>Handles one line as if it were typed.</summary>
        public static void Type(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;

            Func<string[], bool>[] handlers;
            lock (_handlers)
                handlers = _handlers.ToArray();

            bool handled = false;
            foreach (Func<string[], bool> handler in handlers)
            {
                try
                {
                    handled = handler(words);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                }
                if (handled)
                    break;
            }
            if (!handled)
                Console.WriteLine("Unknown line: " + line);
        }
    }
}
