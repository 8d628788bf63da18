/*
 * Keeps one AudioSource for background music and a pool of up to 30 effect sources, which are
 * created as they are needed. PlayFX and PlayBGM only queue requests; Update drains them once per
 * frame, swaps music only when the id changes, and plays each queued effect through PlayFXNow.
 * Clips are found by id in the sound table loaded in InitSoundMgr, then loaded from Resources on
 * first use and cached by table index. DataMgr's FX and BGM flags suppress playback when false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;


	public class SoundMgr : Singleton<SoundMgr>
{

		private	bool							_isInit								= false;
        /// <summary>
        /// Maps a sound id to its table row, which gives the clip index, file name and repeat flag.
        /// </summary>
        private Dictionary<int, SoundListData>  _dicSoundList						= null;
        /// <summary>
        /// Clip cache indexed by each row's _nIndex; null until the clip is first loaded.
        /// </summary>
        private AudioClip[]						_arrClip							= null;

		private const int 						_maxFXCount							= 30;
		private AudioSource[]					_arrSource							= null;
		/// <summary>
		/// Id last played on each pool source, or -1 if the source was never used.
		/// </summary>
		private int[]							_arrPlaySourceID					= null;

		private AudioSource						_audioBGM							= null;

		/// <summary>
		/// Effects queued this frame, with fixed capacity _maxFXCount; requests beyond it are
		/// dropped.
		/// </summary>
		private int[] 							_addList							= new int[_maxFXCount];
		private float[]							_addListVolume						= new float[_maxFXCount];
		private	int								_addCount							= 0;
	
		/// <summary>
		/// -1 after init means no music is playing or pending.
		/// </summary>
		private int								_currentBGMID						= 0;
		private int								_nextBGMID							= 0;

	// ids of the sound list that the scripts look up under SoundMgr
	public static class FXType
	{
		public const int		goldCoin						= 1;
		public const int		getPotion						= 11008;
		public const int		addArrow						= 11009;
		public const int		magicShield						= 11010;
		public const int		newRecord						= 13000;
		public const int		star							= 13001;
		public const int		hardStar						= 13002;
	}

	public static class FxType
	{
		public const int		FX_GOLD_GET						= 2;
		public const int		FX_TABLE_REWARD_GET_GOLD		= 2;
		public const int		FX_TABLE_ITEM_GET				= 13003;
		public const int		FX_GOLD_INSERT					= 13004;
	}

	public enum SE_List
	{
		SE_KILL_ARROW					= 11011,
	}

	public enum ActiveFXSoundUintType
	{
		GoldCoin						= 1,
	}

	public SoundMgr()
	{
	}

	public static new SoundMgr Instance
	{
		get { return mInstance; }
		set { mInstance = value; }
	}

	void Awake()
	{
	
	}

	// Use this for initialization
	void Start()
    {
		InitSoundMgr();
	}

	public void LoadSoundSetting()
	{
    }

	public void InitSoundMgr()
	{
		// Setup runs once; later calls only re-set the flag.
		if( _isInit == false)
		{

			LoadSoundSetting();

			ResourceTableData.LoadSoundListData(ref _dicSoundList);

			_addCount							= 0;

			_arrClip							= new AudioClip[_dicSoundList.Count];

			for( int i = 0; i < _dicSoundList.Count; i++)
			{
				_arrClip[i]						= null;
			}

			_arrSource							= new AudioSource[_maxFXCount];
			_arrPlaySourceID					= new int[_maxFXCount];

			for( int i = 0; i < _maxFXCount; i++)
			{
				_arrSource[i]					= null;
				_arrPlaySourceID[i]				= -1;
			}

			_nextBGMID							= -1;
			_currentBGMID						= -1;
			
			_audioBGM							= gameObject.AddComponent<AudioSource>();
		}
		_isInit								= true;
    }

	void Update()
	{
		// Same id as the current music leaves it playing, so calling PlayBGM(5) twice in a row
		// does not restart track 5.
		if(_nextBGMID != -1)
		{
			if(_nextBGMID != _currentBGMID)
			{
				StopBGM();

				_currentBGMID				= _nextBGMID;
				_nextBGMID					= -1;

				PlayBGMNow( _currentBGMID);
			}
			_nextBGMID						= -1;
		}

		// Plays every queued effect, then empties the queue for the next frame.
		for( int i = 0; i < _addCount; i++)
		{
			PlayFXNow( _addList[i], _addListVolume[i]);
		}
		_addCount							= 0;
    }

	/// <summary>
	/// Returns null for an unknown id or an index past the cache.
	/// </summary>
	public AudioClip GetAudioClip( int nID)
	{
        if (_dicSoundList.ContainsKey(nID) == true)
        {
            int idx = _dicSoundList[nID]._nIndex;

			if( idx >= _arrClip.Length)
			{
				return null;
			}
            
			AudioClip clip              = _arrClip[idx];
            // Loads from Resources only on first request; later requests reuse the cached clip.
            if (clip == null)
            {
		        clip					= Resources.Load(_dicSoundList[nID]._sFileName) as AudioClip;
                _arrClip[idx]           = clip;
            }
            return clip;
        }
        return null;
	}

	/// <summary>
	/// Negative ids are ignored; a request beyond 30 in one frame is dropped.
	/// </summary>
	public void PlayFX(int nID, float volume = 1.0f)
	{
		if( DataMgr.Instance.GetFXFlag() == false)
		{
			return;
		}

		if( nID >= 0)
		{
			if( _addCount < _maxFXCount)
			{
				_addList[_addCount]			= nID;
				_addListVolume[_addCount]	= volume;
				_addCount++;
			}
		}
	}

	public void PlayFXNow (int nID, float volume = 1.0f)
	{
		if( DataMgr.Instance.GetFXFlag() == false)
		{
			return;
		}

        if (_dicSoundList.ContainsKey(nID) == false)
        {
			return;
        }

		// Length acts as "none found". The first existing idle source wins. Failing that, a new
		// source goes into the first empty slot. If all 30 exist and are playing, the effect is
		// skipped.
		int idx					= _arrSource.Length;
		int tempIdx				= _arrSource.Length;
		for( int i = 0; i < _arrSource.Length; i ++)
		{
			if( _arrSource[i] == null)
			{
				if( i < tempIdx)
				{
					tempIdx		= i;
				}
			}
			else
			{
				if( _arrSource[i].isPlaying == false)
				{
					idx			= i;
					break;
				}
			}
		}

		if( idx == _arrSource.Length && tempIdx < _arrSource.Length)
		{
			_arrSource[tempIdx] = gameObject.AddComponent<AudioSource>();
			idx					= tempIdx;
		}

		if( idx < _arrSource.Length)
		{
			_arrPlaySourceID[idx]	= nID;

            // Loop comes from the table's repeat flag.
            _arrSource[idx].loop	= _dicSoundList[nID]._bRepeat;
			_arrSource[idx].clip	= GetAudioClip( nID);
            _arrSource[idx].volume	= volume;
			_arrSource[idx].Play();
        }
	}

	public void SetBGMPitch(float pitch)
	{
		if( _audioBGM != null)
		{
			_audioBGM.pitch = pitch;
        }                   
	}

	public void PlayBGM( int nID)
	{        
		if( DataMgr.Instance.GetBGMFlag() == false)
		{
			return;
		}
		// Takes effect on the next Update, not immediately.
		_nextBGMID			= nID;
	}

	public void PlayBGMNow (int nID)
	{
		if( DataMgr.Instance.GetBGMFlag() == false)
		{
			return;
		}

		if( _audioBGM == null)
		{
			_audioBGM		= gameObject.AddComponent<AudioSource>();
		}

		_audioBGM.clip		= GetAudioClip( nID);
		if( _audioBGM.clip != null)
		{
			_audioBGM.loop	= true;
			// Music always loops at a fixed volume of 0.3; if the clip is null, nothing plays.
			_audioBGM.volume = 0.3f;
			_audioBGM.Play ();
		}
	}

	public void StopAllSound ()
	{
		StopBGM ();
		StopFX ();
	}

	public void StopFX( int nID)
	{
		for( int i = 0; i < _maxFXCount; i++)
		{
			// Stops every pool source whose last id matches nID and is still playing.
			if( _arrPlaySourceID[i] == nID && _arrSource[i].isPlaying == true)
			{
				_arrSource[i].Stop();
			}
		}
	}

	public void StopBGM()
	{       
		if( _currentBGMID != -1)
		{
			if( _audioBGM != null)
			{
				if( _audioBGM.isPlaying == true)
				{
					_currentBGMID		= -1;
					_audioBGM.Stop();
				}
			}
		}
		// Cleared in all cases, so a later PlayBGM with the same id starts the music again.
		_currentBGMID = -1;
	}

	public void StopFX()
	{
		for( int i = 0; i < _arrSource.Length; i++)
		{
			if( _arrSource[i] != null && _arrSource[i].isPlaying == true)
			{
				_arrSource[i].Stop();
			}
		}
	}

	public void PauseBGM()
	{        
		if( DataMgr.Instance.GetBGMFlag() == false)
		{
			return;
		}
		
		// Pausing keeps _currentBGMID, so ResumeBGM can continue the same track.
		if( _currentBGMID != -1)
		{
			if( _audioBGM != null)
			{
				_audioBGM.Pause ();
			}
		}
	}

	public void ResumeBGM()
	{        
		if( DataMgr.Instance.GetBGMFlag() == false)
		{
			return;
		}
		
		if( _currentBGMID != -1)
		{
			if( _audioBGM != null)
			{
				_audioBGM.UnPause ();
			}
		}
	}
}
