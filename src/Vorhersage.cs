/*
 * Holds one forecast entry: whether it is HW or NW, its time, and a deviation that is kept exactly
 * as the text it was given.
 */
using Newtonsoft.Json.Linq;
using System;

namespace EvraVia
{
    public class Vorhersage
    {
        public enum VorhersagenType
        {
            HW, NW
        }

        public VorhersagenType Type { get; private set; }
        public DateTime Time { get; private set; }
        public string Abweichung { get; private set; }

        public Vorhersage(VorhersagenType type,DateTime time,string Abweichung)
        {
            this.Type = type;
            this.Time = time;
            this.Abweichung = Abweichung;
        }
    }
}
