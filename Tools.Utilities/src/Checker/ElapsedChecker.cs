/*
 * Runs an action only when more than diffSeconds have passed since the last run or Sync, and tests
 * again under the lock so that concurrent callers fire it once.
 */
using System;

namespace Tools.Utilities.Checker
{
	public class ElapsedChecker : Checker
	{
		volatile uint totalSeconds;
		uint diffSeconds;

		public ElapsedChecker(uint diffSeconds = 2)
		{
			this.diffSeconds = diffSeconds;
		}

		public bool Check(Action action = null)
		{
			uint total = GetTotalSeconds();
			// Strict test: with diffSeconds 2 and a last run at 100, a time of 102 fails and 103
			// passes.
			if (total - this.totalSeconds > this.diffSeconds)
			{
				lock (this)
				{
					if (total - this.totalSeconds > this.diffSeconds)
					{
						if (action != null) action();
						this.totalSeconds = total;
						return true;
					}
				}
			}
			return false;
		}

		public void Sync(Action action = null)
		{
			lock (this)
			{
				if (action != null) action();
				this.totalSeconds = GetTotalSeconds();
			}
		}
	}
}
