/*
 * Holds process-wide text and byte constants, such as CR, LF, CRLF, space and tab, together with
 * runtime and OS queries. The static constructor fills every field once before first use, and each
 * array is one shared instance.
 */
using System;

namespace BlobStorage {
    #region  EnvironmentInfo class 

	internal class EnvironmentInfo
{
	public static byte[] EmptyBytes;
	public static char[] EmptyChars;
	public static string CarriageReturnText;
	public static string LineFeedText;
	public static string Colon;
	public static string CrLfText;
	public static byte[] CarriageReturnBytes;
	public static byte[] LineFeedBytes;
	public static byte[] SpaceByte;
	public static byte[] TabByte;
	public static byte[] CrLfBytes;
	public static byte[] CrLfCrLfBytes;
	public static string NewLineText;
	public static byte[] NewLineByteArray;
	public static string DotNetVersion;

	public static string GetNewLine()
		{
		return Environment.NewLine;
		}

	public static string GetRuntimeName()
		{
		// For example, a runtime whose major version is 4 yields "DN4".
		return "DN" + Environment.Version.Major.ToString();
		}

	public static string GetFrameworkName()
		{
		// A fixed string, whatever runtime is actually running.
		return ".NET 4.0";
		}

	public static int GetOsMajorVersion()
		{
		return System.Environment.OSVersion.Version.Major;
		}

	static EnvironmentInfo()
		{
		EmptyBytes = new byte[0];
		EmptyChars = new char[0];
		CarriageReturnText = "\r";
		LineFeedText = "\n";
		Colon = ":";
		CrLfText = CarriageReturnText + LineFeedText;
		CarriageReturnBytes = new byte[] { 13 };
		LineFeedBytes = new byte[] { 10 };
		SpaceByte = new byte[] { 32 };
		TabByte = new byte[] { 9 };
		CrLfBytes = new byte[] { 13, 10 };
		CrLfCrLfBytes = new byte[] { 13, 10, 13, 10 };
		// Uses the platform's newline, which can be "\n" and so differ from the fixed "\r\n" in
		// ProviderBase.NewLine.
		NewLineText = GetNewLine();
		NewLineByteArray = ByteSlicer.GetDefaultBytes(NewLineText);
		DotNetVersion = GetRuntimeName();
		}
}

	#endregion  EnvironmentInfo class 
}
