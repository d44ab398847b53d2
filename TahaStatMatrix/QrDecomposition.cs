/*
 * Factors A with column pivoting as A·P = Q·R. The Householder vectors are kept on and below the
 * diagonal of qr, R's strict upper part above the diagonal, R's diagonal in rdiag, and the column
 * order in piv. The constructor does all the factoring and fixes rank. Solve then applies the
 * first rank reflections to B, back-substitutes on the leading rank x rank block of R, and uses
 * piv to put each solved row back at its original column. Inverse is Solve against the identity.
 */
using System;

namespace TahaStatMatrix
{
    /// <summary>
    /// Householder QR decomposition with column pivoting. An R diagonal below
    /// max(rows, cols) * 2.2e-16 * |R[0][0]| counts as zero, and the columns
    /// behind it get weight 0 in <see cref="Solve"/>.
    /// </summary>
    public class QrDecomposition
    {
        private readonly double[][] qr;
        private readonly double[] rdiag;
        private readonly int[] piv;
        private readonly int m;
        private readonly int n;
        private readonly int rank;

        public QrDecomposition(Matrix a)
        {
            m = a.Rows;
            n = a.Columns;
            qr = new double[m][];
            for (int i = 0; i < m; i++)
            {
                // Each row is cloned, because the factoring overwrites qr in place and must not
                // change the caller's matrix.
                qr[i] = (double[])a.array[i].Clone();
            }
            piv = new int[n];
            for (int j = 0; j < n; j++)
            {
                piv[j] = j;
            }
            int steps = Math.Min(m, n);
            rdiag = new double[steps];
            for (int k = 0; k < steps; k++)
            {
                // take the remaining column of largest norm
                int best = k;
                // Starting at −1 means the first candidate column is always taken, even when every
                // remaining column is all zeros.
                double bestNorm = -1;
                for (int j = k; j < n; j++)
                {
                    double s = 0;
                    // Only rows k and below count, because the rows above are already part of R.
                    for (int i = k; i < m; i++)
                    {
                        s += qr[i][j] * qr[i][j];
                    }
                    // The comparison is strict, so on a tie the earlier column is kept.
                    if (s > bestNorm)
                    {
                        bestNorm = s;
                        best = j;
                    }
                }
                if (best != k)
                {
                    // The whole column is swapped, including rows above k, so the R entries
                    // computed so far move together with their column.
                    for (int i = 0; i < m; i++)
                    {
                        double tmp = qr[i][k];
                        qr[i][k] = qr[i][best];
                        qr[i][best] = tmp;
                    }
                    int tp = piv[k];
                    piv[k] = piv[best];
                    piv[best] = tp;
                }

                double nrm = Math.Sqrt(bestNorm);
                if (nrm != 0.0)
                {
                    // The sign is chosen to match qr[k][k], so adding 1 below cannot cancel: for
                    // the column (3, 4), nrm = 5 and the vector becomes (1.6, 0.8).
                    if (qr[k][k] < 0)
                    {
                        nrm = -nrm;
                    }
                    for (int i = k; i < m; i++)
                    {
                        qr[i][k] /= nrm;
                    }
                    qr[k][k] += 1.0;
                    for (int j = k + 1; j < n; j++)
                    {
                        // The new reflection is applied to the later columns only; column k now
                        // holds its Householder vector.
                        Reflect(k, qr, j);
                    }
                }
                // R's diagonal entry is −nrm; an all-zero column leaves 0 here and applies no
                // reflection.
                rdiag[k] = -nrm;
            }

            // For 30 rows, 2 columns and |rdiag[0]| = 10, the tolerance is 30 · 2.2e-16 · 10 =
            // 6.6e-14.
            double tol = steps == 0 ? 0 : Math.Max(m, n) * 2.2e-16 * Math.Abs(rdiag[0]);
            // rank counts the leading diagonal entries above tolerance and stops at the first
            // small one, so any later entry does not count even if it is larger.
            while (rank < steps && Math.Abs(rdiag[rank]) > tol)
            {
                rank++;
            }
        }

        /// <summary>
        /// The least-squares solution X of A X = B.
        /// </summary>
        public Matrix Solve(Matrix b)
        {
            if (b.Rows != m)
            {
                throw new ArgumentException("Matrix row dimensions must agree.");
            }
            int nb = b.Columns;
            double[][] y = new double[m][];
            for (int i = 0; i < m; i++)
            {
                // B is copied row by row, so the caller's right-hand side is not changed.
                y[i] = (double[])b.array[i].Clone();
            }
            // Q'B
            for (int k = 0; k < rank; k++)
            {
                for (int j = 0; j < nb; j++)
                {
                    Reflect(k, y, j);
                }
            }
            // R11 z = (Q'B)[0..rank), the rest of z is 0
            for (int k = rank - 1; k >= 0; k--)
            {
                for (int j = 0; j < nb; j++)
                {
                    // rdiag[k] exceeds the tolerance for k < rank, so this division never uses a
                    // zero diagonal entry.
                    y[k][j] /= rdiag[k];
                }
                for (int i = 0; i < k; i++)
                {
                    for (int j = 0; j < nb; j++)
                    {
                        // qr[i][k] above the diagonal holds R's entries, so this removes the
                        // solved unknown k from the rows above it.
                        y[i][j] -= y[k][j] * qr[i][k];
                    }
                }
            }
            Matrix x = new Matrix(n, nb);
            for (int k = 0; k < rank; k++)
            {
                // Row k of the solution belongs to the original column piv[k]; rows for the
                // columns beyond rank stay zero.
                x.array[piv[k]] = y[k];
            }
            return x;
        }

        /// <summary>
        /// Applies the k-th Householder reflection to column j of a.
        /// </summary>
        private void Reflect(int k, double[][] a, int j)
        {
            double s = 0.0;
            for (int i = k; i < m; i++)
            {
                // s is the dot product of Householder vector k with column j, taken over rows k
                // and below.
                s += qr[i][k] * a[i][j];
            }
            // Dividing by −qr[k][k] applies I − v·vᵀ / v[k], which reflects the column without
            // ever building Q.
            s = -s / qr[k][k];
            for (int i = k; i < m; i++)
            {
                a[i][j] += s * qr[i][k];
            }
        }

        public Matrix Inverse()
        {
            // Solving against I(m) gives an n x m result. For a square nonsingular A this is A⁻¹;
            // otherwise each column is the least-squares solution for one column of the identity.
            return Solve(Matrix.I(m));
        }
    }
}
