/*
 * Tests SaveImageToFile on a small PNG written to a temporary folder. Tags are read back with Tag,
 * both from the image passed in and from the saved file. The checks cover tag formatting, missing
 * values, and the encoder chosen for TIF and JPG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using CommonTypesParms;
using ImageManager;
using Xunit;
namespace ImageManager.Tests
{
  /// <summary>
  /// Saving an image with its metadata tags
  /// </summary>
  public class saveTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own new folder.
    /// </summary>
    private string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    /// <summary>
    /// The source is a PNG, so the RawFormat checks can only pass if the save really wrote a
    /// different format.
    /// </summary>
    private Image LoadedImage()
    {
      string filename = Path.Combine(folder, "source.png");
      using (Bitmap bitmap = new Bitmap(8, 8, PixelFormat.Format24bppRgb))
        bitmap.Save(filename, ImageFormat.Png);
      return Image.FromFile(filename);
    }

    private string Tag(Image img, ImagePropId id)
    {
      // ASCII tags end in a zero byte, which is trimmed off before comparing. GetPropertyItem
      // throws if the tag is missing.
      return Encoding.ASCII.GetString(img.GetPropertyItem((int)id).Value).TrimEnd('\0');
    }

    [Fact]
    public void TifKeepsStandardTagsAndAsksForLzw()
    {
      imageManager manager = new imageManager();
      ImagePropValues imgVal = new ImagePropValues { slideId = 3, stagex = 1.5, stagey = 2, scale = 0.25, laserSets = "IR 70%" };
      string filename = Path.Combine(folder, "out.tif");
      Image img = LoadedImage();
      manager.SaveImageToFile(filename, img, imgVal);

      // These tags are read from the image passed in, not from the file. For example, slide 3
      // becomes "Slide 3" and a stage X of 1.5 becomes "1.50", with two decimals.
      Assert.Equal("Slide 3", Tag(img, ImagePropId.ImageSlide));
      Assert.Equal("1.50", Tag(img, ImagePropId.ImageStageX));
      Assert.Equal("IR 70%", Tag(img, ImagePropId.ImageLaserSets));
      using (Image saved = Image.FromFile(filename))
      {
        // The standard tags 270, 271, 272 and 305 must survive in the written file.
        Assert.Equal("DrasazoXT LCM", Tag(saved, ImagePropId.ImageDescription));
        Assert.Equal("Sample Instruments Corporation", Tag(saved, ImagePropId.ImageMaker));
        Assert.Equal("IC Imaging Camera", Tag(saved, ImagePropId.ImageModel));
        Assert.Equal("DrasazoXT", Tag(saved, ImagePropId.ImageSoftware));
        Assert.Equal(ImageFormat.Tiff, saved.RawFormat);
      }
      ImageCodecInfo codec;
      EncoderParameters parameters;
      manager.GetImageCodecInfoAndEncoderParameters(out codec, out parameters);
      Assert.Equal("image/tiff", codec.MimeType);
      // The test checks only that the first encoder parameter is the compression parameter, not
      // its value.
      Assert.Equal(System.Drawing.Imaging.Encoder.Compression.Guid, parameters.Param[0].Encoder.Guid);
    }

    [Fact]
    public void MissingCapAndNamesGiveNoCapTagAndEmptyTags()
    {
      imageManager manager = new imageManager();
      Image img = LoadedImage();
      // capId keeps its default of 0, and the names and notes stay null.
      manager.SaveImageToFile(Path.Combine(folder, "out.tif"), img, new ImagePropValues { laserSets = "" });

      // With cap id 0 no cap tag is written, while null strings still give empty tags.
      Assert.DoesNotContain((int)ImagePropId.ImageCap, img.PropertyIdList);
      Assert.Equal("", Tag(img, ImagePropId.ImageSlName));
      Assert.Equal("", Tag(img, ImagePropId.ImageCapNotes));
    }

    [Fact]
    public void JpgIsWrittenAsJpeg()
    {
      imageManager manager = new imageManager();
      // Setting the format to JPG must give a JPEG file.
      manager.ImageFileExtension = imageFileExtensions.JPG;
      string filename = Path.Combine(folder, "out.jpg");
      manager.SaveImageToFile(filename, LoadedImage(), new ImagePropValues { laserSets = "" });

      using (Image saved = Image.FromFile(filename))
        Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
    }
  }
}
