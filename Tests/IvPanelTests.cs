/*
 * Checks the panel instrumental-variable estimators against reference fits on the shared Panel
 * data: within, between and random-effects 2SLS, and the Hausman comparison. Each test builds a
 * Panel and passes its Y, X and H, Panel.N individuals and the period count to an estimator. It
 * then reads coefficients, standard errors, p-values or test statistics by row index.
 */
using ivpanel;
using Xunit;

namespace Tests
{
    public class IvPanelTests
    {
        // within 2SLS: demeaned x projected on demeaned instruments, sigma^2 = e'e / (N - n - K), t tests with N - n - K df
        [Theory]
        [InlineData(4, 2.2483479612, -0.9733439733, 0.1493940773, 0.122811615, 0.5196090383, 6.259760476385e-07)]
        [InlineData(5, 2.2378920371, -0.9763069613, 0.1086985279, 0.0888259796, 0.4602355828, 2.105147099880e-10)]
        public void IvFixedGivesTheWithin2slsFit(int t, double b1, double b2, double s1, double s2, double sigma, double p2)
        {
            // Panel(4) keeps 24 rows, four periods for each of the six individuals; Panel(5) keeps
            // all 30.
            Panel d = new Panel(t);
            ivFixed fx = new ivFixed(d.Y, d.X, d.H, Panel.N, t, true);
            // Exact comparison: the constant slot must come out as zero itself, not merely close,
            // once the data are demeaned.
            Assert.Equal(0.0, fx.coeff().array[0][0]);
            Assert.Equal(b1, fx.coeff().array[1][0], 7);
            Assert.Equal(b2, fx.coeff().array[2][0], 7);
            Assert.Equal(s1, fx.Std().array[1][0], 7);
            Assert.Equal(s2, fx.Std().array[2][0], 7);
            Assert.Equal(sigma, fx.sigma(), 7);
            // Precision 15 rounds both values to fifteen decimals, so a p-value near 6e-7 is
            // checked to about nine significant digits.
            Assert.Equal(p2, fx.Pval().array[2][0], 15);
        }

        // 2SLS on the group means, sigma^2 = ||P(y - X b)||^2 / (n - k), t tests with n - k df
        [Theory]
        [InlineData(true, new[] { 0.1482073689, 1.5963151563, -1.7897619895 }, new[] { 1.1922182678, 2.061565364, 1.1127494808 }, new[] { 0.9089297698, 0.4951656427, 0.2061127141 }, 1.9762000175)]
        [InlineData(false, new[] { 1.4099891093, -1.9005392201 }, new[] { 0.7991117268, 0.8107476681 }, new[] { 0.1524240232, 0.0790162424 }, 1.8976186879)]
        public void BetweenGivesTheBetween2slsFit(bool constant, double[] b, double[] se, double[] pv, double sigma)
        {
            Panel d = new Panel(5);
            between be = new between(d.Y, d.X, d.H, Panel.N, 5, constant);
            // With constant false there are only two coefficients, so index 0 holds the x1 slope
            // rather than an intercept.
            for (int i = 0; i < b.Length; i++)
            {
                Assert.Equal(b[i], be.coeff().array[i][0], 7);
                Assert.Equal(se[i], be.Std().array[i][0], 7);
                Assert.Equal(pv[i], be.Pval().array[i][0], 8);
            }
            Assert.Equal(sigma, be.sigma(), 7);
        }

        // G2SLS on y, X and H quasi-demeaned by theta = 1 - sqrt(sigma_nu^2 / sigma_1^2)
        [Fact]
        public void RandomGivesTheG2slsFitOnBaltagisComponents()
        {
            Panel d = new Panel(5);
            random re = new random(d.Y, d.X, d.H, Panel.N, 5, true);
            // theta and Rho are compared to eight decimals; only coefficients and standard errors
            // are checked below, not p-values.
            Assert.Equal(0.7671108295, re.theta, 8);
            Assert.Equal(0.7771585124, re.Rho, 8);
            double[] b = { 0.6511747061, 2.2352281134, -0.9813095269 };
            double[] se = { 0.3423199579, 0.1019714072, 0.0830080348 };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(b[i], re.coeff().array[i][0], 7);
                Assert.Equal(se[i], re.Std().array[i][0], 7);
            }
        }

        [Fact]
        public void HausmanTestComparesTheSlopes()
        {
            Panel d = new Panel(5);
            HausmanTest ht = new HausmanTest(d.Y, d.X, d.H, Panel.N, 5);
            Assert.Equal(0.035833371, ht.Hausman(), 7);
            // Exact 2.0: the degrees of freedom match the two slope columns of X.
            Assert.Equal(2.0, ht.HDf);
        }
    }
}
