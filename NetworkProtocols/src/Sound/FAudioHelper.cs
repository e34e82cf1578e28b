using UnityEngine;

/// <summary>
/// One pooled sound player (the "AudioHelper" prefab: an AudioSource and this). It plays a clip at a point or
/// on an object, fades its volume in and out over frame time, and goes back to FSoundManager's pool when a
/// self-destructing sound ends or a fade-out asks for it.
/// </summary>
public class FAudioHelper : MonoBehaviour
{
	/// <summary>The positional exist sound this helper plays, if any.</summary>
	public PositionalExistSoundEntry mPositionalExist;

	AudioSource mSource;
	bool mSelfDestruct;
	float mPlayedTime;
	bool mFading;
	float mFadeFrom, mFadeTo, mFadeTime, mFadeElapsed, mFadeDelay;
	bool mReleaseAfterFade, mStopAfterFade;

	AudioSource Source { get { return mSource ?? (mSource = GetComponent<AudioSource>()); } }

	public void PlayAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping, bool selfDestruct,
		bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
	{
		transform.position = position;
		Play(clip, volume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);
	}

	/// <summary>Plays attached to the object, so the sound follows it.</summary>
	public void PlayAtGameObject(AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping, bool selfDestruct,
		bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
	{
		transform.SetParent(parentGO.transform, false);
		transform.localPosition = Vector3.zero;
		Play(clip, volume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);
	}

	void Play(AudioClip clip, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
	{
		AudioSource source = Source;
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.loop = looping;
		source.spatialBlend = inWorld ? 1f : 0f;
		source.minDistance = minAttenuateDistance;
		source.maxDistance = maxAttenuateDistance;
		mSelfDestruct = selfDestruct;
		mPlayedTime = 0f;
		mFading = false;
		source.Play();
	}

	/// <summary>Sets the volume at once, ending any fade.</summary>
	public void SetVolume(float volume)
	{
		mFading = false;
		Source.volume = volume;
	}

	/// <summary>Fades to the volume over time after the delay; from silence, or else from the present volume.</summary>
	public void FadeIn(float time, float volume, float delay = 0f, bool fromSilence = true)
	{
		StartFade(fromSilence ? 0f : Source.volume, volume, time, delay, false, false);
	}

	/// <summary>Fades to silence; then the helper goes back to the pool, or else stops (or keeps playing silent).</summary>
	public void FadeOut(float time, bool releaseWhenDone = true, bool stopWhenDone = true)
	{
		StartFade(Source.volume, 0f, time, 0f, releaseWhenDone, stopWhenDone);
	}

	void StartFade(float from, float to, float time, float delay, bool release, bool stop)
	{
		Source.volume = from;
		mFadeFrom = from;
		mFadeTo = to;
		mFadeTime = time;
		mFadeDelay = delay;
		mFadeElapsed = 0f;
		mReleaseAfterFade = release;
		mStopAfterFade = stop;
		mFading = true;
	}

	void Update()
	{
		AudioSource source = Source;
		float deltaTime = Time.unscaledDeltaTime;
		if (mFading)
		{
			if (mFadeDelay > 0f)
				mFadeDelay -= deltaTime;
			else
			{
				mFadeElapsed += deltaTime;
				float t = mFadeTime > 0f ? Mathf.Clamp01(mFadeElapsed / mFadeTime) : 1f;
				source.volume = Mathf.Lerp(mFadeFrom, mFadeTo, t);
				if (t >= 1f)
				{
					mFading = false;
					if (mReleaseAfterFade)
					{
						FApp.SoundManager.ReleaseHelper(this);
						return;
					}
					if (mStopAfterFade)
						source.Stop();
				}
			}
		}
		if (source.isPlaying && !source.loop)
		{
			mPlayedTime += deltaTime * source.pitch;
			if (source.clip == null || mPlayedTime >= source.clip.length)
				source.Stop();
		}
		if (mSelfDestruct && !source.isPlaying && !mFading)
			FApp.SoundManager.ReleaseHelper(this);
	}

	/// <summary>Back in the pool: stopped, cleared and unfaded.</summary>
	public void OnReleaseObject()
	{
		Source.Stop();
		Source.clip = null;
		mFading = false;
		mSelfDestruct = false;
		mPositionalExist = null;
		transform.localPosition = Vector3.zero;
	}

	public string GetDebugInfo()
	{
		AudioSource source = Source;
		return string.Format("{0} vol:{1:0.00} pitch:{2:0.00} {3}{4}", source.clip == null ? "no clip" : source.clip.name, source.volume, source.pitch,
			source.isPlaying ? "playing" : "stopped", mFading ? " fading to " + mFadeTo.ToString("0.00") : "");
	}
}
