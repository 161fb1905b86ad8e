/*
 * Base for throttled checks: converts UTC times to whole seconds counted from a fixed instant, and
 * runs an action only when a condition holds both before and inside a lock on the instance.
 */
using System;

namespace Tools.Utilities.Checker
{
	public abstract class Checker
	{
		static readonly DateTime offset = new DateTime(1999, 9, 9, 9, 9, 9, DateTimeKind.Utc);

		protected static uint GetTotalSeconds(DateTime date) => (uint)(date.Subtract(offset).TotalSeconds);

		protected static uint GetTotalSeconds() => GetTotalSeconds(DateTime.UtcNow);

		public bool Check(Func<bool> check, Action action = null)
		{
			if (check())
			{
				lock (this)
				{
					if (check())
					{
						if (action != null) action();
						return true;
					}
				}
			}
			return false;
		}
	}
}
