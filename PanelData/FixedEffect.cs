/*
 * Fits a panel regression of y on x, with N individuals each observed over T consecutive rows, by
 * applying either the within operator Q or the averaging matrix FF to both sides and solving the
 * transformed normal equations by QR. The constructor does all the fitting and stores the sums of
 * squares, variances, the inverse moment matrix and a squared correlation. The properties derive
 * standard errors, t-values, p-values, F statistics and adjusted R² from those fields each time
 * they are read. A plain least-squares fit on the untransformed data is also kept, so its residual
 * sum of squares can feed the individual-effect F test.
 */
using System;
using TahaStatMatrix;
using TahaStatMatrix.PersonCorrelation;
using TahaStatMatrix.Distribution.Fisher;
using TahaStatMatrix.Distribution.Tstudent;
using TahaStatMatrix.Distribution.Chisquare;
using TahaStatMatrix.CriticalValue;

namespace PanelData.FixedEffect
{
    public class FixedEffect
    {
        /// <summary>
        /// Within operator I − (I_N ⊗ J_T/T); applied to a stacked vector it subtracts each
        /// individual's mean over its T rows.
        /// </summary>
        private Matrix Q;
        /// <summary>
        /// Taken from y.Length; the products with the N·T by N·T matrices Q and FF need it to equal
        /// N·T.
        /// </summary>
        private int n;
        /// <summary>
        /// Set to x[0].Length + 1 whatever Constant is, so it matches the design-matrix width only
        /// when a constant is added; every degree-of-freedom formula below uses it.
        /// </summary>
        private int p;
        private int N;
        private int T;
        private Matrix beta;
        private Matrix residus;
        /// <summary>
        /// Inverse of the transformed moment matrix (X'QX or X'FFX); its diagonal scaled by vare
        /// gives the squared standard errors.
        /// </summary>
        private Matrix XQX;
        private Matrix epsi;
        private Matrix alpha;
        private double Sigmae;
        private double Sigmau;
        private double sct;
        private double scr;
        private double sce;
        private double vare;
        private double varu;
        /// <summary>
        /// Residual sum of squares of the untransformed least-squares fit, used as the restricted
        /// model in Feffect.
        /// </summary>
        private double Sse;
        private bool within;
        private double[][] extended_X;
        private bool addconstant = true;
        private Correlation cor;
        private double rsq;
        
