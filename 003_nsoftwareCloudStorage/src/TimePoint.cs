using System;

/// <summary>
/// A point in time (UTC, in milliseconds), as the OAuth engine measures deadlines with it.
/// </summary>
internal sealed class TimePoint
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private long milliseconds;

	public TimePoint()
	{
		milliseconds = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
	}

	private TimePoint(long milliseconds)
	{
		this.milliseconds = milliseconds;
	}

	// now
	public static TimePoint T()
	{
		return new TimePoint();
	}

	// this time plus seconds
	public TimePoint S(int seconds)
	{
		return new TimePoint(milliseconds + seconds * 1000L);
	}

	// milliseconds from other to this time (positive while other is earlier)
	public long V(TimePoint other)
	{
		return milliseconds - other.milliseconds;
	}

	// milliseconds since 1970
	public long L()
	{
		return milliseconds;
	}
}
