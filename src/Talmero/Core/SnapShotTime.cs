using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Talmero.Core
{
    /// <summary>
    /// Stopwatch with named laps. It starts when created; SnapShot records the time since the last
    /// lap, and Print logs every lap and the total through TalmeroDebug.
    /// </summary>
    public class SnapShotTime
    {
        public enum TimeUnit
        {
            Seconds,
            MilliSeconds,
        }

        private readonly string _name;
        private readonly Stopwatch _watch = new Stopwatch();
        private readonly List<(string label, double seconds)> _laps = new List<(string, double)>();
        private double _lastLap;

        public TimeUnit TimeUnitType { get; set; } = TimeUnit.MilliSeconds;

        /// <summary>
        /// Seconds since Start.
        /// </summary>
        public double ElapsedTotal => _watch.Elapsed.TotalSeconds;

        public SnapShotTime() : this(string.Empty) { }

        public SnapShotTime(string name)
        {
            _name = name;
            _watch.Start();
        }

        /// <summary>
        /// Clears the laps and starts again from zero.
        /// </summary>
        public void Start()
        {
            _laps.Clear();
            _lastLap = 0;
            _watch.Restart();
        }

        public void Stop() => _watch.Stop();

        public void SnapShot(string label)
        {
            double now = ElapsedTotal;
            _laps.Add((label, now - _lastLap));
            _lastLap = now;
        }

        public void Print()
        {
            string unit = TimeUnitType == TimeUnit.Seconds ? "s" : "ms";
            double scale = TimeUnitType == TimeUnit.Seconds ? 1.0 : 1000.0;
            var text = new StringBuilder();
            text.Append($"[{_name}] total {ElapsedTotal * scale:0.###} {unit}");
            foreach (var (label, seconds) in _laps)
            {
                text.Append($"\n  {label}: {seconds * scale:0.###} {unit}");
            }
            TalmeroDebug.Log(text.ToString());
        }
    }
}
