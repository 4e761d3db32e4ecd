namespace EvraVia
{
    using Exceptions;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;

    /// <summary>
    /// DataService wraps the complicated processes for retrieving data from the specified urls.
    /// </summary>
    public class DataService
    {
        // pegel UUIDs
        public const string SteubenhöftUUID = "aad49293-242a-43ad-a8b1-e91d7792c4b2";
        public const string ZehnerlochUUID = "e574d0af-5c63-4306-b1d3-43b7359de06d";
        public const string MittelgrundUUID = "3ff99b92-4396-4fa7-af73-02b9c015dcad";
        public const string pegelParams = "?includeTimeseries=true&includeCurrentMeasurement=true";

        // general URLs
        public const string dataUrl = "https://www.pegelonline.wsv.de/webservices/rest-api/v2/stations/";
        public const string visualBaseUrl = "https://www.pegelonline.wsv.de/charts/OnlineVisualisierungGanglinie?imgBreite=300&imgHoehe=160&imgLinie=1&dauer=48&anzeigeUeberschrift=false&textUnten=";
        public const string bshUrl = "http://www.bsh.de/aktdat/bm/Cuxhaven.htm";

        // more general URLs
        public const string pegelOnlineUrl = "https://www.pegelonline.wsv.de";
        public const string dwdBeobUrl = "http://www.dwd.de/DE/leistungen/beobachtung/beobachtung.html";
        public const string bshWasTemp = "http://www.bsh.de/aktdat/bm/Cuxhaven_wtinfod.htm";
        public const string wetterWarnUrl = "http://www.dwd.de/DWD/warnungen/warnstatus/SchilderHA.jpg";
        public const string seegangUrl = "http://www.dwd.de/DWD/wetter/wv_spez/seewetter/nordsa_24.png";
        public const string regenradarUrl = "http://www.dwd.de/DWD/wetter/radar/rad_nib_akt.jpg";
        public const string wasservorherUrl = "http://www.bsh.de/aktdat/wvd/wastabelb.htm";

        /// <summary>
        /// Contains the regex to find a complete tag with the element class value equal "mond".
        /// </summary>
        private const string HWNWRegex = "<div class=\\\"mondr? zplus\".*?>[\\s\\S]*?<\\/div>";

        /// <summary>
        /// These numbers stay 0 until the matching gauge value has been fetched, so each image
        /// source getter must run after its value getter.
        /// </summary>
        private int SteubNumber;
        private int ZehnerNumber;
        private int MittelNumber;

        public DataService()
        {
        }

        /// <summary>
        /// Get the data from Steubenhöft.
        /// </summary>
        /// <returns>The Steubenhöft Pegel.</returns>
        public Pegel getSteubenhöftValue()
        {
            var pegel = getPegel(SteubenhöftUUID);
            this.SteubNumber = pegel.number;
            return pegel;
        }

        /// <summary>
        /// Get the data from Zehnerloch.
        /// </summary>
        /// <returns>The Zehnerloch Pegel.</returns>
        public Pegel getZehnerlochValue()
        {
            var pegel = getPegel(ZehnerlochUUID);
            this.ZehnerNumber = pegel.number;
            return pegel;
        }

        /// <summary>
        /// Get the data from Mittelgrund.
        /// </summary>
        /// <returns>The Mittelgrund Pegel.</returns>
        public Pegel getMittelgrundValue()
        {
            var pegel = getPegel(MittelgrundUUID);
            this.MittelNumber = pegel.number;
            return pegel;
        }

        /// <summary>
        /// Download the graph image from pegel website.
        /// </summary>
        /// <returns>Uri from which the image can be downloaded.</returns>
        public Uri getImageSteubSource()
        {
            // Calling this before getSteubenhöftValue requests the chart for gauge number 0.
            string source = extractSrc(SteubNumber);
            return new Uri(pegelOnlineUrl + source);
        }

        /// <summary>
        /// Download the graph image from pegel website.
        /// </summary>
        /// <returns>Uri from which the image can be downloaded.</returns>
        public Uri getImageZehnSource()
        {
            string source = extractSrc(ZehnerNumber);
            return new Uri(pegelOnlineUrl + source);
        }

        /// <summary>
        /// Download the graph image from pegel website.
        /// </summary>
        /// <returns>Uri from which the image can be downloaded.</returns>
        public Uri getImageMittelSource()
        {
            string source = extractSrc(MittelNumber);
            return new Uri(pegelOnlineUrl + source);
        }

        /// <summary>
        /// Extracts the src tag of the img tag where the graph is shown.
        /// </summary>
        /// <param name="pegelnumber">The pegename of which to find the graph.</param>
        /// <returns>Returns a String which represents the graph source url.</returns>
        private string extractSrc(int pegelnumber)
        {
            // The chart page is HTML, and only its first img tag is taken as the chart.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(visualBaseUrl + "&pegelnummer=" + pegelnumber);
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            string website = new StreamReader(webResponse.GetResponseStream()).ReadToEnd(); // read the website and store it in a variable
            webResponse.Close();

            string imgTag = Regex.Match(website, "<img [\\s\\S]*?>").Value; // extract the image tag
            string srcTag = Regex.Match(imgTag, "src=\\\"[\\s\\S]*?\\\"").Value; // extract the source of the image
            // If no img or src is found this returns an empty string, and the Uri then points at
            // the site root.
            return srcTag.Replace("src=\"", "").Replace("\"", ""); // return the value
        }

        /// <summary>
        /// gets The corresponding json data from the pegel Url
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private JObject getJsonData(string uuid)
        {
            // The protocol set is process-wide and is only applied here, so requests made before
            // the first gauge fetch use the default protocols.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(dataUrl + uuid + ".json" + pegelParams);
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);

            string json = reader.ReadToEnd();
            webResponse.Close();

            return JObject.Parse(json);
        }

        /// <summary>
        /// Helper function to get the value from json data.
        /// </summary>
        /// <param name="currentMeasure"></param>
        /// <returns></returns>
        private double getValue(JToken currentMeasure)
        {
            return (double)currentMeasure["value"];
        }

        /// <summary>
        /// Helper function to get the trend from json data
        /// </summary>
        /// <param name="currentMeasure"></param>
        /// <returns></returns>
        private int getTrend(JToken currentMeasure)
        {
            return (int)currentMeasure["trend"];
        }

        private Pegel getPegel(String uuid)
        {
            JObject json = getJsonData(uuid);
            // The station number comes as a JSON string and is parsed, so a non-numeric number
            // throws FormatException.
            int num = int.Parse((string)json["number"]);
            // Only the first time series is read, so the current measurement must be in that
            // series; a station without one throws a null reference error.
            JToken currentMeasure = json["timeseries"][0]["currentMeasurement"];
            double value = getValue(currentMeasure);
            int trend = getTrend(currentMeasure);
            // The timestamp is converted by Json.NET from the ISO string in the response.
            DateTime timestamp = (DateTime)currentMeasure["timestamp"];
            return new Pegel(value, trend, num, timestamp);
        }

        /// <summary>
        /// Get sonne and mond data from website.
        /// </summary>
        /// <returns>Returns the Sonne & Mond data in a Tupel.</returns>
        public SonneMondData getSMD()
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(bshUrl);
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string website = reader.ReadToEnd();

            Match match = Regex.Match(website, "sonne progh\\\">SA[\\s\\S]*?<\\/td>");
            // The text after the first non-breaking space entity is the time; the offset 6 is the
            // length of "&nbsp;". If no match is found, IndexOf returns -1 and Substring(5) throws
            // on the empty match.
            string sa = match.Value.Substring(match.Value.IndexOf("&nbsp;") + 6).Replace("</td>", "");

            match = Regex.Match(website, "sonne progh\\\">SU[\\s\\S]*?<\\/td>");
            string su = match.Value.Substring(match.Value.IndexOf("&nbsp;") + 6).Replace("</td>", "");

            match = Regex.Match(website, "mond progh\\\">MA[\\s\\S]*?<\\/td>");
            string ma = match.Value.Substring(match.Value.IndexOf("&nbsp;") + 6).Replace("</td>", "");

            match = Regex.Match(website, "mond progh\\\">MU[\\s\\S]*?<\\/td>");
            string mu = match.Value.Substring(match.Value.IndexOf("&nbsp;") + 6).Replace("</td>", "");

            SonneMondData smd = new SonneMondData(sa, su, ma, mu);

            webResponse.Close();

            return smd;
        }

        /// <summary>
        /// Get the watervorher data from bsh website.
        /// </summary>
        public List<Vorhersage> getWasserVorher()
        {
            List<Vorhersage> vorher = new List<Vorhersage>();

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(wasservorherUrl);
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string website = reader.ReadToEnd();
            webResponse.Close();

            // The first column header decides whether the first forecast is low or high water, and
            // the entries then alternate.
            bool isNiedrigwasser = false; // the first value is a hochwasser... the second a niedrigwasser... and so on...

            isNiedrigwasser = Regex.Match(website, "<th [\\S\\s]*?id=\"mess1\">[\\s\\S]*?<\\/th>").Value.Contains("Niedrigwasser");

            // Vorhersage in "Cuxhaven" herausnemen
            string help = Regex.Match(website, "Cuxhaven[\\S\\s]*?<\\/tr>").Value;

            // Only the first two cells of the Cuxhaven row are read, giving one high and one low
            // water forecast.
            Match match = Regex.Match(help, "<td [\\S\\s]*?<\\/td>");
            for (int i = 0; i < 2; i++)
            {
                // After the tags are stripped, each cell holds the date, time and level on
                // separate lines, for example "12.05." "14:30" "6,2 m".
                string res = match.Value.Substring(match.Value.IndexOf("\">") + 2).Replace("<br>", "").Replace("</td>", "").Replace("\r", ""); // remove the tags...
                string[] values = res.Split('\n'); // splitt it
                // The date and time are parsed with the German culture of the page, whatever the
                // machine culture.
                DateTime dat = DateTime.Parse(values[0].Trim() + " " + values[1].Trim(), new CultureInfo("de-DE"));
                string value = values[2].Trim();
                // add the vor
                if (isNiedrigwasser)
                {
                    vorher.Add(new Vorhersage(Vorhersage.VorhersagenType.NW, dat, value));
                    isNiedrigwasser = false;
                }
                else
                {
                    vorher.Add(new Vorhersage(Vorhersage.VorhersagenType.HW, dat, value));
                    isNiedrigwasser = true;
                }
                match = match.NextMatch();
            }
            return vorher;
        }

        /// <summary>
        /// Get the temperature data from dwd website.
        /// </summary>
        /// <returns></returns>
        public TempData getTempData()
        {
            // The sea temperature is fetched first, and any failure there aborts the whole
            // temperature read.
            double sea_temp = getWasserTemp();

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(dwdBeobUrl);
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string website = reader.ReadToEnd();
            webResponse.Close();

            string[] tr = extractTr(website);
            // The indexes are positions of lines inside the Cuxhaven table row: line 3 is
            // pressure, 4 air temperature, 7 wind direction and 8 Beaufort. The first line holds
            // the opening tr tag.
            string air_temp = tr[4].Trim();
            string wind_dir = tr[7].Trim();
            string beaufort = tr[8].Trim();
            string pressure = tr[3].Trim();

            // Numbers are parsed with the invariant culture, so the page must use a dot as the
            // decimal separator; Beaufort must be a plain integer.
            return new TempData(double.Parse(air_temp, CultureInfo.InvariantCulture), wind_dir, int.Parse(beaufort), sea_temp, double.Parse(pressure, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Get the Wassertemperatur from website.
        /// </summary>
        /// <returns></returns>
        public double getWasserTemp()
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(bshWasTemp);
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string website = reader.ReadToEnd();
            webResponse.Close();

            // Newlines are removed so the label and its value sit on one line for the next match.
            string pre = Regex.Match(website, "<pre>[\\s\\S]*?</pre>").Value.Replace("\n", "");
            // The value needs exactly one digit after the dot and may follow white space, for
            // example "Wassertemperatur : 14.3" gives 14.3.
            Match match = Regex.Match(pre, "Wassertemperatur\\s*:\\s*[0-9]*\\.[0-9]");

            return double.Parse(match.Value.Substring(match.Value.IndexOf(":") + 1), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Extracts the tr from website
        /// </summary>
        /// <param name="webSite">Website string</param>
        /// <returns>Returns a string array</returns>
        private string[] extractTr(string webSite)
        {
            string tr = Regex.Match(webSite, "<tr>\\s*?<td>Cuxhaven<\\/td>[\\s\\S]*?<\\/tr>").Value;

            // The row is split on line breaks, so each cell must be on its own line for the fixed
            // indexes to hold.
            return tr.Split('\n').Select(x => x.Replace("<td>", "").Replace("</td>", "").Replace("\r", "")).ToArray();
        }
    }
}
