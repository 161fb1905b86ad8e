/*
 * Contract for a disposable controller that accepts zip store creators through Enqueue, which
 * returns a bool.
 */
using System;

namespace PluginArchiver
{
	public interface IExportController : Tools.Utilities.Async.IController, IDisposable
	{
		bool Enqueue(IZipStoreCreator zipStoreCreator);
	}
}
