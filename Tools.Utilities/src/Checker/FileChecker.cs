/*
 * Reacts to changes in a file's last-write time and looks at the file at most once per throttle
 * window of the base class. FileChecker<T> caches an object built from the file when the file
 * changes, and writes or deletes the file on Set; XFileChecker does the same for XML documents.
 */
using System;
using System.IO;
using Tools.Utilities.FileHandling;
using Tools.Utilities.Util;

namespace Tools.Utilities.Checker
{
	public class FileChecker : ElapsedChecker
	{
		/// <summary>
		/// Last-write time seen, in seconds; kept apart from the base class's throttle time.
		/// </summary>
		uint totalSeconds;
		FileInfo file;

		public FileInfo File => this.file;
		public bool Exists
		{
			get
			{
				if (this.file.Exists) return true;
				file.Refresh();
				return this.file.Exists;
			}
		}

		public FileChecker(FileInfo file) : base(2)
		{
			this.file = file;
		}

		public FileChecker(string path)
			: this(new FileInfo(path))
		{
		}

		public bool Check(Action<FileInfo> action = null)
		{
			bool retval = false;
			// The lambda takes no arguments, so this is the base's throttled Check, and the file
			// is refreshed only after the window has passed.
			base.Check(() =>
			{
				this.file.Refresh();
				if (this.file.Exists)
				{
					uint total = GetTotalSeconds(this.file.LastWriteTimeUtc);
					// Requires the write time to move more than one second past the time already
					// recorded.
					if (total > this.totalSeconds + 1)
					{
						if (action != null) action(this.file);
						this.totalSeconds = total;
						retval = true;
					}
				}
			});
			return retval;
		}

		public void Sync(Action<FileInfo> action = null)
		{
			lock (this)
			{
				if (action != null) action(this.file);
				this.file.Refresh();
				if (this.file.Exists)
					this.totalSeconds = GetTotalSeconds(this.file.LastWriteTimeUtc);
			}
		}
	}

	public class FileChecker<T> : FileChecker
	{
		T obj;

		public FileChecker(FileInfo file) : base(file) { }
		public FileChecker(string path) : base(path) { }

		public T Get(Func<FileInfo, T> create)
		{
			this.Check(f =>
			{
				if (f.Exists) this.obj = create(f);
			});
			return obj;
		}

		public void Set(Action<FileInfo, T> action, T obj)
		{
			this.Sync(f =>
			{
				this.obj = obj;
				// A null object deletes the file instead of writing it; delete failures are
				// ignored.
				if (obj != null) action(f, obj);
				else if (f.Exists)
				{
					try { FileHandler.TryDelete(f); } catch { }
				}
			});
		}
	}

	public class XFileChecker : FileChecker<System.Xml.Linq.XDocument>
	{
		public XFileChecker(FileInfo file) : base(file) { }

		public XFileChecker(string path) : base(path) { }

		public System.Xml.Linq.XDocument Get()
			=> base.Get(FileUtil.TryLoadXDoc);

		public void Set(System.Xml.Linq.XDocument xDoc)
			=> base.Set((f, x) => FileUtil.TrySave(x, f), xDoc);
	}
}
