/*
 * Keeps a fixed, shared list of entry and exit reference heights that callers can check against a
 * gauge reading.
 */
using System.Collections.Generic;

namespace EvraVia
{
    public static class Heights
    {
        /// <summary>
        /// The last entry is a LichteHeight, so its test subtracts the gauge value from 803 rather
        /// than 803 from the gauge.
        /// </summary>
        public static List<Height> heights = new List<Height>
            {
            new Height() { height = 550 },
            new Height() { height = 535 },
            new Height() { height = 547 },
            new Height() { height = 449 },
            new Height() { height = 425 },
            new Height() { height = 464 },
            new Height() { height = 479 },
            new Height() { height = 474 },
            new Height() { height = 460 },
            new LichteHeight() { height = 803 },
            };
    }
}
