/*
 * Fits a binary logistic regression by Newton-Raphson and exposes the fitted coefficients and
 * diagnostics through getters. All work happens in the constructor. It copies the 0/1 targets and
 * builds a design matrix with an optional leading column of ones. It then repeatedly solves (X^T W
 * X) step = X^T (y - p) with a QR decomposition and adds the step to the coefficients. After the
 * loop it recomputes probabilities at the final coefficients, inverts X^T W X for the covariance,
 * and derives -2 log-likelihood, standard errors, Wald statistics and chi-square p-values, which
 * the getters only read.
 */
using System;
using System.Windows.Forms;
using TahaStatMatrix;
using TahaStatMatrix.Distribution.Chisquare;
using TahaStatMatrix.TahaDescriptiveStat;


namespace NRaphson
{
    public class LogisticRegression
    {
       
    private double[] Target_values;
        private double[] beta;
        private double[][] normal;
        private double[] probabilities;
        private double[] residuals;
        /// <summary>
        /// Holds X^T W as a columns-by-rows array: entry [j][i] is row i's value in column j times
        /// p_i(1-p_i), so the n-by-n weight matrix is never built.
        /// </summary>
        private double[][] instead_of_diagonal;
        private double[] standard_error;
        private double[] wald_statistics;
        private double[] p_values;
         private Matrix diagonal;
        private Matrix Var_Covariance;
        private Matrix beta_matrix;
        private Matrix value_matrix;
        private Matrix p;
        private Matrix Normal;
        private Matrix diagNorm;
  private Matrix transp;
        private Matrix resid;
        private TahaDescriptiveStat stats;
              /// <summary>
              /// Also read by get_odds, which treats beta[0] as the intercept only when this is
              /// true.
              /// </summary>
              private bool addconstant=true;
              /// <summary>
              /// Stores -2 times the log-likelihood, not the likelihood itself; AIC and BIC add
              /// penalties to it.
              /// </summary>
              private double maximumLikelihood=0;
        public  LogisticRegression(  double[][] matrix, double[] Target, bool Constant, double tolerance, int maxim_Iteration)
        {
           
            
            addconstant = Constant;

            // Raises a zero or negative iteration limit to one.
            if (maxim_Iteration < 1)
                maxim_Iteration = 1;
            

            Target_values = new double[Target.Length];
            if (matrix.Length != Target.Length)
            {
                throw new System.ArgumentException("Your arrays need to have the same length.");
            }
            // Non-positive tolerances are replaced by 0.0001, since the largest absolute step the
            // loop compares against cannot drop below zero.
            if (tolerance <= 0)
            {
                tolerance = 0.0001;
            }
                for( int i=0; i < Target.Length; i++){
            if ((Target[i] == 0) || (Target[i] == 1))
            {
            }
            else
            {
                // A non-binary target shows the message and returns from the constructor, leaving
                // beta, probabilities and the other result fields null.
                try
                {
                    throw new ArgumentException("la variable dependante doit être binaire c'est-à-dire sous la forme '0' et '1' sinon le resultat sera faux");
                }
                catch (Exception ex)
                {
                   MessageBox.Show(ex.Message);
                   return;
                }
            }
            Target_values[i] = Target[i];
            }
              // With a constant, column 0 is all ones and the predictors shift right by one, so
              // beta[0] is the intercept; the width of row 0 is used for every row.
              if (addconstant==true)
              {
                normal = new double[matrix.Length][];
                for (int j1=0; j1 < matrix.Length; j1++)
                {
                    normal[j1]= new double[matrix[0].Length +1];
                    normal[j1][0] = 1;
                    for (int k = 0; k < matrix[0].Length; k++)
                    {
                        
                        normal[j1][k + 1] = matrix[j1][k];
                    }
                        
                }
              }
            else
            {
                 normal = new double[matrix.Length][];
                for (int j1=0; j1 < matrix.Length; j1++)
                {
                    normal[j1] = new double[matrix[0].Length ];
                   

                    for (int j = 0; j < matrix[0].Length; j++)
                    {
                        
                        normal[j1][j] = matrix[j1][j];
                    }
                }
            }
                Normal = new Matrix(normal);
                transp = Normal.Transpose();
                

                 // Starting from all-zero coefficients makes every first-pass probability 0.5 and
                 // every weight 0.25.
                 beta = new double[normal[0].Length];
                 for (int i = 0; i < beta.Length; i++)
                 {
                     beta[i] = 0;
                
                 }
                 probabilities  = new double[normal.Length];
                 residuals  = new double[normal.Length];
                 instead_of_diagonal = new double[normal[0].Length][];
                 for (int i = 0; i < normal[0].Length; i++)
                 {
                 
                      instead_of_diagonal[i]=new double[normal.Length];

                 }
            
              // Starts at 1, so the loop runs at least once only when the tolerance is below 1;
              // otherwise beta stays all zero.
              double criteria=1;

              for (int iterate = 0; (criteria > tolerance) && (iterate < maxim_Iteration); iterate++)
              {
                  
                  value_matrix = new Matrix(normal);
                  beta_matrix = new Matrix(beta, beta.Length);
                  // Linear predictor X beta, an n-by-1 matrix whose element i is read from
                  // array[i][0].
                  p=value_matrix*beta_matrix;
                    double[] pn = new double[p.Rows];
                     for(int i=0; i < p.Rows; i++){
                     pn[i] = p.array[i][0];
                  
                     }
                  
                  FLogistic flogistic = new FLogistic();

                 

                  for (int i = 0; i < probabilities.Length; i++)
                  {
                     probabilities[i] = flogistic.Logistic(pn[i]);
                      // Residuals y - p become the score vector once multiplied by X^T below.
                      residuals[i] = Target[i] - probabilities[i];

                      for (int j1 = 0; j1 < normal[0].Length; j1++)
                      {
                          // Scales column i of X^T by p_i(1-p_i); at p = 0.5 that factor is 0.25,
                          // and it shrinks toward 0 as p nears 0 or 1.
                          instead_of_diagonal[j1][i] = transp.array[j1][i] * probabilities[i] * (1 - probabilities[i]);
                      }


                  }
                  diagonal = new Matrix(instead_of_diagonal);
                  // X^T W X, the Fisher information of the log-likelihood at the current beta.
                  diagNorm = diagonal * Normal;

                 resid = new Matrix(residuals, residuals.Length);
                 
                  Matrix middle = transp * resid;
                 QrDecomposition solve = new QrDecomposition(diagNorm);
                 
                  
                  // Newton step delta solving (X^T W X) delta = X^T (y - p).
                  Matrix imatrix = solve.Solve(middle);
                  double[] Solved_Matrix;
                  Solved_Matrix = new double[beta.Length];
                  
                   for (int i = 0; i < Solved_Matrix.Length; i++)
                  {
                     Solved_Matrix[i] = imatrix.array[i][0];
                    
                  }
                   double[] NewArray;
                    NewArray = new double[Solved_Matrix.Length ];
                  for (int i = 0; i < Solved_Matrix.Length; i++)
                  {
                  
                      NewArray[i] = Math.Abs(Solved_Matrix[i]);

                  }
                  stats = new TahaDescriptiveStat(NewArray);
                  // The criterion is the largest absolute step: steps of 0.3 and -0.00005 give
                  // 0.3, so iteration continues under the default tolerance.
                  criteria = stats.max(NewArray);
                   for (int i = 0; i < beta.Length; i++)
                  {
                      // The step that met the tolerance is still applied before the loop test
                      // exits.
                      beta[i] += Solved_Matrix[i];
                      
                  }

              }
                 // Recomputes probabilities, residuals and X^T W at the final beta, since the
                 // loop's values belong to the coefficients before the last step.
                 beta_matrix = new Matrix(beta, beta.Length);
        value_matrix = new Matrix(normal);
         p = value_matrix*beta_matrix;
          double[] p1=new double[probabilities.Length];
          FLogistic flogistic1 = new FLogistic();

         for (int i = 0; i < probabilities.Length; i++)
         {
             p1[i] = p.array[i][0];
             probabilities[i] = flogistic1.Logistic(p1[i]);
            residuals[i] = Target[i] - probabilities[i];
             for (int j = 0; j < normal[0].Length; j++)
                {
                    instead_of_diagonal[j][i] = transp.array[j][i] * probabilities[i] * (1 - probabilities[i]);
                }


            }
        diagonal = new Matrix(instead_of_diagonal);
        diagNorm = diagonal * Normal;
        QrDecomposition inverse = new QrDecomposition(diagNorm);
     // Inverting X^T W X at the final estimate gives the asymptotic covariance of beta; its
     // diagonal feeds the standard errors.
     Var_Covariance = inverse.Inverse();

       double[] loglikelihood=new double[normal.Length];
       maximumLikelihood=0;
           for (int i=0; i <loglikelihood.Length; i++)
           {
           // Bernoulli log-likelihood of each case; a probability of exactly 0 or 1 makes Math.Log
           // infinite and the total non-finite.
           loglikelihood[i] = Target_values[i] * Math.Log(probabilities[i]) + ((1 - Target_values[i]) * Math.Log(1 - probabilities[i]));
           maximumLikelihood += loglikelihood[i];

           }
           // Stored as -2 log-likelihood; four cases all at p = 0.5 give -2 * 4 * ln 0.5 ≈ 5.545.
           maximumLikelihood=-2 * maximumLikelihood;

         standard_error=new double[beta.Length];
         for (int i=0; i < standard_error.Length; i++)
         {

           standard_error[i] = Math.Sqrt(Var_Covariance.array[i][i]);
           

         }

         wald_statistics=new double[beta.Length];
         p_values=new double[beta.Length];
         double[] wald_statistics1=new double[beta.Length];
          ChiSquare chi=new ChiSquare(1);
         for (int i=0; i<beta.Length; i++)
         {

           // Wald z = beta / SE; its square is chi-square with one degree of freedom when beta is
           // 0, so z = 2 squares to 4, a p-value near 0.0455.
           wald_statistics[i] = beta[i] / standard_error[i];
         wald_statistics1[i]=Math.Pow(wald_statistics[i], 2);
        p_values[i]=Math.Abs( chi.PValue(wald_statistics1[i]));

         }

        }

