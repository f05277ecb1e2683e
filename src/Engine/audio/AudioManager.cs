/*
 * Plays sound templates on a fixed pool of persistent 2D DampenedChannel objects. queue looks up a
 * template, and playTemplate asks the channel picker for a channel, sets its volume and pitch and
 * requests a random clip asynchronously; the channel plays once the clip arrives. Channel ids mark
 * ownership: 0 is free, -1 is an unowned effect and MUSIC_ID is music. Game music yields to music
 * the Android device is already playing, and context-change fades drive the listener volume.
 */
using System;


using utils;
using rendering;
using global;


namespace Engine.audio
{
	public class AudioManager	
	{
		public const int MAX_SOUNDS = 12;
		public const int MUSIC_ID = 99;

		public bool MUSIC_ENABLED = true;

		private System.Random m_rand;

		public bool Debug;

		UnityEngine.GameObject m_obj;
		Channel[] m_channels;

		float m_globalVolume;

		string m_musicTemplate;

		static bool cached_isNativeMusicPlaying;
		static string cached_isNativeMusicPlaying_scene;

		public AudioManager()
		{
			m_globalVolume = 1.0f;
			m_rand = new System.Random();

			m_obj = new UnityEngine.GameObject();
			m_obj.name = "AudioManager";
			UnityEngine.Object.DontDestroyOnLoad(m_obj);

			m_channels = new Channel[InitQualitySettings.AudioChannels];

			for (int i = 0; i < InitQualitySettings.AudioChannels; i++)
			{
				m_channels[i] = new DampenedChannel{
					GameObj = new UnityEngine.GameObject("Channel" + i)
				};
				
				m_channels[i].Source = m_channels[i].GameObj.AddComponent<UnityEngine.AudioSource>();
				m_channels[i].GameObj.transform.SetParent(m_obj.transform);
				m_channels[i].Source.panLevel = 0.0f;
			}
			
			FadeDispatcher.Instance.OnFade += onFade;
		}
		
		public static AudioManager Instance = null;

		/// <summary>
		/// Init creates a manager only when none exists; the Halt wrappers do nothing before Init
		/// or after dispose.
		/// </summary>
		public static void Init() { if (Instance == null) Instance = new AudioManager(); }
		public static void Halt() { if (Instance != null) Instance.halt(); }
		public static void Halt(int id) { if (Instance != null) Instance.halt(id); }

		public static bool DebugActive() { return Instance != null && Instance.Debug; }
		
		public void dispose()
		{
			FadeDispatcher.Instance.OnFade -= onFade;
			
			halt();
			UnityEngine.Object.Destroy(m_obj);
			m_obj = null;

			Instance = null;
		}
		
