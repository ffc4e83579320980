/*
 * Runs a callback once, after a delay, on the Xamarin.Forms device timer, unless Stop is called
 * first. Start captures the current cancellation source. Stop atomically swaps in a fresh source
 * and then cancels the old one, so a later Start is not affected by an earlier Stop.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaTimer
	{
		private readonly TimeSpan timespan;
		private readonly Action callback;
		private CancellationTokenSource cancellation;

		public WeldeliaTimer(TimeSpan timespan, Action callback)
		{
			this.timespan = timespan;
			this.callback = callback;
			this.cancellation = new CancellationTokenSource();
		}

		public void Start()
		{
			CancellationTokenSource cts = this.cancellation; // safe copy
			Device.StartTimer(this.timespan, () =>
			 {
				 try
				 {

					 // This is checked when the timer fires, so Stop only prevents callbacks that
					 // have not run yet.
					 if (cts.IsCancellationRequested)
						 return false;
					 this.callback.Invoke();
				 }
				 catch (Exception ex)
				 {
					 ErrorHelper.TratarErro(this, "StartTimer", ex);
				 }
				 // Returning false tells Device.StartTimer not to fire again.
				 return false; // or true for periodic behavior
			 });
		}

		public void Stop()
		{
			Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel();
		}
	}
}
