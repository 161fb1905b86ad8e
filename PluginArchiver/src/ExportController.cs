using System;
using System.Collections.Concurrent;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using log4net;
// A using of the namespace Tools.AsyncProcessing does not make its child namespace
// AsyncProcessing nameable as "AsyncProcessing."; an alias does.
using AsyncProcessing = Tools.AsyncProcessing.AsyncProcessing;
using Tools.Utilities.Async;

namespace PluginArchiver
{
  /// <summary>
  /// Queues creators and passes them in batches to an asynchronous processor.
  /// </summary>
  public class ExportController : Controller, IExportController
  {
    private readonly static ILog log = LogManager.GetLogger(typeof(ExportController));
    private BlockingCollection<IZipStoreCreator> toExports;
    private AsyncProcessing.IAsyncProcessor<IZipStoreCreator> exportProcessor;
    private bool disposedValue;

    /// <summary>
    /// Up to count stores export at once. An export error goes to callback; when it answers true
    /// the controller is cancelled, so queued stores are left and Enqueue refuses new ones.
    /// </summary>
    public ExportController(int count, Func<Exception, bool> callback, CancellationToken cancellationToken) : base(cancellationToken) {
      toExports = new BlockingCollection<IZipStoreCreator>();
      exportProcessor = new AsyncProcessing.AsyncProcessor<IZipStoreCreator>(count, Export, cts.Token);
      // Cancelled rather than Stop(): the handler runs inside the processor's task, which Stop
      // waits for.
      exportProcessor.Error += (sender, e) => {
        if (callback(e.Exception)) {
          cts.Cancel();
        }
      };
      tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(Clearer, System.Threading.Tasks.TaskCreationOptions.LongRunning));
    }

    /// <summary>
    /// Synchronous path: export, then delete the working directory.
    /// </summary>
    public static void Export(IZipStoreCreator zipStoreCreator) {
      try {
        zipStoreCreator.Export();
      }
      finally {
        zipStoreCreator.Delete();
      }
    }

    protected override void Clear() {
      IZipStoreCreator zipStoreCreator;
      if (toExports.TryTake(out zipStoreCreator)) {
        do {
          // Cancellation stops the batch; an item already taken at that point is not passed on.
          if (this.cts.IsCancellationRequested) {
            break;
          }
          exportProcessor.Add(zipStoreCreator);
        } while (toExports.TryTake(out zipStoreCreator));
      }
    }

    private void Clearer() {
      while (true) {
        try {
          // Polls about once a second until stopping or cancellation; errors are logged so the
          // loop keeps running.
          if (stopping || cts.Token.WaitHandle.WaitOne(999)) {
            break;
          }
          Clear();
        }
        catch (Exception e) {
          log.Error($"ExportController.Clearer() Error:", e);
        }
      }
    }

    public override void Stop(bool cancel = false) {
      base.Stop(cancel);
      exportProcessor.Stop(cancel);
    }

    public bool Enqueue(IZipStoreCreator zipStoreCreator) {
      // Returns false once stopping, so callers know the item was not queued.
      if (stopping) {
        return false;
      }
      return Call(() => {
        toExports.Add(zipStoreCreator);
        return true;
      });
    }

    protected override void Dispose(bool disposing) {
      if (!disposedValue) {
        if (disposing) {
          exportProcessor.Dispose();
        }
        disposedValue = true;
      }
      base.Dispose(disposing);
    }
  }
}
