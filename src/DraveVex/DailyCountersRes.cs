/*
 * Holds three decimal counters and one DateTime value, with no logic.
 */
using System;

namespace DraveVex
{
    public class DailyCountersRes
    {
        public decimal NoRep { get; set; }
        public decimal NoLastFMBlock { get; set; }
        public decimal NoEJ { get; set; }

        public DateTime DateTime { get; set; }
    }
}
