/*
 * Holds the image-related settings of a capture application, keeps an in-memory list of image
 * entries, and writes images to disk with text metadata. The settings live in a binary file whose
 * path comes from the shared fileManager. Initialize and UserLogin read that file, and Shutdown
 * and UserLogoff write it, so `files` must be assigned before any of them is called. The write and
 * read methods handle the same eight values in the same order, and a binder limits which types can
 * be read back. SaveImageToFile first stamps ASCII property items onto the image, then encodes it
 * as JPEG at quality 100 or as LZW-compressed TIFF, depending on ImageFileExtension.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ImageItem;
using FileManager;
using CommonTypesParms;
using System.Text;
namespace ImageManager
{
  /// <summary>
  /// Class managing image information
  /// </summary>
  [Serializable]

  public class imageManager
  {
    /// <summary>
    /// Entries are packed from slot 0 to numberOfImages-1, and the array doubles in size when it
    /// fills.
    /// </summary>
    private imageItem[] images = new imageItem[200];
    /// <summary>
    /// Next free slot in images, which also becomes the ID of the next created entry.
    /// DeleteImageEntry decrements it together with numberOfImages.
    /// </summary>
    private int imageIndex = 0;
    private int numberOfImages = 0;
    /// <summary>
    /// Dereferenced without a null check by both settings methods, so it must be set before any
    /// call that saves or loads settings.
    /// </summary>
    public fileManager files = null;
    /// <summary>
    /// Saved and restored as part of the settings file, along with the two tile counts below.
    /// </summary>
    public pixelFormats ImageFormat = pixelFormats.Format24bppRgb;
    public int ThumbnailWidth = 480;
    public int ThumbnailHeight = 160;
    public int numberTiledXImages = 0;
    public int numberTiledYImages = 0;

    protected bool _AutoDoc = false;
    protected string _AutoDocPrefix = "MyFile";
    protected string _AutoDocSpeBefore = "Bef";
    protected string _AutoDocSpeAfter = "Aft";
    protected string _AutoDocCapAfter = "Cap";
    /// <summary>
    /// Persisted in the settings file and exposed as SuffixNumber.
    /// </summary>
    protected int _NextSeq = 1;
    protected imageFileExtensions _ImageFileExtension = imageFileExtensions.TIF;
    /// <summary>
    /// Holds the value from before the most recent ImageFileExtension assignment, so
    /// RevertLastImageFileExtension can undo one step only.
    /// </summary>
    protected imageFileExtensions _LastImageFileExtension = imageFileExtensions.TIF;
    protected bool _SaveImageWithOverlay = false;
    protected bool _ImageAnnotations = false;
    protected Color _ImageAnnotationColor = Color.Black;
    protected System.Drawing.Font _ImageAnnotationFont = new System.Drawing.Font("Arial", 12f);

    public imageManager()
    {
    }

    #region Auto-Document Filename options

    /// <summary>
    /// Automatically save images of sample before and after capture?
    /// </summary>
    [CategoryAttribute("AutoDocument Filename Settings"),
    DescriptionAttribute("Automatically save images of sample before and after capture?")]
    public yesnoType AutoDocument
    {
      // Maps the bool flag to yesnoType for property-grid display; the bool twin below is hidden
      // with Browsable(false) and shares the same field.
      get
      {
        if (_AutoDoc)
          return yesnoType.Yes;
        else
          return yesnoType.No;
      }
      set
      {
        // Any value other than Yes clears the flag.
        _AutoDoc = (value == yesnoType.Yes);
      }
    }

    /// <summary>
    /// Flag which indicates whether to save an image before and after capture
    /// </summary>
    [CategoryAttribute("AutoDocument Filename Settings"),
    BrowsableAttribute(false),
    DescriptionAttribute("Flag which indicates whether to save an image before and after capture")]
    public bool AutoDoc
    {
      get { return _AutoDoc; }
      set { _AutoDoc = value; }
    }

    /// <summary>
    /// Prefix of the filenames for auto-document images
    /// </summary>
    [CategoryAttribute("AutoDocument Filename Settings"),
    DescriptionAttribute("Prefix of the filenames for auto-document images")]
    public string AutoDocPrefix
    {
      get { return _AutoDocPrefix; }
      set { _AutoDocPrefix = value; }
    }

    /// <summary>
    /// These labels have no setters and are not persisted, so they always return their field
    /// defaults.
    /// </summary>
    public string LabelSpecimenBefore
    {
      get { return _AutoDocSpeBefore; }
    }

    public string LabelSpecimenAfter
    {
      get { return _AutoDocSpeAfter; }
    }

    public string LabelCapAfter
    {
      get { return _AutoDocCapAfter; }
    }

    /// <summary>
    /// Next sequence number for auto-document images
    /// </summary>
    [CategoryAttribute("AutoDocument Filename Settings"),
    DescriptionAttribute("Next sequence number for auto-document images")]
    public int SuffixNumber
    {
      get { return _NextSeq; }
      set { _NextSeq = value; }
    }

    #endregion Auto-Document Filename options

    #region Image File format options

    /// <summary>
    /// Image file format and extension - .tiff, .jpeg, etc.
    /// </summary>
    [CategoryAttribute("Image Settings"),
    DescriptionAttribute("Image file format and extension - .tiff, .jpeg, etc.")]
    public imageFileExtensions ImageFileExtension
    {
      get { return _ImageFileExtension; }
      set
      {
        // Example: the extension is TIF and JPG is assigned, so last becomes TIF and a revert
        // restores TIF. Assigning the same value twice makes a revert a no-op, and loading
        // settings also passes through here.
        _LastImageFileExtension = _ImageFileExtension;
        _ImageFileExtension = value;
      }
    }

    /// <summary>
    /// Flag which indicates whether to save images with overlays or not
    /// </summary>
    [CategoryAttribute("Image Settings"),
    DescriptionAttribute("Flag which indicates whether to save images with overlays or not")]
    public yesnoType SaveImageOverlay
    {
      get
      {
        if (_SaveImageWithOverlay)
          return yesnoType.Yes;
        else
          return yesnoType.No;
      }
      set
      {
        _SaveImageWithOverlay = (value == yesnoType.Yes);
      }
    }

    /// <summary>
    /// Flag which indicates whether to save images with overlays or not

    /// </summary>
    [CategoryAttribute("Image Settings"),
    BrowsableAttribute(false),
    DescriptionAttribute("Flag which indicates whether to save images with overlays or not")]
    public bool SaveImageWithOverlay
    {
      get { return _SaveImageWithOverlay; }
      set { _SaveImageWithOverlay = value; }
    }

    /// <summary>
    /// Annotate image - display relevant information saved with the image.
    /// </summary>
    [CategoryAttribute("Image Settings"),
    DescriptionAttribute("Annotate image - display relevant information saved with the image.")]
    public yesnoType AnnotateImage
    {
      get
      {
        if (_ImageAnnotations)
          return yesnoType.Yes;
        else
          return yesnoType.No;
      }
      set
      {
        _ImageAnnotations = (value == yesnoType.Yes);
      }
    }

    /// <summary>
    /// Flag to show image information as part of the image.
    /// </summary>
    [CategoryAttribute("Image Settings"),
    BrowsableAttribute(false),
    DescriptionAttribute("Flag to show image information as part of the image.")]
    public bool ImageAnnotations
    {
      get { return _ImageAnnotations; }
      set { _ImageAnnotations = value; }
    }

    /// <summary>
    /// Color of the image information text.
    /// </summary>
    [CategoryAttribute("Image Settings"),
    DescriptionAttribute("Color of the image information text.")]
    public Color ImageAnnotationColor
    {
      get { return _ImageAnnotationColor; }
      set { _ImageAnnotationColor = value; }
    }

    /// <summary>
    /// Font used for the image information text.
    /// </summary>
    [CategoryAttribute("Image Settings"),
    DescriptionAttribute("Font used for the image information text.")]
    public System.Drawing.Font ImageAnnotationFont
    {
      get { return _ImageAnnotationFont; }
      set { _ImageAnnotationFont = value; }
    }
    #endregion        

    /// <summary>
    /// Always returns true with an empty errorstr, because failures while reading settings are
    /// swallowed.
    /// </summary>
    public bool Initialize(out String errorstr)
    {
      DeserializeImageSettings();
      errorstr = "";
      return true;
    }
    public bool Shutdown(out String errorstr)
    {
      SerializeImageSettings();
      errorstr = "";
      return true;
    }

    public void RevertLastImageFileExtension()
    {
      _ImageFileExtension = _LastImageFileExtension;
    }

    /// <summary>
    /// Re-reads settings, so a user-level file replaces values that were loaded earlier.
    /// </summary>
    public bool UserLogin()
    {
      bool fOk = true;
      DeserializeImageSettings();
      return fOk;
    }
    public bool UserLogoff()
    {
      bool fOk = true;
      SerializeImageSettings();
      return fOk;
    }

    public int GetNumberOfImageEntries()
    {
      return numberOfImages;
    }

    public void CreateImageEntry(imageTypes type, int sourceID, containerType sourceType, string filename, int width, int height)
    {
      imageItem item = new imageItem();
      item.Type = type;
      item.ID = imageIndex;
      item.SourceType = sourceType;
      item.SourceID = sourceID;
      item.Filename = filename;
      item.Width = width;
      item.Height = height;

      // Example: the 201st entry finds imageIndex == 200 == Length, so the array grows to 400
      // before the store.
      if (imageIndex == images.Length) Array.Resize(ref images, images.Length * 2);
      images[imageIndex++] = item;
      numberOfImages++;
    }

    /// <summary>
    /// Linear scan that returns the first entry matching both source ID and source type. If none
    /// matches, the outputs keep their defaults of None, "", 0 and 0.
    /// </summary>
    public void GetImageEntryInfo(int sourceID, containerType sourceType, out imageTypes type, out string filename, out int width, out int height)
    {
      type = imageTypes.None;
      width = 0;
      height = 0;
      filename = "";

      for (int i = 0; i < numberOfImages; i++)
      {
        if ((sourceID == images[i].SourceID) && (sourceType == images[i].SourceType))
        {
          type = images[i].Type;
          width = images[i].Width;
          height = images[i].Height;
          filename = images[i].Filename;
          return;
        }
      }
    }

    /// <summary>
    /// index is an array position, not the ID stored in the item; out-of-range values are ignored.
    /// </summary>
    public void DeleteImageEntry(int index)
    {
      if (index < 0) return;
      if (index > (numberOfImages - 1)) return;

      // Shifts later entries left by one. Example: with 5 entries and index 1, the 3 entries in
      // slots 2..4 move into slots 1..3.
      Array.Copy(images, index + 1, images, index, numberOfImages - index - 1);
      // The old last slot now duplicates its neighbour, so it is cleared, and the free-slot index
      // moves back with it.
      Array.Clear(images, --imageIndex, 1);
      numberOfImages--;
    }

    private void SerializeImageSettings()
    {
      // The false argument selects the user-level path, while DeserializeImageSettings falls back
      // to the true path for the installed copy.
      string filename = files.GetFilename(BinaryFile.ImageManager, false);
      if (File.Exists(filename)) File.Delete(filename);
      FileStream file = new FileStream(filename, FileMode.Create);
      BinaryFormatter formatter = new BinaryFormatter();
      try
      {
        // This write order must match the read order in DeserializeImageSettings exactly, because
        // values are read back by position.
        formatter.Serialize(file, AutoDoc);
        formatter.Serialize(file, SaveImageWithOverlay);
        formatter.Serialize(file, ImageFormat);
        formatter.Serialize(file, ImageFileExtension);
        formatter.Serialize(file, numberTiledXImages);
        formatter.Serialize(file, numberTiledYImages);
        formatter.Serialize(file, _AutoDocPrefix);
        formatter.Serialize(file, _NextSeq);
      }
      catch (SerializationException e)
      {
        throw e;
      }
      finally
      {
        file.Close();
      }
    }

    private void DeserializeImageSettings()
    {
      // First try to get a file from the user's directory.  If there are no
      // settings there, then try to get the settings as originally installed.
      string filename = files.GetFilename(BinaryFile.ImageManager, false);
      // If neither file exists, every setting keeps its current value.
      if (!File.Exists(filename))
      {
        filename = files.GetFilename(BinaryFile.ImageManager, true);
        if (!File.Exists(filename))
        {
          return;
        }
      }

      FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read);
      // The catch swallows every exception, so a short or unreadable file applies the values read
      // before the failure and leaves the rest unchanged.
      try
      {
        BinaryFormatter formatter = new BinaryFormatter();
        // Limits deserialization to the five types this file writes; anything else raises an
        // exception that the catch below absorbs.
        formatter.Binder = new ImageSettingsBinder();
        // Assigning through the properties means the ImageFileExtension setter also overwrites
        // _LastImageFileExtension during a load.
        AutoDoc = (bool)formatter.Deserialize(file);
        SaveImageWithOverlay = (bool)formatter.Deserialize(file);
        ImageFormat = (pixelFormats)formatter.Deserialize(file);
        ImageFileExtension = (imageFileExtensions)formatter.Deserialize(file);
        numberTiledXImages = (int)formatter.Deserialize(file);
        numberTiledYImages = (int)formatter.Deserialize(file);
        _AutoDocPrefix = (string)formatter.Deserialize(file);
        _NextSeq = (int)formatter.Deserialize(file);
      }
      catch
      {
      }
      finally
      {
        file.Close();
      }
    }

    /// <summary>
    /// Only lets the types stored in the image settings file be read back.
    /// </summary>
    private sealed class ImageSettingsBinder : SerializationBinder
    {
      /// <summary>
      /// Matches on the full type name only and ignores assemblyName. Any name outside the five
      /// listed types throws SerializationException.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName)
      {
        if (typeName == typeof(bool).FullName) return typeof(bool);
        if (typeName == typeof(int).FullName) return typeof(int);
        if (typeName == typeof(string).FullName) return typeof(string);
        if (typeName == typeof(pixelFormats).FullName) return typeof(pixelFormats);
        if (typeName == typeof(imageFileExtensions).FullName) return typeof(imageFileExtensions);
        throw new SerializationException("Unexpected type in image settings: " + typeName);
      }
    }

    /// <summary>
    /// Properties are added to img before encoding; if the extension is neither JPG nor TIF,
    /// nothing is written to disk.
    /// </summary>
    public void SaveImageToFile(string filename, Image img, CommonTypesParms.ImagePropValues imgVal)
    {
      AddPropertyItems(ref img, imgVal);
      if (ImageFileExtension == imageFileExtensions.JPG)
        SaveJPG(filename, img);
      else if (ImageFileExtension == imageFileExtensions.TIF)
      {
        // The old file is removed first so the save creates a fresh file.
        if (File.Exists(filename)) File.Delete(filename);
        ImageCodecInfo imageCodecInfo;
        EncoderParameters encoderParameters;
        GetImageCodecInfoAndEncoderParameters(out imageCodecInfo, out encoderParameters);
        img.Save(filename, imageCodecInfo, encoderParameters);
      }
    }

    #region Saving of JPG images

    /// <summary>
    /// Tries an exclusive read/write open and reports true on IOException. FileNotFoundException
    /// derives from IOException, so a missing file also returns true, and other exception types
    /// propagate.
    /// </summary>
    private bool IsFileLocked(string filename)
    {
      FileInfo file = new FileInfo(filename);
      FileStream stream = null;

      try
      {
        stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
      }
      catch (System.IO.IOException)
      {
        return true;
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }
      return false;
    }
    private void SaveJPG(string fileName, Image img)
    {
      // 100 is the top of the JPEG encoder's 0–100 quality scale.
      long quality = 100;
      ImageCodecInfo imageCodecInfo = GetEncoderInfo("image/jpeg");
      System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Quality;
      EncoderParameter encoderParameter = new EncoderParameter(encoder, quality);
      EncoderParameters encoderParameters = new EncoderParameters(1);
      encoderParameters.Param[0] = encoderParameter;
      if (File.Exists(fileName)) File.Delete(fileName);
      img.Save(fileName, imageCodecInfo, encoderParameters);
    }

    #endregion Saving of JPG images

    /// <summary>
    /// Compares MIME strings exactly and returns null when no installed encoder matches.
    /// </summary>
    public ImageCodecInfo GetEncoderInfo(String mimeType)
    {
      int j;
      ImageCodecInfo[] encoders;
      encoders = ImageCodecInfo.GetImageEncoders();
      for (j = 0; j < encoders.Length; ++j)
      {
        if (encoders[j].MimeType == mimeType)
          return encoders[j];
      }
      return null;
    }

    public void GetImageCodecInfoAndEncoderParameters(out ImageCodecInfo imageCodecInfo, out EncoderParameters encoderParameters)
    {
      imageCodecInfo = GetEncoderInfo("image/tiff");
      System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Compression;
      // Requests LZW compression from the TIFF encoder.
      EncoderParameter encoderParameter = new EncoderParameter(encoder, (long)EncoderValue.CompressionLZW);
      encoderParameters = new EncoderParameters(1);
      encoderParameters.Param[0] = encoderParameter;
    }
    /// <summary>
    /// PropertyItem has no public constructor, so a template is taken from a JPEG read back from
    /// disk. If that JPEG carries no items, an uninitialized instance is created instead. The same
    /// template object is rewritten before each SetPropertyItem call.
    /// </summary>
    public void AddPropertyItems(ref Image img, CommonTypesParms.ImagePropValues imgVal)
    {
      // Create a dummy image.

      String fname = "dummy.jpg";
      // The relative path resolves against the current working directory, and the file is written
      // only when it is absent, so later calls reuse whatever image was saved first.
      if (!File.Exists(fname)) SaveJPG(fname, img);
      Image imgD = new Bitmap(fname);
      System.Drawing.Imaging.PropertyItem[] pItems;
      pItems = imgD.PropertyItems;
      System.Drawing.Imaging.PropertyItem pBase = pItems.Length > 0 ? pItems[0] : (System.Drawing.Imaging.PropertyItem)FormatterServices.GetUninitializedObject(typeof(System.Drawing.Imaging.PropertyItem));
      //properities of TIF
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageDescription, "DrasazoXT LCM");
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageMaker, "Sample Instruments Corporation");
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageModel, "IC Imaging Camera");
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageSoftware, "DrasazoXT");
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageDateTime, DateTime.Now.ToString());
      //new properties
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageSlide, String.Format("Slide {0}", imgVal.slideId));
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageSlName, imgVal.slname == null ? "" : imgVal.slname);
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageSlNotes, imgVal.slnotes == null ? "" : imgVal.slnotes);
      // The cap tag is added only for a positive capId, and the object and category tags only when
      // their strings are non-null.
      if (imgVal.capId > 0) SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageCap, String.Format("Cap {0}", imgVal.capId));
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageCapName, imgVal.capname == null ? "" : imgVal.capname);
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageCapNotes, imgVal.capnotes == null ? "" : imgVal.capnotes);
      // The "#.00" format drops a leading zero and rounds to two places: 0.5 gives ".50", and
      // 12.345 gives "12.35".
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageStageX, imgVal.stagex.ToString("#.00"));
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageStageY, imgVal.stagey.ToString("#.00"));
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageScale, imgVal.scale.ToString("#.0000"));
      if (imgVal.obj != null) SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageObject, imgVal.obj);
      if (imgVal.cgcolors != null) SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageCategory, imgVal.cgcolors);
      SetPropertyItemString(ref img, pBase, CommonTypesParms.ImagePropId.ImageLaserSets, imgVal.laserSets);

      // Disposing the Bitmap releases its hold on the file it was loaded from.
      imgD.Dispose();
      imgD = null;
    }
    /// <summary>
    /// Type 2 is the EXIF ASCII type. Len counts the trailing NUL, so "Cap 3" gives Len 6 and 6
    /// bytes. ASCIIEncoding turns non-ASCII characters into '?'.
    /// </summary>
    private void SetPropertyItemString(ref Image img, System.Drawing.Imaging.PropertyItem propItem, CommonTypesParms.ImagePropId id, String pval)
    {
      ASCIIEncoding asciiEncoding = new ASCIIEncoding();
      propItem.Id = (int)id;
      propItem.Type = 2;
      propItem.Len = pval.Length + 1;
      propItem.Value = asciiEncoding.GetBytes(pval + '\0');
      img.SetPropertyItem(propItem);
    }

    /// <summary>
    /// Returns the text up to and including the last backslash. Example: "C:\a\b.tif" gives
    /// "C:\a\", and "b.tif", which has no backslash, gives "b.tif\".
    /// </summary>
    private String getfolder(String filename)
    {
      int i = filename.LastIndexOf("\\");
      if (i < 0) return filename + "\\";
      return filename.Substring(0, i + 1);
    }
  }
}
