using System;

/// <summary>
/// A point in time (UTC, in milliseconds), as the OAuth engine measures deadlines with it.
/// </summary>
internal sealed class Clock2
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private long milliseconds;

	public Clock2()
	{
		milliseconds = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
	}

	private Clock2(long milliseconds)
	{
		this.milliseconds = milliseconds;
	}

	// now
	public static Clock2 T()
	{
		return new Clock2();
	}

	// this time plus seconds
	public Clock2 S(int seconds)
	{
		return new Clock2(milliseconds + seconds * 1000L);
	}

	// milliseconds from other to this time (positive while other is earlier)
	public long V(Clock2 other)
	{
		return milliseconds - other.milliseconds;
	}

	// milliseconds since 1970
	public long L()
	{
		return milliseconds;
	}
}
