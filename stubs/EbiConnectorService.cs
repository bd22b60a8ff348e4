// Stand-in for the maker's connector to the EBI platform, which can't be had here. Folders under
// EBI/ in the program's folder stand for the platform: reports are written to EBI/Reports, and
// files waiting in EBI/<kind>/Inbox are imported by moving them to EBI/<kind>/Imported.
using System;
using System.IO;
using EBI.Common;

namespace EBI.Connector
{
    public class ExportSettings
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }

    public class EbiConnectorService
    {
        private static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EBI");
        private readonly string _version;

        public EbiConnectorService(string version)
        {
            _version = version;
            ExportSettings = new ExportSettings();
        }

        public ExportSettings ExportSettings { get; private set; }

        public void Export()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Root, "Reports")).FullName;
            string name = String.Format("report_{0:yyyyMMddHHmmss}_{1:yyyyMMddHHmmss}.txt", ExportSettings.DateFrom, ExportSettings.DateTo);
            File.WriteAllText(Path.Combine(folder, name), String.Format("Connector {0}{3}From {1:o}{3}To {2:o}{3}",
                _version, ExportSettings.DateFrom, ExportSettings.DateTo, Environment.NewLine));
        }

        public void ImportOrders()
        {
            Import("Orders");
        }

        public void ImportASKs()
        {
            Import("ASKs");
        }

        private static void Import(string kind)
        {
            string inbox = Directory.CreateDirectory(Path.Combine(Root, kind, "Inbox")).FullName;
            string imported = Directory.CreateDirectory(Path.Combine(Root, kind, "Imported")).FullName;
            foreach (string file in Directory.GetFiles(inbox))
            {
                EbiLogger.Info(String.Format("Import {0}: {1}", kind, Path.GetFileName(file)));
                File.Move(file, Path.Combine(imported, Path.GetFileName(file)));
            }
        }
    }
}
