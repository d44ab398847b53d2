/*
 * Checks core matrix routines and distribution tails against answers that can be worked by hand.
 * These are a 2x2 inverse, a QR least-squares line, the within transformation built from a
 * Kronecker product, a non-square Kronecker product, and the t, chi-square and F upper-tail
 * p-values.
 */
using TahaStatMatrix;
using TahaStatMatrix.CriticalValue;
using TahaStatMatrix.Distribution.Chisquare;
using TahaStatMatrix.Distribution.Fisher;
using TahaStatMatrix.Distribution.Tstudent;
using Xunit;

namespace Tests
{
    public class TahaStatMatrixTests
    {
        [Fact]
        public void InverseAndLeastSquaresOfAFullRankMatrix()
        {
            // det = 4*6 - 7*2 = 10, so the inverse is [[6, -7], [-2, 4]] / 10.
            Matrix inv = new Matrix(new[] { new[] { 4.0, 7.0 }, new[] { 2.0, 6.0 } }).Inverse;
            Assert.Equal(0.6, inv.array[0][0], 12);
            Assert.Equal(-0.7, inv.array[0][1], 12);
            Assert.Equal(-0.2, inv.array[1][0], 12);
            Assert.Equal(0.4, inv.array[1][1], 12);

            // the line through (0, 1), (1, 3), (2, 4), (3, 4): slope Sxy / Sxx = 1, intercept 3 - 1.5
            Matrix x = new Matrix(new[] { new[] { 1.0, 0 }, new[] { 1.0, 1 }, new[] { 1.0, 2 }, new[] { 1.0, 3 } });
            // Sxx = Sxy = 5 around the means 1.5 and 3, which gives the slope 1.
            Matrix b = new QrDecomposition(x).Solve(new Matrix(new[] { 1.0, 3, 4, 4 }, 4));
            Assert.Equal(1.5, b.array[0][0], 12);
            Assert.Equal(1.0, b.array[1][0], 12);
        }

        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        public void WithinTransformedConstantGetsWeightZero(int t)
        {
            // two individuals; the within transformation turns the constant column into (about) zeros
            double[] xs = { 1, 4, 2, 8, 5, 3, 9, 7, 6, 2 };
            double[] ys = { 2, 9, 4, 15, 11, 5, 20, 13, 14, 3 };
            // Q subtracts each individual's mean over its t periods. For t = 5 the x values
            // {1,4,2,8,5} and {3,9,7,6,2} have means 4 and 5.4; for t = 4 the groups are {1,4,2,8}
            // and {5,3,9,7}.
            Matrix q = Matrix.I(2 * t) - Matrix.Kronecker(Matrix.I(2).array, (Matrix.ones(t, t) / t).array);
            Matrix x = new Matrix(2 * t, 2);
            Matrix y = new Matrix(2 * t, 1);
            for (int i = 0; i < 2 * t; i++)
            {
                x.array[i] = new[] { 1.0, xs[i] };
                y.array[i][0] = ys[i];
            }
            Matrix qx = q * x;
            Matrix qy = q * y;

            double sxy = 0, sxx = 0;
            for (int i = 0; i < 2 * t; i++)
            {
                sxy += qx.array[i][1] * qy.array[i][0];
                sxx += qx.array[i][1] * qx.array[i][1];
            }

            Matrix b = new QrDecomposition(qx).Solve(qy);
            // The demeaned constant column is only about zero in floating point, yet its
            // coefficient must be exactly 0.0.
            Assert.Equal(0.0, b.array[0][0]);
            Assert.Equal(sxy / sxx, b.array[1][0], 10);

            Matrix inv = Matrix.crossprod(qx, qx).Inverse;
            Assert.Equal(0.0, inv.array[0][0]);
            Assert.Equal(0.0, inv.array[0][1]);
            // The test expects exact zeros in the constant's row and column and 1/sxx in the slope
            // entry.
            Assert.Equal(1 / sxx, inv.array[1][1], 10);
        }

        [Fact]
        public void KroneckerOfNonSquareMatrices()
        {
            // A 1x2 by 2x2 product gives 2x4: each entry of the left matrix scales a copy of the
            // right one.
            Matrix k = Matrix.Kronecker(new[] { new[] { 1.0, 2.0 } }, new[] { new[] { 0.0, 1.0 }, new[] { 3.0, 0.0 } });
            Assert.Equal(new[] { 0.0, 1, 0, 2 }, k.array[0]);
            Assert.Equal(new[] { 3.0, 0, 6, 0 }, k.array[1]);
        }

        [Fact]
        public void PValuesAreTheUpperTails()
        {
            Assert.Equal(0.0733880347707404, new Tstudent().FullPValue(-2.0, 10), 10);
            // With 2 degrees of freedom the chi-square upper tail is exp(-x/2), here exp(-1.5).
            Assert.Equal(0.22313016014842982, new ChiSquare(2).PValue(3.0), 10);
            // F(2, 10): P(F > f) = (1 + 2 f / 10)^-5
            Assert.Equal(0.095367431640625, new Fisher().PValue(3.0, 2, 10), 10);
            // FCriticalValue returns the same upper-tail probability as Fisher.PValue, not a
            // quantile.
            Assert.Equal(0.095367431640625, CriticalValue.FCriticalValue(3.0, 2, 10), 10);
        }
    }
}
