/*
 * Stores a set of weather readings passed to the constructor, but keeps the wind speed only as a
 * band from 0 to 12 computed by toBft.
 */
using System;

namespace EvraVia
{
    public class TempData
    {
        public double Temp { get; private set; }
        public String WindRichtung { get; private set; }
        public int WindSpeed { get; private set; }
        public double WasserTemp { get; private set; }
        public double LuftDruck { get; private set; }

        public TempData(double Temp,String WindRichtung,int WindSpeed,double WasserTemp,double LuftDruck)
        {
            this.Temp = Temp;
            this.WindRichtung = WindRichtung;
            // The raw speed is discarded here, so WindSpeed always holds the band value.
            this.WindSpeed = toBft(WindSpeed);
            this.WasserTemp = WasserTemp;
            this.LuftDruck = LuftDruck;
        }

        /// <summary>
        /// Tests ascending ranges in turn and returns the first match. Values below 1, including
        /// negatives, give 0. Example: 30 fails the checks up to 28 and matches 29 to 38, returning
        /// 5.
        /// </summary>
        private int toBft(int windSpeed)
        {
            if (1 > windSpeed)
                return 0;
            // Each lower bound is the previous upper bound plus one, so every integer falls into
            // exactly one band.
            if (1 <= windSpeed && 5 >= windSpeed)
                return 1;
            if (6 <= windSpeed && 11 >= windSpeed)
                return 2;
            if (12 <= windSpeed && 19 >= windSpeed)
                return 3;
            if (20 <= windSpeed && 28 >= windSpeed)
                return 4;
            if (29 <= windSpeed && 38 >= windSpeed)
                return 5;
            if (39 <= windSpeed && 49 >= windSpeed)
                return 6;
            if (50 <= windSpeed && 61 >= windSpeed)
                return 7;
            if (62 <= windSpeed && 74 >= windSpeed)
                return 8;
            if (75 <= windSpeed && 88 >= windSpeed)
                return 9;
            if (89 <= windSpeed && 102 >= windSpeed)
                return 10;
            if (103 <= windSpeed && 117 >= windSpeed)
                return 11;
            
            // Reached only for speeds of 118 and above.
            return 12;
        }

    }
}
