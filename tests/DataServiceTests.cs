/*
 * Drives DataService against canned pages that LocalPages serves on the loopback address. It
 * checks how each fetch turns a page into gauge levels, a chart address, tide forecasts, sun and
 * moon times and weather. Each test registers its pages by path before a fresh DataService makes
 * its requests. LocalPages.Requests is static and shared by every test, so it is searched with
 * Contains rather than compared whole.
 */
namespace EvraVia.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// The window's data jobs through DataService, on pages that LocalPages serves.
    /// </summary>
    public class DataServiceTests
    {
        private const string stationPath = "/webservices/rest-api/v2/stations/";

        /// <summary>
        /// Serves a station JSON with one W time series at a fixed timestamp carrying a +01:00
        /// offset. The value is written with the invariant culture so it keeps a decimal point even
        /// while a test runs under de-DE.
        /// </summary>
        private static void serveStation(string uuid, string number, double value, int trend)
        {
            LocalPages.Serve(stationPath + uuid + ".json",
                "{\"uuid\":\"" + uuid + "\",\"number\":\"" + number + "\",\"timeseries\":[{\"shortname\":\"W\",\"currentMeasurement\":" +
                "{\"timestamp\":\"2026-12-13T16:45:00+01:00\",\"value\":" + value.ToString(CultureInfo.InvariantCulture) + ",\"trend\":" + trend + "}}]}");
        }

        [Fact]
        public void GaugeLevelsComeFromTheStationJson()
        {
            serveStation(DataService.SteubenhöftUUID, "5990020", 612.5, 1);
            serveStation(DataService.MittelgrundUUID, "9510066", 498, -1);
            DataService service = new DataService();

            Pegel steub = service.getSteubenhöftValue();
            Pegel mittel = service.getMittelgrundValue();

            Assert.Equal(612.5, steub.Value);
            Assert.Equal(Pegel.PegelTrend.Up, steub.Trend);
            Assert.Equal(5990020, steub.number);
            // Converting through DateTimeOffset.LocalDateTime makes the expected time match on a
            // machine in any time zone, given the +01:00 offset in the served JSON.
            Assert.Equal(new DateTimeOffset(2026, 12, 13, 16, 45, 0, TimeSpan.FromHours(1)).LocalDateTime, steub.lastMeasurement);
            Assert.Equal(498, mittel.Value);
            Assert.Equal(Pegel.PegelTrend.Down, mittel.Trend);
            Assert.Equal(9510066, mittel.number);
            // The recorded request must carry DataService.pegelParams after the station path, so
            // the query string is part of what is checked.
            Assert.Contains(stationPath + DataService.SteubenhöftUUID + ".json" + DataService.pegelParams, LocalPages.Requests);
            Assert.Contains(stationPath + DataService.MittelgrundUUID + ".json" + DataService.pegelParams, LocalPages.Requests);
        }

        [Fact]
        public void GaugeChartIsTheFirstImageOfTheStationsChartPage()
        {
            serveStation(DataService.SteubenhöftUUID, "5990020", 612.5, 1);
            LocalPages.Serve("/charts/OnlineVisualisierungGanglinie",
                "<html><body><img src=\"/charts/img/ganglinie_5990020.png\" alt=\"Ganglinie\"><img src=\"/logo.png\"></body></html>");
            DataService service = new DataService();

            // The gauge is fetched before the chart, and the chart request is then expected to end
            // with pegelnummer=5990020, the number the station JSON supplied.
            service.getSteubenhöftValue();
            Uri source = service.getImageSteubSource();

            // The page's first img src is relative, so the expected address joins it to
            // pegelOnlineUrl; the second image, /logo.png, must not be chosen.
            Assert.Equal(new Uri(DataService.pegelOnlineUrl + "/charts/img/ganglinie_5990020.png"), source);
            Assert.Contains(LocalPages.Requests, r => r.StartsWith("/charts/OnlineVisualisierungGanglinie?") && r.EndsWith("&pegelnummer=5990020"));
        }

        [Fact]
        public void TideForecastAlternatesFromTheFirstHeader()
        {
            // The page writes dates as 13.12.2026, so the culture is switched to de-DE and
            // restored in finally, leaving other tests on this thread unaffected.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string page = "<table><tr><th class=\"z\" id=\"mess1\">Niedrigwasser</th><th class=\"z\" id=\"mess2\">Hochwasser</th></tr>\n" +
                    "<tr><td class=\"o\">Cuxhaven</td><td class=\"w\">13.12.2026<br>\n16:41<br>\n-0,3 m</td>" +
                    "<td class=\"w\">13.12.2026<br>\n22:52<br>\n+0,4 m</td></tr></table>";
                LocalPages.Serve("/aktdat/wvd/wastabelb.htm", page);

                List<Vorhersage> vorher = new DataService().getWasserVorher();

                Assert.Equal(Vorhersage.VorhersagenType.NW, vorher[0].Type);
                Assert.Equal(new DateTime(2026, 12, 13, 16, 41, 0), vorher[0].Time);
                Assert.Equal("-0,3 m", vorher[0].Abweichung);
                Assert.Equal(Vorhersage.VorhersagenType.HW, vorher[1].Type);
                Assert.Equal(new DateTime(2026, 12, 13, 22, 52, 0), vorher[1].Time);
                Assert.Equal("+0,4 m", vorher[1].Abweichung);

                // Renaming only the first header flips both entries to HW, NW while the second
                // header still says Hochwasser. This shows that the type comes from the first
                // header and then alternates.
                LocalPages.Serve("/aktdat/wvd/wastabelb.htm", page.Replace(">Niedrigwasser<", ">Hochwasser<"));
                vorher = new DataService().getWasserVorher();

                Assert.Equal(Vorhersage.VorhersagenType.HW, vorher[0].Type);
                Assert.Equal(Vorhersage.VorhersagenType.NW, vorher[1].Type);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SunAndMoonTimesComeFromTheirCells()
        {
            LocalPages.Serve("/aktdat/bm/Cuxhaven.htm",
                "<tr><td class=\"sonne progh\">SA&nbsp;08:31</td><td class=\"sonne progh\">SU&nbsp;16:02</td>" +
                "<td class=\"mond progh\">MA&nbsp;11:20</td><td class=\"mond progh\">MU&nbsp;20:15</td></tr>");

            SonneMondData smd = new DataService().getSMD();

            // Only TimeOfDay is compared, since the cells give clock times such as SA&nbsp;08:31
            // and no date.
            Assert.Equal(new TimeSpan(8, 31, 0), smd.SA.TimeOfDay);
            Assert.Equal(new TimeSpan(16, 2, 0), smd.SU.TimeOfDay);
            Assert.Equal(new TimeSpan(11, 20, 0), smd.MA.TimeOfDay);
            Assert.Equal(new TimeSpan(20, 15, 0), smd.MU.TimeOfDay);
        }

        [Fact]
        public void WeatherComesFromTheCuxhavenRowAndTheWaterTemperature()
        {
            LocalPages.Serve("/aktdat/bm/Cuxhaven_wtinfod.htm", "<pre>\nCuxhaven\nWassertemperatur : 6.4\n</pre>");
            // The Helgoland row comes first and carries different numbers, so these values can
            // pass only if the Cuxhaven row is the one read. The water temperature 6.4 comes from
            // its own page.
            LocalPages.Serve("/DE/leistungen/beobachtung/beobachtung.html",
                "<table>\n<tr>\n<td>Helgoland</td>\n<td>4</td>\n<td>1010.0</td>\n<td>7.0</td>\n<td>Regen</td>\n<td>95</td>\n<td>W</td>\n<td>50</td>\n</tr>\n" +
                "<tr>\n<td>Cuxhaven</td>\n<td>5</td>\n<td>1012.3</td>\n<td>6.1</td>\n<td>bedeckt</td>\n<td>87</td>\n<td>SW</td>\n<td>30</td>\n</tr>\n</table>");

            TempData data = new DataService().getTempData();

            Assert.Equal(6.1, data.Temp);
            Assert.Equal("SW", data.WindRichtung);
            Assert.Equal(5, data.WindSpeed);
            Assert.Equal(6.4, data.WasserTemp);
            Assert.Equal(1012.3, data.LuftDruck);
        }
    }
}
