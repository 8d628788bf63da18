/*
 * Holds the language table, the current language's string table and its font. InitMultiLangMgr
 * must run before the other members. It reads the saved language index from a text file in the
 * persistent data path and loads that language. SetLanguage switches language and saves the index.
 * GetString falls back to the id's digits when a string is missing.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//----------------------------------------
//  MultiLangMgr: the languages of the game, the current one's strings and font
//----------------------------------------
public class MultiLangMgr
{
    const int _koreanUnityCode = 23;        // Unity's SystemLanguage.Korean

    static string _sLanguageFileName = Application.persistentDataPath + "/" + "LD.dat";

    LanguageTable[] _arrLanguage;
    Dictionary<int, string> _dicString;
    int _currentLanguage;
    Font _font;

    //----------------------------------------
    //  Load
    //----------------------------------------
    // the language chosen before, else the first of the table
    public void InitMultiLangMgr()
    {
        ResourceTableData.LoadLanguageTableData(ref _arrLanguage);
        int language = 0;
        if (File.Exists(_sLanguageFileName))
        {
            // If parsing fails, language becomes 0.
            int.TryParse(File.ReadAllText(_sLanguageFileName), out language);
        }
        LoadLanguage(language);
    }

    void LoadLanguage(int idx)
    {
        // An out-of-range index falls back to 0. For example, a saved 5 with three languages loads
        // language 0.
        if (idx < 0 || idx >= _arrLanguage.Length)
        {
            idx = 0;
        }
        _currentLanguage = idx;
        ResourceTableData.LoadStringTable(ref _dicString, "Data/" + _arrLanguage[idx].fileNameCode);
        _font = (Font)Resources.Load(_arrLanguage[idx].fontName);
    }

    // loads the language's strings and keeps the choice for the next start
    public void SetLanguage(int idx)
    {
        LoadLanguage(idx);
        // Writes the index after it has been clamped, so a bad index is never saved.
        File.WriteAllText(_sLanguageFileName, _currentLanguage.ToString());
    }

    public int GetCurrentLanguage()
    {
        return _currentLanguage;
    }

    //----------------------------------------
    //  Strings
    //----------------------------------------
    public string GetString(int id)
    {
        string value;
        if (_dicString != null && _dicString.TryGetValue(id, out value))
        {
            return value;
        }
        // A missing id shows as its number: id 1203 gives "1203".
        return id.ToString();
    }

    public Font GetFont()
    {
        return _font;
    }

    /// <summary>
    /// idx must be within the language table.
    /// </summary>
    public string GetFontName(int idx)
    {
        return _arrLanguage[idx].fontName;
    }

    public string GetLanguageName(int idx)
    {
        return _arrLanguage[idx].languageName;
    }

    public bool NowKorean()
    {
        // Checks the current language by its Unity code, not by its table index.
        return _arrLanguage[_currentLanguage].unityCode == _koreanUnityCode;
    }
}
