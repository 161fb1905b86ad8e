/*
 * Lets Stop wait for work in flight: Call counts itself in and out around the delegate, and Stop
 * sets a stopping flag and waits on an event that is raised when that count reaches zero. It then
 * waits on the tasks list and calls Clear unless cancellation was requested. A caller's token is
 * linked to the internal source, which Dispose cancels before releasing the tasks and handles.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tools.Utilities.Async
{
	using Concurrent = System.Collections.Concurrent;

	public abstract class Controller : IController, IDisposable
	{
		static readonly ILog log = LogManager.GetLogger(typeof(Controller));

		/// <summary>
		/// Count of running Call bodies; Stop adds one of its own while it creates the event.
		/// </summary>
		int registered = 0;
		protected volatile bool stopping = false;
		volatile ManualResetEventSlim resetEvent = null;

		void IncRef()
		{
			int newVal = Interlocked.Increment(ref this.registered);
			log.DebugFormat("incRef: {0}", newVal);
		}

		void DecRef()
		{
			int newVal = Interlocked.Decrement(ref this.registered);
			log.DebugFormat("decRef: {0}", newVal);
			if (newVal < 1 && this.resetEvent != null)
				this.resetEvent.Set();
		}

		protected CancellationTokenSource cts = new CancellationTokenSource();
		CancellationTokenRegistration ctr;

		protected Controller(CancellationToken cancellationToken)
		{
			this.ctr = cancellationToken.Register(cts.Cancel);
		}

		protected T Call<T>(Func<CancellationToken, T> func)
		{
			if (this.stopping || this.cts.IsCancellationRequested) return default(T);
			this.IncRef();
			try
			{
				// Rechecked after the increment, so work that got past the first check still stops
				// once Stop has raised the flag.
				if (this.stopping || this.cts.IsCancellationRequested) return default(T);
				return func(this.cts.Token);
			}
			finally { this.DecRef(); }
		}

		protected T Call<T>(Func<T> func) => Call(t => func());
		protected void Call(Action<CancellationToken> action) => Call<bool>(t => { action(t); return false; });
		protected void Call(Action action) => Call(t => action());

		protected List<Task> tasks = new List<Task>();

		protected virtual void Clear()
		{
		}
		
		public virtual void Stop(bool cancel = false)
		{
			if (cancel) this.cts.Cancel();

			if (this.stopping) return;
			lock (this)
			{
				if (this.stopping) return;
				this.stopping = true;
			}

			// Stop's own reference keeps the count above zero until the event exists; the DecRef
			// below then sets the event at once if nothing is running.
			this.IncRef();

			ManualResetEventSlim waitEvent = this.resetEvent = new ManualResetEventSlim();

			try
			{
				this.DecRef();
				this.resetEvent.Wait();
			}
			finally
			{
				if (waitEvent != null)
					waitEvent.Dispose();
			}

			Task.WaitAll(this.tasks.ToArray());
			
			// Dispose arrives here with cancellation requested, so Clear is skipped on that path.
			if (cts.IsCancellationRequested) return;

			this.Clear();
		}
		
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		bool disposed = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					try
					{
						this.Stop(true);
					}
					finally
					{
						this.tasks.ForEach(t => t.Dispose());
						try { this.ctr.Dispose(); } catch (ObjectDisposedException ex) { log.Debug(ex); }
						this.cts.Dispose();
					}
				}

				this.disposed = true;
			}
		}

		~Controller()
		{
			this.Dispose(false);
		}
	}
}
