using System;
using System.Threading;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
	/// <summary>Summary description for LocalTimeSource.</summary>

	public class LocalTimeSource : ITimeSource
	{
		/// <summary>
		/// Refresh period in milliseconds; readers may see a time up to about this old.
		/// </summary>
		private const int DEFAULT_GRANURALITY_FOR_TIMER_UPDATE = 200;

		public LocalTimeSource()
		{
			d_currentTime = DateTime.Now;
			// Period -1 fires once; each callback schedules the next timer, which gives a
			// repeating refresh.
			d_timer = new Timer(new TimerCallback(invokeCB), this, DEFAULT_GRANURALITY_FOR_TIMER_UPDATE, -1);
		}

		private void invokeCB(Object state)
		{
			// The same lock as the readers, so a DateTime is never read while half written.
			lock(this)
			{
				d_currentTime = DateTime.Now;
			}
			d_timer = new Timer(new TimerCallback(invokeCB), this, DEFAULT_GRANURALITY_FOR_TIMER_UPDATE, -1);
		}

		public long currentTimeMillis()
		{
			// need to convert datetime ticks to unix time since the origin for csharp datetime 
			// is January 1st, 0001

			long ret;

			lock(this)
			{
				// 621355968000000000 is the tick count at the Unix epoch; dividing by 10000 turns
				// 100 ns ticks into milliseconds. Kind is ignored, so the result is local time,
				// not UTC.
				ret = (d_currentTime.Ticks - 621355968000000000L) / 10000L;
			}
			return ret;
		}

		public DateTime getDateTime()
		{
			DateTime ret;
			lock(this) 
			{
				ret = d_currentTime;
			}
			return ret;
		}

		private DateTime d_currentTime;

		private Timer d_timer;
	}
}
