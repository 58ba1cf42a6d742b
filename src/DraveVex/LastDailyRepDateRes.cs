/*
 * Holds one DateTime and two decimal numbers, with no logic.
 */
using System;

namespace DraveVex
{
    public class LastDailyRepDateRes
	{
		public DateTime LastZDailyReportDate { get; set; }
        public decimal NoLastZDailyReport { get; set; }
        public decimal NoLastRAMReset { get; set; }
	}
}
