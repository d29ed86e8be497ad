/*
 * Extends Stopwatch with laps: each Lap records and returns the milliseconds since the previous
 * lap, or since the start for the first lap. For example, laps taken at 1500 and 4000 ms return
 * 1500 and 2500.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace MobileNfcReader.Gui.Models
{
    // A Stopwatch that supports lap measurement.
    class LapStopwatch : Stopwatch
    {
        public IReadOnlyList<long> LapsInMilliseconds { get { return lapsInMilliseconds; } }
        private long lastElapsedMilliseconds = 0;
        private List<long> lapsInMilliseconds = new List<long>();
        public long Lap()
        {
            var now = ElapsedMilliseconds;
            var elapsed = now - lastElapsedMilliseconds;
            lastElapsedMilliseconds = now;
            lapsInMilliseconds.Add(elapsed);
            return elapsed;
        }
        public new void Restart()
        {
            // Zeroing the lap mark makes the next lap count from the new start.
            lastElapsedMilliseconds = 0;
            base.Restart();
        }
        public new void Reset()
        {
            lastElapsedMilliseconds = 0;
            base.Reset();
        }
    }
}
