using System;
using CommonTypesParms;
namespace ImageItem
{
  /// <summary>
  /// One entry of the image registry
  /// </summary>
  [Serializable]

  public class imageItem
  {
    public imageTypes Type;
    public int ID;
    /// <summary>
    /// Lookups go by SourceID and SourceType together, so one ID may name both a slide and a cap.
    /// </summary>
    public containerType SourceType;
    public int SourceID;
    public string Filename;
    public int Width;
    public int Height;
  }
}
