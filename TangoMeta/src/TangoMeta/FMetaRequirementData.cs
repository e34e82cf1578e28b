/*
 * Bundles the player meta and player stats passed to quest requirement checks; HaveAllData is true
 * only when both are set.
 */
namespace TangoMeta
{
  //=================================================================//
  //=================================================================//
  public class FMetaRequirementData
  {
    public FPlayerMeta PlayerMeta { get; set; }

    public IPlayerStats PlayerStats { get; set; }

    //-----------------------------------------------------------------//
    public bool HaveAllData
    {
      get { return PlayerMeta != null && PlayerStats != null; }
    }
  }
}
