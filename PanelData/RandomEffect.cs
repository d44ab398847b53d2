/*
 * Estimates a random-effects panel model by feasible GLS and sets it against the fixed-effects
 * fit. The constructor runs, in order, a between regression on individual means (FF), a within
 * regression on demeaned data (Q), derives two variance components from their residual sums, forms
 * the quasi-demeaning weight teta, and reruns least squares on data transformed by Q + teta·FF.
 * The within and GLS coefficients and their scaled inverse moment matrices are kept, so the
 * properties can report standard errors, R², F and a Hausman-type statistic comparing the two
 * estimators. Properties recompute from these fields on each read.
 */
using System;
using TahaStatMatrix;
using TahaStatMatrix.PersonCorrelation;
using TahaStatMatrix.Distribution.Fisher;
using TahaStatMatrix.Distribution.Tstudent;
using TahaStatMatrix.Distribution.Chisquare;
using TahaStatMatrix.CriticalValue;

namespace PanelData.RandomEffect
{
    public class RandomEffect
    {
        private int n;
        private int p;
        private int N;
        private int T;
        private Matrix beta;
        private Matrix xix;
        private Matrix diag;
        /// <summary>
        /// Within coefficients, compared with the GLS beta in HusmanTest.
        /// </summary>
        private Matrix betaw;
        private double sr;
        /// <summary>
        /// Within residual variance; scales StdErr and StdErrfx.
        /// </summary>
        private double sigmav;
        /// <summary>
        /// Individual-effect variance from the between and within residual sums; it is negative
        /// whenever the between residual variance is below sigmav/T.
        /// </summary>
        private double sigmau;
        /// <summary>
        /// Returned by theta; equals 1 − teta, the share of each individual's mean removed by the
        /// GLS transform.
        /// </summary>
        private double phi;
        /// <summary>
        /// Square root of sigmav / (T·sigmau + sigmav), the weight Ga keeps on the individual
        /// means.
        /// </summary>
        private double teta;
        private double sse;
        /// <summary>
        /// Explained sum of squares built from the variance components, not from fitted values.
        /// </summary>
        private double exp;
        private double sst;
        private double scw;
        private double sctw;
        private double vare;
        private Matrix XQX;
        private Matrix XP;
        /// <summary>
        /// GLS inverse moment matrix scaled by the within residual variance; Stdre slices it.
        /// </summary>
        private Matrix xqre;
        /// <summary>
        /// Within inverse moment matrix scaled by the within residual variance; Stdfx slices it.
        /// </summary>
        private Matrix xqfx;
        private double[][] extended_X;
        private bool addconstant = true;

