// The game-object tree ("GO tree") types: a unit's look is a tree of prefabs, textures, materials and
// animations that a builder puts together. Only the names are used so far.

/// <summary>What a tree item knows about the thing it shows.</summary>
public class FGOTreeItemInterface { }

public class FGOTreeBuilder { }
public class FGOTreeInstance { }
public class FReplaceTextureEntry { }
public class FReplaceMaterialEntry { }
public class FTransformColorEntry { }
public class FAnimDef { }

/// <summary>How a unit's owner stands to the viewing player.</summary>
public enum Relationship { Self, Ally, Enemy, Neutral }
