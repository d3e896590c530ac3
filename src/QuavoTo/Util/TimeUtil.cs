using System;

namespace QuavoTo
{
	public static class TimeUtil
	{
		/// <summary>Now, in whole seconds since 1970-01-01 UTC.</summary>
		public static long SecondsSinceEpoch
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		}
	}
}