		public static bool isNativeMusicPlaying
		{
			get {
				// Queries the Android activity only when the loaded scene name differs from the
				// cached one; otherwise it returns the cached answer.
				if (UnityEngine.Application.loadedLevelName == cached_isNativeMusicPlaying_scene) {
					return cached_isNativeMusicPlaying;
				}
				
				bool ret = false;
				
				using (UnityEngine.AndroidJavaClass cls = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					using (UnityEngine.AndroidJavaObject activity = cls.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity"))
					{
						ret = activity.Call<bool>("isMusicActive");
						
						cached_isNativeMusicPlaying = ret;
						cached_isNativeMusicPlaying_scene = UnityEngine.Application.loadedLevelName;
					}
				}
				
				return ret;
			}
		}

		public bool isGameMusicPlaying
		{
			get { return !String.IsNullOrEmpty(m_musicTemplate); }
		}

		public void playMusic( string templateName )
		{
			// Starts game music only if it is enabled and no device music is active, stopping and
			// freeing the previous music channel first.
			if ( MUSIC_ENABLED && !AudioManager.isNativeMusicPlaying ) {
				halt(MUSIC_ID);
				queue(templateName, MUSIC_ID);
				m_musicTemplate = templateName;
			}
			else
				m_musicTemplate = null;
		}
		
		public void dampenMusic(bool undampenOnLevelLoad = true)
		{
			DampenedChannel ch = getChannel(MUSIC_ID) as DampenedChannel;
			if ( ch != null )
				ch.dampen(undampenOnLevelLoad);
		}
		
		public void undampenMusic()
		{
			DampenedChannel ch = getChannel(MUSIC_ID) as DampenedChannel;
			if ( ch != null )
				ch.undampen();
		}
		
		public void updateMusicVolume()
		{
			Channel ch = getChannel(MUSIC_ID);
			if ( ch != null )
				ch.setVolume( @global.Options.MusicVolume );
		}
				
		public void checkMusic(string templateName)
		{
			// Reconciles with device music: it stops game music if the device started its own, or
			// starts templateName when neither is playing.
			if (isGameMusicPlaying && AudioManager.isNativeMusicPlaying)
			{
				halt(MUSIC_ID);
				m_musicTemplate = null;
			}
			else if (!isGameMusicPlaying && !AudioManager.isNativeMusicPlaying)
				playMusic(templateName);
		}

		/// <summary>
		/// A sound that belongs to no one: its channel's id is -1 (0 marks a free channel).
		/// </summary>
		public void queue( string templateName )
		{
			queue( templateName, -1 );
		}

		public void queue( string templateName, int id )
		{
			if ( templateName != null )
			{
				// An unknown template name goes to Logger.Crash and nothing is played; a null name
				// is ignored.
				if ( !settings.SoundTemplate.Templates.ContainsKey(templateName) )
				{
					string error = "No sound template found called " + templateName;
					Logger.Crash(error);
				}
				else
				{
					settings.SoundTemplate template = settings.SoundTemplate.Templates[templateName];

					playTemplate(id, template, templateName);
				}
			}
		}
		
		void halt( int id )
		{
			Channel ch = getChannel(id);
			if ( ch != null )
			{
				ch.Source.Stop();
				ch.Id = 0;
			}
				
			if ( id == 0 )
				m_musicTemplate = null;
		}

		void halt()
		{
			foreach( Channel ch in m_channels )
			{
				if ( ch.Source != null )
					ch.Source.Stop();
				ch.Id = 0;
			}

			m_musicTemplate = null;
		}
		
		public void setStats(int id, float vol, float pitch)
		{
			// Effect volume is scaled by the SFX option: vol 0.5 with SFXVolume 0.8 gives 0.4,
			// which the channel later multiplies by the template volume.
			vol *= Options.SFXVolume;
			
			Channel ch = getChannel(id);
			if ( ch != null )
			{
				ch.setVolume(vol);
				ch.setPitch(pitch);
			}
		}

		public string getDebug()
		{
			string info = string.Empty;
			
			for( int i = 0; i < InitQualitySettings.AudioChannels; i++ )
			{
				if(m_channels[i].Source.isPlaying)
					info += i + " " + m_channels[i].Template;
				
				info += "\n";
			}

			return info;
		}
		
		void playTemplate(int id, settings.SoundTemplate template, string templateName)
		{
			// Null means the sound is skipped: the template cap is reached with Drop set, or no
			// channel is idle or replaceable.
			Channel ch = getChannel(id, templateName, template);
			if ( ch != null )
			{
				int size = template.TemplateList.Length;
				// Picks a clip index by rounding; with 3 clips the scaled draw lies in [0, 2) and
				// gives 0 below 0.5, 2 at 1.5 or above, else 1.
				int index = UnityEngine.Mathf.RoundToInt( (float)(m_rand.NextDouble() * (size-1)) );

				ch.Id = id;
				ch.Template = templateName;
				ch.Loading = true;
				// Bumping AssetId makes the channel ignore any clip load still pending from an
				// earlier request on it.
				ch.AssetId++;
				
				ch.Volume = (id == MUSIC_ID) ? Options.MusicVolume : Options.SFXVolume;
				
				if ( template.Pitch != UnityEngine.Vector2.zero )
				{
					// Uniform pitch between Pitch.x and Pitch.y, e.g. 0.9 to 1.1; a zero vector
					// means a fixed pitch of 1.
					ch.Pitch = template.Pitch.x + (float)m_rand.NextDouble() * (template.Pitch.y - template.Pitch.x);
				}
				else
				{
					ch.Pitch = 1.0f;
				}

				utils.AudioCache.getClip( template.TemplateList[index], ch.onAssetLoaded, ch.AssetId );
			}
		}
		
		Channel getChannel( int id )
		{
			foreach ( Channel ch in m_channels )
			{
				if ( ch.Id == id )
					return ch;
			}
			
			return null;
		}
		
		Channel getChannel( int id, string templateName, settings.SoundTemplate template )
		{
			Channel ret = null;
			Channel wait = null;
			Channel replace = null;

			int existing = 0;
			
			int priority = template.Priority;
			long min = long.MaxValue;
			
			foreach ( Channel ch in m_channels )
			{
				if ( ch.Source != null )
				{
					// Busy channels count against the template's cap and are candidates for
					// replacement; the first idle channel is kept as a fallback.
					if ( ch.Playing || ch.Loading )
					{
						if ( templateName == ch.Template )
						{
							existing++;
							// Among channels already playing this template, keeps the one started
							// earliest.
							if( ch.Started < min )
							{
								min = ch.Started;
								ret = ch;
							}
						}
						
						// Tracks the lowest priority strictly below the new sound's; e.g. new
						// priority 5 with busy channels at 3 and 7 selects the one at 3.
						if ( ch.Priority < priority )
						{
							priority = ch.Priority;
							replace = ch;
						}
					}
					else if ( wait == null )
					{
						wait = ch;
					}
				}
			}
			
			// At the cap, Drop skips the new sound; otherwise the oldest channel playing the same
			// template is taken over.
			if ( existing >= template.Max )
			{
				if( template.Drop ){
					return null;
				}
				else{
					return ret;
				}
			}
			
			// Below the cap, an idle channel is preferred over interrupting a lower-priority one.
			if ( wait != null )
				return wait;
			
			if ( replace != null )
				return replace;
			
			return null;
		}
		
		void onFade( float value, bool contextChange ) {
			if ( contextChange )
			{
				// Only context-change fades touch the listener: a fade value of 0.25 sets the
				// global volume to 0.75.
				m_globalVolume = 1.0f - value;
				UnityEngine.AudioListener.volume = m_globalVolume;
			}
		}

	}
}
