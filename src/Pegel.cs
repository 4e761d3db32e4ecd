namespace EvraVia
{
    using System;
    /// <summary>
    /// Pegel stores the most recent pegel with a trend and it's corresponding number.
    /// </summary>
    public class Pegel
    {
        /// <summary>
        /// Trend defines wether the water goes up or down.
        /// </summary>
        public enum PegelTrend
        {
            Down = -1, // fallend
            Up = 1, // steigend
            Same = 0, // gleichbleibend
            /// <summary>
            /// Any value outside these four members is still stored, because the enum cast does not
            /// check the range.
            /// </summary>
            Fail = -999 // default
        }

        /// <summary>
        /// The actual measurement of the pegel data region.
        /// </summary>
        public double Value { get; private set; }
        /// <summary>
        /// The actual trend of the pegel data region.
        /// </summary>
        public PegelTrend Trend { get; private set; }
        /// <summary>
        /// The number of the pegel data region.
        /// </summary>
        public int number { get; private set; }
        /// <summary>
        /// Stores the time of the last measurement.
        /// </summary>
        public DateTime lastMeasurement { get; private set; }

        /// <summary>
        /// The number is later used to request the gauge chart, so it must be the station number
        /// from the service.
        /// </summary>
        public Pegel(double value, int trend, int number, DateTime lastMeasure)
        {
            Value = value;
            // The raw trend integer is cast without validation, so a trend other than -1, 0, 1 or
            // -999 keeps its numeric value.
            Trend = (PegelTrend)trend;
            this.number = number;
            this.lastMeasurement = lastMeasure;
        }
    }
}
