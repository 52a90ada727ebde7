/*
 * Pairs a loaded build description with the time it was last used.
 */
using System;

namespace EldeRen.Builder
{
	public class StateCacheItem
	{
		public DateTime LastHit;
		public ObjectBuildDescription State;
		public StateCacheItem(DateTime lastHit, ObjectBuildDescription state)
		{
			LastHit = lastHit;
			State = state;
		}
	}
}
