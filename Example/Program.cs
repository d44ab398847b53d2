/*
 * Builds a small synthetic panel (6 individuals by 5 periods, one regressor x and one instrument
 * h), passes it to each panel and instrumental-variable estimator in turn, and prints their
 * results. It then builds a 40-row binary outcome from two regressors and fits LogisticRegression
 * to it. Every estimator gets its own copy of the call arguments but shares the same y, x and h
 * arrays, so none of them may change those arrays without affecting the ones after it. Print and
 * Join only format output.
 */
using System;
using System.Linq;
using TahaStatMatrix;

namespace Example
{
    /// <summary>
    /// Calls each job of the library once on data made here and prints its main results.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // a balanced panel of n individuals by t periods, sorted by individual, then period
            int n = 6, t = 5;
            double[] y = new double[n * t];
            double[][] x = new double[n * t][];
            double[][] h = new double[n * t][];
            for (int r = 0; r < n * t; r++)
            {
                // r / t is integer division, so effect is the same for all t rows of one
                // individual: rows 0 to 4 get cos(0) = 1, and rows 5 to 9 get cos(5).
                double effect = Math.Cos(5 * (r / t));
                // r % t adds the period index 0 to 4 to the sine term, so z also trends within
                // each individual.
                double z = 2 * Math.Sin(3 * r + 1) + r % t;
                // x is built from both z and effect, so the regressor is correlated with the
                // individual effect that also enters y.
                x[r] = new[] { 0.8 * z + effect + 0.5 * Math.Cos(7 * r) };
                // The instrument holds z alone, so z reaches y only through x.
                h[r] = new[] { z };
                // The true intercept is 1 and the true slope on x is 2, plus the individual effect
                // and a sine term as the error.
                y[r] = 1 + 2 * x[r][0] + effect + 0.6 * Math.Sin(11 * r);
            }

            var fx = new ivpanel.ivFixed(y, x, h, n, t, true);
            Print("ivFixed coeff", fx.coeff());
            Print("ivFixed Std", fx.Std());
            Print("ivFixed Pval", fx.Pval());
            Console.WriteLine("ivFixed sigma {0:G6}, Rsq {1:G6}", fx.sigma(), fx.Rsq);

            var be = new ivpanel.between(y, x, h, n, t, true);
            Print("between coeff", be.coeff());
            Print("between Std", be.Std());
            Console.WriteLine("between sigma {0:G6}, Rsq {1:G6}", be.sigma(), be.Rsq);

            var re = new ivpanel.random(y, x, h, n, t, true);
            Print("random coeff", re.coeff());
            Print("random Std", re.Std());
            Console.WriteLine("random Sigmaf {0:G6}, Sigmab {1:G6}, theta {2:G6}, Rho {3:G6}, Rsq {4:G6}", re.Sigmaf, re.Sigmab, re.theta, re.Rho, re.Rsq);

            var ht = new ivpanel.HausmanTest(y, x, h, n, t);
            Console.WriteLine("HausmanTest {0:G6}, p-value {1:G6}, df {2}", ht.Hausman(), ht.HausPval(), ht.HDf);

            // panel regressions of y on x
            var within = new PanelData.FixedEffect.FixedEffect(x, y, n, t, true, true);
            Print("FixedEffect within Beta", within.Beta);
            Print("FixedEffect within StandardError", within.StandardError);
            Console.WriteLine("FixedEffect within Rsquared {0:G6}, Fstat {1:G6} (p {2:G6}), Feffect {3:G6} (p {4:G6})", within.Rsquared, within.Fstat, within.fpvalue, within.Feffect, within.effpv);

            var betw = new PanelData.FixedEffect.FixedEffect(x, y, n, t, false, true);
            Print("FixedEffect between Beta", betw.Beta);
            Console.WriteLine("FixedEffect between Rsquared {0:G6}, sigmae {1:G6}", betw.Rsquared, betw.sigmae);

            var rand = new PanelData.RandomEffect.RandomEffect(x, y, n, t, true);
            Print("RandomEffect Beta", rand.Beta);
            Print("RandomEffect Tvalue", rand.Tvalue);
            Console.WriteLine("RandomEffect theta {0:G6}, Sigmau {1:G6}, Sigmav {2:G6}, Rsquared {3:G6}", rand.theta, rand.Sigmau, rand.Sigmav, rand.Rsquared);
            Console.WriteLine("RandomEffect Hausman {0:G6}, p-value {1:G6}", rand.HusmanTest, rand.htpvalue);

            var iv = new Tosls.Tosls(x, h, y, true);
            Print("Tosls Beta", iv.Beta);
            Print("Tosls Stderr", iv.Stderr);
            Console.WriteLine("Tosls Rsq {0:G6}, AdRsq {1:G6}", iv.Rsq, iv.AdRsq);

            // a binary outcome on two regressors
            int m = 40;
            double[][] w = new double[m][];
            double[] target = new double[m];
            for (int r = 0; r < m; r++)
            {
                w[r] = new[] { Math.Sin(1.7 * r), Math.Cos(2.3 * r) };
                // Taking the absolute value and then % 1 leaves the fractional part, so u lies in
                // [0, 1).
                double u = Math.Abs(Math.Sin(12.9898 * r) * 43758.5453) % 1;
                // The row is labelled 1 when u falls below FLogistic().Logistic of the linear
                // predictor 0.5 + 2·w0 − 0.7·w1, otherwise 0.
                target[r] = u < new NRaphson.FLogistic().Logistic(0.5 + 2 * w[r][0] - 0.7 * w[r][1]) ? 1 : 0;
            }
            var lr = new NRaphson.LogisticRegression(w, target);
            Console.WriteLine("LogisticRegression betas {0}", Join(lr.getbetas()));
            Console.WriteLine("LogisticRegression Stderr {0}", Join(lr.Stderr()));
            Console.WriteLine("LogisticRegression Wald p-values {0}", Join(lr.getWald_P_Values()));
            Console.WriteLine("LogisticRegression odds {0}", Join(lr.getodds()));
            Console.WriteLine("LogisticRegression -2LL {0:G6}, AIC {1:G6}, BIC {2:G6}", lr.getMAXIMUMlikelihood(), lr.getAIC(), lr.getBIC());
        }

        private static void Print(string name, Matrix m)
        {
            // Only column 0 of each row is printed, so this suits the n x 1 results passed here;
            // extra columns of a wider matrix would not appear.
            Console.WriteLine("{0} {1}", name, Join(m.array.Select(row => row[0]).ToArray()));
        }

        private static string Join(double[] v)
        {
            // Uses G6 in the current culture, so the decimal separator follows the machine's
            // settings.
            return string.Join(" ", v.Select(d => d.ToString("G6")));
        }
    }
}
