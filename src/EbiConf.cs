using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EBI.Common
{
    /// <summary>
    /// Holds the service's configuration, read from EbiConf.xml in the program's folder.
    /// </summary>
    public static class EbiConf
    {
        public static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EbiConf.xml");

        public static EbiConfiguration Configuration { get; private set; }

        public static void LoadFromFile()
        {
            using (var stream = File.OpenRead(FilePath))
            {
                Configuration = (EbiConfiguration)new XmlSerializer(typeof(EbiConfiguration)).Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// Settings of the export and import loops, stored as XML.
    /// </summary>
    public class EbiConfiguration
    {
        public string ConnectorVersion { get; set; }
        public bool IsAutomatReportsExport { get; set; }
        public bool IsAutomatOrdersImport { get; set; }
        public List<DayOfWeek> ExportDays { get; set; }
        public int ReportExportHour { get; set; }
        public int ReportExportMinute { get; set; }
        public DateTime LastExportDate { get; set; }
        // Minutes between two imports.
        public int AutomatImportInterval { get; set; }

        public void SaveToFile()
        {
            using (var stream = File.Create(EbiConf.FilePath))
            {
                new XmlSerializer(typeof(EbiConfiguration)).Serialize(stream, this);
            }
        }
    }
}
