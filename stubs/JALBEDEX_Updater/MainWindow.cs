// Stand-in for the separate updater program, which is not part of this project: it never
// reports an update, so EvraVia neither starts the updater nor closes.
namespace JALBEDEX_Updater
{
    public static class MainWindow
    {
        /// <summary>
        /// Answers whether the updater has a newer version; the stand-in has none.
        /// </summary>
        public static bool isNewUpdateAvailable()
        {
            return false;
        }
    }
}
