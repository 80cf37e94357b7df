namespace CommonTypesParms
{
  /// <summary>
  /// Yes/No choice as shown in a settings grid
  /// </summary>
  public enum yesnoType
  {
    /// <summary>
    /// No is value 0, so an unset field reads as No.
    /// </summary>
    No,
    Yes
  }

  /// <summary>
  /// Pixel formats of the images
  /// </summary>
  public enum pixelFormats
  {
    Format24bppRgb
  }

  /// <summary>
  /// Image file formats and extensions
  /// </summary>
  public enum imageFileExtensions
  {
    /// <summary>
    /// Names are lower-cased to make file extensions, so they must stay plain extension names.
    /// </summary>
    TIF,
    JPG
  }

  /// <summary>
  /// Kinds of images kept in the image registry
  /// </summary>
  public enum imageTypes
  {
    /// <summary>
    /// A lookup that finds no entry answers None.
    /// </summary>
    None,
    SpecimenBefore,
    SpecimenAfter,
    CapAfter
  }

  /// <summary>
  /// Kinds of containers an image is taken of
  /// </summary>
  public enum containerType
  {
    Slide,
    Cap
  }

  /// <summary>
  /// Values saved as metadata tags with an image
  /// </summary>
  public class ImagePropValues
  {
    public int slideId;
    public string slname;
    public string slnotes;
    /// <summary>
    /// A capId of 0 means no cap: the save tests check that no cap tag is written for it.
    /// </summary>
    public int capId;
    public string capname;
    public string capnotes;
    public double stagex;
    public double stagey;
    public double scale;
    public string obj;
    public string cgcolors;
    public string laserSets;
  }

  /// <summary>
  /// Tag numbers of the image metadata: standard TIFF tags, then private ones
  /// </summary>
  public enum ImagePropId
  {
    /// <summary>
    /// These are the standard TIFF tag numbers for description, make, model, software and
    /// date-time.
    /// </summary>
    ImageDescription = 270,
    ImageMaker = 271,
    ImageModel = 272,
    ImageSoftware = 305,
    ImageDateTime = 306,
    /// <summary>
    /// Later members count up from here, so ImageLaserSets is 65011. Inserting a member renumbers
    /// every tag after it.
    /// </summary>
    ImageSlide = 65000,
    ImageSlName,
    ImageSlNotes,
    ImageCap,
    ImageCapName,
    ImageCapNotes,
    ImageStageX,
    ImageStageY,
    ImageScale,
    ImageObject,
    ImageCategory,
    ImageLaserSets
  }
}
