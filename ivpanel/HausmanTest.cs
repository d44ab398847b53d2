/*
 * Compares the fixed-effects and random-effects instrumental-variable fits of one panel. Both are
 * fitted with an intercept, and the intercept row and column are dropped. The statistic is the
 * quadratic form of the coefficient difference in the inverted covariance difference, and its
 * p-value comes from a chi-square distribution.
 */
using TahaStatMatrix;
using TahaStatMatrix.Distribution.Chisquare;

namespace ivpanel
{
    public class HausmanTest
    {
        ivFixed fx;
        random re;
        double pval, haus, df; 
        public HausmanTest(double[] y, double[][] x, double[][] h, int n, int t)
        { 
            fx = new ivFixed(y, x, h, n, t, true);
            re = new random(y, x, h, n, t, true);
            int j = fx.coeff().Rows;

            Matrix b1 = Matrix.RemoveRow(fx.coeff(), 0);
            Matrix b2 = Matrix.RemoveRow(re.coeff(), 0);
            Matrix v1 = Matrix.RemoveCol(Matrix.RemoveRow(fx.vcov(), 0), 0);
            Matrix v2 = Matrix.RemoveCol(Matrix.RemoveRow(re.vcov(), 0), 0);

            Matrix bdiff = b1 - b2;
            Matrix vdiff = v1 - v2;

            Matrix H = bdiff.Transpose() * vdiff.Inverse * bdiff;
            haus = H.Norm2();

            // j counts coefficients including the intercept, so three regressors give j = 4 and df
            // = 3.
            df = j-1;
            ChiSquare cs = new ChiSquare(df);
            pval = cs.PValue(haus);
        }

        public double Hausman()
        {
            return haus;
        }

        public double HausPval()
        {
            return pval;
        }

        public double HDf
        {
            get { return df; }
        }




    }
}
