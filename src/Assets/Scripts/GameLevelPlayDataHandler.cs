/*
 * Saves and loads game progress, options and player-profile data as binary files under Unity's
 * persistent data path. Each current file is written through a DES CryptoStream whose key and IV
 * are both the ASCII bytes of one static string. The constructor first moves any files left in the
 * temporary cache into the persistent path, then fills all in-memory state with defaults through
 * ResetGD, ResetPD and ResetOD. LoadAllData then overwrites those defaults from disk.
 * LoadGameData, LoadOptionData and LoadPlayerData write a fresh file from memory when theirs is
 * missing, and on a read error restore defaults for that section and rewrite it. Each Save method
 * writes fields in a fixed order that its Load reads back, with the leading version number
 * deciding which later fields are present.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class FileSaveData {

	/// <summary>
	/// Every DES stream here uses these ASCII bytes as both Key and IV. DES needs exactly 8 bytes,
	/// so any other length throws while the stream is being set up, and that save or load returns
	/// without doing anything. Changing the string makes existing files fail to decrypt, which
	/// sends each Load into its reset-and-rewrite path.
	/// </summary>
	private static string m_sFileDataEncryptionKey = "CHANGEME";

	/// <summary>
	/// Stored in the files as plain ints. NoClear is the state ResetGD gives every slot.
	/// </summary>
	public enum StageState {
		NoClear = 4,
		Clear = 100,	// 클리어했음.
		Error = 101,
	}

	/// <summary>
	/// These cache-path files are read only by CopyCacheToTe, which moves each onto the persistent
	/// file of the same name. Easy progress has no cache counterpart.
	/// </summary>
	private static string _sGameDataFileName_B = Application.temporaryCachePath + "/" + "GD.dat";
	private static string _sOptionDataFileName_B = Application.temporaryCachePath + "/" + "OD.dat";
	private static string _sNewOptionDataFileName_B = Application.temporaryCachePath + "/" + "NOD.dat";
	private static string _sPCDataFileName_B = Application.temporaryCachePath + "/" + "PD.dat";

	/// <summary>
	/// GD.dat holds hard progress (difficulty 1) and EGD.dat holds easy progress (difficulty 0).
	/// OD.dat is the older unencrypted option file, read only by LoadOptionData_v2 and then
	/// deleted. NOD.dat is the current encrypted option file.
	/// </summary>
	private static string _sGameDataFileName = Application.persistentDataPath + "/" + "GD.dat";
	private static string _sEasyGameDataFileName = Application.persistentDataPath + "/" + "EGD.dat";
	private static string _sOptionDataFileName = Application.persistentDataPath + "/" + "OD.dat";
	private static string _sNewOptionDataFileName = Application.persistentDataPath + "/" + "NOD.dat";
	private static string _sPCDataFileName = Application.persistentDataPath + "/" + "PD.dat";

	/// <summary>
	/// Held as an int in _cloudSync, which starts at NoneSelect and is saved only in option files
	/// of version 7 or later.
	/// </summary>
	public enum CloudSyncType{
		NoneSelect = 0,
		Use,
		NoUse,
	}

	/// <summary>
	/// The head counts and last cleared level are shared by both difficulties and are written at
	/// the start of both progress files.
	/// </summary>
	public LevelPlayDataHeadInfo _levelPlayDataHead;
	public PCData _pcData;

	/// <summary>
	/// ResetPD allocates five lists, and the player file stores each one as a count followed by its
	/// entries.
	/// </summary>
	public List<int>[] _skillSelectInfo;


	/// <summary>
	/// The outer index is the difficulty (0 easy, 1 hard), and the inner index is the level, sized
	/// by the head's level count. The defence and target-range arrays below are saved only with
	/// difficulty 1.
	/// </summary>
	public LevelPlayData[][] _arrLevelPlayData;
	public ModePlayData[] _arrDefencePlayData;
	public ModePlayData[] _arrTargetRangePlayData;


	// 옵션 데이터
	private bool _bgmFlag = true;
	private bool _fxFlag = true;
	private bool _shadowFlag = true;
	private bool _reviewPopupShow = false;
	/// <summary>
	/// Indexed by defence difficulty. Slot 1 is read back only from option files of version 7 or
	/// later.
	/// </summary>
	private int[] _lastViewDefenceRank = new int[2]{0, 0};
	private int _lastViewStoryRank = 0;
	private bool _showBloodEffect = true;
	/// <summary>
	/// The file stores this as an int in hundredths, and sensitivity below in thousandths, so finer
	/// fractions are lost on save.
	/// </summary>
	private float _joystickScale = 1.0f;
	private float _joystickSensitivity = 1.0f;
	/// <summary>
	/// ResetOD sets this to 333.
	/// </summary>
	private SInt _noAds;									// 광고 제거 버젼 구매 했는지?
	private int _selectedDifficult = 0;						// 0: easy 1: hard
	private float _skillButtonScale = 1.0f;
	/// <summary>
	/// This is the default mapping that ResetSkillButtonOption restores. All six entries are
	/// written and read as consecutive ints.
	/// </summary>
	private int[] _skillSelectSlotIdx = new int[6] {0, 10, 1, 11, 20, 21};
	private bool _detaileButtonHold = true;
	public int _cloudSync = (int)CloudSyncType.NoneSelect;
	public int _selectedDefenceDifficulty = 0;				// 0: 보통  1: 어려움
	/// <summary>
	/// ResetOD puts -1 back in every slot.
	/// </summary>
	public int[] _itemSlotInfo = new int[4] {-1, -1, -1, -1};
	private SInt _allSkillOpen;								// 모든 무기 스킬 오픈
	public bool _dailyRewardNoti = true;					// 매일보상 버튼 광고 알림

	// 게임시작시 최초 실행인지 체크
	private bool _isFirstRun = false;
	/// <summary>
	/// Set when LoadGameData(0) finds no easy file. It is cleared only by EndFirstEasyModeVersion.
	/// </summary>
	private bool _isFirstEasyModeVersion = false;
	/// <summary>
	/// Set when a progress file of version below 2 is loaded. Nothing in this class clears it.
	/// </summary>
	private bool _isBeforeCloudVersion = false;

	/// <summary>
	/// CopyCacheToTe must run before any load so that files moved from the cache are the ones read.
	/// The three counts must be stored before ResetGD, because it sizes every progress array from
	/// them.
	/// </summary>
	public FileSaveData(int nMaxLevelCount, int nMaxDefenceLevelCount = 1, int nMaxTargetRangeLevelCount = 1)
	{
		// 저장 파일을 만들기 전에 임시 캐쉬에 세이브된 내용이 있으면 원본 파일로 옮김.
		CopyCacheToTe();

		_nMaxLevelCount = nMaxLevelCount;
		_nMaxDefenceLevelCount = nMaxDefenceLevelCount;
		_nMaxTargetRangeLevelCount = nMaxTargetRangeLevelCount;
		ResetGD();
		ResetPD();
		ResetOD();
	}

	/// <summary>
	/// Replaces all progress arrays with new ones, so references taken before the call no longer
	/// see later changes. A last cleared level of -1 means nothing is cleared, so any index of 0 or
	/// more raises it through SetLasteClearLevel.
	/// </summary>
	private void ResetGD() {
		_arrLevelPlayData = new LevelPlayData[2][];

		_levelPlayDataHead._nLastClearLevel.SetValue(-1);
		_levelPlayDataHead._nLevelMaxCount.SetValue(_nMaxLevelCount);
		_levelPlayDataHead._nDefenceModeLevelCount.SetValue(_nMaxDefenceLevelCount);
		_levelPlayDataHead._nTargetRangeLevelCount.SetValue(_nMaxTargetRangeLevelCount);

		for(int i = 0; i < _arrLevelPlayData.Length; i++){
			_arrLevelPlayData[i] = new LevelPlayData[_levelPlayDataHead._nLevelMaxCount.GetValue()];

			for(int j = 0; j < _levelPlayDataHead._nLevelMaxCount.GetValue(); j++){
				_arrLevelPlayData[i][j]._nStageState.SetValue((int)StageState.NoClear);
				_arrLevelPlayData[i][j]._nUseArrowCount.SetValue(0);
				_arrLevelPlayData[i][j]._fClearTime.SetValue(0.0f);
				_arrLevelPlayData[i][j]._nStarCount.SetValue(0);
				_arrLevelPlayData[i][j]._nFailCount.SetValue(0);
				_arrLevelPlayData[i][j]._nCancelCount.SetValue(0);
				_arrLevelPlayData[i][j]._nFailCancelCountSum.SetValue(0);
			}
		}

		_arrDefencePlayData = new ModePlayData[_nMaxDefenceLevelCount];
		_arrTargetRangePlayData = new ModePlayData[_nMaxTargetRangeLevelCount];

		for(int i = 0; i < _nMaxDefenceLevelCount; i++){
			_arrDefencePlayData[i]._nStageState.SetValue((int)StageState.NoClear);
			_arrDefencePlayData[i]._nScore.SetValue(0);
		}

		for(int i = 0; i < _nMaxTargetRangeLevelCount; i++){
			_arrTargetRangePlayData[i]._nStageState.SetValue((int)StageState.NoClear);
			_arrTargetRangePlayData[i]._nScore.SetValue(0);
		}
	}

	/// <summary>
	/// Replaces the open-skin list and the five skill lists with new instances, leaving skin 0 as
	/// the only open skin.
	/// </summary>
	private void ResetPD() {
		_pcData._nLevel.SetValue(0);
		_pcData._nExp.SetValue(0);

		_pcData._selectedSkinIdx.SetValue(0);
		_pcData._openSkinList = new List<SInt>();
		_pcData._openSkinList.Add(new SInt(0));

		_skillSelectInfo = new List<int>[5];
		for(int i = 0; i < _skillSelectInfo.Length; i++){
			_skillSelectInfo[i] = new List<int>();
		}
	}

	public void ResetSkillButtonOption() {
		_skillButtonScale = 1.0f;
		_skillSelectSlotIdx[0] = 0;
		_skillSelectSlotIdx[1] = 10;
		_skillSelectSlotIdx[2] = 1;
		_skillSelectSlotIdx[3] = 11;
		_skillSelectSlotIdx[4] = 20;
		_skillSelectSlotIdx[5] = 21;
		_detaileButtonHold = true;
	}

	/// <summary>
	/// Resets only the skill button options, the two SInt flags, the item slots and the daily
	/// reward flag. Sound, shadow, blood, joystick, difficulty, rank views and cloud sync keep
	/// their current values.
	/// </summary>
	private void ResetOD() {
		ResetSkillButtonOption();
		_noAds.SetValue(333);
		_allSkillOpen.SetValue(333);
		for(int i=0; i<_itemSlotInfo.Length; ++i)
			_itemSlotInfo[i] = -1;
		_dailyRewardNoti = true;
	}

	/// <summary>
	/// Set by LoadGameData(1) when the hard file is missing. It stays true until EndFirstRun is
	/// called.
	/// </summary>
	public bool GetIsFirstRun() { return _isFirstRun; }
	public void EndFirstRun() { _isFirstRun = false; }

	public bool GetIsFirstEasyModeVersion() { return _isFirstEasyModeVersion; }
	public void EndFirstEasyModeVersion() { _isFirstEasyModeVersion = false; }

	public bool GetBeforeCloudVersion() { return _isBeforeCloudVersion;}

	/// <summary>
	/// Only raises the value. With the current value at 5, passing 3 leaves 5 and passing 7 stores
	/// 7. Loading both progress files therefore keeps the higher of their two values.
	/// </summary>
	public void SetLasteClearLevel(int nLevelIdx) {
		if(_levelPlayDataHead._nLastClearLevel.GetValue() < nLevelIdx){
			_levelPlayDataHead._nLastClearLevel.SetValue(nLevelIdx);
		}
	}

	public void SaveGameDataOneLevel(int levelIdx) {
	}

	/// <summary>
	/// File.Move does not overwrite. If a persistent file already exists, the move throws, the
	/// moves after it in this block are skipped, and the exception is only logged.
	/// </summary>
	public void CopyCacheToTe() {
		try{
			if(File.Exists(_sGameDataFileName_B)) {
				File.Move(_sGameDataFileName_B, _sGameDataFileName);
			}

			if(File.Exists(_sOptionDataFileName_B)) {
				File.Move(_sOptionDataFileName_B, _sOptionDataFileName);
			}

			if(File.Exists(_sNewOptionDataFileName_B)) {
				File.Move(_sNewOptionDataFileName_B, _sNewOptionDataFileName);
			}

			if(File.Exists(_sPCDataFileName_B)) {
				File.Move(_sPCDataFileName_B, _sPCDataFileName);
			}
		}catch(System.Exception e){
			Debug.Log(e.Message + "\n Cannot CopyCacheToTe file.");
		}
	}

	/// <summary>
	/// The difficulty picks both the file and the row of _arrLevelPlayData that is written.
	/// FileMode.Create truncates any existing file. If opening fails, the method returns without
	/// writing or logging anything.
	/// </summary>
	public void SaveAllGameData(int difficulty) {
		BinaryWriter bw;
		CryptoStream cs;
		FileStream file;

		try{
			if(difficulty == 0){
				file = new FileStream(_sEasyGameDataFileName, FileMode.Create);
			}else{
				file = new FileStream(_sGameDataFileName, FileMode.Create);
			}

			DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
			
			crypt.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			crypt.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			
			cs = new CryptoStream(file, crypt.CreateEncryptor(), CryptoStreamMode.Write);
			bw = new BinaryWriter(cs);
		}catch (System.Exception e) {
			return;
		}

		try{
			// The layout is version, last cleared level, three counts, then seven values per
			// level, then a state and score pair per defence and target-range stage. LoadGameData
			// reads the fields back in this same order.
			bw.Write(GameVersion._nGameDataFileVersion);
			bw.Write(_levelPlayDataHead._nLastClearLevel.GetValue());
			bw.Write(_levelPlayDataHead._nLevelMaxCount.GetValue());
			bw.Write(_levelPlayDataHead._nDefenceModeLevelCount.GetValue());
			bw.Write(_levelPlayDataHead._nTargetRangeLevelCount.GetValue());

			for(int i = 0; i < _levelPlayDataHead._nLevelMaxCount.GetValue(); i++){
				bw.Write(_arrLevelPlayData[difficulty][i]._nStageState.GetValue());
				bw.Write(_arrLevelPlayData[difficulty][i]._nUseArrowCount.GetValue());
				// The clear time is widened to double here, and LoadGameData narrows it back to
				// float.
				bw.Write((double)_arrLevelPlayData[difficulty][i]._fClearTime.GetValue());
				bw.Write(_arrLevelPlayData[difficulty][i]._nStarCount.GetValue());
				bw.Write(_arrLevelPlayData[difficulty][i]._nFailCount.GetValue());
				bw.Write(_arrLevelPlayData[difficulty][i]._nCancelCount.GetValue());
				bw.Write(_arrLevelPlayData[difficulty][i]._nFailCancelCountSum.GetValue());
			}

			// Only the hard file carries the mode data, so the loader has to branch on the same
			// condition.
			if(difficulty == 1){
				for(int i = 0; i < _levelPlayDataHead._nDefenceModeLevelCount.GetValue(); i++){
					bw.Write(_arrDefencePlayData[i]._nStageState.GetValue());
					bw.Write(_arrDefencePlayData[i]._nScore.GetValue());
				}
				
				for(int i = 0; i < _levelPlayDataHead._nTargetRangeLevelCount.GetValue(); i++){
					bw.Write(_arrTargetRangePlayData[i]._nStageState.GetValue());
					bw.Write(_arrTargetRangePlayData[i]._nScore.GetValue());
				}
			}

			return;
		}catch (System.Exception e) {
			Debug.Log(e.Message + "\n Cannot save game data file.");
			return;
		}finally {
			// Closing the writer closes the CryptoStream, which writes the final padded block. The
			// file is complete only after this step.
			bw.Close();
			cs.Close();
			file.Close();
		}
	}
	// 파일이 없으면 초기화된 game data 생성함.
	public void LoadGameData(int difficulty) {
		// Whether the file exists decides the first-run flag. When it is missing, the default
		// progress is written and the hard path sets _isFirstRun while the easy path sets
		// _isFirstEasyModeVersion.
		bool bFile = false;
		
		if(difficulty == 0){
			bFile = File.Exists(_sEasyGameDataFileName);
		}else{
			bFile = File.Exists(_sGameDataFileName);
		}
		
		if(bFile == false){
			SaveAllGameData(difficulty);
			if(difficulty == 1){
				_isFirstRun = true;	// 최초 실행임
			}else{
				_isFirstEasyModeVersion = true;
			}
			return;
		}
		
		BinaryReader br;
		CryptoStream cs;
		FileStream file;
		// Captured before reading so the catch block can restore it after ResetGD puts it back to
		// -1.
		int lastClearLevel = _levelPlayDataHead._nLastClearLevel.GetValue();
		
		try{
			if(difficulty == 0){
				file= new FileStream(_sEasyGameDataFileName, FileMode.Open);
			}else{
				file= new FileStream(_sGameDataFileName, FileMode.Open);
			}
			
			DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
			
			crypt.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			crypt.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			
			cs= new CryptoStream(file, crypt.CreateDecryptor(), CryptoStreamMode.Read);
			br = new BinaryReader(cs);
		}catch (System.Exception e) {
			return;
		}
		
		try{
			int nFileVersion = br.ReadInt32();
			if(nFileVersion < 2){
				_isBeforeCloudVersion = true;
			}
			SetLasteClearLevel(br.ReadInt32());		// 레벨플레이 데이터 마지막 클리어 레벨.
			// The counts come from the file, not from the allocated sizes. A file with more levels
			// than the array throws and goes to the catch, while a file with fewer leaves the
			// remaining levels at their current values.
			int nLevelCount = br.ReadInt32();
			int nDefenceModeCount = br.ReadInt32();
			int nTargetRangeModeCount = br.ReadInt32();
			
			for(int i = 0; i < nLevelCount; i++){
				_arrLevelPlayData[difficulty][i]._nStageState.SetValue(br.ReadInt32());
				_arrLevelPlayData[difficulty][i]._nUseArrowCount.SetValue(br.ReadInt32());
				_arrLevelPlayData[difficulty][i]._fClearTime.SetValue((float)br.ReadDouble());
				_arrLevelPlayData[difficulty][i]._nStarCount.SetValue(br.ReadInt32());
				_arrLevelPlayData[difficulty][i]._nFailCount.SetValue(br.ReadInt32());
				_arrLevelPlayData[difficulty][i]._nCancelCount.SetValue(br.ReadInt32());
				_arrLevelPlayData[difficulty][i]._nFailCancelCountSum.SetValue(br.ReadInt32());
			}

			if(difficulty == 1){
				for(int i = 0; i < nDefenceModeCount; i++){
					_arrDefencePlayData[i]._nStageState.SetValue(br.ReadInt32());
					_arrDefencePlayData[i]._nScore.SetValue(br.ReadInt32());
				}

				for(int i = 0; i < nTargetRangeModeCount; i++){
					_arrTargetRangePlayData[i]._nStageState.SetValue(br.ReadInt32());
					_arrTargetRangePlayData[i]._nScore.SetValue(br.ReadInt32());
				}
			}
			return;
		}catch (System.Exception e) {
			br.Close();
			cs.Close();
			file.Close();
			// the other difficulty's file loaded sound: keep what it holds
			LevelPlayData[] otherLevels = _arrLevelPlayData[1 - difficulty];
			// ResetGD also clears the defence and target-range data and the head, so any values
			// read before the error are discarded.
			ResetGD();
			_arrLevelPlayData[1 - difficulty] = otherLevels;
			SetLasteClearLevel(lastClearLevel);
			// Rewriting from the restored state means the next load reads a valid file.
			SaveAllGameData(difficulty);
			return;
		}finally {
			br.Close();
			cs.Close();
			file.Close();
		}
	}



	// Getter setter -------------------------------------
	public bool GetBGMFlag() { return _bgmFlag; }
	public void SetBGMFlag(bool flag) { _bgmFlag = flag; }
	
	public bool GetFXFlag() { return _fxFlag; }
	public void SetFXFlag(bool flag) { _fxFlag = flag; }

	public bool GetShadowFlag() { return _shadowFlag; }
	public void SetShadowFlag(bool flag) { _shadowFlag = flag; }

	public bool GetReviewPopupShow() { return _reviewPopupShow; }
	/// <summary>
	/// Unlike the other setters, this one saves the option file immediately.
	/// </summary>
	public void ShowReviewPopup() {
		_reviewPopupShow = true;
		SaveOptionData();
	}

	/// <summary>
	/// The level argument selects defence difficulty 0 or 1.
	/// </summary>
	public int GetLastViewDefenceRank(int level = 0) { return _lastViewDefenceRank[level]; }
	public int GetLastViewStoryRank() { return _lastViewStoryRank; }

	public bool GetBloodEffectFlag() { return _showBloodEffect; }
	public void SetBloodEffectFlag(bool flag) { _showBloodEffect = flag; }

	public float GetJoystickSensitivity() { return _joystickSensitivity; }
	public void SetJoystickSensitivity(float s) { _joystickSensitivity = s; }
	public float GetJoystickScale() { return _joystickScale; }
	public void SetJoystickScale(float s) { _joystickScale = s; }


	public void SetNoAds(int num) { _noAds.SetValue(num); }
	public int GetNoAds() { return _noAds.GetValue(); }


	public void SetAllSkilOpen(int num) { _allSkillOpen.SetValue(num); }
	public int GetAllSkillOpen() { return _allSkillOpen.GetValue(); }


	public int GetDifficulty() { return _selectedDifficult; }
	public void SetDifficulty(int dif) { _selectedDifficult = dif; }

	public float GetSkillButtonScale() { return _skillButtonScale; }
	public void SetSkillButtonScale(float s) { _skillButtonScale = s; }
	/// <summary>
	/// skillIdx must be between 0 and 5, matching the six entries of _skillSelectSlotIdx.
	/// </summary>
	public int GetSkillSelectSlot(int skillIdx) { return _skillSelectSlotIdx[skillIdx]; }
	public void SetSkillSelectSlot(int skillIdx, int slotID) { _skillSelectSlotIdx[skillIdx] = slotID; }
	public bool GetDetaileButtonHold() { return _detaileButtonHold; }
	public void SetDetaileButtonHold(bool hold) { _detaileButtonHold = hold; }
	//-----------------------------------------------------

	// 저장하지 않는 -------
	public void DefenceRankView(int rank, int defenceLevel) {
		// These two setters do not save anything themselves, but SaveOptionData writes both values
		// and LoadOptionData reads them back.
		_lastViewDefenceRank[defenceLevel] = rank;
	}

	public void StoryModeRankView(int storyRank) {
		_lastViewStoryRank = storyRank;
	}
	//---------------------

	public void SaveOptionData()
	{
		// Opens NOD.dat with FileMode.Create, replacing its contents. If opening fails, the method
		// returns silently.
		BinaryWriter bw;
		CryptoStream cs;
		FileStream file;

		try
		{
			file = new FileStream(_sNewOptionDataFileName, FileMode.Create);
			DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
			
			crypt.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			crypt.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			
			cs = new CryptoStream(file, crypt.CreateEncryptor(), CryptoStreamMode.Write);
			bw = new BinaryWriter(cs);
		}catch (System.Exception e) {
			return;
		}

		try
		{
			bw.Write(GameVersion._nOptionDataFileVersion);
			bw.Write(_bgmFlag);
			bw.Write(_fxFlag);
			bw.Write(_shadowFlag);
			bw.Write(_reviewPopupShow);
			bw.Write(_lastViewDefenceRank[0]);
			bw.Write(_lastViewDefenceRank[1]);
			bw.Write(_lastViewStoryRank);
			bw.Write(_showBloodEffect);
			// Scales are stored as truncated ints. For example, a joystick scale of 1.234 becomes
			// 123 and loads back as 1.23.
			bw.Write((int)(_joystickScale * 100));
			bw.Write((int)(_joystickSensitivity * 1000));
			bw.Write(_noAds.GetValue());
			bw.Write(_selectedDifficult);
			bw.Write((int)(_skillButtonScale * 100));
			bw.Write(_detaileButtonHold);
			for(int i=0; i<_skillSelectSlotIdx.Length; ++i)
				bw.Write(_skillSelectSlotIdx[i]);
			bw.Write(_allSkillOpen.GetValue());
			bw.Write(_cloudSync);
			bw.Write(_selectedDefenceDifficulty);
			for(int i=0; i<_itemSlotInfo.Length; ++i)
				bw.Write(_itemSlotInfo[i]);
			bw.Write(_dailyRewardNoti);
			bw.Write(1);
			bw.Write(1);
			bw.Write(1);
			bw.Write(1);
			bw.Write(1);
			bw.Write(true);
			return;
		}catch (System.Exception e) {
			// A failed write resets only the subset of options that ResetOD covers.
			ResetOD();
			return;
		}finally{
			bw.Close();
			cs.Close();
			file.Close();
		}
	}
	
	/// <summary>
	/// Reads the older unencrypted layout through a plain BinaryReader. It has no sensitivity
	/// field, so those options keep their current values. On error it resets options but does not
	/// rewrite a file, because LoadOptionData saves right after calling it.
	/// </summary>
	public void LoadOptionData_v2()
	{
		BinaryReader br;
		FileStream file;
		
		try
		{
			file= new FileStream(_sOptionDataFileName, FileMode.Open);
			
			br = new BinaryReader(file);
		}catch (System.Exception e) {
			return;
		}
		
		try
		{
			int nFileVersion = br.ReadInt32();
			_bgmFlag = br.ReadBoolean();
			_fxFlag = br.ReadBoolean();
			_shadowFlag = br.ReadBoolean();
			_reviewPopupShow = br.ReadBoolean();
			_lastViewDefenceRank[0]= br.ReadInt32();
			_lastViewStoryRank = br.ReadInt32();
			_showBloodEffect = br.ReadBoolean();
			// Stored as an int in hundredths.
			_joystickScale = br.ReadInt32();
			_joystickScale /= 100.0f;
			_noAds.SetValue(br.ReadInt32());
			return;
		}catch (System.Exception e) {
			br.Close();
			file.Close();
			ResetOD();
			return;
		}finally{
			br.Close();
			file.Close();
		}
	}	
	
	/// <summary>
	/// When NOD.dat is missing, any old OD.dat is loaded and deleted, and SaveOptionData then
	/// writes NOD.dat. Fields the old format lacks are saved with their current in-memory values.
	/// </summary>
	public void LoadOptionData() {
		if(File.Exists(_sNewOptionDataFileName) == false){
			if(File.Exists(_sOptionDataFileName) == true){
				LoadOptionData_v2();
				File.Delete(_sOptionDataFileName);
			}
			SaveOptionData();
			return;
		}
		
		BinaryReader br;
		CryptoStream cs;
		FileStream file;
		
		try{
			file= new FileStream(_sNewOptionDataFileName, FileMode.Open);
			DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
			
			crypt.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			crypt.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			
			cs= new CryptoStream(file, crypt.CreateDecryptor(), CryptoStreamMode.Read);
			br = new BinaryReader(cs);
		}catch (System.Exception e) {
			return;
		}
		
		try{
			int nFileVersion = br.ReadInt32();
			
			_bgmFlag = br.ReadBoolean();
			_fxFlag = br.ReadBoolean();
			_shadowFlag = br.ReadBoolean();
			_reviewPopupShow = br.ReadBoolean();
			_lastViewDefenceRank[0]= br.ReadInt32();
			// Version checks decide which optional fields are read. A version 5 file reads the
			// difficulty but no skill button data. A version 6 file adds the skill fields but not
			// cloud sync or item slots, which leaves those at their current values.
			if(nFileVersion >= 7){
				_lastViewDefenceRank[1]= br.ReadInt32();
			}
			_lastViewStoryRank = br.ReadInt32();
			_showBloodEffect = br.ReadBoolean();
			_joystickScale = br.ReadInt32();
			_joystickScale /= 100.0f;
			_joystickSensitivity = br.ReadInt32();
			_joystickSensitivity /= 1000.0f;
			_noAds.SetValue(br.ReadInt32());
			if(nFileVersion >= 4){
				_selectedDifficult = br.ReadInt32();

				if(nFileVersion >= 6){
					_skillButtonScale = br.ReadInt32();
					_skillButtonScale /= 100.0f;
					_detaileButtonHold = br.ReadBoolean();
					for(int j=0; j<_skillSelectSlotIdx.Length; ++j)
						_skillSelectSlotIdx[j] = br.ReadInt32();
					
					_allSkillOpen.SetValue(br.ReadInt32());

					if(nFileVersion >= 7){
						_cloudSync = br.ReadInt32();
						_selectedDefenceDifficulty = br.ReadInt32();
				
						for(int i = 0; i < _itemSlotInfo.Length; i++){
							_itemSlotInfo[i] = br.ReadInt32();
						}
						_dailyRewardNoti = br.ReadBoolean();
					}
				}
			}
			return;
		}catch (System.Exception e) {
			br.Close();
			cs.Close();
			file.Close();
			ResetOD();
			// After the reset, the option file is rewritten so the next load succeeds.
			SaveOptionData();
			return;
		}finally{
			br.Close();
			cs.Close();
			file.Close();
		}
	}

	/// <summary>
	/// The file layout is version, level, exp, selected skin, open-skin count with the encoded
	/// skins, then each of the five skill lists as a count followed by its entries.
	/// </summary>
	public void SavePlayerData() {
		BinaryWriter bw;
		CryptoStream cs;
		FileStream file;
		
		try{
			file = new FileStream(_sPCDataFileName, FileMode.Create);
			DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
			
			crypt.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			crypt.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			
			cs = new CryptoStream(file, crypt.CreateEncryptor(), CryptoStreamMode.Write);
			bw = new BinaryWriter(cs);
		}catch (System.Exception e) {
			return;
		}
		
		try {
			bw.Write(GameVersion._nPlayerDataFileVersion);
			bw.Write(_pcData._nLevel.GetValue());
			bw.Write(_pcData._nExp.GetValue());
			bw.Write(_pcData._selectedSkinIdx.GetValue());
			bw.Write(_pcData._openSkinList.Count);
			for(int i = 0; i < _pcData._openSkinList.Count; i++) {
				// Each skin is stored as value*48*(i+1)+i. For example, skin 3 at index 2 is
				// stored as 3*48*3+2 = 434, and LoadPlayerData reverses it as (434-2)/48/3 = 3.
				bw.Write(_pcData._openSkinList[i].GetValue() * 48 * (i + 1) + i);   // 인출 방지
			}
			for(int j = 0; j < _skillSelectInfo.Length; j++) {
				bw.Write(_skillSelectInfo[j].Count);
				for(int i = 0; i < _skillSelectInfo[j].Count; i++) {
					bw.Write(_skillSelectInfo[j][i]);
				}
			}
			return;
		}catch (System.Exception e) {
			// On a write failure, player data in memory is reset to defaults.
			ResetPD();
			return;
		}finally {
			bw.Close();
			cs.Close();
			file.Close();
		}
	}
	
	public void LoadPlayerData() {
		// When the file is missing, the default player data from the constructor is written.
		if(File.Exists(_sPCDataFileName) == false) {
			SavePlayerData();
			return;
		}
		
		BinaryReader br;
		CryptoStream cs;
		FileStream file;
		
		try {
			file= new FileStream(_sPCDataFileName, FileMode.Open);
			DESCryptoServiceProvider crypt = new DESCryptoServiceProvider();
			
			crypt.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			crypt.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
			
			cs= new CryptoStream(file, crypt.CreateDecryptor(), CryptoStreamMode.Read);
			br = new BinaryReader(cs);
		}catch (System.Exception e) {
			return;
		}
		
		try {
			int nFileVersion = br.ReadInt32();
			_pcData._nLevel.SetValue(br.ReadInt32());
			_pcData._nExp.SetValue(br.ReadInt32());
			_pcData._selectedSkinIdx.SetValue(br.ReadInt32());
			// Files older than version 2 have any selected skin index of 6 or more reset to 0.
			if(nFileVersion < 2){
				if(_pcData._selectedSkinIdx.GetValue() >= 6){
					_pcData._selectedSkinIdx.SetValue(0);
				}
			}
			int nOpenSkinCount = br.ReadInt32();
			_pcData._openSkinList.Clear();
			for(int i = 0; i < nOpenSkinCount; i++) {
				SInt sInt = new SInt((br.ReadInt32() - i) / 48 / (i + 1)); // 인출 방지
				_pcData._openSkinList.Add(sInt);
			}
			
			// Entries are appended without clearing the lists first, so this relies on them being
			// empty, as ResetPD leaves them. A second successful call would add duplicate entries.
			for(int j = 0; j < _skillSelectInfo.Length; j++) {
				int nSkillSelectCount = br.ReadInt32();
				for(int i = 0; i < nSkillSelectCount; i++) {
					_skillSelectInfo[j].Add(br.ReadInt32());
				}
			}
			return;
		}catch (System.Exception e) {
			br.Close();
			cs.Close();
			file.Close();
			// ResetPD replaces the lists, which drops any entries read before the error. The file
			// is then rewritten from those defaults.
			ResetPD();
			SavePlayerData();
			return;
		}finally {
			br.Close();
			cs.Close();
			file.Close();
		}
	}

	/// <summary>
	/// File.Delete does not throw when a file is absent. The cache-path copies and the in-memory
	/// state are left untouched.
	/// </summary>
	public void DeleteAllSaveFile()
	{
		File.Delete(_sGameDataFileName);
		File.Delete(_sEasyGameDataFileName);
		File.Delete(_sNewOptionDataFileName);
		File.Delete(_sOptionDataFileName);
		File.Delete(_sPCDataFileName);
	}

	/// <summary>
	/// These fields are declared last but are initialised before the constructor body runs, which
	/// then sets them before ResetGD.
	/// </summary>
	private int _nMaxLevelCount = 0;
	private int _nMaxDefenceLevelCount = 0;		// 수호 모드는 최대 1스테이지만 있음.
	private int _nMaxTargetRangeLevelCount = 0;	// 타겟 레인지 모드는 최대 1스테이지만 있음

	/// <summary>
	/// Easy progress is loaded before hard. That way, if reading the hard file fails, the easy rows
	/// already loaded are kept, and the last cleared level ends up as the higher of the two files'
	/// values.
	/// </summary>
	public void LoadAllData()
	{
		LoadGameData(0);
		LoadGameData(1);
		LoadOptionData();
		LoadPlayerData();
	}
}
