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
    }
}
