using PanelData.FixedEffect;
using PanelData.RandomEffect;
using Xunit;

namespace Tests
{
    public class PanelDataTests
    {
        /// <summary>
        /// Panel(5) keeps all 30 rows.
        /// </summary>
        private static readonly Panel D = new Panel(5);

        // within OLS of demeaned y on demeaned x, sigma_e^2 = SSR / (NT - N - K), t tests with NT - N - K df
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FixedEffectWithinGivesTheWithinFit(bool constant)
        {
            // The fifth argument true selects the within fit, and 5 is the number of periods per
            // individual.
            FixedEffect fe = new FixedEffect(D.X, D.Y, Panel.N, 5, true, constant);
            // o skips the constant's row, so the slope checks read the same entries in both cases.
            int o = constant ? 1 : 0;
            Assert.Equal(2 + o, fe.StandardError.Rows);
            // Both cases expect the same slopes. Demeaning turns the constant into a zero column,
            // so it cannot change them.
            Assert.Equal(2.3272975026, fe.Beta.array[o][0], 7);
            Assert.Equal(-0.9887197155, fe.Beta.array[o + 1][0], 7);
            Assert.Equal(0.0960196488, fe.StandardError.array[o][0], 7);
            Assert.Equal(0.0868879426, fe.StandardError.array[o + 1][0], 7);
            Assert.Equal(2 + o, fe.Pvalue.Length);
            // Fifteen places are needed because the p-value is about 1e-10. At fewer places it
            // would compare equal to zero.
            Assert.Equal(1.094844806889e-10, fe.Pvalue[o + 1], 15);
        }

        // F test for individual effects: (SSR_pooled - SSR_within) / (N - 1) / (SSR_within / (NT - N - K))
        [Fact]
        public void FixedEffectTestsTheIndividualEffects()
        {
            FixedEffect fe = new FixedEffect(D.X, D.Y, Panel.N, 5, true, true);
            Assert.Equal(5.125445055, fe.Feffect, 7);
            Assert.Equal(0.0028871490, fe.effpv, 8);
        }

        // OLS on the group means, t tests with N - K - 1 df
        [Fact]
        public void FixedEffectBetweenGivesTheBetweenFit()
        {
            // false selects the between fit on group means.
            FixedEffect fe = new FixedEffect(D.X, D.Y, Panel.N, 5, false, true);
            double[] b = { 0.90740802, 3.0053467233, -1.3885017797 };
            double[] pv = { 0.0534838548, 0.0051641235, 0.0508204759 };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(b[i], fe.Beta.array[i][0], 7);
                Assert.Equal(pv[i], fe.Pvalue[i], 8);
            }
            Assert.Equal(0.9648675156, fe.Rsquared, 8);
        }

        // Swamy-Arora components, theta = 1 - sqrt(sigma_v^2 / (T sigma_u^2 + sigma_v^2)), GLS on quasi-demeaned data,
        // F = (explained / (p - 1)) / (SSR_gls / (n - p))
        [Theory]
        [InlineData(true, new[] { 0.706802566, 2.3742683781, -1.0178526729 }, new[] { 0.1680473899, 0.0930737883, 0.0849121289 }, 0.4902382473, 3.5351010352)]
        [InlineData(false, new[] { 2.3146800584, -1.0042831286 }, new[] { 0.0945621477, 0.0863105236 }, 0.7510840874, 15.4783726999)]
        public void RandomEffectGivesTheGlsFit(bool constant, double[] b, double[] se, double theta, double fstat)
        {
            RandomEffect re = new RandomEffect(D.X, D.Y, Panel.N, 5, constant);
            double[] t = new double[b.Length];
            for (int i = 0; i < b.Length; i++)
            {
                // Tvalue is copied out first, then checked against b / se.
                t[i] = re.Tvalue.array[i][0];
            }
            for (int i = 0; i < b.Length; i++)
            {
                Assert.Equal(b[i], re.Beta.array[i][0], 7);
                // StdErr is read on its diagonal, [i][i], unlike FixedEffect's column vector.
                Assert.Equal(se[i], re.StdErr.array[i][i], 7);
                Assert.Equal(b[i] / se[i], t[i], 6);
            }
            Assert.Equal(theta, re.theta, 8);
            Assert.Equal(fstat, re.Fstat, 7);
        }

        // (b_within - b_gls)' (V_within - V_gls)^-1 (b_within - b_gls) on the slopes, chi-square with K df
        [Theory]
        [InlineData(true, 4.3918849339, 0.1112536592)]
        [InlineData(false, 3.1535485748, 0.2066405874)]
        public void RandomEffectHausmanTestComparesTheSlopes(bool constant, double h, double p)
        {
            RandomEffect re = new RandomEffect(D.X, D.Y, Panel.N, 5, constant);
            // The slopes are compared with and without a constant. The statistic and p-value
            // differ between the two cases.
            Assert.Equal(h, re.HusmanTest, 7);
            Assert.Equal(p, re.htpvalue, 8);
        }
    }
}
