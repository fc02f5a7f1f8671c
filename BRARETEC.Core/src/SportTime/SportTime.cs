using System;
using System.Globalization;

namespace BRARETEC.SportTime
{
    /// <summary>
    /// A time of day in ticks of 100 ns, as a TimeSpan counts them.
    /// </summary>
    public class SportTime
    {
        public long Ticks { get; private set; }

        public static SportTime FromTicks(long ticks)
        {
            return new SportTime { Ticks = ticks };
        }

        /// <summary>
        /// Reads texts such as "13:45:12.345"; gives null for text that is no time.
        /// </summary>
        public static SportTime Parse(string text)
        {
            TimeSpan time;
            return TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out time) ? FromTicks(time.Ticks) : null;
        }
    }
}
