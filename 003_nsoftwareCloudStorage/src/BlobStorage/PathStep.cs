using System;

#nullable disable
namespace BlobStorage;

/// <summary>
/// Walks an XPath step by step: I() is the current step, c() tells whether more steps follow
/// (and moves to the next one), HasMoreTokens/NextToken read the steps one by one.
/// </summary>
internal sealed class PathStep
{
  private string[] steps;
  private int position;

  public PathStep(string path, string separator)
  {
    steps = (path ?? "").Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
    position = 0;
  }

  public bool HasMoreTokens()
  {
    return position < steps.Length;
  }

  public string NextToken()
  {
    return steps[position++];
  }

  /// <summary>
  ///  The current step (empty when there is none).
  /// </summary>
  public string I()
  {
    return position < steps.Length ? steps[position] : "";
  }

  /// <summary>
  ///  Move to the next step; true if there is one.
  /// </summary>
  public bool c()
  {
    position++;
    return position < steps.Length;
  }
}
