/*
 * Bundles a counter and a System.Threading.Timer into one mutable state object.
 */
using System.Threading;

namespace Zalnevan.Droid.Services
{
	public class TimerExampleState
	{
		public int Counter { get; set; }
		public Timer Timer { get; set; }
	}
}
