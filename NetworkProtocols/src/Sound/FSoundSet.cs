using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TangoMeta;
using UnityEngine;

/// <summary>
/// A named sound from the sound-set XML: its clips (one is picked at random for each play) and the range its
/// volume and pitch are drawn from (FSoundPlaybackInfo). A music set also holds intensity layers, each a clip
/// played beside the base clip.
/// </summary>
public class FSoundSet
{
	List<FSoundSetEntry> mEntries = new List<FSoundSetEntry>();

	public string Name { get; private set; }
	public FSoundPlaybackInfo PlaybackInfo { get; private set; } = new FSoundPlaybackInfo();
	public Dictionary<int, FSoundSetEntry> Intensities { get; private set; } = new Dictionary<int, FSoundSetEntry>();

	/// <summary>Reads &lt;SoundSet Name=".." Volume/MinVolume/...&gt; with &lt;Sound Clip=".."/&gt; and &lt;Intensity Level="n" Clip=".."/&gt; children; false without a name or a clip.</summary>
	public bool LoadXml(XmlElement element)
	{
		Name = element.GetAttrib("Name");
		PlaybackInfo.LoadXml(element);
		mEntries = FMeta.Elements(element, "Sound").Select(e => new FSoundSetEntry(e.GetAttrib("Clip"))).ToList();
		foreach (XmlElement intensity in FMeta.Elements(element, "Intensity"))
			Intensities[intensity.GetAttrib("Level", 0)] = new FSoundSetEntry(intensity.GetAttrib("Clip"));
		return Name.Valid() && mEntries.Count > 0 && mEntries.Concat(Intensities.Values).All(e => e.ClipName.Valid());
	}

	/// <summary>True when every clip of the set can be had.</summary>
	public bool IsDownloaded() { return mEntries.Concat(Intensities.Values).All(e => e.Clip != null); }

	public void Unload()
	{
		foreach (FSoundSetEntry entry in mEntries.Concat(Intensities.Values))
			entry.Unload();
	}

	FSoundSetEntry PickEntry() { return mEntries[FRandom.Generic.RangeIntExclusive(0, mEntries.Count)]; }

	public FAudioHelper PlayAtPoint(Vector3 position, float volume, float pitch, bool looping, bool selfDestruct)
	{
		return FApp.SoundManager.PlayClipAtPoint(PickEntry().Clip, position, PlaybackInfo.GetVolume(volume), PlaybackInfo.GetPitch(pitch), looping, selfDestruct,
			PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
	}

	public FAudioHelper PlayAtGameObject(GameObject parentGO, float volume, float pitch, bool looping, bool selfDestruct)
	{
		return FApp.SoundManager.PlayClipAtGameObject(PickEntry().Clip, parentGO, PlaybackInfo.GetVolume(volume), PlaybackInfo.GetPitch(pitch), looping, selfDestruct,
			PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
	}

	/// <summary>Plays the layer of that intensity level; null when the set has none.</summary>
	public FAudioHelper PlayIntensity(int level, float volume, float pitch, bool looping, bool selfDestruct)
	{
		FSoundSetEntry entry;
		if (!Intensities.TryGetValue(level, out entry))
			return null;
		return FApp.SoundManager.PlayClipAtPoint(entry.Clip, Vector3.zero, volume, pitch, looping, selfDestruct,
			PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
	}
}

/// <summary>One clip of a sound set, loaded on first use and dropped by Unload.</summary>
public class FSoundSetEntry
{
	AudioClip mClip;

	public FSoundSetEntry(string clipName) { ClipName = clipName; }

	public string ClipName { get; private set; }
	public AudioClip Clip { get { return mClip ?? (mClip = FAssetBundleManager.Get<AudioClip>(ClipName)); } }

	public void Unload() { mClip = null; }
}
