
/*
 * One pooled audio voice: it holds the AudioSource and the bookkeeping the channel picker reads,
 * and starts playback when an asynchronous clip load completes.
 */
using utils;
using settings;

namespace Engine.audio
{
	public class Channel
	{
		public UnityEngine.GameObject GameObj;
		public UnityEngine.AudioSource Source;
		public UnityEngine.AudioLowPassFilter Filter;

		public string Template;
		
		public int Id;
		public int Priority;
		public int AssetId;
		
		public long Started;

		public float Volume = 1.0f;
		public float Pitch = 1.0f;

		public bool Loading;
		
		public Channel() { }
		
		public void onAssetLoaded( UnityEngine.AudioClip clip, object data )
		{
			// Stale loads are ignored: only the callback matching the latest AssetId plays a clip
			// or clears Loading.
			if( ((int)data) == AssetId )
			{
				if ( clip != null )
				{
					SoundTemplate template = SoundTemplate.Templates[Template];
					
					Started = TimeUtils.getServerTime();
					Priority = template.Priority;
					Source.Stop();

					Source.loop = template.Loop;
					Source.clip = clip;
					// A template volume of 0.5 times a channel Volume of 0.8 plays at 0.4.
					Source.volume = template.Volume * Volume;
					Source.pitch = Pitch;
					Source.Play();
				}
				
				Loading = false;
			}
		}
		
		public void setVolume(float vol)
		{
			Volume = vol;

			// Without a clip the value is only stored, and it is applied when the next clip loads.
			if ( Source != null && Source.clip != null )
			{
				SoundTemplate template = SoundTemplate.Templates[Template];			
				Source.volume = template.Volume * Volume;
			}
		}
		
		public void setPitch(float pitch)
		{
			Pitch = pitch;

			if ( Source != null && Source.clip != null )
			{				
				Source.pitch = Pitch;
			}
		}
		
		public bool Playing {
			get {
				if( Source.isPlaying )
				{
					return true;
				}
				else if ( Id == AudioManager.MUSIC_ID )
				{
					// A looping music template counts as busy even while its source is stopped, so
					// the picker won't treat the channel as idle.
					SoundTemplate template = SoundTemplate.Templates[Template];
					return template.Loop;
				}
				
				return false;
			}
		}
	}
}
