/*
 * Loads the game's static data tables from binary assets in Unity's Resources folder into the
 * arrays and dictionaries that callers pass by ref. Each Load method first drops the caller's old
 * table, then loads its TextAsset and wraps the bytes in a BinaryReader. Most tables are read
 * through a DES-decrypting CryptoStream keyed from _sEncryptionKey; the sound, tutorial, language
 * and string tables are read unencrypted. Each table is an int32 record count followed by
 * fixed-layout records, with strings read by GetStringWithBr and comma-separated integer lists by
 * ParseMobListString. Every Load method logs and swallows read exceptions, and none depends on
 * another having run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.IO;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Holds no cache: every call re-reads its asset from Resources, and the only statics are the
/// encoding and the key below.
/// </summary>
public static class ResourceTableData
{	
	/// <summary>
	/// Resources paths, relative to a Resources folder and without a file extension, as
	/// Resources.Load expects; each constant is used by exactly one loader.
	/// </summary>
	const string _sLevelInfoFileName = "Data/s_levelInfo";
	const string _sPCLevelExpFileName = "Data/s_pcLevelExp";
	const string _sSoundListFileName = "Data/soundList";
	const string _sTutorialListFileName = "Data/tutorialList";
	const string _sGameSettingFileName = "Data/s_gameSetting";
	const string _sSkillInfoFileName = "Data/s_skillInfo";
	const string _sAchievementFileName = "Data/s_achievement";
	const string _sLanguageTableFileName = "Data/languageTable";

	const string _sStoryModeRankScore		= "Data/s_storyModeRankScore";
	const string _sDefenceModeRankScore		= "Data/s_defenceModeRankScore";
	const string _sDefenceMobScoreFileName	= "Data/s_defenceMobScore";
	const string _sDefenceModePatternFileName	= "Data/s_defenceMobPattern";
	const string _sDefenceModePhaseInfoFileName	= "Data/s_defencePhaseInfo";

	const string _sDefenceAreaTypeFileName  = "Data/s_defenceAreaType";
	const string _sDefenceLevel2Balance     = "Data/s_def2b";

	const string _sShopItemInfoFileName = "Data/s_SII";

	const string _sSkinTableFileName	= "Data/s_SkinTable";
	const string _sAbilityTableFileName	= "Data/s_ability";

	const string _sItemTableFileName	= "Data/s_ItemTable";

	const string _sDailyRewardTableFileName = "Data/s_DailyReward";

	/// <summary>
	/// Shared by every string read in GetStringWithBr; decoding keeps no per-call state, so one
	/// static instance serves all loaders.
	/// </summary>
	static System.Text.UTF8Encoding _utf8Encoding = new System.Text.UTF8Encoding();
	/// <summary>
	/// Its ASCII bytes are used as both the DES key and the IV in every encrypted loader. DES takes
	/// exactly 8 bytes for each, so any other ASCII length makes the Key setter throw, and the
	/// loader's catch block logs the error. The assets must have been encrypted with these same
	/// bytes.
	/// </summary>
	static string _sEncryptionKey	= "CHANGEME";

	/// <summary>
	/// Reads one string stored as a signed 16-bit byte count followed by that many UTF-8 bytes. A
	/// count of zero or less returns an empty string and consumes only the two prefix bytes.
	/// Example: prefix 5 followed by five bytes decodes those five bytes and moves the stream
	/// forward 7 bytes. The ref is never reassigned; callers rely only on the reader's position
	/// moving forward.
	/// </summary>
	static string GetStringWithBr(ref BinaryReader br)
	{	
		short nLength = br.ReadInt16();

		if(nLength <= 0)
		{
			return string.Empty;
		}
	
		// ReadBytes returns fewer bytes instead of throwing when the stream ends early, so a
		// truncated string decodes whatever bytes were left.
		byte[] arrBytes = br.ReadBytes(nLength);
 		
		return _utf8Encoding.GetString(arrBytes);		
	}	

    /// <summary>
    /// Fills arrLevelInfoData from the encrypted level table and returns the index of the last
    /// record that has a scene, or -1 when the asset is missing or no record has one. Example:
    /// scene names "Stage1", "N", "Stage3", "N" return 2. The result is an index, not a success
    /// flag. If reading throws, the method returns the index reached so far, and the array may be
    /// only partly filled.
    /// </summary>
    public static int LoadLevelInfoData(ref LevelInfoData[] arrLevelInfoData)
    {
        // -1 means no record with scene data has been read yet.
        int nLastLevelIdx = -1;
		// Dropping the old array first means a missing asset leaves the caller with null rather
		// than stale data; every loader below starts the same way.
		if(arrLevelInfoData != null)
		{	
			arrLevelInfoData = null;
		}

		// The explicit cast passes null through, so a missing asset reaches the null check below
		// instead of throwing.
		TextAsset textAsset = (TextAsset)Resources.Load(_sLevelInfoFileName);
		if(textAsset == null)
		{	
			return nLastLevelIdx;
		}


		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			// DES defaults to CBC mode with PKCS7 padding. The assets must use the same mode,
			// padding, key and IV, or reading produces garbage or a padding exception.
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			// The CryptoStream decrypts only as the BinaryReader pulls bytes from it, so the asset
			// is never decrypted in one pass up front.
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			// The array is sized from this leading count; a count of zero gives an empty array and
			// skips the loop.
			int nDataCount = br.ReadInt32();

			arrLevelInfoData = new LevelInfoData[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				// The first int32 of each record is read only to move past it; its value is not
				// used. Most other loaders skip a leading int32 the same way.
				nTmpValue = br.ReadInt32();
				
				arrLevelInfoData[i]._nArrowCount.SetValue(br.ReadInt32());

				arrLevelInfoData[i]._sSceneName = GetStringWithBr(ref br);
				
				// The literal "N" marks a level without a scene; any other name counts as scene
				// data and moves nLastLevelIdx to this record.
				if(string.Equals(arrLevelInfoData[i]._sSceneName, "N"))
				{					
					arrLevelInfoData[i]._bHaveSceneData = false;
				}
				else
				{
					arrLevelInfoData[i]._bHaveSceneData = true;
					nLastLevelIdx = i;
				}

				// The remaining fields follow in a fixed order; any change to the asset layout
				// must be matched by this read order, or every later field shifts.
				arrLevelInfoData[i]._exp.SetValue(br.ReadInt32());
				arrLevelInfoData[i]._replayExp.SetValue(br.ReadInt32());
				
				arrLevelInfoData[i]._starConditionUseArrow.SetValue(br.ReadInt32());
				arrLevelInfoData[i]._starConditionPlaySecond.SetValue(br.ReadInt32());

				arrLevelInfoData[i]._version = br.ReadInt32();
				arrLevelInfoData[i]._newMobType = br.ReadInt32();
			}
		}
		catch (Exception e)
		{
			// The exception is logged and not rethrown, so the caller sees only the index reached
			// before the failure.
			Debug.Log(e.Message+"LoadLevelInfoData err");		
			return nLastLevelIdx;
		}
		finally
		{
			// br is non-null only once the CryptoStream has been created, so both are closed only
			// after setup succeeded; a failure before that closes nothing here.
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
		return nLastLevelIdx;
    }

	/// <summary>
	/// Reads the encrypted table of one SInt per record into arrExpData. It returns false only when
	/// the asset is missing. After a read failure it still returns true, and the array is left
	/// partly filled, or null if the count itself could not be read.
	/// </summary>
	public static bool LoadLevelExpData(ref SInt[] arrExpData)
	{
        if (arrExpData != null)
		{	
			arrExpData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sPCLevelExpFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrExpData = new SInt[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();
				// The value after the skipped int32 is stored at the record's position, so callers
				// index the values by record order.
				arrExpData[i].SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadLevelExpData err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}
 	
	/// <summary>
	/// Builds a dictionary from the unencrypted sound list. Each record is an int32 index, an int32
	/// key, a length-prefixed file name and an int32 repeat flag; entries are keyed by the second
	/// int32, not by the index.
	/// </summary>
	public static bool LoadSoundListData(ref Dictionary<int, SoundListData> dic)
    {
		if(dic != null)
		{	

			// Clear empties the caller's dictionary instance itself, not just this reference, so
			// any other holder of that instance sees it empty too.
			dic.Clear();
			dic = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sSoundListFileName);
		if(textAsset == null)
		{	
			return false;
		}

		BinaryReader br = null;

        try
		{			
			// This table is read straight from the asset bytes, without decryption.
			br = new BinaryReader(new MemoryStream(textAsset.bytes));				

			int nDataCount = br.ReadInt32();

			dic = new Dictionary<int, SoundListData>();


			for(int i=0; i<nDataCount; i++)
			{	
				SoundListData soundListData;

				soundListData._nIndex = br.ReadInt32();

				int nKey = br.ReadInt32();

				soundListData._sFileName = GetStringWithBr(ref br);
				
				// Only the value 1 sets the flag; 0 or any other value leaves it off.
				if(br.ReadInt32() == 1)
				{					
					soundListData._bRepeat = true;
				}
				else
				{					
					soundListData._bRepeat = false;
				}

				// Add throws on a duplicate key; the catch then ends the load, keeping only the
				// records added before it.
				dic.Add(nKey, soundListData);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadSoundListData err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();				
			}
		}
		return true;
    }

	/// <summary>
	/// Reads the encrypted skill table into a jagged array indexed [skill type][record].
	/// skillTypeCount must equal the number of columns per field in the asset, or every later read
	/// is shifted. Returns false on a missing asset or on any read failure.
	/// </summary>
	public static bool LoadSkillInfoData(ref SkillLevelInfo[][] arrData, int skillTypeCount)
	{
		if(arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sSkillInfoFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			// All rows are allocated before reading, so each has nDataCount entries even if the
			// loop fails partway.
			arrData = new SkillLevelInfo[skillTypeCount][]; 

			for (int i = 0; i < skillTypeCount; i++)
			{
				arrData[i] = new SkillLevelInfo[nDataCount];
			}

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				//값 읽어와서 넣는 영역

				for (int j = 0; j < skillTypeCount; j++)
				{
					// Each record groups its fields by field, not by skill type: all open levels,
					// then all attributes, then all cool times, then all icon names. With
					// skillTypeCount 3, a record is one skipped int, 3 ints, 3 ints, 3 ints and 3
					// strings, filling column i of each of the 3 rows.
					arrData[j][i].openClearLevel.SetValue(br.ReadInt32());
				}

				for (int j = 0; j < skillTypeCount; j++)
				{
					arrData[j][i].attribute.SetValue(br.ReadInt32());
				}

				for (int j = 0; j < skillTypeCount; j++)
				{
					arrData[j][i].coolTime.SetValue(br.ReadInt32());
				}

				for (int j = 0; j < skillTypeCount; j++)
				{
					arrData[j][i].iconName = GetStringWithBr(ref br);
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadSkillInfoData err");
			// Unlike most loaders here, this one reports a read failure to the caller as false.
			return false;			
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
		return true;
	}

	/// <summary>
	/// Fills arrData from the unencrypted tutorial list. Each record is an int32 index, four int32
	/// fields (three of them cast directly to TutorialData enums), three int32 flags where 1 means
	/// true, and an int32 completion type.
	/// </summary>
	public static bool LoadTutorialData(ref TutorialData[] arrData)
    {
		if(arrData != null)
		{	

			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sTutorialListFileName);
		if(textAsset == null)
		{	
			return false;
		}

		BinaryReader br = null;

        try
		{			
			br = new BinaryReader(new MemoryStream(textAsset.bytes));				

			int nDataCount = br.ReadInt32();

			arrData = new TutorialData[nDataCount];


			for(int i=0; i<nDataCount; i++)
			{	
				// This table keeps its leading int32 as the record's own index instead of skipping
				// it.
				arrData[i]._nIdx = br.ReadInt32();

				arrData[i]._eSceneType = (TutorialData.SceneType)br.ReadInt32();			
				arrData[i]._nLevelIdx = br.ReadInt32();
				arrData[i]._eStartState = (TutorialData.StartState)br.ReadInt32();
				arrData[i]._nAniIdx = br.ReadInt32();
				
				// Each of the three flags below is true only for the value 1.
				if(br.ReadInt32() == 1)
				{					
					arrData[i]._bUIBlock = true;
				}
				else
				{					
					arrData[i]._bUIBlock = false;
				}

				if(br.ReadInt32() == 1)
				{					
					arrData[i]._bGamePause = true;
				}
				else
				{					
					arrData[i]._bGamePause = false;
				}

				if(br.ReadInt32() == 1)
				{					
					arrData[i]._bTouchGuide = true;
				}
				else
				{					
					arrData[i]._bTouchGuide = false;
				}

				arrData[i]._eCompleteType = (TutorialData.CompleteType)br.ReadInt32();
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadTutorialData err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();				
			}
		}
		return true;
    }

	/// <summary>
	/// Same layout as LoadLevelExpData: a count, then a skipped int32 and one SInt per record, so
	/// settings are addressed by their position in arrData.
	/// </summary>
	public static bool LoadGameSettingData(ref SInt[] arrData)
	{
        if (arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sGameSettingFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new SInt[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();
				arrData[i].SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"Load GameSetting Data err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads the encrypted achievement table. Each record is a skipped int32, an achievement type,
	/// two SInt values, one string that is read and thrown away, and the string ID.
	/// </summary>
	public static bool LoadAcievementData(ref AchievementData[] arrData)
	{
        if (arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sAchievementFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

		try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new AchievementData[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();
				 
				arrData[i].type 	= (AchievementData.AchieveType)br.ReadInt32();
				arrData[i].value1.SetValue(br.ReadInt32());
				arrData[i].value2.SetValue(br.ReadInt32());

				// Read only to move past this string field, so sID lines up with the next one; the
				// value is not kept.
				GetStringWithBr(ref br);

				arrData[i].sID = GetStringWithBr(ref br);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadAcievementData err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Turns a comma-separated list of integers into a new SInt array assigned to list, one entry
	/// per piece in order: "3,10,7" gives 3, 10 and 7. An empty input splits into one empty piece,
	/// which int.Parse rejects. This method has no catch, so parse errors reach the calling
	/// loader's catch.
	/// </summary>
	public static void ParseMobListString(string s, ref SInt[] list)
	{	
		string[] stringSplit = s.Split(',');
		// Any previous array is replaced, never appended to.
		if(list != null)
		{	
			list = null;
		}

		list = new SInt[stringSplit.Length];
		for (int i = 0; i < stringSplit.Length; i++)
		{
			list[i].SetValue(int.Parse (stringSplit[i]));
		}
	}

	/// <summary>
	/// Reads one SInt score per record, in file order, after the skipped leading int32.
	/// </summary>
	public static bool LoadStoryModeScoreTable(ref SInt[] scoreArr)
	{
        if (scoreArr != null)
		{	
			scoreArr = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sStoryModeRankScore);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			scoreArr = new SInt[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();
				scoreArr[i].SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadStoryModeScoreTable err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Same layout as the story-mode score table: a count, then a skipped int32 and one SInt per
	/// record.
	/// </summary>
	public static bool LoadDefenceMobScoreData(ref SInt[] mobScoreArr)
	{
        if (mobScoreArr != null)
		{	
			mobScoreArr = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sDefenceMobScoreFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			mobScoreArr = new SInt[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();
				mobScoreArr[i].SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDefenceMobScoreData err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads two score columns per record into a jagged array indexed [column][record]. The column
	/// count is fixed at 2 in code, not read from the asset.
	/// </summary>
	public static bool LoadDefenceModeRankScore(ref SInt[][] scoreArr)
	{
        if (scoreArr != null)
		{	
			scoreArr = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sDefenceModeRankScore);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			scoreArr = new SInt[2][]; 

			for (int i = 0; i < scoreArr.Length; i++)
			{
				scoreArr[i] = new SInt[nDataCount];
			}

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				for (int j = 0; j < scoreArr.Length; j++)
				{
					// Example: a record holding a skipped int, then 120 and 300, sets
					// scoreArr[0][i] to 120 and scoreArr[1][i] to 300.
					scoreArr[j][i].SetValue(br.ReadInt32());
				}				
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDefenceModeRankScore err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads the encrypted defence phase table. Each record is a skipped int32, a delay time, a
	/// packed pair of enums, two spawn delay times, a mob level, a comma-separated list of pattern
	/// IDs and a phase index.
	/// </summary>
	public static bool LoadDefenceModePhaseInfo(ref DefenceModePhaseInfo[] phaseInfo)
	{
        if (phaseInfo != null)
		{	
			phaseInfo = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sDefenceModePhaseInfoFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			phaseInfo = new DefenceModePhaseInfo[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				// Times are stored as integer hundredths and divided as floats: 250 becomes 2.5.
				phaseInfo[i].delayTime.SetValue(br.ReadInt32() / 100.0f );

				int nSubValue = br.ReadInt32();
				// One int32 packs two enums: the ones digit selects the delay type and the
				// remaining digits the sub mob type, so 23 gives delay type 3 and sub mob type 2.
				phaseInfo[i].mobGenDelayType 	= (DefenceModePhaseInfo.MobGenDelayType) (nSubValue % 10);
				phaseInfo[i].mobGenSubMobType 	= (DefenceModePhaseInfo.MobGenSubMobType) (nSubValue / 10);

				phaseInfo[i].mobGenDelayTime.SetValue(br.ReadInt32() / 100.0f );
				phaseInfo[i].mobGenDelayTimeMin.SetValue(br.ReadInt32() / 100.0f );

				phaseInfo[i].mobLevel.SetValue(br.ReadInt32());

				string sTmpString = GetStringWithBr(ref br);

				// ParseMobListString allocates the new array directly into this record's field
				// through the ref.
				ParseMobListString(sTmpString, ref phaseInfo[i].mobPatternIDList);
				
				phaseInfo[i].phaseIdx = br.ReadInt32();
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDefenceModePhaseInfo err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Builds a dictionary keyed by pattern ID from the encrypted pattern table. Each record is a
	/// skipped int32, an int32 key, a mob type, minimum and maximum speed in hundredths, then
	/// exactly three area entries, each an int32 area type followed by a comma-separated index
	/// list.
	/// </summary>
	public static bool LoadDefenceModePatternInfo(ref Dictionary<int, DefenceMobPatternInfo> patternInfo)
	{
        if (patternInfo != null)
		{	
			patternInfo = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sDefenceModePatternFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			patternInfo = new Dictionary<int,DefenceMobPatternInfo>();

			int nTmpData =0;

			DefenceMobPatternInfo defenceMobPattern = new DefenceMobPatternInfo();

			// Scratch buffer for the three area entries, reused for every record.
			DefenceModeAreaInfo[] tmpAreaInfoArr = new DefenceModeAreaInfo[3];

			for(int i=0; i<nDataCount; i++)
			{
				nTmpData = br.ReadInt32();
				 
				int key 	 = br.ReadInt32();
				defenceMobPattern.defenceMobType = (DefenceMgr.DefenceMobType)br.ReadInt32();
				defenceMobPattern.speedMin.SetValue(br.ReadInt32() / 100.0f );
				defenceMobPattern.speedMax.SetValue(br.ReadInt32() / 100.0f);
				
				// Stays 3, so all area slots are kept, when no slot is Empty.
				int nAreaCount = 3;

				// All three entries are read even after an Empty one, so the stream stays aligned
				// for the next record.
				for (int j = 0; j < tmpAreaInfoArr.Length; j++)
				{
					tmpAreaInfoArr[j].areaType 	= (DefenceModeAreaInfo.AreaType)br.ReadInt32();
					ParseMobListString(GetStringWithBr(ref br), ref tmpAreaInfoArr[j].areaTypeIdx);				

					if(tmpAreaInfoArr[j].areaType == DefenceModeAreaInfo.AreaType.Empty)
					{
						// nAreaCount ends as the index of the first Empty slot: types A, Empty, B
						// give 1, so only the first area is copied.
						nAreaCount = Mathf.Min(nAreaCount, j);
					}
				}				

				defenceMobPattern.movingAreaList = new DefenceModeAreaInfo[nAreaCount];

				for (int j = 0; j < nAreaCount; j++)
				{
					defenceMobPattern.movingAreaList[j] = tmpAreaInfoArr[j];
				}

				// Add throws on a duplicate key, and the catch ends the load with the entries
				// added so far.
				patternInfo.Add(key, defenceMobPattern);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDefenceModePatternInfo err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Each record is a skipped int32, then start X, start Y, end X and end Y as plain ints.
	/// </summary>
	public static bool LoadDefenceModeAreaInfo(ref DefenceModeArea[] areaArr)
	{
        if (areaArr != null)
		{	
			areaArr = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sDefenceAreaTypeFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			areaArr = new DefenceModeArea[nDataCount];

			int nTmpData =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpData = br.ReadInt32();

				areaArr[i].startX.SetValue(br.ReadInt32());
				areaArr[i].startY.SetValue(br.ReadInt32());
				areaArr[i].endX.SetValue(br.ReadInt32());
				areaArr[i].endY.SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDefenceModeAreaInfo err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}


        return true;
	}

	/// <summary>
	/// Fills data.dataInfo, a jagged array with a fixed 8 rows, with one comma-separated integer
	/// list per record. Unlike the other loaders it does not reset its target before checking for
	/// the asset, so a missing asset returns false and leaves data untouched.
	/// </summary>
	public static bool LoadDefenceLevel2Balance(ref DefenceLevel2BalanceInfo data)
	{        
		TextAsset textAsset = (TextAsset)Resources.Load(_sDefenceLevel2Balance);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			if(data.dataInfo != null)
			{
				data.dataInfo = null;
			}

			// The row count is fixed at 8: a record count above 8 throws IndexOutOfRangeException
			// at row 8, which the catch logs, and rows past the record count stay null.
			data.dataInfo = new SInt[8][];

			int nDataCount = br.ReadInt32();

			int nTmpData =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpData = br.ReadInt32();

				string tmpStr = GetStringWithBr(ref br);
				ParseMobListString(tmpStr, ref data.dataInfo[i]);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDefenceLevel2Balance err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}


        return true;
	}

	/// <summary>
	/// Reads the unencrypted language list. Each record is a skipped int32, an int32 unity code,
	/// then a file name code, a font name and a language name as length-prefixed strings.
	/// </summary>
	public static bool LoadLanguageTableData(ref LanguageTable[] arrData)
	{
        if (arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sLanguageTableFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		BinaryReader br = null;

        try
		{
			br = new BinaryReader(new MemoryStream(textAsset.bytes));
			
			int nDataCount = br.ReadInt32();

			arrData = new LanguageTable[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				arrData[i].unityCode = br.ReadInt32();
				arrData[i].fileNameCode = GetStringWithBr(ref br);
				arrData[i].fontName = GetStringWithBr(ref br);
				arrData[i].languageName = GetStringWithBr(ref br);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadTutorialData err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Loads the unencrypted Resources asset at the caller-supplied fileName into an int-to-string
	/// dictionary. Each record is a skipped int32, an int32 key and length-prefixed UTF-8 text; a
	/// duplicate key throws in Add and ends the load at that record.
	/// </summary>
	public static bool LoadStringTable(ref Dictionary<int, string> dic, string fileName)
	{
		if(dic != null)
		{
			dic.Clear();
			dic = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(fileName);
		if(textAsset == null)
		{	
			return false;
		}

		BinaryReader br = null;

        try
		{			
			br = new BinaryReader(new MemoryStream(textAsset.bytes));				

			int nDataCount = br.ReadInt32();

			dic = new Dictionary<int, string>();


			for(int i=0; i<nDataCount; i++)
			{	
				int nTmpValue = br.ReadInt32();

				int key = br.ReadInt32(); 
				
				string value = GetStringWithBr(ref br);

				dic.Add(key, value);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadStringTable err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();				
			}
		}
		return true;
	}

	/// <summary>
	/// Reads the encrypted shop table. Each record is a skipped int32, an item type, an in-game
	/// product ID, one discarded string, a market ID, a price kept as text, two text IDs and two
	/// event options.
	/// </summary>
	public static bool LoadShotItemInfo(ref IAPItem[] arrData)
	{
		if(arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sShopItemInfoFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new IAPItem[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				arrData[i].itemType = br.ReadInt32();
				arrData[i].ingameProductID = GetStringWithBr(ref br);

				// Read and dropped so that marketID receives the field after it.
				GetStringWithBr(ref br); 
				
				arrData[i].marketID = GetStringWithBr(ref br);
				arrData[i].price = GetStringWithBr(ref br);

				arrData[i].nameTextID = br.ReadInt32();
				arrData[i].eventTextID = br.ReadInt32();
				arrData[i].eventOption1 = br.ReadInt32();
				arrData[i].eventOption2.SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadShotItemInfo err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads the encrypted skin table. Each record is a skipped int32, a grade, a model index, a
	/// name text ID, speedUI, moving speed, reloadUI, reload speed, shot speed, a skill list string
	/// and a gold price.
	/// </summary>
	public static bool LoadSkinTable(ref SkinInfo[] arrData)
	{
		if(arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sSkinTableFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new SkinInfo[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				arrData[i].grade.SetValue(br.ReadInt32());
				arrData[i].modelArrIdx = br.ReadInt32();
				arrData[i].nameTextID = br.ReadInt32();
				arrData[i].speedUI = br.ReadInt32();
				// Speeds are stored as hundredths; the float cast before dividing keeps the
				// fraction, so 150 becomes 1.5.
				arrData[i].movingSpeed.SetValue((float)br.ReadInt32() / 100.0f);

				arrData[i].reloadUI = br.ReadInt32();
				arrData[i].reloadSpeed.SetValue((float)br.ReadInt32() / 100.0f);

				arrData[i].shotSpeed.SetValue((float)br.ReadInt32() / 100.0f);

				// The skill list is a comma-separated integer string, parsed into a new SInt array
				// on this record.
				ParseMobListString(GetStringWithBr(ref br), ref arrData[i].skillList);
				arrData[i].goldPrice.SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadSkinTable err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads the encrypted ability table. effectTime is a plain float in hundredths, while value1,
	/// value2, count and coolTime are stored through SetValue unscaled.
	/// </summary>
	public static bool LoadAbilityTable(ref AbilityInfo[] arrData)
	{
		if(arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sAbilityTableFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new AbilityInfo[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				arrData[i].useType				= (SpecialEffectUseType)br.ReadInt32();
				arrData[i].effectType			= (SpecialEffectType)br.ReadInt32();
				arrData[i].iconID				= br.ReadInt32();
				arrData[i].nameTextID			= br.ReadInt32();
				arrData[i].infoTextID			= br.ReadInt32();
				arrData[i].value1.SetValue(br.ReadInt32());
				arrData[i].value2.SetValue(br.ReadInt32());
				arrData[i].count.SetValue(br.ReadInt32());
				arrData[i].coolTime.SetValue(br.ReadInt32());
				
				arrData[i].effectTime = (float)br.ReadInt32() / 100.0f;

				arrData[i].soundID				= br.ReadInt32();
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadSkinTable err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads the encrypted item table; each record is a skipped int32, an ability index and a gold
	/// price.
	/// </summary>
	public static bool LoadItemTable(ref ItemInfo[] arrData)
	{
		if(arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sItemTableFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new ItemInfo[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();

				arrData[i].abilityIdx.SetValue(br.ReadInt32());
				arrData[i].goldPrice.SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadItemTable err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}

	/// <summary>
	/// Reads the encrypted daily reward table; each record is a skipped int32, then type, type
	/// index and count, each stored through SetValue.
	/// </summary>
	public static bool LoadDailyRewardTable(ref DailyRewardInfo[] arrData)
	{
		if(arrData != null)
		{	
			arrData = null;
		}

		TextAsset textAsset = (TextAsset)Resources.Load(_sDailyRewardTableFileName);
		if(textAsset == null)
		{	
			return false;
		}
		
		CryptoStream cryptoStream = null;
		BinaryReader br = null;

        try
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Encoding.ASCII.GetBytes(_sEncryptionKey);
			des.IV = Encoding.ASCII.GetBytes(_sEncryptionKey);
			MemoryStream mem = new MemoryStream(textAsset.bytes);
			cryptoStream = new CryptoStream( mem, des.CreateDecryptor(),	CryptoStreamMode.Read );
			
			br = new BinaryReader(cryptoStream);

			int nDataCount = br.ReadInt32();

			arrData = new DailyRewardInfo[nDataCount];

			int nTmpValue =0;

			for(int i=0; i<nDataCount; i++)
			{
				nTmpValue = br.ReadInt32();
				arrData[i].type.SetValue(br.ReadInt32());
				arrData[i].typeIdx.SetValue(br.ReadInt32());
				arrData[i].count.SetValue(br.ReadInt32());
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message+"LoadDailyRewardTable err");				
		}
		finally
		{
			if(br != null)
			{
				br.Close();
				cryptoStream.Close();
			}
		}
        return true;
	}
}
