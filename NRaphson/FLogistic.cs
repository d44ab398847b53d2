/*
 * Maps any real x to 1/(1+e^-x), a value strictly between zero and one.
 */
using System;
 

namespace NRaphson
{
    public class FLogistic
    {
        public   double Logistic(double x)
        {
            return 1 / (1 + Math.Exp(-x));
        }

    }
}
