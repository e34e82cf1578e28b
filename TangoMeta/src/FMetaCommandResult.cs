/*
 * Defines the result a meta command returns and what it carries: a validity drawn from a fixed set
 * of named instances, an optional detail text, a delta of profile changes and any output lines. A
 * result is written as the validity's Reason, the detail, the delta and the output list, and it is
 * read back in that same order. On reading, FromReason turns the Reason back into the shared
 * instance, so success can be tested by reference. FMetaCommandDelta collects FMetaChange entries
 * and statistics changes while a command runs, and it is serialized inside the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TangoMeta;

/// <summary>Why a command was accepted or refused; compared by instance and sent by its Reason.</summary>
public class FMetaCommandValidity
{
	/// <summary>
	/// Each instance's Reason must equal its field name. FromReason finds an instance by field name
	/// while BinWrite sends the Reason, so a mismatch makes the value read back as null.
	/// </summary>
	public static readonly FMetaCommandValidity Success = new FMetaCommandValidity("Success");
	public static readonly FMetaCommandValidity InternalError = new FMetaCommandValidity("InternalError");
	public static readonly FMetaCommandValidity MissingParameters = new FMetaCommandValidity("MissingParameters");
	public static readonly FMetaCommandValidity GenericError = new FMetaCommandValidity("GenericError");
	public static readonly FMetaCommandValidity InvalidPack = new FMetaCommandValidity("InvalidPack");
	public static readonly FMetaCommandValidity InvalidCard = new FMetaCommandValidity("InvalidCard");
	public static readonly FMetaCommandValidity InvalidCraftData = new FMetaCommandValidity("InvalidCraftData");
	public static readonly FMetaCommandValidity InvalidCraftingStation = new FMetaCommandValidity("InvalidCraftingStation");
	public static readonly FMetaCommandValidity InsufficientResources = new FMetaCommandValidity("InsufficientResources");
	public static readonly FMetaCommandValidity GameCodeInvalid = new FMetaCommandValidity("GameCodeInvalid");
	public static readonly FMetaCommandValidity GameCodeAlreadyRedeemed = new FMetaCommandValidity("GameCodeAlreadyRedeemed");
	public static readonly FMetaCommandValidity GameCodeExpired = new FMetaCommandValidity("GameCodeExpired");
	public static readonly FMetaCommandValidity GameCodeInactive = new FMetaCommandValidity("GameCodeInactive");
	public static readonly FMetaCommandValidity GameCodeLimitReached = new FMetaCommandValidity("GameCodeLimitReached");
	public static readonly FMetaCommandValidity GameCodePackLimitReached = new FMetaCommandValidity("GameCodePackLimitReached");
	public static readonly FMetaCommandValidity GameCodePackLocked = new FMetaCommandValidity("GameCodePackLocked");
	public static readonly FMetaCommandValidity InvalidRewardChest = new FMetaCommandValidity("InvalidRewardChest");
	public static readonly FMetaCommandValidity InvalidRewardChestClaimTime = new FMetaCommandValidity("InvalidRewardChestClaimTime");
	public static readonly FMetaCommandValidity Blocked = new FMetaCommandValidity("Blocked");
	public static readonly FMetaCommandValidity RestrictedCommand = new FMetaCommandValidity("RestrictedCommand");

	public string Reason { get; private set; }

	/// <summary>
	/// The constructor is private, so the static fields are the only instances. That is what lets
	/// WasSuccessful and callers compare validities with == by reference.
	/// </summary>
	FMetaCommandValidity(string reason) { Reason = reason; }

	/// <summary>The validity with that reason, or null for an unknown one.</summary>
	public static FMetaCommandValidity FromReason(string reason)
	{
		// Scans every public static field by reflection and casts its value, so every such field
		// on this type must hold an FMetaCommandValidity. A null or unknown reason matches no
		// field name and falls through to null.
		foreach (FieldInfo field in typeof(FMetaCommandValidity).GetFields(BindingFlags.Public | BindingFlags.Static))
			if (field.Name == reason)
				return (FMetaCommandValidity)field.GetValue(null);
		return null;
	}

	public override string ToString() { return Reason; }
}

/// <summary>The changes a command made that the other end must apply to its copy of the profile.</summary>
public class FMetaCommandDelta : IBinReadWrite
{
	/// <summary>
	/// Filled in order as a command applies changes, and that order is kept when the delta is
	/// written and read.
	/// </summary>
	public List<FMetaChange> Changes { get; private set; }
	/// <summary>The new values of the statistics the command changed.</summary>
	public List<FStatsChange> StatsChanges { get; private set; }

	public FMetaCommandDelta()
	{
		Changes = new List<FMetaChange>();
		StatsChanges = new List<FStatsChange>();
	}

	public void AddNewPack(FPlayerPack pack)
	{
		// Each new pack is recorded as one Create change carrying the pack's name and seed.
		// NewPacks rebuilds the packs from these changes alone, looking each one up by name and
		// ignoring Quantity.
		Changes.Add(new FMetaChangePack { Verb = MetaChangeVerb.Create, PackName = pack.Name, Seed = pack.Seed, Quantity = 1 });
	}

	/// <summary>The packs the command gave the player, in order.</summary>
	public List<FPlayerPack> NewPacks { get { return Changes.OfType<FMetaChangePack>().Where(c => c.Verb == MetaChangeVerb.Create).Select(c => new FPlayerPack(FMetaProtoPackManager.GetProtoPack(c.PackName), c.Seed)).ToList(); } }

	/// <summary>
	/// Gold and Gems changes both go through AddResourceChange, which records the amount under the
	/// resource's name.
	/// </summary>
	public void AddGoldChange(int amount) { AddResourceChange("Gold", amount); }

	public void AddGemsChange(int amount) { AddResourceChange("Gems", amount); }

	void AddResourceChange(string resourceName, int amount)
	{
		Changes.Add(new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = resourceName, Quantity = amount });
	}

	public bool BinRead(FBinReader reader)
	{
		// Fields are read in the order BinWrite writes them, changes first and then statistics,
		// and reading replaces both lists.
		Changes = FMetaChange.ReadList(reader, false);
		StatsChanges = reader.ReadBinaryObjectList<FStatsChange>();
		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		FMetaChange.WriteList(writer, Changes);
		writer.WriteBinaryObjectList(StatsChanges);
	}
}

/// <summary>What a command answered: its validity, a detail text, the changes for the other end and any output lines.</summary>
public class FMetaCommandResult : IBinReadWrite
{
	public FMetaCommandValidity Validity { get; set; }
	public string Detail { get; set; }
	public FMetaCommandDelta PlayerDelta { get; set; }
	public List<string> GenericOutput { get; set; }
	/// <summary>
	/// Source is set only through SetSource and is not part of the binary form, so a result read by
	/// BinRead keeps its default Source.
	/// </summary>
	public MetaResultSource Source { get; private set; }

	public FMetaCommandResult()
	{
	}

	public FMetaCommandResult(FMetaCommandValidity validity, string detail)
	{
		Validity = validity;
		Detail = detail;
	}

	/// <summary>
	/// This is a reference comparison, true only when Validity is the shared Success instance,
	/// which both construction and FromReason provide.
	/// </summary>
	public bool WasSuccessful() { return Validity == FMetaCommandValidity.Success; }

	public void SetSource(MetaResultSource source) { Source = source; }

	/// <summary>
	/// BinRead and BinWrite forward to the virtual pair so that subclasses can replace or extend
	/// the layout.
	/// </summary>
	public bool BinRead(FBinReader reader) { return ChildBinRead(reader); }

	public void BinWrite(FBinWriter writer) { ChildBinWrite(writer); }

	protected virtual bool ChildBinRead(FBinReader reader)
	{
		// Reads the validity reason, the detail, an optional delta and an optional output list,
		// mirroring ChildBinWrite field for field.
		Validity = FMetaCommandValidity.FromReason(reader.ReadString());
		Detail = reader.ReadString();
		PlayerDelta = reader.ReadBinaryObject<FMetaCommandDelta>(true);
		GenericOutput = reader.ReadStringList(true);
		// An unknown or missing reason leaves Validity null and makes the read report failure,
		// even though the other fields were still consumed.
		return Validity != null;
	}

	protected virtual void ChildBinWrite(FBinWriter writer)
	{
		// A null Validity is written as a null string, which reads back as null and fails the
		// read.
		writer.Write(Validity == null ? null : Validity.Reason);
		writer.Write(Detail);
		writer.Write(PlayerDelta, true);
		writer.Write(GenericOutput);
	}

	/// <summary>
	/// A null Validity adds nothing to the concatenation. For example, InvalidCard with the detail
	/// "Card 'x' is not for sale" gives "InvalidCard: Card 'x' is not for sale", and a null detail
	/// gives just "InvalidCard".
	/// </summary>
	public override string ToString() { return Validity + (Detail == null ? "" : ": " + Detail); }
}
