/*
 * Loads the image file named on the command line and has an imageManager store it as a
 * before-specimen image of slide 1 in the given folder, with sample metadata tags. The manager's
 * settings come from the executable's folder or the given folder, through a fileManager set before
 * Initialize. The registry entry is created first, then the file is written, then the entry is
 * read back and printed. The suffix number is raised before Shutdown, which saves the settings.
 */
using System;
using System.Drawing;
using System.IO;
using CommonTypesParms;
using FileManager;
using ImageManager;
namespace ImageManagerExample
{
  /// <summary>
  /// Example program playing the instrument program's part: saves an image as an auto-document image
  /// </summary>
  public class Program
  {
    public static int Main(string[] args)
    {
      // The image file and the output folder are required; a third argument picks the file format.
      if (args.Length < 2)
      {
        Console.WriteLine("usage: ImageManagerExample.exe <image file> <folder> [TIF|JPG]");
        return 1;
      }
      string errorstr;
      imageManager manager = new imageManager();
      // The fileManager constructor creates the given folder if it is missing, so the later save
      // has a folder to write into.
      manager.files = new fileManager(AppDomain.CurrentDomain.BaseDirectory, args[1]);
      manager.Initialize(out errorstr);
      if (args.Length > 2)
        manager.ImageFileExtension = (imageFileExtensions)Enum.Parse(typeof(imageFileExtensions), args[2], true);

      Image img = Image.FromFile(args[0]);
      // For example, prefix "Run", suffix 7 and JPG give "Run", then the before-specimen label,
      // then "7.jpg".
      string filename = Path.Combine(args[1], manager.AutoDocPrefix + manager.LabelSpecimenBefore + manager.SuffixNumber + "." + manager.ImageFileExtension.ToString().ToLower());
      manager.CreateImageEntry(imageTypes.SpecimenBefore, 1, containerType.Slide, filename, img.Width, img.Height);
      ImagePropValues imgVal = new ImagePropValues { slideId = 1, slname = "Sample slide", capId = 2, capname = "Sample cap", stagex = 12.5, stagey = 3.25, scale = 0.5, laserSets = "IR 70%" };
      manager.SaveImageToFile(filename, img, imgVal);

      imageTypes type;
      int width, height;
      manager.GetImageEntryInfo(1, containerType.Slide, out type, out filename, out width, out height);
      Console.WriteLine("{0} {1} {2} x {3}", type, filename, width, height);

      // Raised after the save, so the next run gets a new file name.
      manager.SuffixNumber++;
      manager.Shutdown(out errorstr);
      return 0;
    }
  }
}
