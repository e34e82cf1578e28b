/// <summary>
/// Extension methods that merge a newer stats collection into an existing one in place.
/// Dictionaries keep the larger value for each key, and lists gain only the items they lack.
/// </summary>
public static class FStatCollectionUtil {

	public static void ConsolidateStats<TKey>(this System.Collections.Generic.Dictionary<TKey, ulong> dictionary, System.Collections.Generic.Dictionary<TKey, ulong> newDictionary) {
		if (dictionary == null) {
			dictionary = new System.Collections.Generic.Dictionary<TKey, ulong>();
		}

		if (newDictionary == null)
			return;

		foreach (var item in newDictionary) {
			if (dictionary.ContainsKey(item.Key)) {
				// Keeps the maximum: existing 7 with new 5 stays 7, and new 9 replaces it.
				if (item.Value > dictionary[item.Key]) {
					dictionary[item.Key] = item.Value;
				}
			} else {
				dictionary.Add(item.Key, item.Value);
			}
		}
	}

	public static void ConsolidateStats<TKey>(this System.Collections.Generic.List<TKey> list, System.Collections.Generic.List<TKey> newList) {
		if (list == null) {
			list = new System.Collections.Generic.List<TKey>();
		}

		if (newList == null)
			return;

		for (int i = 0; i < newList.Count; ++i) {
			// Contains is a linear scan, and duplicates inside newList are added only once.
			if (list.Contains(newList[i]) == false) {
				list.Add(newList[i]);
			}
		}
	}
}
