/*
 * Plays every sound in the game from sound sets loaded from XML, using a fixed pool of 64 pooled
 * FAudioHelper objects that are handed out and taken back. FSoundManager holds the master, music
 * and effect volumes. Music and the ambient bed each go through a LoopingSoundCategory, which can
 * cross-fade between sets and fade extra intensity layers in and out. "Exist" sounds are looping,
 * reference-counted effects kept one per sound set name: the first AddRef starts the sound, and
 * the last ReleaseRef fades it out. Changing a volume pushes the new combined gain to the two
 * looping categories and to every exist entry.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


// Represents a sound that exists at any point in time -- when
// one of these currently exists, the associated sound will loop
// infinitely and won't fade until all users have been released
public class ExistSoundEntry
{
	/// <summary>
	/// The set's maximum volume is read once here. A name with no loaded set keeps volume 1, and
	/// AddRef then plays nothing.
	/// </summary>
	public ExistSoundEntry( string soundSetName )
	{
		mSoundSetName = soundSetName;
		FSoundSet soundSet = FApp.SoundManager.GetSoundSet( mSoundSetName );
		if( soundSet != null )
			mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;
	}
	
	public void AddRef()
	{
		if( mCurrentAudioHelper == null )
		{
			mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet( mSoundSetName, 0.0f, 1.0f, true, false );
			if( mCurrentAudioHelper != null )
			{
				// The helper starts silent, looping and not self-destructing, then fades in over
				// 0.25s to the combined gain. For example, effect 1.0 × master 0.8 × set 0.5 ×
				// entry volume 1.0 gives 0.4.
				mCurrentAudioHelper.FadeIn( 0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume );
			}
		}
		
		// The count goes up even when no helper could be started, so that every PlayExistSound
		// call still needs its own matching StopExistSound.
		++mRefCount;
	}
	
	public void ReleaseRef()
	{
		// The sound only stops when the count drops to zero or below. It then fades out over
		// 0.25s, and its reference is dropped, so the next AddRef starts a fresh helper.
		--mRefCount;
		if( mRefCount > 0 )
		{
			return;
		}
		
		if( mCurrentAudioHelper == null )
		{
			return;
		}
		
		mCurrentAudioHelper.FadeOut( 0.25f );
		mCurrentAudioHelper = null;
	}

	public void SetVolume(float volume)
	{
		mVolume = volume;
		VolumeChange();
	}
	
	/// <summary>
	/// This recomputes the same four-factor product that AddRef fades in to. The volume setters on
	/// FSoundManager call it whenever the master or effect volume changes.
	/// </summary>
	public void VolumeChange()
	{
		if( mCurrentAudioHelper != null )
		{
			mCurrentAudioHelper.SetVolume( mVolume * mSoundSetVolume * FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume );
		}
	}

	protected int mRefCount = 0;
	protected string mSoundSetName;
	protected float mSoundSetVolume = 1.0f;
	protected FAudioHelper mCurrentAudioHelper = null;
	protected float mVolume = 1.0f;
}

/// <summary>
/// One shared looping helper per sound set name. It plays at the first position added, while later
/// positions are only recorded and counted, so the sound does not move when further positions are
/// added.
/// </summary>
public class PositionalExistSoundEntry : ExistSoundEntry
{
    public PositionalExistSoundEntry(string soundSetName) : base(soundSetName) 
	{
	}
	
    public void AddRefAtPos(Vector3 pos)
	{
		if( mCurrentAudioHelper == null )
		{
			mCurrentAudioHelper = FApp.SoundManager.PlaySoundSetAtPoint( mSoundSetName, pos, 0.0f, 1.0f, true, false );
			if( mCurrentAudioHelper != null )
			{
                // Points the helper back at this entry, so the helper can refer to the entry it
                // belongs to.
                mCurrentAudioHelper.mPositionalExist = this;
                float vol = FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume;
                mCurrentAudioHelper.FadeIn(0.25f, vol);
			}
		}

        Positions.Add(pos);
		++mRefCount;
	}
	
	public void ReleaseRefAtPos(Vector3 pos)
	{
        // Removes only the first stored position within FUtil.EpsilonEqual of pos, and releases
        // one reference for it. A position that matches none of the stored ones is ignored and
        // leaves the count unchanged.
        for (int i = 0; i < Positions.Count; i++)
        {
            if (FUtil.EpsilonEqual(Positions[i], pos))
            {
                Positions.RemoveAt(i);
                ReleaseRef();
                return;
            }
	    }
	}

    public List<Vector3> Positions = new List<Vector3>();
}

public class LoopingSoundCategory
{
    /// <summary>
    /// One extra layer of a music set. It plays in sync with the base track but stays silent and
    /// inactive until SetIntensity fades it in.
    /// </summary>
    public class IntensityLevel
    {
        public int Level { get { return mLevel; } }
        public bool Active { get { return mActive; } }

        public void Play(FSoundSet soundSet, int lvl, float volumeScalar, float timeStartOffset)
        {
            // The state is reset before the null check, so a missing sound set leaves the level at
            // -1 and inactive. SetIntensity then never activates it, because it only fades in
            // levels above 0.
            mLevel = -1;
            mVolumeScalar = 0;
            mActive = false;
            if (soundSet == null)
            {
                return;
            }

            mLevel = lvl;
            mVolumeScalar = volumeScalar;
            // The layer starts at volume 0 and only becomes audible through FadeIn.
            mCurrentAudioHelper = FApp.SoundManager.PlayIntensityLevel(soundSet, lvl, 0f);
            if (mCurrentAudioHelper == null)
            {
                return;
            }

            if (timeStartOffset > 0)
            {
                // This keeps the layer at volume 0, but passes the same start delay as the third
                // FadeIn argument that Play gives the base track.
                mCurrentAudioHelper.FadeIn(0.01f, 0f, timeStartOffset);
            }
        }

        public void FadeIn(float time)
        {
            if (mCurrentAudioHelper == null)
            {
                return;
            }
            mCurrentAudioHelper.FadeIn(time, mVolumeScalar, 0f, false);
            mActive = true;
        }

        public void FadeOut(float time, bool releaseWhenDone)
        {
            if (mCurrentAudioHelper == null)
            {
                return;
            }
            mCurrentAudioHelper.FadeOut(time, releaseWhenDone, false);
            mActive = false;
            if (releaseWhenDone)
            {
                mCurrentAudioHelper = null;
            }
        }

        /// <summary>
        /// The new value is always stored, but only applied straight away while the layer is
        /// active. An inactive layer stays silent and later fades in to the stored value.
        /// </summary>
        public void SetVolume(float volume)
        {
            if (mCurrentAudioHelper == null)
            {
                return;
            }
            mVolumeScalar = volume;
            if (mActive)
            {
                mCurrentAudioHelper.SetVolume(volume);
            }
        }

        public string GetDebugInfo(string indention, string indent)
        {
            string info = indention + string.Format("I{0}: {1} vol:{2}\n", Level, Active ? "Active" : "Inactive", mVolumeScalar);
            if (mCurrentAudioHelper == null)
            {
                info += indention + indent + "null";
            }
            else
            {
                info += indention + indent + mCurrentAudioHelper.GetDebugInfo();
            }
            return info;
        }

        protected int mLevel = -1;
        protected FAudioHelper mCurrentAudioHelper = null;
        protected float mVolumeScalar = 0f;
        protected bool mActive = false;
    }

    public int CurrentIntensity { get { return mCurrentIntensity; } }

    public void Play(string soundsetName, float volume, float fadeOutTime, float fadeInTime, bool fadeIfNotCrossFading, float fadeInStartDelay)
	{
		// Asking again for the set that is already playing does nothing, so the track is not
		// restarted.
		if( soundsetName == mCurrentSoundSetName )
		{
			return;
		}
		
		// The current track is faded out before the new name is checked, so a name with no loaded
		// set, or a failed start, leaves this category silent.
		bool fadedOut = FadeOut( fadeOutTime );

		FSoundSet soundSet = FApp.SoundManager.GetSoundSet( soundsetName );
		if( soundSet == null )
		{
			return; // just bail - there's nothing to play now
		}

		mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;
		// The requested volume is scaled by the set's MaxVolume. For example, a music volume of
		// 0.5, a master volume of 1.0 and a set MaxVolume of 0.8 give a base gain of 0.4.
		mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet( soundsetName, volume, 1.0f, true, false );
		if( mCurrentAudioHelper == null )
		{
			return; // nope, nothing to do here
		}
		
		bool doingFadeInFromAllSilence = false;

		// When an old track was just faded out, or the caller asks for a fade anyway, the new
		// track fades in after the start delay. Otherwise it starts at full gain straight away.
		if( fadedOut || fadeIfNotCrossFading )
		{
			doingFadeInFromAllSilence = true;
			mCurrentAudioHelper.FadeIn( fadeInTime, volume * mSoundSetVolume, fadeInStartDelay );
		}
		else
		{
			mCurrentAudioHelper.SetVolume( volume * mSoundSetVolume );
		}
		
		mCurrentSoundSetName = soundsetName;
        // The intensity goes back to 1, and mMaxIntensity becomes the highest layer key, with 1 as
        // the floor. No layer is faded in at this point. Levels up to 1 only become audible after
        // SetIntensity is called.
        mCurrentIntensity = 1;
        mMaxIntensity = 1;
        mIntensityLevels.Clear();
        if (!FConfig.DisableMusicIntensityLevels)
        {
            foreach (KeyValuePair<int, FSoundSetEntry> intensity in soundSet.Intensities)
            {
                IntensityLevel level = new IntensityLevel();
                // Each layer gets the start delay only when the base track is fading in, so that
                // the layers stay aligned with it.
                level.Play(soundSet, intensity.Key, volume * mSoundSetVolume, doingFadeInFromAllSilence ? fadeInStartDelay : 0.0f);
                mIntensityLevels.Add(level);
                if (intensity.Key > mMaxIntensity)
                {
                    mMaxIntensity = intensity.Key;
                }
            }
        }
    }
	
	/// <summary>
	/// Returns true only when a base track was playing and has now been faded out. Play uses this
	/// result to decide between a fade-in and an instant start.
	/// </summary>
	public bool FadeOut( float fadeOutTime )
	{
        if (mCurrentAudioHelper == null)
        {
            return false;
        }
		mCurrentAudioHelper.FadeOut( fadeOutTime );
		mCurrentAudioHelper = null;
		mCurrentSoundSetName = null;

        if (mIntensityLevels == null)
        {
            return false;
        }
        for (int i = 0; i < mIntensityLevels.Count; i++)
        {
            if (mIntensityLevels[i] == null)
            {
                continue;
            }
            // The layers are released once their fade ends, and the list is cleared, so that old
            // layers cannot be reactivated by a later SetIntensity call.
            mIntensityLevels[i].FadeOut(fadeOutTime, true);
        }
        mIntensityLevels.Clear();
        mCurrentIntensity = 1;
        mMaxIntensity = 1;
        return true;
	}

    public bool IsPlaying()
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }
        return mCurrentAudioHelper.GetComponent<AudioSource>().isPlaying;
    }

	public void SetVolume(float volume)
	{
        if (mCurrentAudioHelper != null)
        {
            mCurrentAudioHelper.SetVolume(mSoundSetVolume * volume);
        }
        for (int i = 0; i < mIntensityLevels.Count; i++)
        {
            mIntensityLevels[i].SetVolume(mSoundSetVolume * volume);
        }
	}

    /// <summary>
    /// The level is clamped to the range 1 to mMaxIntensity. Every layer whose key is in the range
    /// 1 to intensity fades in over 4s, and the others fade out over 4s without being released. For
    /// example, with layers 1, 2 and 3, SetIntensity(5) becomes 3 and enables all three, and a
    /// later SetIntensity(1) fades out layers 2 and 3.
    /// </summary>
    public void SetIntensity(int intensity)
    {
        if (intensity < 1)
        {
            intensity = 1;
        }
        if (intensity > mMaxIntensity)
        {
            intensity = mMaxIntensity;
        }
        mCurrentIntensity = intensity;
        for (int i = 0; i < mIntensityLevels.Count; i++)
        {
            IntensityLevel il = mIntensityLevels[i];
            if (il.Level > 0 && il.Level <= intensity)
            {
                if (!il.Active)
                {
                    il.FadeIn(4f);
                }
            }
            else
            {
                if (il.Active)
                {
                    il.FadeOut(4f, false);
                }
            }
        }
    }
    
    public void ChangeIntensity(int delta)
    {
        SetIntensity(mCurrentIntensity + delta);
    }

    public string GetDebugInfo(string indention, string indent)
    {
        if (!IsPlaying())
        {
            return indention + "Nothing Playing";
        }
        string info = indention + "Currently Playing " + mCurrentSoundSetName + "\n";
        info += indention + indent + "Base\n";
        info += indention + indent + indent + mCurrentAudioHelper.GetDebugInfo();
        if (mIntensityLevels.Count > 0)
        {
            info += "\n" + indention + indent + "Intensity: " + mCurrentIntensity + "/" + mMaxIntensity;
            for (int i = 0; i < mIntensityLevels.Count; i++)
            {
                info += "\n" + mIntensityLevels[i].GetDebugInfo(indention + indent + indent, indent);
            }
        }
        return info;
    }

	protected FAudioHelper mCurrentAudioHelper = null;
	protected string mCurrentSoundSetName = null;
	protected float mSoundSetVolume = 1.0f;
    protected List<IntensityLevel> mIntensityLevels = new List<IntensityLevel>();
    protected int mCurrentIntensity = 1;
    protected int mMaxIntensity = 1;
}

public class FSoundManager
{
	public static float DefaultMasterVolume = 1.0f;
	public static float DefaultMusicVolume = 0.5f;
	public static float DefaultEffectVolume = 1.0f;


	/// <summary>
	/// Only in play mode, this instantiates 64 copies of the "AudioHelper" prefab under a parent
	/// object that survives scene loads. Each copy goes through ReleaseHelper to enter the free
	/// list. If the prefab is missing, or a copy has no FAudioHelper, the loop stops early and the
	/// pool stays smaller. GetAudioHelper then returns null sooner.
	/// </summary>
	public FSoundManager()
	{
		if( Application.isPlaying )
		{
			GameObject audioHelperPrefab = FApp.PrefabPool.GetPrefab( "AudioHelper" );
			if( audioHelperPrefab == null )
			{
				return;
			}
			
			mAudioHelpersParent = new GameObject( "zzzzzzAudioHelpers" );
			GameObject.DontDestroyOnLoad( mAudioHelpersParent );
			
			for( int i = 0; i < 64; ++i )
			{
				GameObject audioHelperInstance = GameObject.Instantiate( audioHelperPrefab ) as GameObject;
				audioHelperInstance.transform.parent = mAudioHelpersParent.transform;
				
				FAudioHelper helper = audioHelperInstance.GetComponent< FAudioHelper >();
				if( helper == null )
				{
					return;
				}
				ReleaseHelper( helper );
			}
		}
	}
	
	public float MasterVolume
	{
		get
		{
			return mMasterVolume;
		}
		
		set
		{
			mMasterVolume = value;
            // Music and the ambient bed both get music × master. Each LoopingSoundCategory then
            // multiplies in its own set's MaxVolume.
            mMusic.SetVolume(mMusicVolume * mMasterVolume);
            mAmbientBed.SetVolume(mMusicVolume * mMasterVolume);
			foreach( KeyValuePair< string, ExistSoundEntry > kvp in mExistSoundEntries )
			{
				kvp.Value.VolumeChange();
			}
            foreach (KeyValuePair<string, PositionalExistSoundEntry> kvp in mPositionalExistSoundEntries)
            {
                kvp.Value.VolumeChange();
            }
		}
	}
	
	public float MusicVolume
	{
		get
		{
			return mMusicVolume;
		}

        set
        {
            mMusicVolume = value;
            mMusic.SetVolume(mMusicVolume * mMasterVolume);
            mAmbientBed.SetVolume(mMusicVolume * mMasterVolume);
        }
	}

    public int MusicIntensity
    {
        get
        {
            return mMusic.CurrentIntensity;
        }
    }
	
	public float EffectVolume
	{
		get
		{
			return mEffectVolume;
		}
		
		set
		{
			mEffectVolume = value;
			// Only the exist entries are recomputed here. Clips already started through
			// PlayClipAtPoint or PlayClipAtGameObject keep the gain they were given when they
			// started.
			foreach( KeyValuePair< string, ExistSoundEntry > kvp in mExistSoundEntries )
			{
				kvp.Value.VolumeChange();
			}
            foreach (KeyValuePair<string, PositionalExistSoundEntry> kvp in mPositionalExistSoundEntries)
            {
                kvp.Value.VolumeChange();
            }
		}
	}
	
	public bool AddSoundSets( string filename )
	{
		XmlElement root = FUtil.LoadXmlAsset( filename );
		if( root != null )
		{
			LoadXml( root );
		}
		else
		{
			return false;
		}
		return true;
	}

    public void UnloadSoundData()
    {
        if (!FConfigCore.SoundDataUnloading)
        {
            return;
        }
        
        if (FConfigCore.SoundFix && SoundSets == null)
        {
            return;
        }

        foreach (KeyValuePair<string, FSoundSet> kvp in SoundSets)
		{
            if(FConfigCore.SoundFix)
            {
                if (kvp.Value == null)
                {
                    continue;
                }
            }

            kvp.Value.Unload();
        }
    }
	
	/// <summary>
	/// Outside play mode this returns true without loading anything. Each element child is parsed
	/// into its own FSoundSet. A name that is already loaded is skipped, so the first definition
	/// wins. A set that fails to parse makes the result false, but the remaining children are still
	/// loaded.
	/// </summary>
	public bool LoadXml( XmlElement root )
	{
		if( !Application.isPlaying )
		{
			return true;
		}
		
		bool ret = true;
		
		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
			{
				continue;
			}
			
			FSoundSet newSoundSet = new FSoundSet();
			bool result = newSoundSet.LoadXml( childNode as XmlElement );
			if( result )
			{
				if( SoundSets.ContainsKey( newSoundSet.Name ) )
				{
					continue;
				}
				
				SoundSets.Add( newSoundSet.Name, newSoundSet );
			}
			else
			{
				ret = false;
			}
		}
		
		return ret;
	}

	public FSoundSet GetSoundSet( string name )
	{
		FSoundSet ret = null;
		if( SoundSets.TryGetValue( name, out ret ) )
		{
			return ret;
		}
		return null;
	}
	
	public FAudioHelper PlaySoundSet( string soundSetName )
	{
		return PlaySoundSetAtPoint( soundSetName, Vector3.zero, 1.0f, 1.0f );
	}
	
	public FAudioHelper PlaySoundSet( string soundSetName, float volume, float pitch, bool looping = false, bool selfDestruct = true )
	{
		return PlaySoundSetAtPoint( soundSetName, Vector3.zero, volume, pitch, looping, selfDestruct );
	}
	
	public FAudioHelper PlaySoundSetAtPoint( string soundSetName, Vector3 position, float volume = 1.0f, float pitch = 1.0f,
		bool looping = false, bool selfDestruct = true )
	{
		if( soundSetName == null )
		{
			return null;
		}
		
		FSoundSet soundSet = GetSoundSet( soundSetName );
		if( soundSet == null )
		{
			return null;
		}
		
		FAudioHelper newAudioHelper = soundSet.PlayAtPoint( position, volume, pitch, looping, selfDestruct );
		
		return newAudioHelper;
	}

    public FAudioHelper PlayIntensityLevel(FSoundSet soundSet, int level, float volume = 0.0f, float pitch = 1.0f, bool looping = true, bool selfDestruct = false)
    {
        if (soundSet == null)
        {
            return null;
        }
        FAudioHelper audioHelper = soundSet.PlayIntensity(level, volume, pitch, looping, selfDestruct);
        return audioHelper;
    }

	public FAudioHelper PlaySoundSetAtGameObject( string soundSetName, GameObject parentGO, float volume = 1.0f, float pitch = 1.0f,
		bool looping = false, bool selfDestruct = true )
	{
		if( soundSetName == null )
		{
			return null;
		}
		
		FSoundSet soundSet = GetSoundSet( soundSetName );
		if( soundSet == null )
		{
			return null;
		}
		
		FAudioHelper newAudioHelper = soundSet.PlayAtGameObject( parentGO, volume, pitch, looping, selfDestruct );
		
		return newAudioHelper;
	}


	
	/// <summary>
	/// Helpers are taken from the end of the free list, so the most recently released helper is
	/// reused first. When the pool is empty this returns null, and every play method then returns
	/// null as well.
	/// </summary>
	public FAudioHelper GetAudioHelper()
	{
		int highestFreeHelperIndex = mFreeHelpers.Count - 1;
		if( highestFreeHelperIndex < 0 )
		{
			return null;
		}
		
		FAudioHelper helper = mFreeHelpers[ highestFreeHelperIndex ];
		
		helper.gameObject.SetActive( true );
		mFreeHelpers.RemoveAt( highestFreeHelperIndex );
		
		return helper;
	}
	
	public FAudioHelper PlayClipAtPoint( AudioClip clip, Vector3 position, float volume, float pitch, bool looping,
		bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false )
	{
		if( clip == null )
		{
			return null;
		}

		FAudioHelper helper = GetAudioHelper();
		if( helper == null )
		{
			return null;
		}
		
		// The clip's own volume is multiplied by the effect and master volumes once, when playback
		// starts.
		helper.PlayAtPoint( clip, position, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct,
			inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay );
			
		return helper;
	}
	
	public FAudioHelper PlayClipAtGameObject( AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping,
		bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance )
	{
		if( clip == null )
		{
			return null;
		}
		
		FAudioHelper helper = GetAudioHelper();
		if( helper == null )
		{
			return null;
		}
		
		helper.PlayAtGameObject( clip, parentGO, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct,
			inWorld, minAttenuateDistance, maxAttenuateDistance );
			
		return helper;
	}

	/// <summary>
	/// Puts the helper back under the pool parent, resets it through OnReleaseObject, deactivates
	/// it and appends it to the free list, which makes it the next helper handed out.
	/// </summary>
	public void ReleaseHelper( FAudioHelper helper )
	{
		helper.transform.parent = mAudioHelpersParent.transform;
		helper.OnReleaseObject();
		helper.gameObject.SetActive( false );
		mFreeHelpers.Add( helper );
	}

	/// <summary>
	/// Nothing happens when music is turned off in the config, or when the set is not loaded or not
	/// yet downloaded. In either case the current track keeps playing.
	/// </summary>
	public void PlayMusic( string soundsetName, float fadeOutTime = 1.0f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 1.0f )
	{
		if( !FConfig.Music )
		{
			return;
		}

		if( !IsSoundSetDownloaded( soundsetName ) )
		{
			return;
		}
		
		mMusic.Play( soundsetName, MusicVolume * MasterVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay );
	}
	
	public void SetMusicIntensity( int level )
	{
		mMusic.SetIntensity( level );
	}
	
	public void ChangeMusicIntensity( int delta )
	{
		mMusic.ChangeIntensity( delta );
	}
	
	public string GetMusicDebugInfo( string indention, string indent )
	{
		return mMusic.GetDebugInfo( indention, indent );
	}

    public bool IsSoundSetDownloaded(string soundsetName)
    {
        FSoundSet soundEntry = FApp.SoundManager.GetSoundSet(soundsetName);

        if (soundEntry == null)
        {
            return false;
        }

        return soundEntry.IsDownloaded();
    }
	
	public bool FadeOutMusic( float fadeTime )
	{
		return mMusic.FadeOut( fadeTime );
    }

    public bool IsMusicPlaying()
    {
        return mMusic.IsPlaying();
    }

    public void PlayAmbientBed(string soundsetName, float fadeOutTime = 0.25f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 0.0f )
    {
        if (!FConfig.Music)
        {
            return;
        }

        if (!IsSoundSetDownloaded(soundsetName))
        {
            return;
        }

        mAmbientBed.Play(soundsetName, MusicVolume * MasterVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public bool FadeOutAmbientBed(float fadeTime)
    {
        return mAmbientBed.FadeOut(fadeTime);
    }
	
	/// <summary>
	/// Entries are created on first use and never removed from the dictionary, so each sound set
	/// name keeps one entry and its reference count for the rest of the run.
	/// </summary>
	public void PlayExistSound( string soundSetName )
	{
		ExistSoundEntry entry;
		if( !mExistSoundEntries.TryGetValue( soundSetName, out entry ) )
		{
			entry = new ExistSoundEntry( soundSetName );
			mExistSoundEntries.Add( soundSetName, entry );
		}
		
		entry.AddRef();
	}
	
	/// <summary>
	/// A name that was never played has no entry, so this call is ignored.
	/// </summary>
	public void StopExistSound( string soundSetName )
	{
		ExistSoundEntry entry;
		mExistSoundEntries.TryGetValue( soundSetName, out entry );
		if( entry == null )
		{
			return;
		}
		entry.ReleaseRef();
	}
	
	public void PlayExistSoundAtPoint( string soundSetName, Vector3 position )
	{
        PositionalExistSoundEntry entry;
        if (!mPositionalExistSoundEntries.TryGetValue(soundSetName, out entry))
		{
			entry = new PositionalExistSoundEntry( soundSetName );
			mPositionalExistSoundEntries.Add( soundSetName, entry );
		}
		
		entry.AddRefAtPos(position);
	}
	
	public void StopExistSoundAtPoint( string soundSetName, Vector3 position )
	{
        PositionalExistSoundEntry entry;
        mPositionalExistSoundEntries.TryGetValue(soundSetName, out entry);
		if( entry == null )
		{
			return;
		}
		entry.ReleaseRefAtPos(position);
	}



	public Dictionary< string, FSoundSet > SoundSets = new Dictionary< string, FSoundSet >();
	protected float mMasterVolume = 1.0f;
	protected float mMusicVolume = 0.5f;
	protected float mEffectVolume = 1.0f;
	
	protected List< FAudioHelper > mFreeHelpers = new List< FAudioHelper >();
	protected GameObject mAudioHelpersParent;
	
	protected LoopingSoundCategory mMusic = new LoopingSoundCategory();
    protected LoopingSoundCategory mAmbientBed = new LoopingSoundCategory();
	
	protected Dictionary< string, ExistSoundEntry > mExistSoundEntries = new Dictionary< string, ExistSoundEntry >();
	protected Dictionary< string, PositionalExistSoundEntry > mPositionalExistSoundEntries = new Dictionary< string, PositionalExistSoundEntry >();
}
