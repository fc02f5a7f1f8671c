using System;
using System.Diagnostics;

namespace BRARETEC.SportTime
{
    /// <summary>
    /// The clock of the whole application: it shows the local time of day until it is set, and
    /// runs on from the time set.
    /// </summary>
    public class GlobalClock
    {
        private readonly Stopwatch _sinceSet = new Stopwatch();
        private long _setTicks;

        public static GlobalClock ClockInstance { get; set; }

        public void Set(SportTime time)
        {
            lock (_sinceSet)
            {
                _setTicks = time.Ticks;
                _sinceSet.Restart();
            }
        }

        public SportTime Now
        {
            get
            {
                lock (_sinceSet)
                {
                    return SportTime.FromTicks(_sinceSet.IsRunning ? _setTicks + _sinceSet.Elapsed.Ticks : DateTime.Now.TimeOfDay.Ticks);
                }
            }
        }
    }
}