        public FixedEffect(double[][] x, double[] y, int N, int T, bool within, bool Constant)
        {

            n = y.Length;
            p = x[0].Length + 1;
            this.N = N;
            this.T = T;
            this.within = within;
            this.addconstant = Constant;
            // Prepending a column of ones makes the first entry of alpha and beta the intercept.
            if(addconstant == true)
            {
                extended_X = new double[x.Length][];
                for(int i = 0; i< extended_X.Length;i++)
                {
                    extended_X[i] = new double[x[0].Length + 1];
                    extended_X[i][0] = 1;
                    for(int j = 0; j < x[0].Length; j++)
                    {
                        extended_X[i][j+1] = x[i][j];
                    }
                }
            }
            else
            {
                extended_X = x;
            }
            Matrix Xp = new Matrix(extended_X);

            Matrix Y = new Matrix(y, n);

            //------------------------------------------------------------------
            //       Régression MCO(pour prendre ces residu par la suite)
            //------------------------------------------------------------------
            QrDecomposition resqr = new QrDecomposition(Xp);
            // Solves X·alpha ≈ Y in the least-squares sense through the QR factorisation; the
            // squared norm of its residual becomes Sse.
            alpha = resqr.Solve(Y);
            epsi = Y - Xp * alpha;
            Sse = epsi.Norm2() * epsi.Norm2();
            //------------------------------------------------------------------
            //          Regression with Within transformation
            //------------------------------------------------------------------
            double value = 1.0 / T;

            // FF = I_N ⊗ (J_T/T) is block diagonal with N blocks whose entries all equal 1/T, so
            // rows must be grouped by individual with T consecutive periods each. Example with T =
            // 3 and one individual's y = (1, 2, 6): FF·y = (3, 3, 3) and Q·y = (−2, −1, 3).
            Matrix WIN = I(N);
            Matrix Wn = new Matrix(T, T);
            for (int i = 0; i < T; ++i)
            {
                for (int j = 0; j < T; j++)
                {
                    Wn.array[i][j] = value;
                }
            }
            Matrix FF = Kronecker(WIN.array, Wn.array);
            Matrix GG = I(N * T);

            Q = GG - FF;

            if (within == true)
            {
                // Within branch: solves (X'QX)β = X'QY, which is least squares on demeaned data
                // because Q is symmetric and idempotent.
                Matrix XQ = Xp.Transpose() * Q * Xp;
                Matrix XQY = Xp.Transpose() * Q * Y;
                QrDecomposition oLsQR = new QrDecomposition(XQ);
                beta = oLsQR.Solve(XQY);
                residus = Q * Y - Q * Xp * beta;
                scr = residus.Norm2() * residus.Norm2();
                Matrix U = Y.Transpose() * Q * Y;
                // U is 1×1, so its norm is the absolute value of y'Qy, the total sum of squares of
                // the demeaned y.
                sct = U.Norm2();
                XQX = XQ.Inverse;
                // Observations less one mean per individual less the slopes. With N = 4, T = 5, p
                // = 3: 20 − 4 − 3 + 1 = 14 degrees of freedom.
                vare = scr / (N * T - N - p + 1);
                sce = sct - scr;
                varu = (sce) / (p - 1);
                Sigmae = Math.Sqrt(vare);
                Sigmau = Math.Sqrt(varu);
                // The fitted and observed demeaned values are copied into plain arrays so their
                // squared Pearson correlation can serve as R².
                Matrix yhat = Q * Xp * beta;
                Matrix y22 = Q * Y;
                double[] yhat1 = new double[yhat.Rows];
                double[] y21 = new double[y22.Rows];
                for (int i = 0; i < yhat.Rows; i++)
                {
                    yhat1[i] = yhat.array[i][0];
                }
                for (int i = 0; i < y22.Rows; i++)
                {
                    y21[i] = y22.array[i][0];
                }

                cor = new Correlation(yhat1, y21);
                rsq = Math.Pow(cor.PersonCorrelation(), 2.0);
            }
            else
            {
                // Between branch: the same steps with FF in place of Q, so the regression runs on
                // individual means; the residual variance uses N − p degrees of freedom because
                // only N distinct means exist.
                Matrix XQ = Xp.Transpose() * FF * Xp;
                Matrix XQY = Xp.Transpose() * FF * Y;
                QrDecomposition oLsQR = new QrDecomposition(XQ);
                beta = oLsQR.Solve(XQY);
                residus = FF * Y - FF * Xp * beta;
                scr = residus.Norm2() * residus.Norm2();
                Matrix U = Y.Transpose() * FF * Y;
                sct = U.Norm2();

                XQX = XQ.Inverse;

                vare = scr / (N - p);
                // Transposing each single-column result and taking row 0 turns it into a double[]
                // for the correlation.
                cor = new Correlation((FF * Xp * beta).Transpose().array[0], (FF * Y).Transpose().array[0]);
                rsq = Math.Pow(cor.PersonCorrelation(), 2.0);


                sce = sct - scr;
                varu = (sce) / (p - 1);
                Sigmae = Math.Sqrt(vare);
                Sigmau = Math.Sqrt(varu);
            }
        }

        /// <summary>
        /// Fills block (i, l) of the result with M[i][l]·N. Sizes are read from the lengths of rows
        /// 0 and 1, which fits the square inputs passed here: N×N and T×T give an NT×NT result.
        /// </summary>
        public Matrix Kronecker(double[][] M, double[][] N)
        {
            int rowsM = M[0].Length;
            int colsM = N[0].Length;

            int rowsN = M[1].Length;
            int colsN = N[1].Length;

            Matrix krone = new Matrix(rowsM * colsM, rowsN * colsN);

            for (int i = 0; i < rowsM; i++)
            {
                for (int l = 0; l < rowsN; l++)
                {
                    for (int k = 0; k < colsM; k++)
                    {
                        for (int j = 0; j < colsN; j++)
                        {
                            krone.array[i * colsM + k][l * colsN + j] = M[i][l] * N[k][j];
                        }
                    }
                }
            }
            return krone;
        }

