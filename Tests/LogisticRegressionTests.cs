/*
 * Fits a logistic regression to forty fixed rows and compares its coefficients, standard errors
 * and likelihood value with reference results. It also checks that mismatched input lengths are
 * rejected in the constructor.
 */
using System;
using System.Linq;
using NRaphson;
using Xunit;

namespace Tests
{
    public class LogisticRegressionTests
    {
        // x1, x2, outcome; the outcome follows x1 steeply
        private static readonly double[][] Rows =
        {
            new[] { 0, 0.3, 0 },
            new[] { 1.4, 0.2, 1 },
            new[] { 1.2, 1.1, 1 },
            new[] { -0.5, -1.3, 1 },
            new[] { -0.3, -0.7, 1 },
            new[] { -0.5, -0.8, 0 },
            new[] { 0.6, -1.7, 1 },
            new[] { -0.1, 0.1, 1 },
            new[] { 0.7, 0.5, 1 },
            new[] { -1.8, -0.7, 0 },
            new[] { 1.6, 1.4, 1 },
            new[] { -0.1, 0.8, 0 },
            new[] { 0.7, 0.6, 1 },
            new[] { -0.1, 0.4, 0 },
            new[] { -0.4, 1, 0 },
            new[] { 0.5, -1.3, 1 },
            new[] { 0.8, 0.6, 0 },
            new[] { -0.2, 0.6, 1 },
            new[] { -0.2, -1.8, 1 },
            new[] { 0.7, 0.3, 1 },
            new[] { -0.9, -0.3, 0 },
            new[] { -1.5, 0.8, 0 },
            new[] { 0.4, -0.4, 0 },
            new[] { -0.7, -0, 0 },
            new[] { -1.9, 0.3, 0 },
            new[] { -0.8, -0.9, 0 },
            new[] { -0.5, 0.6, 1 },
            new[] { -1.2, -0.1, 0 },
            new[] { -1.5, 0.5, 0 },
            new[] { 0, -0.5, 1 },
            new[] { 0.9, 1.1, 1 },
            new[] { -0.2, 0.6, 1 },
            new[] { -0.7, -0.2, 0 },
            new[] { 0.4, 0.6, 1 },
            new[] { 0.7, 1.3, 1 },
            new[] { -0.3, 1.8, 0 },
            new[] { 0.5, -1.6, 1 },
            new[] { 1, 0.9, 1 },
            new[] { -0.2, 0.5, 1 },
            new[] { -0.8, -0.1, 1 },
        };

        // the maximum likelihood fit by Newton-Raphson to convergence; Stderr from the inverse of X' diag(p (1 - p)) X
        [Fact]
        public void DefaultSettingsReachTheMaximumLikelihoodFit()
        {
            // The first two columns are the predictors and the third is the 0/1 outcome.
            double[][] x = Rows.Select(r => new[] { r[0], r[1] }).ToArray();
            double[] y = Rows.Select(r => r[2]).ToArray();
            // The constructor is called with default settings; every result below comes from this
            // single fitted instance.
            LogisticRegression lr = new LogisticRegression(x, y);
            // Three coefficients for two predictor columns: index 0 is the intercept the class
            // adds, followed by the x1 and x2 slopes.
            double[] b = { 0.7101664112, 2.3425692139, -0.7143658127 };
            double[] se = { 0.4442757535, 0.7555222024, 0.5472162269 };
            for (int i = 0; i < 3; i++)
            {
                // Precision 6 rounds both sides to six decimals before comparing.
                Assert.Equal(b[i], lr.getbetas()[i], 6);
                Assert.Equal(se[i], lr.Stderr()[i], 6);
            }
            // The likelihood figure is read from the same converged fit that produced the betas
            // and standard errors.
            Assert.Equal(36.007255498, lr.getMAXIMUMlikelihood(), 6);
        }

        [Fact]
        public void ArraysOfUnequalLengthAreRefused()
        {
            // Two predictor rows against one outcome must throw ArgumentException from the
            // constructor itself, before any fitting.
            Assert.Throws<ArgumentException>(() => new LogisticRegression(new[] { new[] { 1.0 }, new[] { 2.0 } }, new[] { 0.0 }));
        }
    }
}
