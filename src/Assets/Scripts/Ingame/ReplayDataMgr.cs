/*
 * Records, saves and loads encrypted replays of level runs, plus a summary table per level. The
 * table has two rows, one per difficulty; difficulty 0 uses the E-prefixed files and any other
 * value uses the plain ones. Each row holds a Best slot and a New slot per level, at index level*2
 * and level*2+1. Recording runs StartNewRecord, then RecordData per event, then EndRecord, which
 * updates the table in memory and writes the replay file. Playback runs LoadReplayData, then
 * indexed reads, then EndReplay. All file I/O shares one set of stream fields and the same key, so
 * reads and writes must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ReplayDataMgr
{
    public enum ReplayDataType
    {
        PCControl,
        SkillControl
    }

    public enum SaveType
    {
        Best,
        New
    }

	private ReplayDataInfo[][] _replayDataInfo;

	/// <summary>
	/// Its ASCII bytes serve as both the DES key and the IV for every file here, so changing it
	/// makes existing files fail to decrypt and the load methods return false.
	/// </summary>
	private static string m_sFileDataEncryptionKey = "KEY_HERE";// 암호화 하는 Key (8byte 이상)

    /// <summary>
    /// The _b paths under the temporary cache are only read to move older files into persistent
    /// storage; {0} is the level index and {1} the SaveType value.
    /// </summary>
    private static string _replayDataListFileName_b = Application.temporaryCachePath + "/RPL.dat";
    private static string _replayDataFileNameBase_b = Application.temporaryCachePath + "/RP_{0}_{1}.dat";
	private static string _replayDataListFileName = Application.persistentDataPath + "/RPL.dat";
    private static string _replayDataFileNameBase = Application.persistentDataPath + "/RP_{0}_{1}.dat";

    private static string _replayEasyDataListFileName = Application.persistentDataPath + "/ERPL.dat";
    private static string _replayEasyDataFileNameBase = Application.persistentDataPath + "/ERP_{0}_{1}.dat";

	/// <summary>
	/// Order matters: the table must exist before LoadInfoFile indexes it, and MoveBeforeFiles
	/// reads the hard-difficulty row to decide which old replay files to move.
	/// </summary>
	public ReplayDataMgr(int levelCount)
    {
        InitInfoData(levelCount);

        LoadInfoFile(0);
        LoadInfoFile(1);

		// Five skill slots; LoadReplayData fills all of them and pads any slots that an older file
		// lacks.
		_dataHead.skillLevelArr = new int[5];
        MoveBeforeFiles();
	}

    /// <summary>
    /// Builds a replay path: level 4, New and difficulty 1 give persistentDataPath/RP_4_1.dat. The
    /// shared builder is cleared first and a new string is returned each time.
    /// </summary>
    public string GetReplayDataFileName(int levelIdx, SaveType type, int difficulty)
    {
        _replayDataFileNameSB.Remove(0, _replayDataFileNameSB.Length);

        if (difficulty == 0)
        {
            _replayDataFileNameSB.AppendFormat(_replayEasyDataFileNameBase, levelIdx, (int)type);
        }
        else
        {
            _replayDataFileNameSB.AppendFormat(_replayDataFileNameBase, levelIdx, (int)type);
        }

        return _replayDataFileNameSB.ToString();
    }

    public string GetReplayDataFileName_Before(int levelIdx, SaveType type)
    {
        _replayDataFileNameSB.Remove(0, _replayDataFileNameSB.Length);
        _replayDataFileNameSB.AppendFormat(_replayDataFileNameBase_b, levelIdx, (int)type);

        return _replayDataFileNameSB.ToString();
    }

    /// <summary>
    /// Each difficulty row gets two slots per level, so levelCount 10 gives 20 zeroed entries per
    /// row.
    /// </summary>
    public void InitInfoData(int levelCount)
    {
		_replayDataInfo = new ReplayDataInfo[2][];
		for (int i = 0; i < _replayDataInfo.Length; ++i)
		{
			_replayDataInfo[i] = new ReplayDataInfo[levelCount * 2];

			for (int j = 0; j < _replayDataInfo[i].Length; ++j)
			{
				_replayDataInfo[i][j].clientVersion = 0;
				_replayDataInfo[i][j].starCount = 0;
				_replayDataInfo[i][j].haveArrow = 0;
				_replayDataInfo[i][j].maxArrow = 0;
				_replayDataInfo[i][j].clearTime = 0;
				_replayDataInfo[i][j].stageVersion = 0;
			}
		}
    }

    /// <summary>
    /// Only slots with stars in the hard row are moved. Slot i maps to level i/2, to Best when i is
    /// even and to New when odd; slot 5 is level 2, New.
    /// </summary>
    public void MoveBeforeFiles()
    {
        for (int i = 0; i < _replayDataInfo[1].Length; ++i)
		{
			if (_replayDataInfo[1][i].starCount > 0)
            {
                SaveType type = SaveType.Best;
                if (i % 2 == 1)
                {
                    type = SaveType.New;
                }

                string befFileName = GetReplayDataFileName_Before(i / 2, type);

				if (File.Exists(befFileName))
                {
					File.Move(befFileName, GetReplayDataFileName(i / 2, type, 1));
                }
			}
		}
    }

    /// <summary>
    /// Loads one row of the table; when the file is missing, it writes the current zeroed row as a
    /// new file instead. Returns false if opening or reading fails, and entries read before a
    /// failure stay updated.
    /// </summary>
    public bool LoadInfoFile(int difficulty)
    {
        // The hard-difficulty list file is moved out of the temporary cache first, so the
        // persistent copy is the one read below.
        if (difficulty == 1 && File.Exists(_replayDataListFileName_b))
        {
            File.Move(_replayDataListFileName_b, _replayDataListFileName);
        }

        string fileName = _replayEasyDataListFileName;
        if (difficulty == 1)
        {
            fileName = _replayDataListFileName;
        }

        if (!File.Exists(fileName))
        {
            SaveInfoFile(difficulty);
        }
        else
        {
            try
            {
                // 암호화 해제
				_fs = new FileStream(fileName, FileMode.Open);
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                _cs = new CryptoStream(_fs, DES.CreateDecryptor(), CryptoStreamMode.Read);
                _br = new BinaryReader(_cs);
            }
            catch (Exception e)
            {
                return false;
            }

            try
            {
                // The stored count drives the loop, so a file with more entries than the row has
                // slots throws and returns false.
                int count = _br.ReadInt32();

                for (int i = 0; i < count; ++i)
                {
                    _replayDataInfo[difficulty][i].clientVersion = _br.ReadInt32();
                    _replayDataInfo[difficulty][i].starCount = _br.ReadInt32();
                    _replayDataInfo[difficulty][i].haveArrow = _br.ReadInt32();
                    _replayDataInfo[difficulty][i].maxArrow = _br.ReadInt32();
                    _replayDataInfo[difficulty][i].clearTime = _br.ReadDouble();
                    // Entries written by client version 19 and up carry stageVersion; older ones
                    // take the stage's previous version from DataMgr instead, matching
                    // SaveInfoFile's layout.
                    if (_replayDataInfo[difficulty][i].clientVersion >= 19)
                    {
                        _replayDataInfo[difficulty][i].stageVersion = _br.ReadInt32();
                    }
                    else
                    {
                        _replayDataInfo[difficulty][i].stageVersion = DataMgr.Instance.GetStagePreVersion(i / 2);
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                _br.Close();
                _cs.Close();
                _fs.Close();
            }
        }

        return true;
    }

    /// <summary>
    /// Writes one row: the slot count, then per slot four ints and a double, plus stageVersion only
    /// when clientVersion is 19 or more, so a fresh zeroed slot takes 24 bytes. Any failure is
    /// swallowed.
    /// </summary>
    public void SaveInfoFile(int difficulty)
    {
        try
        {
            if (difficulty == 0)
            {
                _fs = new FileStream(_replayEasyDataListFileName, FileMode.Create);
            }
            else
            {
                _fs = new FileStream(_replayDataListFileName, FileMode.Create);
            }

            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            _cs = new CryptoStream(_fs, DES.CreateEncryptor(), CryptoStreamMode.Write);
            _bw = new BinaryWriter(_cs);
        }
        catch (Exception e)
        {
            return;
        }

        try
        {
            _bw.Write(_replayDataInfo[difficulty].Length);

			for (int i = 0; i < _replayDataInfo[difficulty].Length; ++i)
			{
				_bw.Write(_replayDataInfo[difficulty][i].clientVersion);
				_bw.Write(_replayDataInfo[difficulty][i].starCount);
				_bw.Write(_replayDataInfo[difficulty][i].haveArrow);
				_bw.Write(_replayDataInfo[difficulty][i].maxArrow);
				_bw.Write(_replayDataInfo[difficulty][i].clearTime);
                if (_replayDataInfo[difficulty][i].clientVersion >= 19)
                {
                    _bw.Write(_replayDataInfo[difficulty][i].stageVersion);
                }
            }
        }
        catch (Exception e)
        {
            return;
        }
        finally
        {
            _bw.Close();
            _cs.Close();
            _fs.Close();
        }
    }

    /// <summary>
    /// Copies the current head into the table slot for the current difficulty; levelIdx 3 with New
    /// gives slot 7. This changes the table in memory only; SaveInfoFile is what writes it to disk.
    /// </summary>
    public void SetLevelReplayInfo(SaveType type)
    {
        int realDataInfoIdx = _dataHead.levelIdx * 2;
		if (type == SaveType.New)
		{
			++realDataInfoIdx;
		}

		_replayDataInfo[DataMgr.Instance.GetCurrentDifficulty()][realDataInfoIdx].clientVersion = GameVersion._nVersionCode;
        _replayDataInfo[DataMgr.Instance.GetCurrentDifficulty()][realDataInfoIdx].starCount = _dataHead.starCount;
        _replayDataInfo[DataMgr.Instance.GetCurrentDifficulty()][realDataInfoIdx].haveArrow = _dataHead.haveArrow;
        _replayDataInfo[DataMgr.Instance.GetCurrentDifficulty()][realDataInfoIdx].maxArrow = _dataHead.maxArrow;
        _replayDataInfo[DataMgr.Instance.GetCurrentDifficulty()][realDataInfoIdx].clearTime = _dataHead.clearTime;
        _replayDataInfo[DataMgr.Instance.GetCurrentDifficulty()][realDataInfoIdx].stageVersion = _dataHead.stageVersion;
    }

    /// <summary>
    /// Maps a flat slot back to level and type: 7 gives level 3, New, which GetReplayDataInfo turns
    /// back into slot 7. The struct is returned as a copy.
    /// </summary>
    public ReplayDataInfo GetReplayDataInfoWithRealIdx(int idx, int difficulty)
    {
        if (idx % 2 == 0)
        {
            return GetReplayDataInfo(idx / 2, SaveType.Best, difficulty);
        }
        else
        {
            return GetReplayDataInfo(idx / 2, SaveType.New, difficulty);
        }
    }

	public ReplayDataInfo GetReplayDataInfo(int idx, SaveType type, int difficulty)
	{
		int realDataInfoIdx = idx * 2;
		if (type == SaveType.New)
		{
			++realDataInfoIdx;
		}

        return _replayDataInfo[difficulty][realDataInfoIdx];
    }

    /// <summary>
    /// Does nothing while a replay is loaded, so playback is not recorded. Otherwise it reuses or
    /// creates the event list, fills the head from DataMgr and lifts any earlier cancel.
    /// </summary>
    public void StartNewRecord(int levelIdx)
    {
        if (!_replayReady)
        {
            if (_dataList == null)
            {
                _dataList = new List<ReplayData>();
            }
            else
            {
                _dataList.Clear();
            }

            _dataHead.clientVersion = GameVersion._nVersionCode;
            _dataHead.levelIdx = levelIdx;
            _dataHead.skinIdx = DataMgr.Instance.GetSelectedSkin();
            _dataHead.pcData._nLevel.SetValue(DataMgr.Instance.GetPCLevel());
            _dataHead.pcData._nExp.SetValue(DataMgr.Instance.GetPCExp());
            _dataHead.stageVersion = DataMgr.Instance.GetStageVersion(levelIdx);
			DataMgr.Instance.CopySkillLevelArr(ref _dataHead.skillLevelArr);
			_dataHead.skillTypeLength = _dataHead.skillLevelArr.Length;

            _recordCancel = false;
		}
    }

    /// <summary>
    /// Requires StartNewRecord to have created the list; events that arrive after CancelRecord are
    /// dropped.
    /// </summary>
    public void RecordData(double playTime, ReplayDataType type, int subType, float data)
    {
        if (_recordCancel)
        {
            return;
        }

        ReplayData rawData;
        rawData.playTime = playTime;
        rawData.type = type;
        rawData.subType = subType;
        rawData.data = data;

        _dataList.Add(rawData);
    }

    /// <summary>
    /// The cancel holds until the next StartNewRecord.
    /// </summary>
    public void CancelRecord()
    {
        _recordCancel = true;
        _dataList.Clear();
    }

    /// <summary>
    /// Finishes the head, updates the in-memory table slot and writes the replay file for the
    /// current difficulty; stageVersion was set earlier by StartNewRecord.
    /// </summary>
    public void EndRecord(int starCount, int haveArrow, int maxArrow, double clearTime, DataMgr.ClearLevelNewRecordType newRecordType, SaveType type)
    {
        _dataHead.starCount = starCount;
        _dataHead.haveArrow = haveArrow;
        _dataHead.maxArrow = maxArrow;
        _dataHead.clearTime = clearTime;
        _dataHead.recordType = newRecordType;
        _dataHead.dataCount = _dataList.Count;

        SetLevelReplayInfo(type);

        SaveReplayFile(_dataHead.levelIdx, type);
    }

	/// <summary>
	/// Layout: client version, exp, level, skill count and values, level index, skin, stars,
	/// arrows, max arrows, clear time as a double, record type and event count. Ten bytes follow
	/// per event. The head's stageVersion is not written to this file.
	/// </summary>
	private void SaveReplayFile(int levelIdx, SaveType type)
	{
        try
        {
            _fs = new FileStream(GetReplayDataFileName(levelIdx, type, DataMgr.Instance.GetCurrentDifficulty()), FileMode.Create);
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            _cs = new CryptoStream(_fs, DES.CreateEncryptor(), CryptoStreamMode.Write);
            _bw = new BinaryWriter(_cs);
        }
        catch (Exception e)
        {
            return;
        }

        try
        {
            _bw.Write(_dataHead.clientVersion);
            _bw.Write(_dataHead.pcData._nExp.GetValue());
            _bw.Write(_dataHead.pcData._nLevel.GetValue());

			_bw.Write(_dataHead.skillTypeLength);

            for (int i = 0; i < _dataHead.skillLevelArr.Length; ++i)
			{
				_bw.Write(_dataHead.skillLevelArr[i]);
			}

			_bw.Write(_dataHead.levelIdx);
            _bw.Write(_dataHead.skinIdx);
            _bw.Write(_dataHead.starCount);
            _bw.Write(_dataHead.haveArrow);
            _bw.Write(_dataHead.maxArrow);
            _bw.Write(_dataHead.clearTime);
            _bw.Write((int)_dataHead.recordType);
            _bw.Write(_dataHead.dataCount);

            for (int i = 0; i < _dataHead.dataCount; ++i)
            {
                // time은 부동소수점 오차를 방지하기 위해 캐스팅 해서 사용하지 않는다면 동일하게 맞는다.
                _bw.Write((float)_dataList[i].playTime);
                // type and subType are stored as single bytes, so only values 0 to 255 survive a
                // round trip.
                _bw.Write((byte)_dataList[i].type);
                _bw.Write((byte)_dataList[i].subType);
                _bw.Write(_dataList[i].data);
            }
        }
        catch (Exception e)
        {
            return;
        }
        finally
        {
            _bw.Close();
            _cs.Close();
            _fs.Close();
        }
	}

	/// <summary>
	/// Reads a file written by SaveReplayFile into the head and the event array. _replayReady is
	/// set only when every read succeeds, but fields read before a failure remain in the head.
	/// </summary>
	public bool LoadReplayData(int levelIdx, SaveType type, int difficulty)
	{
        if (!File.Exists(GetReplayDataFileName(levelIdx, type, difficulty)))
        {
            return false;
        }
        
        try
        {
        // 암호화 해제
        _fs = new FileStream(GetReplayDataFileName(levelIdx, type, difficulty), FileMode.Open);
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            DES.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            _cs = new CryptoStream(_fs, DES.CreateDecryptor(), CryptoStreamMode.Read);
            _br = new BinaryReader(_cs);
        }
        catch (Exception e)
        {
            return false;
        }

        try
        {
            _dataHead.clientVersion = _br.ReadInt32();

            _dataHead.pcData._nExp.SetValue(_br.ReadInt32());
            _dataHead.pcData._nLevel.SetValue(_br.ReadInt32());

			_dataHead.skillTypeLength = _br.ReadInt32();
			// The loop covers the five allocated slots and reads only skillTypeLength values, so a
			// stored 3 reads slots 0 to 2 and sets slots 3 and 4 to -1.
			for (int i = 0; i < _dataHead.skillLevelArr.Length; ++i)
			{
                if (i >= _dataHead.skillTypeLength) // 이전버전에는 스킬타입이 3개여서 빈 값은 -1로 처리.
				{
					_dataHead.skillLevelArr[i] = -1;
				}
                else
				{
					_dataHead.skillLevelArr[i] = _br.ReadInt32();
				}
			}

			_dataHead.levelIdx = _br.ReadInt32();
            _dataHead.skinIdx = _br.ReadInt32();
            _dataHead.starCount = _br.ReadInt32();
            _dataHead.haveArrow = _br.ReadInt32();
            _dataHead.maxArrow = _br.ReadInt32();
            _dataHead.clearTime = _br.ReadDouble();
            _dataHead.recordType = (DataMgr.ClearLevelNewRecordType)_br.ReadInt32();
            _dataHead.dataCount = _br.ReadInt32();

            // The array is sized from the stored count, so GetDataLenth matches its length after a
            // successful load.
            _dataArr = new ReplayData[_dataHead.dataCount];

            for (int i = 0; i < _dataHead.dataCount; ++i)
            {
                // time은 부동소수점 오차를 방지하기 위해 캐스팅 해서 사용하지 않는다면 동일하게 맞는다.
                _dataArr[i].playTime = _br.ReadSingle(); 
                _dataArr[i].type = (ReplayDataType)_br.ReadByte();
                _dataArr[i].subType = _br.ReadByte();
                _dataArr[i].data = _br.ReadSingle();
            }
        }
        catch (Exception e)
        {
            return false;
        }
        finally
        {
            _br.Close();
            _cs.Close();
            _fs.Close();
        }

        _replayReady = true;
        _currenLoadedDifficulty = difficulty;

        return true;
	}

	public int SkinIdx()
    {
        return _dataHead.skinIdx;
    }

    public bool NowReplaying()
    {
        return _replayReady;
    }

    public int NowLoadedDifficulty()
    {
        return _currenLoadedDifficulty;
    }

	/// <summary>
	/// Clearing the flag lets StartNewRecord record again.
	/// </summary>
	public void EndReplay()
    {
        _replayReady = false;
        _dataArr = null;
    }

    public DataMgr.ClearLevelNewRecordType GetDataNewRecordType()
    {
        return _dataHead.recordType;
    }

    /// <summary>
    /// The struct is copied, but skillLevelArr is an array reference, so callers share the
    /// manager's array.
    /// </summary>
    public ReplayDataHead GetDataHead()
    {
        return _dataHead;
    }

    public int GetDataLenth()
    {
        return _dataHead.dataCount;
    }

    /// <summary>
    /// Returns -1 for an index past the end; only the upper bound is checked.
    /// </summary>
    public double GetPlayTime(int dataIdx)
    {
        if (dataIdx >= _dataArr.Length)
        {
            return -1;
        }

        return _dataArr[dataIdx].playTime;
    }

    /// <summary>
    /// An out-of-range index is only logged, so callers must keep dataIdx below GetDataLenth().
    /// </summary>
    public ReplayData GetData(int dataIdx)
    {
        if (dataIdx >= _dataArr.Length)
        {
            Debug.Log("data idx err!!");
        }

        return _dataArr[dataIdx];
    }

    private bool _replayReady;
    private int _currenLoadedDifficulty;

    /// <summary>
    /// Every load and save method opens and closes these shared stream fields, so those calls must
    /// not interleave.
    /// </summary>
    private CryptoStream _cs;
    private FileStream _fs;

    private ReplayDataHead _dataHead;

    private List<ReplayData> _dataList;
    private BinaryWriter _bw;
    private BinaryReader _br;
    private bool _recordCancel;

    private ReplayData[] _dataArr;

    /// <summary>
    /// Reused by both file-name builders.
    /// </summary>
    private StringBuilder _replayDataFileNameSB = new StringBuilder();
    /// <summary>
    /// One recorded event; playTime is a double in memory but is stored as a float.
    /// </summary>
    public struct ReplayData
    {
        public double playTime;
        public ReplayDataType type;
        public int subType;
        public float data;
    }

    public struct ReplayDataHead
    {
        public int clientVersion;
        public PCData pcData;
        public int skillTypeLength;
        public int[] skillLevelArr;
		public int levelIdx;
        public int skinIdx;
		public DataMgr.ClearLevelNewRecordType recordType;
		public int starCount;
        public int haveArrow;
        public int maxArrow;
        public double clearTime;
        public int stageVersion;
        public int dataCount;
    }

    public struct ReplayDataInfo
    {
        public int clientVersion;
        public int starCount;
        public int haveArrow;
        public int maxArrow;
        public double clearTime;
        public int stageVersion;
    }
}