        public Matrix I(int s)
        {
            Matrix ag = new Matrix(s, s);
            for (int i = 0; i < s; ++i)
            {
                for (int j = 0; j < s; j++)
                {
                    ag.array[i][j] = (i == j) ? 1.0 : 0;
                }
            }
            return ag;
        }

        public Matrix Beta
        {
            get
            {
                return beta;
            }
        }

        /// <summary>
        /// Rebuilt on every read as the square root of each diagonal entry of XQX times vare.
        /// </summary>
        public Matrix StandardError
        {
            get
            {
                Matrix di = new Matrix(beta.Rows, 1);
                for (int i = 0; i < beta.Rows; i++)
                {
                    di.array[i][0] = Math.Sqrt(XQX.array[i][i] * vare);
                }
                return di;
            }
        }

        /// <summary>
        /// Divides each coefficient by its standard error; StandardError is recomputed once per
        /// coefficient.
        /// </summary>
        public Matrix Tvalue
        {
            get
            {
                Matrix se = new Matrix(beta.Rows, 1);
                for (int i = 0; i < beta.Rows; i++)
                {
                   se.array[i][0] = beta.array[i][0] / StandardError.array[i][0];
                }
                return se;
            }

        }

        public Matrix Errors
        {
            get
            {
                return residus;
            }
        }

        public double Rsquared
        {
            get
            {
                return rsq;
            }
        }

        public double AdjustedRsquared
        {
            get
            {
                // Example: n = 20, p = 3, R² = 0.5 gives 1 − 0.5·19/16 = 0.40625.
                return 1.0 -(1.0 - Rsquared) * (n-1) / (n - p-1);
            }
        }

        public double Fstat
        {
            get
            {
                // (sct − scr)/p divided by scr/(n − p − 1), using whichever branch's sums the
                // constructor stored.
                return (sct - scr) * (n - p - 1) / (scr * p);
            }
        }

        public double[] Pvalue
        {
            get
            {
                // Matches the degrees of freedom of vare in the chosen branch, so the p-values
                // agree with the standard errors.
                double nt = within ? N * T - N - p + 1 : N - p;
                Tstudent ts = new Tstudent();
                double[] pv = new double[beta.Rows];
                for (int i = 0; i < beta.Rows; i++)
                {
                    pv[i] = ts.FullPValue(Tvalue.array[i][0], nt);
                }
                return pv;
            }
        }

        public double sigmau
        {
            get
            {
                return Sigmau;
            }
        }

        public double sigmae
        {
            get
            {
                return Sigmae;
            }
        }

        public double sst
        {
            get
            {
                return sct;
            }
        }

        public double sse
        {
            get
            {
                return scr;
            }

        }

        public double fpvalue
        {
            get
            {
                double dfr = n - p - 1;
                Fisher fs = new Fisher();
                // Uses p and n − p − 1 degrees of freedom, the same divisors as Fstat.
                return fs.PValue(Fstat, p, dfr);
            }
        }

        public double Feffect
        {
            get
            {
                // Tests the individual effects: the drop from Sse to the transformed residual sum,
                // spread over N − 1 extra intercepts, divided by the within residual variance. The
                // within degrees of freedom are used even when the between branch was fitted.
                return (Sse - sse) / (N - 1) / (sse / (N * T - N - p + 1));
            }
        }

        public double effpv
        {
            get
            {
                int df1 = N - 1;
                // When n = N·T this equals the N·T − N − p + 1 in Feffect's denominator.
                int df2 = n - N - p + 1;
                return CriticalValue.FCriticalValue(Feffect, df1, df2);
            }
        }


    }
}
