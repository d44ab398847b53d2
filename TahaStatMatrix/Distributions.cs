using System;
using MathNet.Numerics.Distributions;

namespace TahaStatMatrix.Distribution.Tstudent
{
    public class Tstudent
    {
        /// <summary>
        /// The two-sided p-value of t with df degrees of freedom.
        /// </summary>
        public double FullPValue(double t, double df)
        {
            return 2.0 * StudentT.CDF(0.0, 1.0, df, -Math.Abs(t));
        }
    }
}

namespace TahaStatMatrix.Distribution.Chisquare
{
    public class ChiSquare
    {
        private readonly double df;

        public ChiSquare(double df)
        {
            this.df = df;
        }

        /// <summary>
        /// The upper tail P(X > x).
        /// </summary>
        public double PValue(double x)
        {
            return 1.0 - ChiSquared.CDF(df, x);
        }
    }
}

namespace TahaStatMatrix.Distribution.Fisher
{
    public class Fisher
    {
        /// <summary>
        /// The upper tail P(F(df1, df2) > f).
        /// </summary>
        public double PValue(double f, double df1, double df2)
        {
            return 1.0 - FisherSnedecor.CDF(df1, df2, f);
        }
    }
}

namespace TahaStatMatrix.CriticalValue
{
    public static class CriticalValue
    {
        /// <summary>
        /// The upper-tail p-value of the F statistic f.
        /// </summary>
        public static double FCriticalValue(double f, double df1, double df2)
        {
            return new Distribution.Fisher.Fisher().PValue(f, df1, df2);
        }
    }
}

namespace TahaStatMatrix.PersonCorrelation
{
    public class Correlation
    {
        private readonly double[] x;
        private readonly double[] y;

        public Correlation(double[] x, double[] y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Pearson's r of x and y.
        /// </summary>
        public double PersonCorrelation()
        {
            return MathNet.Numerics.Statistics.Correlation.Pearson(x, y);
        }
    }
}

namespace TahaStatMatrix.TahaDescriptiveStat
{
    public class TahaDescriptiveStat
    {
        /// <summary>
        /// The callers hand their data to the constructor and again to each statistic.
        /// </summary>
        public TahaDescriptiveStat(double[] data)
        {
        }

        public double max(double[] values)
        {
            return MathNet.Numerics.Statistics.ArrayStatistics.Maximum(values);
        }
    }
}
