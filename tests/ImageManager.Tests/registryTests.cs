/*
 * Tests the manager's image registry in memory, with no files set. Entries are added with
 * CreateImageEntry and checked through GetImageEntryInfo via AssertEntry. The tests cover lookup
 * by source, counts past two hundred entries, and deletion by position.
 */
using CommonTypesParms;
using ImageManager;
using Xunit;
namespace ImageManager.Tests
{
  /// <summary>
  /// The registry of images
  /// </summary>
  public class registryTests
  {
    /// <summary>
    /// A lookup that finds nothing is expected to give None, an empty name and 0 x 0, as the check
    /// for source 11 shows.
    /// </summary>
    private void AssertEntry(imageManager manager, int sourceID, containerType sourceType, imageTypes type, string filename, int width, int height)
    {
      imageTypes foundType;
      string foundFilename;
      int foundWidth, foundHeight;
      manager.GetImageEntryInfo(sourceID, sourceType, out foundType, out foundFilename, out foundWidth, out foundHeight);
      Assert.Equal(type, foundType);
      Assert.Equal(filename, foundFilename);
      Assert.Equal(width, foundWidth);
      Assert.Equal(height, foundHeight);
    }

    [Fact]
    public void EntriesAreFoundBySource()
    {
      imageManager manager = new imageManager();
      // Both entries share source id 10 and differ only in container type, so a lookup must match
      // on both to tell them apart.
      manager.CreateImageEntry(imageTypes.SpecimenBefore, 10, containerType.Slide, "a.tif", 640, 480);
      manager.CreateImageEntry(imageTypes.CapAfter, 10, containerType.Cap, "b.tif", 320, 240);
      Assert.Equal(2, manager.GetNumberOfImageEntries());
      AssertEntry(manager, 10, containerType.Slide, imageTypes.SpecimenBefore, "a.tif", 640, 480);
      AssertEntry(manager, 10, containerType.Cap, imageTypes.CapAfter, "b.tif", 320, 240);
      AssertEntry(manager, 11, containerType.Slide, imageTypes.None, "", 0, 0);
    }

    [Fact]
    public void MoreThanTwoHundredEntriesAreKept()
    {
      imageManager manager = new imageManager();
      // Adds 201 entries, one past two hundred, and the last one, source 200, must still be found.
      for (int i = 0; i < 201; i++)
        manager.CreateImageEntry(imageTypes.SpecimenBefore, i, containerType.Slide, "a.tif", 1, 1);
      Assert.Equal(201, manager.GetNumberOfImageEntries());
      AssertEntry(manager, 200, containerType.Slide, imageTypes.SpecimenBefore, "a.tif", 1, 1);
    }

    [Fact]
    public void DeleteRemovesOnlyThatEntry()
    {
      imageManager manager = new imageManager();
      manager.CreateImageEntry(imageTypes.SpecimenBefore, 10, containerType.Slide, "a.tif", 1, 1);
      manager.CreateImageEntry(imageTypes.SpecimenAfter, 11, containerType.Slide, "b.tif", 2, 2);
      manager.CreateImageEntry(imageTypes.CapAfter, 12, containerType.Slide, "c.tif", 3, 3);
      // With three entries the valid positions are 0 to 2, so 3 and -1 must leave the count
      // unchanged.
      manager.DeleteImageEntry(3);
      manager.DeleteImageEntry(-1);
      Assert.Equal(3, manager.GetNumberOfImageEntries());

      // Position 0 holds the first entry created, source 10, so deletion goes by position in
      // creation order.
      manager.DeleteImageEntry(0);
      // Adding after a delete brings the count back to 3 and must leave entries 11 and 12 as they
      // were.
      manager.CreateImageEntry(imageTypes.SpecimenBefore, 13, containerType.Slide, "d.tif", 4, 4);
      Assert.Equal(3, manager.GetNumberOfImageEntries());
      AssertEntry(manager, 10, containerType.Slide, imageTypes.None, "", 0, 0);
      AssertEntry(manager, 11, containerType.Slide, imageTypes.SpecimenAfter, "b.tif", 2, 2);
      AssertEntry(manager, 12, containerType.Slide, imageTypes.CapAfter, "c.tif", 3, 3);
      AssertEntry(manager, 13, containerType.Slide, imageTypes.SpecimenBefore, "d.tif", 4, 4);
    }
  }
}
