using System;
 

namespace NRaphson
{
    public class FLogistic
    {
        public   double Logistic(double x)
        {
            double tstr = (double)1 / (1 + Math.Exp(-(x)));

            return tstr;
        }

    }
}
