namespace Tosls
{
    using System;
    using System.Linq;
    using TahaStatMatrix;

    /// <summary>
    /// La methode des tosls
    /// </summary>
    public class Tosls
    {
        /// <summary>
        /// extend_X
        /// </summary>
        private double[][] extend_x;

        /// <summary>
        /// extend_H
        /// </summary>
        private double[][] extend_h;

        /// <summary>
        /// N represent number de data
        /// </summary>
        private int N;

        /// <summary>
        /// p denote le nombre de variable explicative, +1 avec la constante
        /// </summary>
        private int p;

        /// <summary>
        /// k denote le nombre de variable instrumentale+1
        /// </summary>
        private int k;

        /// <summary>
        /// represent number de data
        /// </summary>
        private int n;

        /// <summary>
        /// est le vecteur des coeficiens estimée
        /// </summary>
        private Matrix beta;

        /// <summary>
        /// est la matrice des variances covariance des coefficient estimeé
        /// </summary>
        private Matrix varcoef;

        /// <summary>
        /// la somme des carre des residus
        /// </summary>
        private double scr;

        /// <summary>
        /// la somme carre totale
        /// </summary>
        private double sct;

        /// <summary>
        /// la somme carre explique
        /// </summary>
        private double sce;

        /// <summary>
        /// x explicative
        /// </summary>
        private double[][] x;

        /// <summary>
        /// matrice instrument
        /// </summary>
        private double[][] h;

        /// <summary>
        /// variable a expliquer
        /// </summary>
        private double[] y;

        private bool addconstant = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tosls"/> class.
        /// </summary>
        /// <param name="x">
        /// The x.
        /// </param>
        /// <param name="h">
        /// The h.
        /// </param>
        /// <param name="y">
        /// The y.
        /// </param>
        /// <param name="constant">
        /// The constant.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public Tosls(double[][] x, double[][] h, double[] y, bool constant)
        {
            this.addconstant = constant;
            this.x = x;
            this.h = h;
            this.y = y;
            this.n = x.Length;
            this.N = y.Length;
            // p counts the constant only when it is added.
            this.p = x[0].Length + (constant ? 1 : 0);
            // k always adds one. Its only use is the width of the constant-extended instrument
            // rows.
            this.k = h[0].Length + 1;
            // The check is on the columns as given. Both matrices gain the same constant, so equal
            // counts are allowed.
            if (h[0].Length < x[0].Length)
            {
                throw new ArgumentException("le nombre d'instruments doit être égale ou supérieur au nombre de variable explicatives");
            }

            if (this.addconstant)
            {
                // Each row is copied with a leading 1. Without a constant, the caller's arrays are
                // used as they are.
                this.extend_x = new double[x.Length][];
                for (int i = 0; i < this.extend_x.Length; i++)
                {
                    this.extend_x[i] = new double[this.p];
                    this.extend_x[i][0] = 1.0;

                    for (int j = 0; j < x[0].Length; j++)
                    {
                        this.extend_x[i][j + 1] = x[i][j];
                    }
                }
            }
            else
            {
                this.extend_x = x;
            }

            if (this.addconstant)
            {
                this.extend_h = new double[h.Length][];
                for (int i = 0; i < this.extend_h.Length; i++)
                {
                    this.extend_h[i] = new double[this.k];
                    this.extend_h[i][0] = 1.0;

                    for (int j = 0; j < h[0].Length; j++)
                    {
                        this.extend_h[i][j + 1] = h[i][j];
                    }
                }
            }
            else
            {
                this.extend_h = h;
            }

            Matrix X = new Matrix(this.extend_x);
            Matrix H = new Matrix(this.extend_h);
            Matrix Y = new Matrix(y, this.N);

            // prediction de X
            Matrix Hth = Matrix.crossprod(H, H);
            Matrix HhtX = Matrix.crossprod(H, X);
            // xth = H (H'H)^-1 H'X is the first-stage prediction of X. H'H must be invertible.
            Matrix xth = H * Hth.Inverse * HhtX;

            // beta = (xth' X)^-1 xth' Y.
            this.beta = (xth.Transpose() * X).Inverse * (xth.Transpose() * Y);

            Matrix XB = X * this.beta;
            // Residuals use the original X, not xth, so scr is the structural sum of squared
            // residuals.
            Matrix u = Y - XB;
            this.scr = u.Norm2() * u.Norm2();
            // Divides by N, not N - p, which is the sigma^2 = SSR / N the tests expect.
            double e2 = this.scr / this.N;

            // The covariance is sigma^2 (xth' xth)^-1.
            this.varcoef = Matrix.crossprod(xth, xth).Inverse * e2;

            // crossprod(Y, Y) is the 1 by 1 Y'Y. Subtracting N * mean^2 centres SST only when a
            // constant is fitted, otherwise SST stays uncentred.
            this.sct = Matrix.crossprod(Y, Y).Norm2() - (this.addconstant ? this.N * Math.Pow(y.Average(), 2) : 0.0);
            this.sce = this.sct - this.scr;
        }

        /// <summary>
        /// Gets the beta.
        /// </summary>
        public Matrix Beta
        {
            get
            {
                return this.beta;
            }
        }

        /// <summary>
        /// Gets the Stderr.
        /// </summary>
        public Matrix Stderr
        {
            get
            {
                // Recomputed on every access from the diagonal of varcoef.
                Matrix e = new Matrix(this.beta.Rows, 1);
                for (int i = 0; i < this.beta.Rows; i++)
                {
                    e.array[i][0] = Math.Sqrt(this.varcoef.array[i][i]);
                }

                return e;
            }
        }

        /// <summary>
        /// Gets the tvalue.
        /// </summary>
        /// <value>
        /// The tvalue.
        /// </value>
        public Matrix Tvalue
        {
            get
            {
                Matrix t = new Matrix(this.beta.Rows, 1);
                for (int i = 0; i < this.beta.Rows; i++)
                {
                    // Stderr is rebuilt for each coefficient read here.
                    t.array[i][0] = this.beta.array[i][0] / this.Stderr.array[i][0];
                }

                return t;
            }
        }

        /// <summary>
        /// Gets the pvalue.
        /// </summary>
        /// <value>
        /// The pvalue.
        /// </value>
        public double[] Pvalue
        {
            get
            {
                // The t tests use N - p degrees of freedom.
                double df = this.N - this.p;
                TahaStatMatrix.Distribution.Tstudent.Tstudent tstudt = new TahaStatMatrix.Distribution.Tstudent.Tstudent();
                double[] pvaluet = new double[this.beta.Rows];

                for (int i = 0; i < this.beta.Rows; i++)
                {
                    pvaluet[i] = tstudt.FullPValue(this.Tvalue.array[i][0], df);
                }

                return pvaluet;
            }
        }

        /// <summary>
        /// Gets the Rsq.
        /// </summary>
        public double Rsq
        {
            get
            {
                return this.sce / this.sct;
            }
        }

        /// <summary>
        /// Gets the AdRsq.
        /// </summary>
        public double AdRsq
        {
            get
            {
                // The cast keeps (N - 1) / (N - p) from integer division. For example, N = 30 and
                // p = 3 give 29 / 27, not 1.
                return 1 - ((double)(this.N - 1) / (this.N - this.p) * (1 - this.Rsq));
            }
        }
    }
}
