using System;
using System.IO;
namespace FileManager
{
  /// <summary>
  /// Settings files kept by the managers
  /// </summary>
  public enum BinaryFile
  {
    ImageManager
  }

  /// <summary>
  /// Class giving the paths of the settings files, as installed and per user
  /// </summary>
  [Serializable]

  public class fileManager
  {
    private string installedFolder;
    private string userFolder;

    public fileManager(string installedFolder, string userFolder)
    {
      this.installedFolder = installedFolder;
      this.userFolder = userFolder;
      // Only the user folder is created. Nothing happens if it already exists.
      Directory.CreateDirectory(userFolder);
    }

    /// <summary>
    /// Path of a settings file, in the installed folder or in the user's
    /// </summary>
    public string GetFilename(BinaryFile file, bool installed)
    {
      // For example, folder "user" gives "user\ImageManager.dat". Renaming an enum member renames
      // its file.
      return Path.Combine(installed ? installedFolder : userFolder, file.ToString() + ".dat");
    }
  }
}
