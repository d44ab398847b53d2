using System.Linq;

namespace Tests
{
    /// <summary>
    /// A balanced panel of 6 individuals by 5 periods, sorted by individual, then period.
    /// Columns: y, x1, x2, h1, h2 (x1 endogenous, h1 and h2 its instruments, x2 exogenous).
    /// </summary>
    public class Panel
    {
        /// <summary>
        /// Row order is all 5 periods of individual 0, then individual 1, and so on, giving 6 * 5 =
        /// 30 rows. The filter in the constructor relies on this order.
        /// </summary>
        private static readonly double[][] Rows =
        {
            new[] { 2.4, 0.4, -0.5, 0.1, 1.3 },
            new[] { 3, 0.4, -0.9, 0.4, 0.1 },
            new[] { -2.2, -1.9, -1.9, -1.3, -0.5 },
            new[] { -0.7, -0.7, 0.3, -0.2, -1.3 },
            new[] { -4.1, -2.2, 0, -2.5, -0.5 },
            new[] { 1.6, -0.2, -0.8, -0.5, -1 },
            new[] { 2.9, 0.5, -0.6, 0, 0.9 },
            new[] { 1.4, 0.3, 0.1, 0.1, -1.2 },
            new[] { 6.7, 1.9, -0.6, 0.9, 0.1 },
            new[] { -0.8, -0.9, 0.6, -1.2, 0.1 },
            new[] { -1.2, -0.2, 1.4, -0.1, 0.7 },
            new[] { 0.1, -0.8, -1.2, -0.5, 0.1 },
            new[] { 3.5, 0.7, -1.3, 0.9, 1.1 },
            new[] { -1.3, -1.4, -0.1, -2, -0.5 },
            new[] { 1.7, 0.2, -0.3, -0.3, -0.4 },
            new[] { -1.6, -0.6, -0.1, -0.3, 0.4 },
            new[] { -1.5, -0.3, 1.2, 0, -0.4 },
            new[] { -0.7, 0, 1.1, 0.7, -0.3 },
            new[] { -3.8, -2.4, -1.7, -1.3, 0.3 },
            new[] { -5.7, -1.5, 2.2, -0.9, 0.2 },
            new[] { 1.2, 0.1, -0.2, 0.2, 0.5 },
            new[] { -0.5, -0.3, -0.1, 0.5, -1 },
            new[] { -1, -0.3, 1, 0.3, -0.9 },
            new[] { -0.2, -1.3, -2, -0.6, -0.1 },
            new[] { -0.2, -1.1, -1.7, -2.1, 0.8 },
            new[] { 4.2, 0.8, -1.5, 0.8, 0.1 },
            new[] { -1.9, -1.2, -0.2, -0.1, -0.3 },
            new[] { -2.6, -1.3, -0.8, -0.5, -0.1 },
            new[] { -0.3, 0.5, 1, 1.3, -0.2 },
            new[] { -2.7, -1.2, 0, -0.3, -0.6 },
        };

        /// <summary>
        /// Only N is a constant here. The 5 periods per individual are written into the i % 5
        /// filter.
        /// </summary>
        public const int N = 6;

        /// <summary>
        /// T only records the argument. The tests pass the period count to the estimators
        /// themselves.
        /// </summary>
        public readonly int T;
        public readonly double[] Y;
        public readonly double[][] X;
        public readonly double[][] H;

        /// <summary>
        /// The first t periods of each individual; X = {x1, x2}, H = {h1, h2, x2}.
        /// </summary>
        public Panel(int t)
        {
            T = t;
            // i % 5 is the period within an individual, so the first t periods of each are kept.
            // For example, t = 3 keeps 18 rows, and t = 0 keeps none.
            double[][] rows = Rows.Where((r, i) => i % 5 < t).ToArray();
            Y = rows.Select(r => r[0]).ToArray();
            X = rows.Select(r => new[] { r[1], r[2] }).ToArray();
            // x2 is its own instrument and sits last, so H has three columns for X's two.
            H = rows.Select(r => new[] { r[3], r[4], r[2] }).ToArray();
        }
    }
}
