/*
 * Tests how the manager's settings are stored across instances, with a fileManager pointed at
 * temporary installed and user folders. Settings written by Shutdown or UserLogoff are read back
 * by Initialize or UserLogin. The tests cover a round trip, falling back to the installed copy, an
 * unreadable user file, and reverting the file format.
 */
using System;
using System.IO;
using CommonTypesParms;
using FileManager;
using ImageManager;
using Xunit;
namespace ImageManager.Tests
{
  /// <summary>
  /// Image settings kept per user, and as a settings grid shows them
  /// </summary>
  public class settingsTests
  {
    /// <summary>
    /// Separate GUIDs put the two folders under different parents. fileManager creates only the
    /// folder it is given as user folder.
    /// </summary>
    private string installed = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "installed");
    private string user = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "user");

    private imageManager NewManager(string installedFolder, string userFolder)
    {
      imageManager manager = new imageManager();
      manager.files = new fileManager(installedFolder, userFolder);
      return manager;
    }

    [Fact]
    public void SettingsSavedAtShutdownComeBackAtInitialize()
    {
      string errorstr;
      imageManager manager = NewManager(installed, user);
      // Initialize must succeed even before any settings file exists.
      Assert.True(manager.Initialize(out errorstr));
      manager.AutoDocument = yesnoType.Yes;
      manager.SaveImageOverlay = yesnoType.Yes;
      manager.ImageFileExtension = imageFileExtensions.JPG;
      manager.AutoDocPrefix = "Run";
      manager.SuffixNumber = 7;
      Assert.True(manager.Shutdown(out errorstr));

      imageManager next = NewManager(installed, user);
      next.Initialize(out errorstr);
      // AutoDoc and SaveImageWithOverlay are expected to be true once the saved Yes values are
      // loaded.
      Assert.True(next.AutoDoc);
      Assert.True(next.SaveImageWithOverlay);
      Assert.Equal(imageFileExtensions.JPG, next.ImageFileExtension);
      Assert.Equal("Run", next.AutoDocPrefix);
      Assert.Equal(7, next.SuffixNumber);
    }

    [Fact]
    public void UserLoginReadsInstalledSettingsWhenUserHasNone()
    {
      // The installed folder is used as the user folder too, so UserLogoff writes the settings
      // where GetFilename(..., true) points. The reader below opens that file with FileMode.Open,
      // which needs it to exist.
      imageManager installer = NewManager(installed, installed);
      installer.AutoDocPrefix = "Installed";
      installer.UserLogoff();

      // Installed settings that may only be read, as while another reader holds them
      using (FileStream reader = new FileStream(installer.files.GetFilename(BinaryFile.ImageManager, true), FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        imageManager manager = NewManager(installed, user);
        // The user folder has no settings file, so login must take the installed copy. It must
        // open that copy for reading only, since the stream above shares the file just for
        // reading.
        Assert.True(manager.UserLogin());
        Assert.Equal("Installed", manager.AutoDocPrefix);
      }
    }

    [Fact]
    public void UnreadableUserSettingsLeaveDefaults()
    {
      imageManager manager = NewManager(installed, user);
      // Three bytes are not a valid settings file; login must still succeed and keep the defaults
      // No, "MyFile" and TIF.
      File.WriteAllBytes(manager.files.GetFilename(BinaryFile.ImageManager, false), new byte[] { 1, 2, 3 });
      Assert.True(manager.UserLogin());
      Assert.Equal(yesnoType.No, manager.AutoDocument);
      Assert.Equal("MyFile", manager.AutoDocPrefix);
      Assert.Equal(imageFileExtensions.TIF, manager.ImageFileExtension);
    }

    [Fact]
    public void RevertLastImageFileExtensionGivesBackFormatBefore()
    {
      imageManager manager = new imageManager();
      manager.ImageFileExtension = imageFileExtensions.JPG;
      manager.ImageFileExtension = imageFileExtensions.TIF;
      // Reverting after JPG then TIF must give back JPG, the format set before the last one.
      manager.RevertLastImageFileExtension();
      Assert.Equal(imageFileExtensions.JPG, manager.ImageFileExtension);
    }
  }
}