        public RandomEffect(double[][] x, double[] y, int N, int T, bool Constant)
        {

            n = y.Length;
            // Set to x[0].Length + 1 whatever Constant is, so p − 1 always equals the number of x
            // columns.
            p = x[0].Length + 1;
            this.N = N;
            this.T = T;
            this.addconstant = Constant;

            if (addconstant == true)
            {
                extended_X = new double[x.Length][];
                for (int i = 0; i < extended_X.Length; i++)
                {
                    extended_X[i] = new double[x[0].Length + 1];
                    extended_X[i][0] = 1;
                    for (int j = 0; j < x[0].Length; j++)
                    {
                        extended_X[i][j + 1] = x[i][j];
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
            //          Regression with Within transformation
            //------------------------------------------------------------------
            double value = 1.0 / T;

            Matrix WIN = I(N);
            Matrix Wn = new Matrix(T, T);
            for (int i = 0; i < T; ++i)
            {
                for (int j = 0; j < T; j++)
                {
                    Wn.array[i][j] = value;
                }
            }
            // FF averages each block of T consecutive rows and Q = I − FF removes that average, so
            // rows must be sorted by individual with T rows each and n = N·T.
            Matrix FF = Kronecker(WIN.array, Wn.array);
            Matrix GG = I(N * T);

            Matrix Q = GG - FF;

            //------------------------------------------------------------------
            //       Régression MCO(pour prendre ces residu par la suite)
            //------------------------------------------------------------------
            Matrix XQ = Xp.Transpose() * FF * Xp;
            // Between regression on individual means; only its residual sum scr2 is carried
            // forward, into sigmau.
            Matrix XQY = Xp.Transpose() * FF * Y;
            QrDecomposition oLsQR = new QrDecomposition(XQ);
            Matrix beta2 = oLsQR.Solve(XQY);
            Matrix residus1 = FF * Y - FF * Xp * beta2;
            double scr2 = residus1.Norm2() * residus1.Norm2();
            Matrix YY2 = Y.Transpose() * FF * Y;
            double sct2 = YY2.Norm2();

            //------------------------------------------------------------------
            //          Regression with Within transformation
            //------------------------------------------------------------------
            Matrix XQ1 = Xp.Transpose() * Q * Xp;
            // Within regression on demeaned data; supplies betaw, the within residual sum and XQX.
            Matrix XQY1 = Xp.Transpose() * Q * Y;
            QrDecomposition oLsQR1 = new QrDecomposition(XQ1);
            betaw = oLsQR1.Solve(XQY1);
            Matrix residus = Q * Y - Q * Xp * betaw;
            scw = residus.Norm2() * residus.Norm2();
            XQX = XQ1.Inverse;
            Matrix U = Y.Transpose() * Q * Y;
            sctw = U.Norm2();
            // Observations less one mean per individual less the slopes, e.g. N = 4, T = 5, p = 3
            // gives 14.
            vare = scw / (N * T - N - p + 1);

            //calcule du Standard error  de la régression  within correge
            xqfx = XQX * vare;

            //----------------------- Sigmav ---------------------------------
            sigmav = scw / (N * T - N - p + 1);
            // T·(N − p) degrees of freedom, since each of the N means is repeated T times;
            // subtracting sigmav/T leaves the individual-effect variance.
            double cc = scr2 / (N * T - p * T);
            sigmau = (cc) - (sigmav / T);

            //------------------------ theta ---------------------------------
            double ss = sigmav * Math.Pow((T * sigmau + sigmav), -1.0);
            // Example: T = 3, sigmau = 1, sigmav = 2 gives ss = 2/5 = 0.4, teta ≈ 0.632 and phi ≈
            // 0.368. If T·sigmau + sigmav is negative, ss is negative and Math.Sqrt yields NaN,
            // which spreads to beta.
            teta = Math.Sqrt(ss);
            phi = 1.0 - teta;

            //calcule du  GLS estimator
            Matrix Ga = Q + FF * teta;
            // Ga = Q + teta·FF = I − (1 − teta)·FF subtracts phi times each individual's mean.
            // teta = 1 gives plain least squares and teta = 0 the within fit.
            Matrix XQ2 = (Ga * Xp).Transpose() * (Ga * Xp);
            Matrix XQY2 = (Ga * Xp).Transpose() * (Ga * Y);
            QrDecomposition oLsQR2 = new QrDecomposition(XQ2);
            beta = oLsQR2.Solve(XQY2);

            //Mise a jour de residu re
            Matrix residu = Ga * Y - Ga * Xp * beta;
            xix = XQ2.Inverse;
            sse = residu.Norm2() * residu.Norm2();
            // (p − 1)·(T·sigmau + sigmav); exp/sst is reported as R² and exp is the numerator of
            // Fstat.
            exp = (p - 1) * (T * sigmau + sigmav);
            sst = exp + sse;
            sr = sse / (n - p);

            // Inverse of X'QX + ss·X'FFX, scaled by sigmav.
            XP = (XQ1 + XQ * ss).Inverse * sigmav;

            // Scaled by vare, like xqfx, so the two covariance blocks in vcov share one variance.
            xqre = xix * vare;
        }

        /// <summary>
        /// Fills block (i, l) of the result with M[i][l]·N; sizes come from the lengths of rows 0
        /// and 1, which fits the square N×N and T×T inputs passed here.
        /// </summary>
        public Matrix Kronecker(double[][] M, double[][] N)
        {
            int rowsM = M[0].Length;
            int colsM = N[0].Length;

            int rowsN = M[1].Length;
            int colsN = N[1].Length;

            Matrix krone = new Matrix(rowsM * colsM, rowsN * colsN);


            // checked makes integer overflow in the index arithmetic throw OverflowException
            // instead of wrapping.
            checked
            {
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

        public Matrix StdErr
        {
            get
            {
                // Diagonal matrix of GLS standard errors, the square root of each diagonal entry
                // of xix times sigmav; off-diagonal cells are not written. Each read overwrites
                // the diag field that StdErrfx also uses.
                diag = new Matrix(beta.Rows, beta.Rows);
                for (int i = 0; i < beta.Rows; i++)
                {
                    for (int j = 0; j < beta.Rows; j++)
                    {
                        if (i != j) continue;
                        diag.array[i][j] = Math.Sqrt(xix.array[i][j] * sigmav);
                    }
                }
                return diag;
            }
        }

        public Matrix StdErrfx
        {
            get
            {
                // Same layout for the within fit, built from XQX and written into the same diag
                // field as StdErr.
                diag = new Matrix(beta.Rows, beta.Rows);
                for (int i = 0; i < beta.Rows; i++)
                {
                    for (int j = 0; j < beta.Rows; j++)
                    {
                        if (i != j) continue;
                        diag.array[i][j] = Math.Sqrt(XQX.array[i][j] * sigmav);
                    }
                }
                return diag;
            }
        }

        public Matrix Beta
        {
            get
            {
                return beta;
            }
        }

        public Matrix Tvalue
        {
            get
            {
                Matrix tv = new Matrix(beta.Rows, 1);
                for (int i = 0; i < beta.Rows; i++)
                {
                    // Reads the diagonal of StdErr, which is rebuilt once per coefficient.
                    tv.array[i][0] = beta.array[i][0] * Math.Pow(StdErr.array[i][i], -1.0);
                }
                return tv;
            }
        }

        public double[] Pvalue
        {
            get
            {
                // Uses the same n − p divisor as sr and as Fstat.
                double nt = n - p;
                Tstudent ts = new Tstudent();
                double[] pv = new double[beta.Rows];
                for (int i = 0; i < beta.Rows; i++)
                {
                    pv[i] = ts.FullPValue(Tvalue.array[i][0], nt);
                }
                return pv;
            }
        }

        public double Rsquared
        {
            get
            {
                // exp/(exp + sse), so it lies between 0 and 1 when exp is non-negative.
                return exp / sst;
            }
        }

        public double AdjustedRsquared
        {
            get
            {
                // Example: n = 20, p = 3, sse = 10, sst = 40 gives 1 − 190/640 = 0.703125.
                return 1.0 - sse * (n - 1.0) / (sst * (n - (p + 1.0)));
            }
        }

        public double Fstat
        {
            get
            {
                // exp/(p − 1) divided by sse/(n − p), the same degrees of freedom fpvalue passes
                // to Fisher.
                return exp * (n - p) / (sse * (p - 1.0));
            }
        }

        public double Sigmau
        {
            get
            {
                return sigmau;
            }
        }

        public double Sigmav
        {
            get
            {
                return sigmav;
            }
        }

        public double sct
        {
            get
            {
                return sst;
            }
        }

        public double scr
        {
            get
            {
                return sse;
            }
        }

        public double theta
        {
            get
            {
                // Reports phi = 1 − teta, not teta.
                return phi;
            }
        }

        public Matrix Stdre
        {
            get
            {
                // Covariance block of the slopes: with a constant, offset o skips row and column
                // 0; without one, o is 0 and all p − 1 columns are taken.
                Matrix se = new Matrix(p - 1, p - 1);
                int o = addconstant ? 1 : 0;
                for (int i = 0; i < p - 1; i++)
                {
                    for (int j = 0; j < p - 1; j++)
                    {
                        se.array[i][j] = xqre.array[i + o][j + o];
                    }
                }

                return se;
            }
        }

        public Matrix Stdfx
        {
            get
            {
                Matrix se = new Matrix(p - 1, p - 1);
                int o = addconstant ? 1 : 0;
                for (int i = 0; i < p - 1; i++)
                {
                    for (int j = 0; j < p - 1; j++)
                    {
                        se.array[i][j] = xqfx.array[i + o][j + o];
                    }
                }

                return se;
            }
        }

        public Matrix betre
        {
            get
            {
                // Slopes only, skipping the intercept when present, aligned with Stdre.
                Matrix betr = new Matrix(p - 1, 1);
                for (int i = 0; i < p - 1; i++)
                {
                    betr.array[i][0] = Beta.array[i + (addconstant ? 1 : 0)][0];
                }

                return betr;
            }
        }

        public Matrix betfx
        {
            get
            {
                // Within slopes, aligned with Stdfx.
                Matrix betf = new Matrix(p - 1, 1);
                for (int i = 0; i < p - 1; i++)
                {
                    betf.array[i][0] = betaw.array[i + (addconstant ? 1 : 0)][0];
                }

                return betf;
            }
        }

        public Matrix vcov
        {
            get
            {
                // Within minus GLS slope covariances; HusmanTest needs its inverse.
                return Stdfx - Stdre;
            }
        }

        public double HusmanTest
        {
            get
            {
                Matrix bet = betfx - betre;
                // (b_fx − b_re)'·vcov⁻¹·(b_fx − b_re); hs is 1×1, so its norm is the absolute
                // value of that quadratic form.
                Matrix hs = bet.Transpose() * vcov.Inverse * bet;
                return hs.Norm2();
            }
        }

        public double htpvalue
        {
            get
            {
                // Chi-square with one degree of freedom per slope.
                double dfht = p - 1;
                ChiSquare chtest = new ChiSquare(dfht);
                return chtest.PValue(HusmanTest);
            }
        }

        public double fpvalue
        {
            get
            {
                double dff = p - 1;
                double dfr = n - p;
                Fisher fs = new Fisher();
                return fs.PValue(Fstat, dff, dfr);
            }
        }
    }
}
