/*
 * Fits a between-units instrumental-variable regression on stacked panel data and stores its
 * coefficients, standard errors, t statistics, p-values, covariance, residual spread and R
 * squared. All work happens in the constructor. Rows are replaced by their unit means, and a
 * two-stage projection of the regressors on the instruments gives the coefficients. SQRT, Tvalue
 * and Pvalue then turn the covariance into test statistics, and the getters only return stored
 * results.
 */
using System;
using TahaStatMatrix;
using TahaStatMatrix.Distribution.Tstudent;
using TahaStatMatrix.PersonCorrelation;

namespace ivpanel
{
    public class between
    {
        private int n;
        private int t;
        private int N;
        private int k;
        private int hk;
        private int df;
        private Matrix jbar;
        private Matrix e;
        private Matrix p;
        private Matrix Q;
        private double[][] nx;
        private double[][] nh;
        private Matrix beta, std, tstat, pval;
        private double bresvar;
        private Matrix varcoef;
        private double rsq;
        private Correlation cor;

        private bool constante = true;
        public between(double[] y, double[][] x, double[][] h, int n, int t, bool constante)
        {
            this.constante = constante;
            this.n = n;
            this.t = t;
            N = y.Length;
            // With constante set, k counts the added column of ones; df = n - k because after
            // averaging only n distinct rows remain.
            k = x[0].Length + (constante ? 1 : 0);
            hk = h[0].Length + 1;
            df = n - k;


            // p = I_n ⊗ (ones(t,t)/t) replaces each row with the mean of its unit's t rows, so y
            // must be stacked unit by unit with N = n·t; a unit with values 3 and 5 (t = 2)
            // becomes 4 and 4, and Q would give -1 and 1.
            jbar = Matrix.ones(t, t) / t;
            e = Matrix.I(t) - jbar;
            p = Matrix.Kronecker(Matrix.I(n).array, jbar.array);
            Q = Matrix.I(N) - p;

            nx = new double[x.Length][];
            int i1;
            int j1;
            if (constante == true)
            {
                for (i1 = 0; i1 < nx.Length; i1++)
                {
                    nx[i1] = new double[k];
                    nx[i1][0] = 1;
                    for (j1 = 0; j1 < x[0].Length; j1++)
                    {
                        nx[i1][j1 + 1] = x[i1][j1];
                    }
                }
            }
            else
            {
                nx = x;
            }

            nh = new double[h.Length][];
            if (constante == true)
            {
                for (i1 = 0; i1 < nh.Length; i1++)
                {
                    nh[i1] = new double[hk];
                    nh[i1][0] = 1;
                    for (j1 = 0; j1 < h[0].Length; j1++)
                    {
                        nh[i1][j1 + 1] = h[i1][j1];
                    }
                }
            }
            else
            {
                nh = h;
            }
            Matrix X = new Matrix(nx);
            Matrix H = new Matrix(nh);
            Matrix Y = new Matrix(y, N);

            Matrix X_bar = p * X;
            Matrix Y_bar = p * Y;
            Matrix H_bar = p * H;
            Matrix X_barX_bar = Matrix.crossprod(X_bar, X_bar);
            Matrix X_barY_bar = Matrix.crossprod(X_bar, Y_bar);
            Matrix H_barH_bar = Matrix.crossprod(H_bar, H_bar);
            Matrix H_barX_bar = Matrix.crossprod(H_bar, X_bar);
            // Pb = H̄(H̄'H̄)^-1 H̄'X̄ projects the averaged regressors onto the averaged
            // instruments, and beta = (Pb'X̄)^-1 Pb'Ȳ is the two-stage estimate, which needs H̄'H̄
            // and Pb'X̄ to be invertible.
            Matrix Pb = H_bar * H_barH_bar.Inverse * H_barX_bar;
            this.beta = Matrix.crossprod(Pb, X_bar).Inverse * Matrix.crossprod(Pb, Y_bar);
            Matrix bufbresid = X_bar * beta;
            Matrix bresid = Y_bar - bufbresid;
            // The squared norm of the residual column is the residual sum of squares, divided by n
            // - k, the same count as df.
            bresvar = (bresid.Norm2() * bresid.Norm2()) / (n - k);
            this.varcoef = Matrix.crossprod(Pb, X_bar).Inverse * bresvar;
            // Standard errors are square roots of the covariance diagonal; a negative entry there
            // yields NaN from Math.Sqrt.
            this.std = SQRT(Matrix.Diag(varcoef));
            tstat = Tvalue(this.beta, this.std);
            pval = Pvalue(tstat, df);
            double[] y1 = new double[bufbresid.Rows];
            double[] x1 = new double[Y_bar.Rows];
            for (i1 = 0; i1 < bufbresid.Rows; i1++)
            {
                y1[i1] = bufbresid.array[i1][0];
            }
            for (i1 = 0; i1 < Y_bar.Rows; i1++)
            {
                x1[i1] = Y_bar.array[i1][0];
            }

            // R squared is the squared Pearson correlation between the fitted unit means X̄β and
            // the observed unit means Ȳ, each copied out of its single column.
            cor = new Correlation(y1, x1);
            rsq = System.Math.Pow(cor.PersonCorrelation(), 2);
        } //end constructor

        /// <summary>
        /// Takes the square root of every entry into a new matrix, leaving the input unchanged.
        /// </summary>
        public Matrix SQRT(Matrix a)
        {
            Matrix b = new Matrix(a.Rows, a.Columns);
            for (int i = 0; i < b.Rows; i++)
            {
                for (int j = 0; j < b.Columns; j++)
                {
                    b.array[i][j] = System.Math.Sqrt(a.array[i][j]);
                }
            }
            return b;
        }

        /// <summary>
        /// Divides the first column of a by the first column of b row by row; a zero standard error
        /// gives an infinite or NaN t value.
        /// </summary>
        public Matrix Tvalue(Matrix a, Matrix b)
        {
            Matrix OUT = new Matrix(a.Rows, 1);
            for (int i = 0; i < OUT.Rows; i++)
            {
                OUT.array[i][0] = a.array[i][0] / b.array[i][0];
            }
            return OUT;
        }

        /// <summary>
        /// Fills only the first column of the result, with the Tstudent FullPValue of each t value
        /// at Df degrees of freedom.
        /// </summary>
        public Matrix Pvalue(Matrix a, double Df)
        {
            Tstudent t = new Tstudent();
            Matrix OUT = new Matrix(a.Rows, a.Columns);
            for (int i = 0; i < OUT.Rows; i++)
            {
                OUT.array[i][0] = t.FullPValue(a.array[i][0], Df);
            }
            return OUT;
        }

        public Matrix coeff()
        {
            return beta;
        }
        public Matrix Std()
        {
            return std;
        }
        public Matrix Tval()
        {
            return tstat;
        }
        public Matrix Pval()
        {
            return pval;
        }
        public Matrix vcov()
        {
            return varcoef;
        }
        /// <summary>
        /// Returns the square root of bresvar; random squares it back to build its variance
        /// components.
        /// </summary>
        public double sigma()
        {
            return System.Math.Sqrt(bresvar);
        }
        public double Rsq
        {
            get { return rsq; }
        }
    }
}
