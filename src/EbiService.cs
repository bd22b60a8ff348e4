/*
 * Runs as a Windows service with two background loops that share one connector and one
 * cancellation source. The export loop always starts and runs a report export at a configured
 * weekday, hour and minute. The import loop starts only when enabled in configuration and pulls
 * orders and ASKs at a fixed interval. OnStart builds the connector before starting either task,
 * and OnStop cancels the token, waits briefly for each task, then drops the connector.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using EBI.Connector;
using EBI.Common;
using EBI.Common.Helpers;
using EBI.Common.LicenceValid;

namespace GalviNor
{
    public class EbiService : ServiceBase
    {
        /// <summary>
        /// Shared by both loops; cancelling it in OnStop ends their delays and their loop
        /// conditions.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private Task _exportTask;
        private Task _importTask;
        /// <summary>
        /// Created in OnStart before the tasks start, then called from both loops on their own
        /// threads.
        /// </summary>
        private EbiConnectorService _connector;
        private System.ComponentModel.IContainer components = null;

        public EbiService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Configuration must be loaded first because the connector is built from its
                // ConnectorVersion.
                EbiConf.LoadFromFile();
                _connector = new EbiConnectorService(EbiConf.Configuration.ConnectorVersion);

                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Whether this loop actually exports is decided on every tick from the current
                // configuration.
                _exportTask = Task.Run(() => RunExportLoopAsync(token), token);

                if (EbiConf.Configuration.IsAutomatOrdersImport)
                {
                    _importTask = Task.Run(() => RunImportLoopAsync(token), token);
                }

                EbiLogger.Info("Usługa RALSAVEL Ebi została uruchomiona.");
            }
            catch (Exception ex)
            {
                EbiLogger.Error("Błąd w OnStart – nie można uruchomić usługi", ex);
                // Bez propagacji wyjątku nie spowoduje natychmiastowego zatrzymania usługi
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }

                if (_exportTask != null)
                {
                    // Wait returns false after five seconds without throwing, so a task still
                    // running is not waited for further; a faulted or canceled task makes Wait
                    // throw AggregateException, handled below.
                    _exportTask.Wait(TimeSpan.FromSeconds(5));
                }

                if (_importTask != null)
                {
                    _importTask.Wait(TimeSpan.FromSeconds(5));
                }

                EbiLogger.Info("Usługa RALSAVEL Ebi została zatrzymana.");
            }
            catch (AggregateException ae)
            {
                foreach (var inner in ae.InnerExceptions)
                {
                    EbiLogger.Error("Błąd podczas zatrzymywania usługi", inner);
                }
            }
            catch (Exception ex)
            {
                EbiLogger.Error("Błąd ogólny w OnStop", ex);
            }
            finally
            {
                _connector = null;
            }
        }

        private async Task RunExportLoopAsync(CancellationToken token)
        {
            // MinValue lets the first matching minute fire; afterwards this holds the time of the
            // last export attempt.
            DateTime fired = DateTime.MinValue;
            string error;

            while (!token.IsCancellationRequested)
            {
                if (EbiConf.Configuration.IsAutomatReportsExport)
                {
                    DateTime now = DateTime.Now;
                    // The loop polls once a second, so a matching minute is seen about sixty
                    // times, and the more-than-one-minute gap lets only its first tick fire. For
                    // example, after firing at 06:30:00 the gap check stays false until 06:31:00,
                    // when the minute no longer matches.
                    bool isExportTime =
                        EbiConf.Configuration.ExportDays.Contains(now.DayOfWeek)
                        && now.Hour == EbiConf.Configuration.ReportExportHour
                        && now.Minute == EbiConf.Configuration.ReportExportMinute
                        && (now - fired).TotalMinutes > 1;

                    if (isExportTime)
                    {
                        // fired is not updated on this path, so an invalid licence is logged on
                        // every tick of the matching minute.
                        if (!LicenceChecker.IsLicenceValid(out error))
                        {
                            EbiLogger.Info("Eksport zablokowany – licencja nieważna: " + error);
                        }
                        else
                        {
                            ExportRange period = ExportRangeHelper.GetExportDateRange();
                            try
                            {
                                EbiLogger.Info(String.Format("Start automatic export (from {0} to {1})...", period.Begin, period.End));

                                _connector.ExportSettings.DateFrom = period.Begin;
                                _connector.ExportSettings.DateTo = period.End;
                                _connector.Export();

                                // Stored and saved only when Export returns without throwing.
                                EbiConf.Configuration.LastExportDate = now;
                                EbiConf.Configuration.SaveToFile();
                                EbiLogger.Trace("End automatic export");
                            }
                            catch (Exception ex)
                            {
                                EbiLogger.Error("Błąd podczas automatycznego eksportu", ex);
                            }

                            // Set after success or failure alike, so a failed export is not
                            // retried within the same minute.
                            fired = now;
                        }
                    }
                }

                try
                {
                    // Cancellation makes Delay throw TaskCanceledException, which ends the loop at
                    // once instead of after the full delay.
                    await Task.Delay(1000, token);
                }
                catch (TaskCanceledException)
                {
                    // wyjscie z pętli przy anulowaniu
                    break;
                }
            }
        }

        private async Task RunImportLoopAsync(CancellationToken token)
        {
            // Read once when the loop starts; a value of 15 gives a 15-minute pause between
            // passes.
            TimeSpan interval = TimeSpan.FromMinutes(Convert.ToDouble(EbiConf.Configuration.AutomatImportInterval));

            string error;

            while (!token.IsCancellationRequested)
            {
                // The first pass runs as soon as the loop starts, before any delay.
                if (!LicenceChecker.IsLicenceValid(out error))
                {
                    EbiLogger.Info("Import zablokowany – licencja nieważna: " + error);
                }
                else
                {
                    try
                    {
                        // Orders are imported before ASKs; if ImportOrders throws, ImportASKs is
                        // skipped for that pass.
                        _connector.ImportOrders();
                        _connector.ImportASKs();
                    }
                    catch (Exception ex)
                    {
                        EbiLogger.Error("Błąd podczas automatycznego importu", ex);
                    }
                }

                try
                {
                    await Task.Delay(interval, token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "RALSAVEL Ebi Service";
        }
    }
}
