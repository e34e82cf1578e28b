/*
 * Holds deck-building targets; the spell target is whatever the default card limit leaves after
 * the hero target.
 */
using TangoSim;

public class FDeckBuildDesc
{
  public float AverageManaTarget { get; set; }
  public int HeroTarget { get; set; }

  public int SpellTarget
  {
    get { return FSimDeck.cDefaultCardLimit - HeroTarget; }
  }
}
