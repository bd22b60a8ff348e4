using System;

namespace EBI.Common.Helpers
{
    public class ExportRange
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }

    public static class ExportRangeHelper
    {
        /// <summary>
        /// The range from the last successful export to now, so that a failed export is covered by the next one.
        /// </summary>
        public static ExportRange GetExportDateRange()
        {
            return new ExportRange { Begin = EbiConf.Configuration.LastExportDate, End = DateTime.Now };
        }
    }
}
