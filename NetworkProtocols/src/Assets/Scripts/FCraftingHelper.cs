namespace Assets.Scripts
{
	using System;
	using System.Linq;
	using TangoMeta;

	/// <summary>The crafting actions several pages offer: collect the finished craft, finish it now, show a conversion's result.</summary>
	public static class FCraftingHelper
	{
		/// <summary>Collects the first finished craft and shows what it gave.</summary>
		public static void CollectCrafting()
		{
			FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault(s => s.Complete);
			if (station == null)
				return;
			FApp.SoundManager.PlaySoundSet("UIButton");
			FApp.MetaManager.CallCraftingCollect(station.StationGUID, (command, result) => ShowResult(result, null));
		}

		/// <summary>Finishes the running craft now (the server charges for the time skipped), then collects it.</summary>
		public static void DoFastForward(FUICollider collider)
		{
			FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
			if (station == null)
				return;
			// The whole craft time: the server skips only what is left of its own craft, which started after the client's predicted one.
			int seconds = Math.Max(0, (int)Math.Ceiling((station.EndTime - station.StartTime).TotalSeconds));
			FApp.MetaManager.CallCraftingFastForward(station.StationGUID, seconds, (command, result) =>
			{
				if (result.WasSuccessful())
					CollectCrafting();
			});
		}

		/// <summary>The finish-now button's text with the running craft's time left.</summary>
		public static string GetFinishNowText()
		{
			FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
			return FLoc.Format("Crafting.FinishNowButton", station == null ? string.Empty : station.EndTime.GetTimeLeft());
		}

		/// <summary>Shows what converting extra cards gave; finishAction runs once that is dismissed (at once on a failure).</summary>
		public static void HandleConvertCardsResult(FMetaCommand command, FMetaCommandResult result, Action finishAction)
		{
			ShowResult(result, finishAction);
		}

		static void ShowResult(FMetaCommandResult result, Action finishAction)
		{
			if (!result.WasSuccessful() || result.PlayerDelta == null)
			{
				if (finishAction != null)
					finishAction();
				return;
			}
			// Only what was gained: no station update or cards given up.
			FApp.HUD.PageQuickRewards.AddRewards(result.PlayerDelta.Changes.Where(c => c.Quantity > 0).ToList(), true, null);
			if (finishAction != null)
				FApp.HUD.PageQuickRewards.OnRemoveFromStageAction += finishAction;
			FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true);
		}
	}
}
