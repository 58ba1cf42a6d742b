using System;
using System.Globalization;

namespace FoPrintCsarp
{
    public static class ConvertUtil
    {
        // DecimalFromString - converte string la decimal folosind punct ca separator decimal
        public static decimal ToDecimal(string valoare)
        { 
            CultureInfo inv = CultureInfo.InvariantCulture;
            return Convert.ToDecimal(valoare, inv);
        }
        public static decimal ToDecimal(int valoare)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            return Convert.ToDecimal(valoare, inv); 
        }
        public static decimal ToDecimal(decimal valoare)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            return Convert.ToDecimal(valoare, inv);
        }
        public static decimal ToDecimal(object valoare)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            return Convert.ToDecimal(valoare,inv); 
        }
        public static decimal ToDecimal(string valoare,  IFormatProvider iff)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            return Convert.ToDecimal(valoare, inv);
        }
    }
}
