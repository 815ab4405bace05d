namespace BlobStorage
{
using System;
/// <summary>
/// Same pattern as CompactRecord, with five text values and two longs.
/// </summary>
internal sealed class WideRecord : System.ICloneable
{
	private long offset;
	private long length;
	private TextBuffer3 first = new TextBuffer3();
	private TextBuffer3 second = new TextBuffer3();
	private TextBuffer3 third = new TextBuffer3();
	private TextBuffer3 fourth = new TextBuffer3();
	private TextBuffer3 fifth = new TextBuffer3();
	/// <summary>
	/// Initializes a new instance of the <see cref='WideRecord'/> class.
	/// </summary>
	public WideRecord(string firstValue, string secondValue, string thirdValue, long offsetValue, long lengthValue, string fourthValue, string fifthValue)
	{
		// The constructor takes offset and length between the third and fourth text values, not in
		// field order. Every caller, Clone included, must pass them in that position.
		this.first.m(firstValue);
		this.second.m(secondValue);
		this.third.m(thirdValue);
		this.fourth.m(fourthValue);
		this.fifth.m(fifthValue);
		this.offset = offsetValue;
		this.length = lengthValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref='WideRecord'/> class.
	/// </summary>
	public WideRecord()
	{
		// Goes through Reset so a new record starts in the same state as one that has been reset.
		this.Reset();
	}
	/// <summary>
	/// sets all properties to their default values
	/// </summary>
	public void Reset()
	{
		this.first.L();
		this.second.L();
		this.third.L();
		this.fourth.L();
		this.fifth.L();
		this.offset = 0L;
		this.length = 0L;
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
	public string GetFifth()
	{
		return this.fifth.T();
	}
	public long GetOffset()
	{
		return this.offset;
	}
	public long GetLength()
	{
		return this.length;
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
	public void SetFifth(string value)
	{
		this.fifth.m(value);
	}
	public void SetOffset(long value)
	{
		this.offset = value;
	}
	public void SetLength(long value)
	{
		this.length = value;
	}
	/// <summary>
	/// Clone method for the object.
	/// 
	/// </summary>
	/// <returns>A Copy of the object is created and returned to the user.</returns>
	public object Clone()
	{
		// Offset and length go fourth and fifth here to match the constructor. A new field must go
		// in the same place in both. The copy gets new buffers of its own.
		return new WideRecord(this.first.T(), this.second.T(), this.third.T(), this.offset, this.length, this.fourth.T(), this.fifth.T());
	}
}
}
