//----------------------------------------
//  LanguageTable: a language of the game (Data/languageTable)
//----------------------------------------
public struct LanguageTable
{
    /// <summary>
    /// Filled in this field order by ResourceTableData.LoadLanguageTableData.
    /// </summary>
    public int unityCode;
    public string fileNameCode;
    public string fontName;
    public string languageName;
}
