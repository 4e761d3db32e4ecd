namespace EvraVia.Tests
{
    using System;
    using Xunit;

    /// <summary>
    /// The channel table rule that MainWindow.updateTable applies: depth rows against Mittelgrund
    /// with a minimum of 65, the Klapp row against Steubenhöft with a clearance of 250.
    /// </summary>
    public class HeightsTests
    {
        [Fact]
        public void DepthRowAndKlappRowPassOnlyWithEnoughRoom()
        {
            Height km1 = Heights.heights[0];
            Assert.Equal("70", km1.getDiffHeight(new Pegel(620, 0, 1, DateTime.Now)));
            Assert.True(km1.test(new Pegel(620, 0, 1, DateTime.Now), 65));
            Assert.False(km1.test(new Pegel(610, 0, 1, DateTime.Now), 65));

            Height klapp = Heights.heights[9];
            Assert.Equal("263", klapp.getDiffHeight(new Pegel(540, 0, 1, DateTime.Now)));
            Assert.True(klapp.test(new Pegel(540, 0, 1, DateTime.Now), 250));
            Assert.False(klapp.test(new Pegel(560, 0, 1, DateTime.Now), 250));
        }
    }
}
