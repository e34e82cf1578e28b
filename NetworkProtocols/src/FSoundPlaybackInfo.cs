/*
 * Reads the volume, pitch and distance-attenuation settings for one sound from XML attributes. Per
 * playback, it then picks a random volume and pitch within the loaded ranges and scales each by
 * the value passed in.
 */
using System.Xml;
using UnityEngine;


public class FSoundPlaybackInfo
{
	public void LoadXml( XmlElement xmlRoot )
	{
        float volume;
        // A single Volume attribute sets both bounds. MinVolume and MaxVolume then override either
        // bound, and reversed bounds are swapped. For example, Volume 0.8 with MaxVolume 0.5 gives
        // the range 0.5 to 0.8.
        if (FParse.TryParseFloat(xmlRoot.GetAttribute("Volume"), out volume))
        {
            MinVolume = volume;
            MaxVolume = volume;
        }
        MinVolume = xmlRoot.GetAttrib("MinVolume", MinVolume);
        MaxVolume = xmlRoot.GetAttrib("MaxVolume", MaxVolume);
		if( MinVolume > MaxVolume )
		{
			FCoreUtil.Swap< float >( ref MinVolume, ref MaxVolume );
		}
		
		float pitch;
        if (FParse.TryParseFloat(xmlRoot.GetAttribute("Pitch"), out pitch))
		{
			MinPitch = pitch;
			MaxPitch = pitch;
		}
		MinPitch = xmlRoot.GetAttrib("MinPitch", MinPitch);
		MaxPitch = xmlRoot.GetAttrib("MaxPitch", MaxPitch);
		if( MinPitch > MaxPitch )
		{
			FCoreUtil.Swap< float >( ref MinPitch, ref MaxPitch );
		}
		
		InWorld = xmlRoot.GetAttrib( "InWorld", InWorld );
		// Unlike the fields above, the attenuation distances fall back to the fixed values 1.5 and
		// 1.0, not to the values they held before, whenever an attribute is missing.
		MaxAttenuateDistance = xmlRoot.GetAttrib( "MaxAttenuateDistance", 1.5f );
		MinAttenuateDistance = xmlRoot.GetAttrib( "MinAttenuateDistance", 1.0f );
	}
	
	public float GetVolume( float parentVolume )
	{
        float ret = FRandom.Generic.RangeFloat(MinVolume, MaxVolume);
        ret *= parentVolume;
		return ret;
	}

	public float GetPitch( float parentPitch )
	{
        float ret = FRandom.Generic.RangeFloat(MinPitch, MaxPitch);
        ret *= parentPitch;
		return ret;
	}

	public float MinVolume = 1.0f;
	public float MaxVolume = 1.0f;
	public float MinPitch = 1.0f;
	public float MaxPitch = 1.0f;
	public float MinAttenuateDistance = 1.0f;
	public float MaxAttenuateDistance = 1.5f;
	public bool InWorld = true;
}
