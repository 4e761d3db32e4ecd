/*
 * Checks the km/h to Beaufort bands at their edges: 0 gives 0, 1 and 5 give 1, 6 gives 2, 117
 * gives 11, 118 gives 12.
 */
namespace EvraVia.Tests
{
    using Xunit;

    public class TempDataTests
    {
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        [InlineData(5, 1)]
        [InlineData(6, 2)]
        [InlineData(117, 11)]
        [InlineData(118, 12)]
        public void BeaufortBandsAtTheirEdges(int kmh, int beaufort)
        {
            Assert.Equal(beaufort, new TempData(0, "", kmh, 0, 0).WindSpeed);
        }
    }
}
