/*
 * Holds one department record in ten properties. OptionVATClass uses the same enum that FP picks
 * from the codes "2" to "6" when selling.
 */
using DraveVex;
using System;

namespace DraveVex
{
    public class DepRes
    {
        public decimal Number { get; set; }
        public string Name { get; set; }
        public OptionVATClass OptionVATClass { get; set; }
        public decimal Turnover { get; set; }
        public decimal QtySold { get; set; }
        public decimal LastZrepNum { get; set; }
        public DateTime LastZrepDate { get; set; }
        public decimal Price { get; set; }
        public OptionDep OptionDep { get; set; }
        public decimal Category { get; set; }
    }
}
