/*
 * Holds the sim unit a visual stands for and tests tag lists against it; an empty list gives false
 * for any and true for all.
 */
using System.Collections.Generic;
using TangoSim;

/// <summary>The visualizer's side of a sim unit.</summary>
public partial class FVisUnit
{
	public FVisUnit(FSimUnit simUnit) { SimUnit = simUnit; }

	public FSimUnit SimUnit { get; private set; }

	public bool HasAnyTag(List<string> tags) { return tags.Exists(SimUnit.IsTag); }
	public bool HasAllTags(List<string> tags) { return tags.TrueForAll(SimUnit.IsTag); }
}
