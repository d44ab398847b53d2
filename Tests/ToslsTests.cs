/*
 * Compares the two-stage least squares fit on the five-period panel with reference values, and
 * checks that an instrument set that is too small is refused.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ToslsTests
    {
        private static readonly Panel D = new Panel(5);

        // 2SLS: X projected on H, sigma^2 = SSR / N; R^2 = 1 - SSR / SST, SST centred with the constant,
        // adjusted by (N - 1) / (N - K) for K coefficients
        [Theory]
        [InlineData(true, new[] { 0.6118500782, 2.1930176457, -1.0587821965 }, new[] { 0.1353064528, 0.1460089319, 0.1121233242 }, 0.9369541203)]
        [InlineData(false, new[] { 2.0019396541, -1.1612230252 }, new[] { 0.184974462, 0.1564644717 }, 0.8792528760)]
        public void ToslsGivesTheTwoStageLeastSquaresFit(bool constant, double[] b, double[] se, double adRsq)
        {
            Tosls.Tosls iv = new Tosls.Tosls(D.X, D.H, D.Y, constant);
            // One p-value per coefficient: three with the constant, two without.
            Assert.Equal(b.Length, iv.Pvalue.Length);
            for (int i = 0; i < b.Length; i++)
            {
                Assert.Equal(b[i], iv.Beta.array[i][0], 7);
                Assert.Equal(se[i], iv.Stderr.array[i][0], 7);
            }
            // Only the adjusted R^2 is checked, to eight decimals.
            Assert.Equal(adRsq, iv.AdRsq, 8);
        }

        [Fact]
        public void FewerInstrumentsThanRegressorsAreRefused()
        {
            // Keeping only h1 leaves one instrument for the two columns of X, which the
            // constructor must reject.
            double[][] h = D.H.Select(r => new[] { r[0] }).ToArray();
            Assert.Throws<ArgumentException>(() => new Tosls.Tosls(D.X, h, D.Y, true));
        }
    }
}
