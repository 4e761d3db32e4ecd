/*
 * Drives a WPF dashboard window that shows readings of the two Pegel Steubenhöft and Mittelgrund,
 * forecasts, sun and moon times, downloaded images, weather values, a channel table and a barrier
 * indicator. The constructor calls refresh once, then a one-second DispatcherTimer updates the
 * clock label and calls refresh again when the earlier of two per-Pegel deadlines has passed.
 * refresh runs the update steps in a fixed order. updatePegel stores the latest readings and
 * computes the deadlines, and updateTable and updateSperrwerk read those readings afterwards. Most
 * failed steps log the error and switch their labels to italic, keeping the last shown text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Cache;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using EvraVia.Exceptions;
using Image = System.Windows.Controls.Image;
using JALBEDEX_Updater;

namespace EvraVia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor after Logger.init; every data and image URI except the three
        /// static URLs comes through it.
        /// </summary>
        private DataService service = null;

        /// <summary>
        /// Last successfully loaded Steubenhöft reading, null until the first success. A new
        /// reading's timestamp is compared with this one to estimate the measurement interval;
        /// updateTable (Klapp row) and updateSperrwerk also read it.
        /// </summary>
        private Pegel steubPegel;
        private Pegel zehnerPegel;

        /// <summary>
        /// Last successfully loaded Mittelgrund reading, null until the first success; it feeds
        /// table rows 0 to 8.
        /// </summary>
        private Pegel mittelPegel;

        /// <summary>
        /// Gap between the two most recent distinct Steubenhöft measurement times, used to predict
        /// when the next one will arrive.
        /// </summary>
        private TimeSpan steubDiffToLastRefresh = new TimeSpan(0);

        /// <summary>
        /// Same gap for Mittelgrund.
        /// </summary>
        private TimeSpan mittelDiffToLastRefresh = new TimeSpan(0);


        /// <summary>
        /// Passed to Height.test as the minimum for rows 0 to 8; schraderlichte is passed for the
        /// Klapp row instead.
        /// </summary>
        private int schraderTiefe = 65;
        private int schraderlichte = 250;

        /// <summary>
        /// Start at MinValue and are replaced by the first refresh. A failed Pegel load leaves its
        /// deadline unchanged, so once that deadline is past, every timer tick calls refresh again
        /// until a load succeeds.
        /// </summary>
        private DateTime nextRefreshTimeSteub = DateTime.MinValue;
        private DateTime nextRefreshTimeMittel = DateTime.MinValue;

        public MainWindow()
        {
            InitializeComponent();
            // Initialised before the first refresh so that any failure in it can be logged.
            Logger.init();
            service = new DataService();

            // Runs synchronously in the constructor, so the window only appears after the first
            // round of downloads.
            refresh();

            lastRefresh.Content = "Letzte Aktualisierung " + DateTime.Now.ToString("HH:mm:ss");
            
            // Shows the earlier of the two deadlines, since that one triggers the next refresh.
            if (nextRefreshTimeMittel <= nextRefreshTimeSteub)
            {
                nextRefresh.Content = "Nächste Aktualisierung " + nextRefreshTimeMittel.ToString("HH:mm:ss");
            }
            else
            {
                nextRefresh.Content = "Nächste Aktualisierung " + nextRefreshTimeSteub.ToString("HH:mm:ss");
            }

            // A DispatcherTimer raises Tick on the UI thread, so the handler can update controls
            // and call refresh directly.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, e) =>
            {
                timeNow.Content = "Aktuelle Uhrzeit " + DateTime.Now.ToString("HH:mm:ss");
                // The earlier of the two gauge deadlines drives the refresh. refresh() recomputes
                // both deadlines, so the label gets the earlier of the new ones.
                if (DateTime.Now >= nextRefreshTimeMittel && nextRefreshTimeMittel <= nextRefreshTimeSteub)
                {
                    refresh();
                    updateRefreshTimeLabel(nextRefreshTimeMittel <= nextRefreshTimeSteub ? nextRefreshTimeMittel : nextRefreshTimeSteub);
                }
                else if (DateTime.Now >= nextRefreshTimeSteub)
                {
                    refresh();
                    updateRefreshTimeLabel(nextRefreshTimeMittel <= nextRefreshTimeSteub ? nextRefreshTimeMittel : nextRefreshTimeSteub);
                }
            };
            // With a one-second interval, a due deadline is acted on at most about one second
            // late.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Stamps the last-refresh label with the current time and shows the given deadline as the
        /// next one.
        /// </summary>
        private void updateRefreshTimeLabel(DateTime nextRefreshTime)
        {
            lastRefresh.Content = "Letzte Aktualisierung " + DateTime.Now.ToString("HH:mm:ss");
            nextRefresh.Content = "Nächste Aktualisierung " + nextRefreshTime.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Runs every update step in order. The Pegel fields set by updatePegel must be current
        /// before updateTable and updateSperrwerk read them.
        /// </summary>
        private void refresh()
        {
            try
            {
                // When an update is reported, this starts the updater executable by relative name
                // and closes the window. Close returns normally, so the remaining steps of this
                // refresh still run.
                checkForUpdates();
                updatePegel();
                updateVorhersagen();
                updateTable();
                updatePictures();
                updateTempData();
                updateSperrwerk();
            }
            catch (Exception e)
            {
                // Logs and goes on, so a failure neither aborts window creation nor escapes the
                // timer tick. Each update step catches its own failures except checkForUpdates,
                // updateTable and updateSperrwerk.
                Logger.LogException(e);
            }
        }

        private void checkForUpdates()
        {
            if (JALBEDEX_Updater.MainWindow.isNewUpdateAvailable())
            {
                Process.Start("JALBEDEX Updater.exe");
                Close();
            }
        }

        /// <summary>
        /// Loads sun and moon data first, then the water forecasts, so a failure in either skips
        /// both displays. Any exception sets the six labels to italic without logging, and they
        /// keep their previous text.
        /// </summary>
        private void updateVorhersagen()
        {
            List<Vorhersage> vorhersagen = new List<Vorhersage>();
            try
            {
                SonneMondData smd = service.getSMD();
                vorhersagen = service.getWasserVorher();

                // Only the first two forecasts are shown, formatted as "Type - dd.MM.yyyy HH:mm
                // Abweichung". With fewer than two, the labels keep their old text but are still
                // reset to normal style below.
                if (vorhersagen.Count >= 2)
                {
                    string firstWasserVorher =
                        $"{vorhersagen[0].Type.ToString()} - {vorhersagen[0].Time.ToString("dd.MM.yyyy HH:mm")}  {vorhersagen[0].Abweichung}";
                    string secondWasserVorher =
                        $"{vorhersagen[1].Type.ToString()} - {vorhersagen[1].Time.ToString("dd.MM.yyyy HH:mm")}  {vorhersagen[1].Abweichung}";

                    hwnw1LBL.Content = firstWasserVorher;
                    hwnw2LBL.Content = secondWasserVorher;
                }

                updateSMD(smd);
                hwnw1LBL.FontStyle = FontStyles.Normal;
                hwnw2LBL.FontStyle = FontStyles.Normal;
                sonnenAufLBL.FontStyle = FontStyles.Normal;
                sonnenUntLBL.FontStyle = FontStyles.Normal;
                mondAufLBL.FontStyle = FontStyles.Normal;
                mondUntLBL.FontStyle = FontStyles.Normal;
            }
            catch (Exception)
            {
                hwnw1LBL.FontStyle = FontStyles.Italic;
                hwnw2LBL.FontStyle = FontStyles.Italic;
                sonnenAufLBL.FontStyle = FontStyles.Italic;
                sonnenUntLBL.FontStyle = FontStyles.Italic;
                mondAufLBL.FontStyle = FontStyles.Italic;
                mondUntLBL.FontStyle = FontStyles.Italic;
            }
        }

        /// <summary>
        /// Writes the four sun and moon times as hours and minutes only; the dates of the values
        /// are not shown.
        /// </summary>
        private void updateSMD(SonneMondData smd)
        {
            sonnenAufLBL.Content = "Sonnenaufgang: " + smd.SA.ToString("HH:mm") + " Uhr";
            sonnenUntLBL.Content = "Sonnenuntergang: " + smd.SU.ToString("HH:mm") + " Uhr";

            mondAufLBL.Content = "Mondaufgang: " + smd.MA.ToString("HH:mm") + " Uhr";
            mondUntLBL.Content = "Monduntergang: " + smd.MU.ToString("HH:mm") + " Uhr";
        }

        /// <summary>
        /// Loads each Pegel in its own try block, so a failure at one does not stop the other.
        /// After a failure, the previous reading, text, colour and deadline all stay.
        /// </summary>
        private void updatePegel()
        {
            try
            {
                Pegel steub = service.getSteubenhöftValue();

                // The deadline is predicted only when a previous reading exists and the new
                // measurement is newer. Otherwise, on the first load or with an unchanged
                // timestamp, it falls back to five minutes from now.
                if (steubPegel != null && steub.lastMeasurement > steubPegel.lastMeasurement)
                {
                    // Example: previous measurement 10:00:00 and new one 10:05:00 give a gap of 5
                    // min and a prediction of 10:10:00 plus 30 s, which is 10:10:30.
                    steubDiffToLastRefresh = steub.lastMeasurement - steubPegel.lastMeasurement;
                    nextRefreshTimeSteub = steub.lastMeasurement + steubDiffToLastRefresh;
                    nextRefreshTimeSteub = nextRefreshTimeSteub.AddSeconds(30);
                    // The prediction is kept only within the window from now+10 s to now+6 min 30
                    // s. At 10:06 that window is 10:06:10 to 10:12:30, so 10:10:30 stays. If the
                    // new reading is stale and it is already 10:20, then 10:10:30 falls below
                    // 10:20:10 and the deadline becomes 10:25.
                    if (nextRefreshTimeSteub <= DateTime.Now.AddSeconds(10) ||
                        nextRefreshTimeSteub > DateTime.Now.AddMinutes(6).AddSeconds(30))
                    {
                        nextRefreshTimeSteub = new DateTime(DateTime.Now.Ticks).AddMinutes(5);
                    }
                }
                else
                {
                    nextRefreshTimeSteub = new DateTime(DateTime.Now.Ticks).AddMinutes(5);
                }

                // Stored even when the timestamp did not change, so the next comparison is made
                // against this reading.
                steubPegel = steub;
                pegelSteubLBL.Content = steubPegel.Value.ToString();
                switchTrendColors(pegelSteubLBL, steubPegel);
                pegelSteubLBL.FontStyle = FontStyles.Normal;

                updatePegelImg(steubPegel,trendImgSteub);
            }
            catch (Exception e)
            {
                pegelSteubLBL.FontStyle = FontStyles.Italic;
                Logger.LogException(new PegelRefreshException("PegelRefresh Steubenhöft", e));
            }

            try
            {
                // Same scheduling rule as for Steubenhöft, with the Mittelgrund fields.
                Pegel mittelgrund = service.getMittelgrundValue();

                if (mittelPegel != null && mittelgrund.lastMeasurement > mittelPegel.lastMeasurement)
                {
                    mittelDiffToLastRefresh = mittelgrund.lastMeasurement - mittelPegel.lastMeasurement;
                    nextRefreshTimeMittel = mittelgrund.lastMeasurement + mittelDiffToLastRefresh;
                    nextRefreshTimeMittel = nextRefreshTimeMittel.AddSeconds(30);
                    if (nextRefreshTimeMittel <= DateTime.Now.AddSeconds(10) ||
                        nextRefreshTimeMittel > DateTime.Now.AddMinutes(6).AddSeconds(30))
                    {
                        nextRefreshTimeMittel = new DateTime(DateTime.Now.Ticks).AddMinutes(5);
                    }
                }
                else
                {
                    nextRefreshTimeMittel = new DateTime(DateTime.Now.Ticks).AddMinutes(5);
                }

                mittelPegel = mittelgrund;
                mittelPegelLBL.Content = mittelPegel.Value.ToString();
                switchTrendColors(mittelPegelLBL, mittelPegel);
                mittelPegelLBL.FontStyle = FontStyles.Normal;

                updatePegelImg(mittelPegel,trendImgMittel);
            }
            catch (Exception e)
            {
                mittelPegelLBL.FontStyle = FontStyles.Italic;
                Logger.LogException(new PegelRefreshException("PegelRefresh Mittelgrund", e));
            }
        }

        /// <summary>
        /// Down shows red, Up green and Same black; a trend outside these cases leaves the
        /// foreground unchanged.
        /// </summary>
        private void switchTrendColors(System.Windows.Controls.Label label, Pegel pegel)
        {
            switch (pegel.Trend)
            {
                case Pegel.PegelTrend.Down:
                    label.Foreground = new SolidColorBrush(Colors.Red);
                    break;
                case Pegel.PegelTrend.Up:
                    label.Foreground = new SolidColorBrush(Colors.ForestGreen);
                    break;
                case Pegel.PegelTrend.Same:
                    label.Foreground = new SolidColorBrush(Colors.Black);
                    break;
            }
        }

        /// <summary>
        /// Picks the arrow or bar bitmap for the trend. Arrows sit at a top margin of 76 and the
        /// bar at 86; the other margin sides are kept.
        /// </summary>
        private void updatePegelImg(Pegel pegel, Image img)
        {
            Thickness margin;
            switch (pegel.Trend)
            {
                case Pegel.PegelTrend.Down:
                    img.Source = BitmapToImageSource(Properties.Resources.arrowDown);
                    // Thickness is a value type, so the margin has to be copied, changed and
                    // assigned back for the change to take effect.
                    margin = img.Margin;
                    margin.Top = 76;
                    img.Margin = margin;
                    break;
                case Pegel.PegelTrend.Up:
                    img.Source = BitmapToImageSource(Properties.Resources.arrowUp);
                    margin = img.Margin;
                    margin.Top = 76;
                    img.Margin = margin;
                    break;
                case Pegel.PegelTrend.Same:
                    img.Source = BitmapToImageSource(Properties.Resources.balken);
                    margin = img.Margin;
                    margin.Top = 86;
                    img.Margin = margin;
                    break;
            }
        }

        /// <summary>
        /// Converts a System.Drawing bitmap to a WPF image by writing it as BMP into memory.
        /// </summary>
        private BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // Save leaves the stream at its end; without this rewind the decoder would read
                // nothing.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes the image read the whole stream during EndInit, so the stream can
                // be disposed by the using block after returning.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        private void updateTable()
        {
            // Channel rows 0–8 are checked against the Mittelgrund level with schraderTiefe as the
            // minimum; index 9 uses the Steubenhöft level with schraderlichte. Heights.heights
            // must therefore hold at least ten entries. If a gauge has never loaded, its Pegel is
            // still null here and its rows are left as they are.
            updateRow(km1TiefeLBL, km1SchraderEL, schraderTiefe, Heights.heights[0], mittelPegel);
            updateRow(km2TiefeLBL, km2SchraderEL, schraderTiefe, Heights.heights[1], mittelPegel);
            updateRow(km3TiefeLBL, km3SchraderEL, schraderTiefe, Heights.heights[2], mittelPegel);
            updateRow(km4TiefeLBL, km4SchraderEL, schraderTiefe, Heights.heights[3], mittelPegel);
            updateRow(km5TiefeLBL, km5SchraderEL, schraderTiefe, Heights.heights[4], mittelPegel);
            updateRow(km6TiefeLBL, km6SchraderEL, schraderTiefe, Heights.heights[5], mittelPegel);
            updateRow(km7TiefeLBL, km7SchraderEL, schraderTiefe, Heights.heights[6], mittelPegel);
            updateRow(km8TiefeLBL, km8SchraderEL, schraderTiefe, Heights.heights[7], mittelPegel);
            updateRow(km9TiefeLBL, km9SchraderEL, schraderTiefe, Heights.heights[8], mittelPegel);

            updateRowKlapp(KlappTiefeLBL, KlappSchraderEL, schraderlichte, Heights.heights[9], steubPegel);
        }

        private void updateRow(System.Windows.Controls.Label tiefe, Ellipse Ell, int minTiefe, Height height,
            Pegel pegel)
        {
            if (pegel == null)
            {
                return;
            }

            // The label gets whatever getDiffHeight returns. The ellipse is green when test passes
            // with the given minimum, and red otherwise.
            tiefe.Content = height.getDiffHeight(pegel);

            if (height.test(pegel, minTiefe))
            {
                Ell.Fill = new SolidColorBrush(Colors.ForestGreen);
            }
            else
            {
                Ell.Fill = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Same logic as updateRow; here the third argument is the schraderlichte value used for
        /// the Klapp row.
        /// </summary>
        private void updateRowKlapp(System.Windows.Controls.Label tiefe, Ellipse Ell, int lichteHeight, Height height,
            Pegel pegel)
        {
            if (pegel == null)
            {
                return;
            }

            tiefe.Content = height.getDiffHeight(pegel);

            if (height.test(pegel, lichteHeight))
            {
                Ell.Fill = new SolidColorBrush(Colors.ForestGreen);
            }
            else
            {
                Ell.Fill = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Each image is loaded in its own try block, so one failure is logged under its own name
        /// and does not stop the others.
        /// </summary>
        private void updatePictures()
        {
            try
            {
                BitmapImage Steubenhöft = new BitmapImage();
                initBitMap(Steubenhöft, service.getImageSteubSource());
                imgSteub.Source = Steubenhöft;
            }
            catch (Exception e)
            {
                Logger.LogException(new ImageDownloadException("Pegel Steub", e));
            }

            try
            {
                BitmapImage Mittelgrund = new BitmapImage();
                initBitMap(Mittelgrund, service.getImageMittelSource());
                imgMittel.Source = Mittelgrund;
            }
            catch (Exception e)
            {
                Logger.LogException(new ImageDownloadException("Pegel Mittelgrund", e));
            }

            try
            {
                // A BitmapImage with a web URI downloads in the background, and DownloadCompleted
                // fires later on the UI thread. Until then, imgWetterWarn shows the whole image.
                BitmapImage wetterWarn = new BitmapImage();
                initBitMap(wetterWarn,
                    new Uri(DataService.wetterWarnUrl));
                // Cuts three pixel rectangles (x, y, width, height) out of the finished download.
                // It replaces the full image in imgWetterWarn with one of them. The handler runs
                // after this method has returned, so the surrounding try does not cover it.
                wetterWarn.DownloadCompleted += (sender, e) =>
                {
                    CroppedBitmap synop = new CroppedBitmap(wetterWarn,
                        new System.Windows.Int32Rect(20, 34, 343, 300));
                    CroppedBitmap synoptab = new CroppedBitmap(wetterWarn,
                        new System.Windows.Int32Rect(20, 363, 340, 345));
                    CroppedBitmap zeitraumWarnung = new CroppedBitmap(wetterWarn,
                        new System.Windows.Int32Rect(510, 50, 380, 280));

                    imgWetterWarnWarn.Source = synop;
                    imgWetterWarnSy.Source = synoptab;
                    imgWetterWarn.Source = zeitraumWarnung;
                };
                imgWetterWarn.Source = wetterWarn;
            }
            catch (Exception e)
            {
                Logger.LogException(new ImageDownloadException("Wetter Warnung", e));
            }

            try
            {
                BitmapImage seegang = new BitmapImage();
                initBitMap(seegang,
                    new Uri(DataService.seegangUrl));
                // Same pattern as the warning image: two crops are set once the download
                // completes, and the full image stays in imgSeegang until then.
                seegang.DownloadCompleted += (sender, e) =>
                {
                    CroppedBitmap seegangGrafik = new CroppedBitmap(seegang,
                        new System.Windows.Int32Rect(420, 170, 150, 110));
                    CroppedBitmap seegangSy = new CroppedBitmap(seegang,
                        new System.Windows.Int32Rect(590, 207, 47, 195));

                    imgSeegang.Source = seegangGrafik;
                    imgSeegangSy.Source = seegangSy;
                };
                imgSeegang.Source = seegang;
            }
            catch (Exception e)
            {
                Logger.LogException(new ImageDownloadException("Seegang", e));
            }

            try
            {
                // Shown uncropped, so no completion handler is needed.
                BitmapImage regen = new BitmapImage();
                initBitMap(regen,
                    new Uri(DataService.regenradarUrl));
                imgRegen.Source = regen;
            }
            catch (Exception e)
            {
                Logger.LogException(new ImageDownloadException("Regenradar", e));
            }
        }

        /// <summary>
        /// Appends the units °C, Bft. and hPa to the raw values. On failure, it logs and italicises
        /// all five labels, which keep their last text.
        /// </summary>
        private void updateTempData()
        {
            try
            {
                TempData data = service.getTempData();

                luftTempLBL.Content = data.Temp + " °C";
                windstarkLBL.Content = data.WindSpeed + " Bft.";
                windrichtungLBL.Content = data.WindRichtung;
                WasserTempLBL.Content = data.WasserTemp + " °C";
                luftDruckLBL.Content = data.LuftDruck + " hPa";

                luftTempLBL.FontStyle = FontStyles.Normal;
                windstarkLBL.FontStyle = FontStyles.Normal;
                windrichtungLBL.FontStyle = FontStyles.Normal;
                WasserTempLBL.FontStyle = FontStyles.Normal;
                luftDruckLBL.FontStyle = FontStyles.Normal;
            }
            catch (Exception e)
            {
                Logger.LogException(new TempDataRefreshFailedException("TempData", e));
                luftTempLBL.FontStyle = FontStyles.Italic;
                windstarkLBL.FontStyle = FontStyles.Italic;
                windrichtungLBL.FontStyle = FontStyles.Italic;
                WasserTempLBL.FontStyle = FontStyles.Italic;
                luftDruckLBL.FontStyle = FontStyles.Italic;

            }
        }

        private void updateSperrwerk()
        {
            // The barrier is shown red from a Steubenhöft level of 750 upwards. It is left as it
            // is while steubPegel has never been loaded.
            if (steubPegel == null)
            {
                return;
            }

            if (steubPegel.Value >= 750.0)
            {
                sperrwerkEll.Fill = new SolidColorBrush(Colors.Red);
            }
            else
            {
                sperrwerkEll.Fill = new SolidColorBrush(Colors.ForestGreen);
            }
        }

        /// <summary>
        /// Configures a BitmapImage between BeginInit and EndInit so that every refresh fetches the
        /// URL again. BypassCache skips the HTTP request cache, and IgnoreImageCache skips WPF's
        /// in-memory image cache.
        /// </summary>
        private void initBitMap(BitmapImage image, Uri uri)
        {
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.None;
            image.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            // Overrides the previous CacheOption; OnLoad is the setting in effect when EndInit
            // runs.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.UriSource = uri;
            image.EndInit();
        }
    }
}
