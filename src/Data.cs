using System.Web;

namespace EvraVia
{
    public class Height
    {
        /// <summary>
        /// Definiert einen Punkt auf dem Pegel für den Ein/Ausstieg
        /// </summary>
        public int height;

        /// <summary>
        /// Testet ob es möglich ist die Strömung ein/aus zusteigen
        /// </summary>
        /// <param name="pegel">Gemessene Pegelstand</param>
        /// <param name="minHeight">minimaler Abstand zum Meeresspiegel. im Bezug von maximalem Abstand der auch gemessen wurde. zb Mittwasser</param>
        public virtual bool test(Pegel pegel, int minHeight)
        {
            // True only when the level exceeds this point by more than minHeight. For example,
            // level 560, point 550 and minHeight 5 give 10 > 5.
            if (pegel.Value - height > minHeight)
                return true;
            return false;
        }

        public virtual string getDiffHeight(Pegel pegel)
        {
            return ((int)pegel.Value - height).ToString();
        }
    }

    /// <summary>
    /// Reverses the test. Here height is the top of the clearance, and the margin is height minus
    /// level.
    /// </summary>
    public class LichteHeight : Height
    {
        public override bool test(Pegel pegel, int minHeight)
        {
            if (height - pegel.Value > minHeight)
                return true;
            return false;
        }

        public override string getDiffHeight(Pegel pegel)
        {
            // A positive result is the remaining room below height.
            return (height - pegel.Value).ToString();
        }
    }
}
