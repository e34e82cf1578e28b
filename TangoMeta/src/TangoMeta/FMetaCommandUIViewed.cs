/*
 * Counts one view of a named page in the UIViewed statistic and reports the new total in the
 * result's delta. Without a stats manager it still succeeds, with an empty delta.
 */
namespace TangoMeta
{
	/// <summary>Counts a view of a page in the UIViewed statistic, which quests may ask for.</summary>
	public class FMetaCommandUIViewed : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string PageName { get; set; }

		public FMetaCommandUIViewed()
		{
		}

		public FMetaCommandUIViewed(string pageName) { PageName = pageName; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FStatsManager statsManager = GetMetaManager().GetStatsManager();
			// The page name is checked before the stats manager, so a missing name fails even when
			// there is no stats manager.
			if (!FCoreUtil.Valid(PageName))
				return Result(FMetaCommandValidity.MissingParameters, "No page named");
			FMetaCommandDelta delta = new FMetaCommandDelta();
			if (statsManager != null)
			{
				statsManager.Increment("UIViewed", PageName, 1);
				// The value is read back after Increment, so the delta carries the running total:
				// a page seen twice before reports 3, not 1.
				delta.StatsChanges.Add(new FStatsChange { StatName = "UIViewed", Key = PageName, Value = statsManager.PlayerStatsReadable.UIViewed[PageName] });
			}
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			PageName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(PageName);
		}
	}
}
