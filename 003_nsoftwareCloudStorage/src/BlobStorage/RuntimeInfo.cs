using System;
using BlobStorage;
namespace BlobStorage {
/// <summary>
/// Operting System Constants
/// </summary>
internal class RuntimeInfo {
 
 /// <summary>
 /// empty byte array
 /// </summary>
 public static byte[] EmptyBytes = new byte[0];

 /// <summary>
 /// empty character array
 /// </summary>
 public static char[] EmptyChars = new char[0];

 /// <summary>
 /// carriage return "\r"
 /// </summary>
 public static string CarriageReturn = "\r";

 /// <summary>
 /// line feed / new line "\n"
 /// </summary>
 public static string LineFeed = "\n";

 /// <summary>
 /// colon ":"
 /// </summary>
 public static string Colon = ":";

 /// <summary>
 /// new line "\r\n"
 /// </summary>
 public static string CrLf = CarriageReturn+LineFeed;

 /// <summary>
 /// carriage return "\r"
 /// </summary>
 public static byte[] CrBytes = {(byte)'\r'};

 /// <summary>
 /// new line "\n"
 /// </summary>
 public static byte[] LfBytes = {(byte)'\n'};
 
 /// <summary>
 /// space ' '
 /// </summary>
 public static byte[] SpaceBytes = {(byte)' ' };
 
 /// <summary>
 /// horizontal tab "\t"
 /// </summary>
 public static byte[] TabBytes = {(byte)'\t' };

 /// <summary>
 /// new line "\r\n"
 /// </summary>
 public static byte[] CrLfBytes = {(byte)'\r', (byte)'\n' };

 /// <summary>
 /// double new line "\r\n\r\n"
 /// </summary>
 public static byte[] DoubleCrLfBytes = {(byte)'\r', (byte)'\n', (byte)'\r', (byte)'\n' };

 /**
  * New line in user's OS.
  */
 public static string NewLine = GetNewLine();
 
 /**
  * New line in user's OS.
  */
 public static byte[] NewLineBytes = ByteSlicer.GetDefaultBytes(NewLine);


 /**
  * Runtime name like DN4.
  */
 public static string RuntimeName = GetRuntimeName();


 /// <summary>
 /// new line in user's OS.
 /// </summary>
 public static string GetNewLine() {
  return Environment.NewLine;
 }

 /// <summary>
 /// runtime name like DN4.
 /// </summary>
 public static string GetRuntimeName() {
  return "DN"+Environment.Version.Major.ToString();
 }
 
 /// <summary>
 /// returns version string like .NET 4.0.
 /// </summary>
 public static string GetFrameworkName() {
  return ".NET 4.0";
 }
 
 /// <summary>
 /// returns the OS major version like 6.
 /// </summary>
 public static int GetOsMajorVersion() {
  return Environment.OSVersion.Version.Major;
 }
 
}
} // package
