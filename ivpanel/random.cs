/*
 * Fits a random-effects instrumental-variable regression by quasi-demeaning stacked panel data.
 * The constructor first builds an ivFixed and a between model on the same inputs. Their residual
 * variances give the unit-effect variance and the weight teta. Teta times each unit's mean is
 * subtracted from every row, and two-stage least squares runs on the result. Coefficients,
 * covariance, t statistics, p-values, R squared and the variance components are stored for the
 * getters and read by HausmanTest.
 */
using System;
using TahaStatMatrix;
using TahaStatMatrix.Distribution.Tstudent;
using TahaStatMatrix.PersonCorrelation;
namespace ivpanel
{
    public class random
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
        private Matrix varcoef;
        private ivFixed fx;
        private double sigmaf;
        private double sigmab;
        private double sigmau;
        private double teta;
        private between be;
        private double rhomu;
        private double rsq;
       
        private Correlation cor;

        private bool constante=true;
        public random(double[] y, double[][] x, double[][] h, int n, int t, bool constante)
        {
            this.constante = constante;
            this.n = n;
            this.t = t;
            N = y.Length;
            // k always counts an intercept, and df = N - k is used only for the p-values; the
            // residual variance divides by N - ncol instead.
            k = x[0].Length + 1;
            hk = h[0].Length + 1;
            df = N - k;


            jbar = Matrix.ones(t, t) / t;
            e = Matrix.I(t) - jbar;
            p = Matrix.Kronecker(Matrix.I(n).array, jbar.array);
            // p averages each unit's t rows (Kronecker of I_n with ones(t,t)/t), so rows must be
            // stacked unit by unit with N = n·t.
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
            // Both helper models are fitted with an intercept regardless of constante, and only
            // their residual spreads are used here.
            fx = new ivFixed(y, x, h, n, t, true);
            be = new between(y, x, h, n, t, true);
            sigmaf = System.Math.Pow(fx.sigma(), 2);
            sigmab = System.Math.Pow(be.sigma(), 2);
            // Since t·sigmau + sigmaf equals sigmab, teta reduces to 1 - sqrt(sigmaf/sigmab); for
            // sigmaf = 1, sigmab = 3, t = 2 this gives sigmau = 1, Rho = 0.5 and teta ≈ 0.423.
            // When sigmab is below sigmaf, sigmau and Rho come out negative.
            sigmau = (sigmab - sigmaf) / t;
            rhomu = sigmau / (sigmau + sigmaf);
            teta = 1 - System.Math.Sqrt(sigmaf / (t * sigmau + sigmaf));
            // f1 = I - teta·p subtracts teta times the unit mean from each row: teta = 0 leaves
            // the data unchanged, and teta = 1 gives the full within transformation Q.
            Matrix f1 = Matrix.I(N) - p * teta;
            Matrix Y_tilda = f1 * Y;
            Matrix X_tilda = f1 * X;
            Matrix H_tilda = f1 * H;
            int ncol = X_tilda.Columns;
            Matrix H_tildaH_tilda = Matrix.crossprod(H_tilda, H_tilda);
            Matrix H_tildaX_tilda = Matrix.crossprod(H_tilda, X_tilda);
            // Same two-stage projection as in ivFixed, now on the quasi-demeaned matrices; Pf'X̃
            // must be invertible.
            Matrix Pf = H_tilda * (H_tildaH_tilda.Inverse * H_tildaX_tilda);
            this.beta = Matrix.crossprod(Pf, X_tilda).Inverse * Matrix.crossprod(Pf, Y_tilda);
            Matrix bufbresid = X_tilda * beta;
            Matrix bresid = Y_tilda - bufbresid;
            // Residual sum of squares over N - ncol, where ncol is the number of regressor columns
            // after the transform.
            double bresvar = (bresid.Norm2() * bresid.Norm2()) / (N - ncol);
            this.varcoef = Matrix.crossprod(Pf, X_tilda).Inverse * bresvar;
            this.std = SQRT(Matrix.Diag(varcoef));
            tstat = Tvalue(this.beta, this.std);
            pval = Pvalue(tstat, df);
            double[] y1 = new double[bufbresid.Rows];
            double[] x1 = new double[Y_tilda.Rows];
            for (i1 = 0; i1 < bufbresid.Rows; i1++)
            {
                y1[i1] = bufbresid.array[i1][0];
            }
            for (i1 = 0; i1 < Y_tilda.Rows; i1++)
            {
                x1[i1] = Y_tilda.array[i1][0];
            }

            // R squared is the squared Pearson correlation of the transformed fit X̃β with the
            // transformed response Ỹ.
            cor = new Correlation(y1, x1);
            rsq = System.Math.Pow(cor.PersonCorrelation(), 2);
        } //end constructor

        /// <summary>
        /// Square root of each entry into a new matrix; negative entries give NaN.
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
        /// Coefficient divided by its standard error for each row of column 0.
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
        /// Writes only column 0, using Tstudent FullPValue with Df degrees of freedom.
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
        /// Returns the square root of the stored fixed-effects residual variance; Sigmab does the
        /// same for the between variance.
        /// </summary>
        public double Sigmaf
        {
            get {
                return System.Math.Sqrt(sigmaf);
            }
        }

        public double theta
        {
            get { return teta; }
        }

        public double Sigmab
        {
            get
            {
                return System.Math.Sqrt(sigmab);
            }
        }

        /// <summary>
        /// Share of the unit-effect variance in the total, negative whenever sigmau is.
        /// </summary>
        public double Rho
        {
            get { return rhomu; }
        }
        public double Rsq
        {
            get { return rsq; }
        }
    }
}