        /// <summary>
        /// Defaults: intercept added, tolerance 0.0001, at most 20 iterations.
        /// </summary>
        public LogisticRegression(double[][] matrix, double[] Target)
            : this(matrix, Target, true, 0.0001, 20)
        {
        }
                
        
        /// <summary>
        /// Same as the full constructor with the intercept always added.
        /// </summary>
        public LogisticRegression(double[][] matrix, double[] Target, double tolerance, int iterations)
            : this(matrix, Target, true, tolerance, iterations)
        {
        }
        
               
        
        /// <summary>
        /// Returns the internal array itself, so caller edits change the stored probabilities;
        /// prediction returns the same array.
        /// </summary>
        public double[] getprobabilities()
        {
            return probabilities;
        }

        public double[] getresiduals()
        {
            return residuals;
        }
        public double[] getbetas()
        {
            return beta;
        }

        public double[] getWald()
        {
            return wald_statistics;
        }

        public double[] getWald_P_Values()
        {
            return p_values;
        }
        /// <summary>
        /// logistic(b)/(1-logistic(b)) equals e^b. With a constant, later entries use beta[0] +
        /// beta[i], the odds when that predictor is 1 and the others 0. For example, beta[0] = 0
        /// and beta[i] = ln 2 give 2.
        /// </summary>
        public double[] get_odds()
        {
            double[] odds = new double[beta.Length];
            int i;
            if (addconstant == false)
            {
                for (i = 0; i < beta.Length; i++)
                {
                    odds[i] =1/(1+Math.Exp(-beta[i] ))/(1 - 1/(1+Math.Exp(-beta[i] )));
                }
            }
            else
            {
            odds[0] = 1 / (1 + Math.Exp(-beta[0]))/ (1 - 1 / (1 + Math.Exp(-beta[0] )));
                for (i = 1; i < beta.Length; i++)
                {
                    odds[i] = 1 / (1 + Math.Exp(-(beta[0] + beta[i]))) / (1 - 1 / (1 + Math.Exp(-beta[0] - beta[i])));
                }
            }
            return odds;
            
        }
        
        /// <summary>
        /// Exponentiates each coefficient alone, so with a constant the entries past 0 are odds
        /// ratios rather than the odds get_odds returns.
        /// </summary>
        public double[] getodds()
        {
                double[] odds = new double[beta.Length];
                 for (int i = 0; i < beta.Length; i++)
                {
                    odds[i] = Math.Exp(beta[i] ); 
                }
            return odds;
            
        }
        
         public double getMAXIMUMlikelihood()
        {
            
            return maximumLikelihood;
        }
          public double getAIC()
          {
              // The penalty counts every design column, the constant included: 3 columns add 6.
              return maximumLikelihood + (2*normal[0].Length);
          }
          
          public double getBIC()
          {
              // k ln n penalty, with n the number of rows; 3 columns and 100 rows add about 13.8.
              return maximumLikelihood + ( normal[0].Length * Math.Log( normal.Length));
          }
          
          /// <summary>
          /// Square roots of the covariance diagonal, in beta order.
          /// </summary>
          public double[] Stderr()
        {
            return standard_error;
        }
          
          public double[] prediction()
          {
              return probabilities;
          }


    }
       
}
