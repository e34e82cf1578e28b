public class FTipManager {
	protected static System.Collections.Generic.List<FTip> mTips = new System.Collections.Generic.List<FTip>();

	/// <summary>
	/// Tips are read from keys Tip.0000, Tip.0001 and so on. A gap ends the scan, so tips after a
	/// missing number are never loaded.
	/// </summary>
	public static bool Init() {
		// Init all of the tips from localization
		// This manager will only do this until it hits the first localization key it can't find
		bool okay = true;
		int i = 0;
		while (okay) {
			// The D4 format pads to four digits. An index of 10000 or more gives five digits, for
			// example Tip.10000.
			string key = "Tip." + string.Format ("{0:D4}", i);

			string detailString = FLoc.GetString(key, true);
			if (detailString.Valid() == false)
				break;

			// The id is the list position, so calling Init twice appends duplicates with ids that
			// keep rising.
			FTip tip = new FTip(mTips.Count);
			tip.Name = key;
			tip.Details = detailString;
			
			mTips.Add(tip);
			
			++i;
		}

		return true;
	}

	public static FTip GetRandomTip()
	{
		if (mTips.Count == 0)
			return null;
		
		// The upper bound is exclusive, so the index always falls inside the list.
		int randomIndex = FRandom.Generic.RangeIntExclusive(0, mTips.Count);
		return mTips[randomIndex];
	}
} // End FTipManager
