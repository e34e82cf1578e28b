using System.Diagnostics;

/// <summary>Times a span on the high-resolution clock: started, then stopped to read its length.</summary>
public class FHighPerfTimer
{
	readonly Stopwatch mStopwatch = new Stopwatch();

	public static FHighPerfTimer CreateAndStart()
	{
		FHighPerfTimer timer = new FHighPerfTimer();
		timer.mStopwatch.Start();
		return timer;
	}

	public void Stop() { mStopwatch.Stop(); }

	/// <summary>The milliseconds timed so far (0 until started).</summary>
	public double DurationMilli { get { return mStopwatch.Elapsed.TotalMilliseconds; } }
}
