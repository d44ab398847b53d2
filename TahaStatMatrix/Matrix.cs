/*
 * Holds a dense matrix as a jagged array of rows and provides the operations the estimators need:
 * construction, identity, ones and Kronecker products, transposition, row and column removal,
 * arithmetic operators and an inverse. Every operator and helper returns a new Matrix and leaves
 * its operands unchanged. The array constructor is the one exception: it wraps the given array
 * without copying it. Inverse passes the work to QrDecomposition, so singular input yields a
 * least-squares result rather than an exception.
 */
using System;

namespace TahaStatMatrix
{
    /// <summary>
    /// A dense matrix of doubles, stored by rows in <see cref="array"/>.
    /// </summary>
    public class Matrix
    {
        public double[][] array;

        public Matrix(double[][] array)
        {
            // The reference is kept, so later writes to the caller's jagged array show through in
            // this matrix, and the other way round.
            this.array = array;
        }

        /// <summary>
        /// An n x 1 column holding the first n values of v.
        /// </summary>
        public Matrix(double[] v, int n)
            : this(n, 1)
        {
            for (int i = 0; i < n; i++)
            {
                // v must hold at least n values, or the loop throws IndexOutOfRangeException.
                array[i][0] = v[i];
            }
        }

        /// <summary>
        /// A rows x cols matrix of zeros.
        /// </summary>
        public Matrix(int rows, int cols)
        {
            array = new double[rows][];
            for (int i = 0; i < rows; i++)
            {
                array[i] = new double[cols];
            }
        }

        public int Rows
        {
            get { return array.Length; }
        }

        public int Columns
        {
            // Columns reads row 0 only, so it assumes every row has the same length, and it throws
            // on a matrix with zero rows.
            get { return array[0].Length; }
        }

        public static Matrix ones(int rows, int cols)
        {
            // Starts from a zero matrix and maps every entry to 1.
            return Map(new Matrix(rows, cols), v => 1.0);
        }

        public static Matrix I(int n)
        {
            Matrix m = new Matrix(n, n);
            for (int i = 0; i < n; i++)
            {
                m.array[i][i] = 1.0;
            }
            return m;
        }

        public static Matrix Kronecker(double[][] a, double[][] b)
        {
            int br = b.Length;
            int bc = b[0].Length;
            // The result has (a rows · b rows) by (a columns · b columns) entries; for example, a
            // 2x2 a and a 3x1 b give a 6x2 result.
            Matrix k = new Matrix(a.Length * br, a[0].Length * bc);
            for (int i = 0; i < a.Length; i++)
            {
                for (int j = 0; j < a[0].Length; j++)
                {
                    for (int r = 0; r < br; r++)
                    {
                        for (int c = 0; c < bc; c++)
                        {
                            // Entry (i, j) of a scales a copy of b placed at block row i and block
                            // column j; with br = 3, a[1][0]·b[2][0] lands at row 5, column 0.
                            k.array[i * br + r][j * bc + c] = a[i][j] * b[r][c];
                        }
                    }
                }
            }
            return k;
        }

        /// <summary>
        /// A'B.
        /// </summary>
        public static Matrix crossprod(Matrix a, Matrix b)
        {
            return a.Transpose() * b;
        }

        /// <summary>
        /// The diagonal of m as a column.
        /// </summary>
        public static Matrix Diag(Matrix m)
        {
            // For a rectangular matrix only the first min(rows, cols) diagonal entries exist.
            int n = Math.Min(m.Rows, m.Columns);
            Matrix d = new Matrix(n, 1);
            for (int i = 0; i < n; i++)
            {
                d.array[i][0] = m.array[i][i];
            }
            return d;
        }

        public static Matrix RemoveRow(Matrix m, int row)
        {
            // Removing row 1 of a 3-row matrix gives new rows m[0] and m[2]: rows after the
            // removed one move up by one. Each row is cloned, so the result shares no storage with
            // m.
            Matrix r = new Matrix(new double[m.Rows - 1][]);
            for (int i = 0; i < r.Rows; i++)
            {
                r.array[i] = (double[])m.array[i < row ? i : i + 1].Clone();
            }
            return r;
        }

        public static Matrix RemoveCol(Matrix m, int col)
        {
            // Transposing makes the column a row, so the row removal can be reused, and
            // transposing back restores the original orientation.
            return RemoveRow(m.Transpose(), col).Transpose();
        }

        public Matrix Transpose()
        {
            Matrix t = new Matrix(Columns, Rows);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Columns; j++)
                {
                    t.array[j][i] = array[i][j];
                }
            }
            return t;
        }

        /// <summary>
        /// The inverse; for a singular matrix, the least-squares solution of
        /// the pivoted QR in which dependent columns get weight 0.
        /// </summary>
        public Matrix Inverse
        {
            // Each read of this property runs a full decomposition again, so callers that need the
            // inverse more than once should keep the result.
            get { return new QrDecomposition(this).Inverse(); }
        }

        /// <summary>
        /// The Euclidean norm of all the entries.
        /// </summary>
        public double Norm2()
        {
            double s = 0;
            foreach (double[] row in array)
            {
                foreach (double v in row)
                {
                    // Summing the squares of all entries gives the Frobenius norm; for example,
                    // [[3], [4]] gives 5.
                    s += v * v;
                }
            }
            return Math.Sqrt(s);
        }

        public static Matrix operator +(Matrix a, Matrix b)
        {
            return Combine(a, b, 1.0);
        }

        public static Matrix operator -(Matrix a, Matrix b)
        {
            return Combine(a, b, -1.0);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            if (a.Columns != b.Rows)
            {
                throw new ArgumentException("Matrix inner dimensions must agree.");
            }
            Matrix c = new Matrix(a.Rows, b.Columns);
            for (int i = 0; i < a.Rows; i++)
            {
                // The i-k-j loop order walks rows of b in sequence and accumulates into c, which
                // starts at zero.
                for (int k = 0; k < a.Columns; k++)
                {
                    double v = a.array[i][k];
                    for (int j = 0; j < b.Columns; j++)
                    {
                        c.array[i][j] += v * b.array[k][j];
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Only matrix * scalar is defined; scalar * matrix does not compile.
        /// </summary>
        public static Matrix operator *(Matrix a, double s)
        {
            return Map(a, v => v * s);
        }

        public static Matrix operator /(Matrix a, double s)
        {
            // Division by 0 follows IEEE rules and gives infinities or NaN entries instead of
            // throwing.
            return Map(a, v => v / s);
        }

        private static Matrix Combine(Matrix a, Matrix b, double sign)
        {
            if (a.Rows != b.Rows || a.Columns != b.Columns)
            {
                throw new ArgumentException("Matrix dimensions must agree.");
            }
            Matrix c = new Matrix(a.Rows, a.Columns);
            for (int i = 0; i < a.Rows; i++)
            {
                for (int j = 0; j < a.Columns; j++)
                {
                    // sign is +1 for addition and −1 for subtraction, so one loop serves both
                    // operators.
                    c.array[i][j] = a.array[i][j] + sign * b.array[i][j];
                }
            }
            return c;
        }

        private static Matrix Map(Matrix a, Func<double, double> f)
        {
            Matrix c = new Matrix(a.Rows, a.Columns);
            for (int i = 0; i < a.Rows; i++)
            {
                for (int j = 0; j < a.Columns; j++)
                {
                    c.array[i][j] = f(a.array[i][j]);
                }
            }
            return c;
        }
    }
}
