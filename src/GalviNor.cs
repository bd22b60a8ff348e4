/*
 * Runs as a Windows service with two background threads. One thread polls every second and runs a
 * report export at a configured weekday, hour and minute. The other repeatedly imports orders and
 * ASKs at a configured interval. OnStart loads the configuration and creates the one connector
 * both threads share, then starts them. The shared canContinue flag ends both loops, and OnStop
 * also aborts the threads.
 */
using EBI.Common;
using EBI.Common.Helpers;
using EBI.Connector;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace GalviNor
{
  public class GalviNor : ServiceBase
  {
    private string serviceVersion = typeof(GalviNor).Assembly.ImageRuntimeVersion;
    private Thread workerExport;
    private Thread workerImport;
    private bool canContinue;
    private EbiConnectorService _connector;
    private IContainer components;

    public GalviNor() => this.InitializeComponent();

    protected override void OnStart(string[] args)
    {
      EbiConf.LoadFromFile();
      this._connector = new EbiConnectorService(EbiConf.Configuration.ConnectorVersion);
      this.workerExport = new Thread(new ThreadStart(this.DoExport));
      this.workerImport = new Thread(new ThreadStart(this.DoImport));
      try
      {
        this.canContinue = true;
        this.workerExport.Start();
        // The import thread starts only when automatic order import is enabled; otherwise
        // workerImport is created but never started.
        if (!EbiConf.Configuration.IsAutomatOrdersImport)
          return;
        this.workerImport.Start();
      }
      catch (Exception ex)
      {
        EbiLogger.Error("Error starting service", ex);
      }
    }

    protected override void OnStop()
    {
      // Clearing the flag alone would let a thread finish its current sleep first, up to the whole
      // import interval, so the threads are also aborted.
      this.canContinue = false;
      try
      {
        this.workerExport.Abort();
        this.workerImport.Abort();
      }
      catch (Exception ex)
      {
        EbiLogger.Error("Error stop service", ex);
      }
    }

    public void DoExport()
    {
      // Starting at MinValue makes the gap since the last firing huge, so the first matching
      // minute always fires.
      DateTime fired = DateTime.MinValue;
      while (this.canContinue)
      {
        if (EbiConf.Configuration.IsAutomatReportsExport)
        {
          DateTime now = DateTime.Now;
          // Fires at the first one-second poll in the configured minute, on one of the configured
          // weekdays; the more-than-one-minute gap since fired keeps the later polls from firing.
          if (EbiConf.Configuration.ExportDays.Contains(now.DayOfWeek) && now.Hour == EbiConf.Configuration.ReportExportHour && now.Minute == EbiConf.Configuration.ReportExportMinute && (now - fired).TotalMinutes > 1)
          {
            fired = now;
            DateTime begin = ExportRangeHelper.GetExportDateRange().Begin;
            DateTime end = ExportRangeHelper.GetExportDateRange().End;
            try
            {
              EbiLogger.Info(string.Format("Start automatic export (from {0} to {1})...", begin, end));
              // The date range is written onto the shared connector's settings before Export is
              // called.
              this._connector.ExportSettings.DateFrom = begin;
              this._connector.ExportSettings.DateTo = end;
              this._connector.Export();
              // Reached only if Export did not throw; after a failure, fired still blocks retries
              // that minute, so the next attempt waits for the next matching day and time.
              EbiConf.Configuration.LastExportDate = now;
              EbiConf.Configuration.SaveToFile();
              EbiLogger.Trace("End automatic export");
            }
            catch (Exception ex)
            {
              EbiLogger.Error("Error automatic export", ex);
            }
          }
        }
        Thread.Sleep(1000);
      }
    }

    public void DoImport()
    {
      while (this.canContinue)
      {
        try
        {
          this._connector.ImportOrders();
          this._connector.ImportASKs();
        }
        catch (Exception ex)
        {
          EbiLogger.Error("Error automatic import", ex);
        }
        // The interval counts in minutes and applies after failed passes too; for example, 15
        // gives a 15-minute pause between passes.
        Thread.Sleep(TimeSpan.FromMinutes(Convert.ToDouble(EbiConf.Configuration.AutomatImportInterval)));
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent() => this.ServiceName = "RALSAVEL Ebi Service";
  }
}
