namespace BlobStorage
{
using System;
/// <summary>
/// Holds four text values plus an int and a long. Each text value has its own TextBuffer3, created
/// with the record and never replaced.
/// </summary>
internal sealed class CompactRecord : System.ICloneable
{
	private int index;
	private long stamp;
	private TextBuffer3 first = new TextBuffer3();
	private TextBuffer3 second = new TextBuffer3();
	private TextBuffer3 third = new TextBuffer3();
	private TextBuffer3 fourth = new TextBuffer3();
	/// <summary>
	/// Initializes a new instance of the <see cref='CompactRecord'/> class.
	/// </summary>
	public CompactRecord(string firstValue, string secondValue, string thirdValue, string fourthValue, int indexValue, long stampValue)
	{
		this.first.m(firstValue);
		this.second.m(secondValue);
		this.third.m(thirdValue);
		this.fourth.m(fourthValue);
		this.index = indexValue;
		this.stamp = stampValue;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref='CompactRecord'/> class.
	/// </summary>
	public CompactRecord()
	{
		// Goes through Reset so a new record starts in the same state as one that has been reset.
		this.Reset();
	}
	/// <summary>
	/// sets all the properties to their default values.
	/// 
	/// </summary>
	public void Reset()
	{
		this.first.L();
		this.second.L();
		this.third.L();
		this.fourth.L();
		this.index = 0;
		this.stamp = 0L;
	}
	public string GetFirst()
	{
		return this.first.T();
	}
	public string GetSecond()
	{
		return this.second.T();
	}
	public string GetThird()
	{
		return this.third.T();
	}
	public string GetFourth()
	{
		return this.fourth.T();
	}
	public int GetIndex()
	{
		return this.index;
	}
	public long GetStamp()
	{
		return this.stamp;
	}
	public void SetFirst(string value)
	{
		this.first.m(value);
	}
	public void SetSecond(string value)
	{
		this.second.m(value);
	}
	public void SetThird(string value)
	{
		this.third.m(value);
	}
	public void SetFourth(string value)
	{
		this.fourth.m(value);
	}
	public void SetIndex(int value)
	{
		this.index = value;
	}
	public void SetStamp(long value)
	{
		this.stamp = value;
	}
	/// <summary>
	/// Clone method for the object.
	/// 
	/// </summary>
	/// <returns>A Copy of the object is created and returned to the user.</returns>
	public object Clone()
	{
		// Builds the copy from the values read out of each buffer, so the clone gets new
		// TextBuffer3 fields and shares no buffer with the source.
		return new CompactRecord(this.first.T(), this.second.T(), this.third.T(), this.fourth.T(), this.index, this.stamp);
	}
}
}
