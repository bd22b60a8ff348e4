/*
 * These tests run the service through a subclass that exposes its start and stop. Each test first
 * writes a configuration that is due in the current minute and clears the log, then checks the log
 * text or the reloaded configuration. Because the licence check shown always returns false, an
 * export or import that comes due is expected to be refused, and LastExportDate is expected to
 * stay unchanged. Configure must run before RunService, because RunService reads the log the
 * service has written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EBI.Common;
using EBI.Common.Helpers;
using GalviNor;
using Xunit;

// The configuration and the log are static and live in one folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalviNor.Tests
{
    public class EbiServiceTests
    {
        /// <summary>
        /// A fixed earlier date is written as LastExportDate, so the tests can tell whether an
        /// export moved it.
        /// </summary>
        private static readonly DateTime LastExport = new DateTime(2026, 12, 1, 6, 0, 0);

        private class TestService : EbiService
        {
            public void CallOnStart() { OnStart(new string[0]); }
            public void CallOnStop() { OnStop(); }
        }

        // Writes a configuration due this minute, with the given flags, and clears the log.
        private static DateTime Configure(bool export, bool import)
        {
            DateTime now = DateTime.Now;
            // After second 55 this sleeps into the next minute; at second 57 it sleeps 4 seconds
            // and lands at second 1, so the hour and minute written stay current through a run of
            // up to two seconds.
            if (now.Second > 55)
            {
                Thread.Sleep(TimeSpan.FromSeconds(61 - now.Second));
                now = DateTime.Now;
            }
            new EbiConfiguration
            {
                ConnectorVersion = "1.0",
                IsAutomatReportsExport = export,
                IsAutomatOrdersImport = import,
                ExportDays = new List<DayOfWeek> { now.DayOfWeek },
                ReportExportHour = now.Hour,
                ReportExportMinute = now.Minute,
                LastExportDate = LastExport,
                AutomatImportInterval = 15
            }.SaveToFile();
            // Deleting the log makes the later read see only this test's lines.
            File.Delete(EbiLogger.FilePath);
            return now;
        }

        private static string RunService(int seconds)
        {
            var service = new TestService();
            service.CallOnStart();
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            service.CallOnStop();
            // The log is read after OnStop, so the stop line is included.
            return File.ReadAllText(EbiLogger.FilePath);
        }

        [Fact]
        public void StartAndStopAreLogged()
        {
            Configure(false, false);
            string log = RunService(1);
            Assert.Contains("Usługa RALSAVEL Ebi została uruchomiona.", log);
            Assert.Contains("Usługa RALSAVEL Ebi została zatrzymana.", log);
        }

        [Fact]
        public void StartWithoutConfigurationThrowsAndIsLogged()
        {
            Configure(false, false);
            File.Delete(EbiConf.FilePath);
            // With the configuration file gone, start is expected to throw and still to have
            // logged its failure.
            Assert.ThrowsAny<Exception>(() => new TestService().CallOnStart());
            Assert.Contains("Błąd w OnStart – nie można uruchomić usługi", File.ReadAllText(EbiLogger.FilePath));
        }

        [Fact]
        public void ExportDueNowIsBlockedByLicence()
        {
            Configure(true, false);
            string log = RunService(2);
            Assert.Contains("Eksport zablokowany – licencja nieważna: ", log);
            EbiConf.LoadFromFile();
            Assert.Equal(LastExport, EbiConf.Configuration.LastExportDate);
        }

        [Fact]
        public void ImportIsBlockedByLicenceAtOnce()
        {
            Configure(false, true);
            Assert.Contains("Import zablokowany – licencja nieważna: ", RunService(1));
        }

        [Fact]
        public void WithBothOffNeitherLoopRuns()
        {
            Configure(false, false);
            string log = RunService(2);
            Assert.DoesNotContain("Eksport", log);
            Assert.DoesNotContain("Import", log);
        }

        [Fact]
        public void ExportRangeRunsFromLastExportToNow()
        {
            Configure(true, true);
            EbiConf.LoadFromFile();
            DateTime before = DateTime.Now;
            ExportRange range = ExportRangeHelper.GetExportDateRange();
            Assert.Equal(LastExport, range.Begin);
            Assert.InRange(range.End, before, DateTime.Now);
        }

        [Fact]
        public void SavedConfigurationLoadsBack()
        {
            DateTime now = Configure(true, true);
            EbiConf.LoadFromFile();
            // This stores the time captured earlier, so the XML round trip of a DateTime and of
            // the day list can be compared after reloading.
            EbiConf.Configuration.LastExportDate = now;
            EbiConf.Configuration.SaveToFile();
            EbiConf.LoadFromFile();
            Assert.Equal(now, EbiConf.Configuration.LastExportDate);
            Assert.Equal(new List<DayOfWeek> { now.DayOfWeek }, EbiConf.Configuration.ExportDays);
        }
    }
}
