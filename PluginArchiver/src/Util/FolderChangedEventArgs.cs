/*
 * Event arguments that carry one SyncFolder, set by whoever raises the event.
 */
using System;
using System.Collections.Concurrent;
using Archive.Data;
using log4net;
using PluginArchiver.Configuration;
using Tools.Utilities;
using Tools.Utilities.Async;
using Tools.Utilities.Util;

namespace PluginArchiver.Util
{
  public class FolderChangedEventArgs : EventArgs  {
    public SyncFolder SyncFolder { get; set; }
  }
}
