using ivpanel;
using Xunit;

namespace Tests
{
    public class IvPanelTests
    {
        // within 2SLS: demeaned x projected on demeaned instruments, sigma^2 = e'e / (N - n - K)
        [Theory]
        [InlineData(4, 2.2483479612, -0.9733439733, 0.1493940773, 0.122811615, 0.5196090383)]
        [InlineData(5, 2.2378920371, -0.9763069613, 0.1086985279, 0.0888259796, 0.4602355828)]
        public void IvFixedGivesTheWithin2slsFit(int t, double b1, double b2, double s1, double s2, double sigma)
        {
            Panel d = new Panel(t);
            ivFixed fx = new ivFixed(d.Y, d.X, d.H, Panel.N, t, true);
            Assert.Equal(0.0, fx.coeff().array[0][0]);
            Assert.Equal(b1, fx.coeff().array[1][0], 7);
            Assert.Equal(b2, fx.coeff().array[2][0], 7);
            Assert.Equal(s1, fx.Std().array[1][0], 7);
            Assert.Equal(s2, fx.Std().array[2][0], 7);
            Assert.Equal(sigma, fx.sigma(), 7);
        }

        // 2SLS on the group means, sigma^2 = ||P(y - X b)||^2 / (n - k)
        [Fact]
        public void BetweenGivesTheBetween2slsFit()
        {
            Panel d = new Panel(5);
            between be = new between(d.Y, d.X, d.H, Panel.N, 5, true);
            double[] b = { 0.1482073689, 1.5963151563, -1.7897619895 };
            double[] se = { 1.1922182678, 2.061565364, 1.1127494808 };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(b[i], be.coeff().array[i][0], 7);
                Assert.Equal(se[i], be.Std().array[i][0], 7);
            }
            Assert.Equal(1.9762000175, be.sigma(), 7);
        }

        // G2SLS on y, X and H quasi-demeaned by theta = 1 - sqrt(sigma_nu^2 / sigma_1^2)
        [Fact]
        public void RandomGivesTheG2slsFitOnBaltagisComponents()
        {
            Panel d = new Panel(5);
            random re = new random(d.Y, d.X, d.H, Panel.N, 5, true);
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
            Assert.Equal(2.0, ht.HDf);
        }
    }
}
