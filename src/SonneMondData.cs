/*
 * Holds four times that are parsed from strings when the object is built, so readers get DateTime
 * values instead of text.
 */
using System;

namespace EvraVia
{
    public class SonneMondData
    {
        public DateTime SA { get; private set; }
        public DateTime SU { get; private set; }
        public DateTime MA { get; private set; }
        public DateTime MU { get; private set; }

        /// <summary>
        /// DateTime.Parse throws on text it cannot read, so one bad string stops construction.
        /// </summary>
        public SonneMondData(string SA,string SU,string MA,string MU)
        {
            this.SA = DateTime.Parse(SA);
            this.SU = DateTime.Parse(SU);
            this.MA = DateTime.Parse(MA);
            this.MU = DateTime.Parse(MU);
        }
    }
}
