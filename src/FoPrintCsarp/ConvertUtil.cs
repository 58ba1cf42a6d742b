/*
 * Wraps Convert.ToDecimal for string, int, decimal and object inputs and always parses with the
 * invariant culture, so a dot is the decimal separator whatever the machine locale.
 */
using System;
using System.Globalization;

namespace FoPrintCsarp
{
    public static class ConvertUtil
    {
        // DecimalFromString - converte string la decimal folosind punct ca separator decimal
        public static decimal ToDecimal(string valoare)
        { 
            // A null string gives 0, and a comma is read as a group separator, so "12,50" parses
            // as 1250.
            return Convert.ToDecimal(valoare, CultureInfo.InvariantCulture);
        }
        public static decimal ToDecimal(int valoare)
        {
            return Convert.ToDecimal(valoare, CultureInfo.InvariantCulture); 
        }
        public static decimal ToDecimal(decimal valoare)
        {
            return Convert.ToDecimal(valoare, CultureInfo.InvariantCulture);
        }
        public static decimal ToDecimal(object valoare)
        {
            return Convert.ToDecimal(valoare, CultureInfo.InvariantCulture); 
        }
        public static decimal ToDecimal(string valoare,  IFormatProvider iff)
        {
            return Convert.ToDecimal(valoare, CultureInfo.InvariantCulture);
        }
    }
}
