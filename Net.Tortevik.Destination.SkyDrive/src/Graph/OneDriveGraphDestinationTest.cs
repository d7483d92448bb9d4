using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.SkyDrive.Graph {

  /// <summary>
  /// The same test as the Live destination's: a small file is uploaded and deleted again, here
  /// through the Graph files.
  /// </summary>
  public class OneDriveGraphDestinationTest : SkyDriveDestinationTest {

    public OneDriveGraphDestinationTest(IBackupDestination destination) : base(destination) {}

  }

}
