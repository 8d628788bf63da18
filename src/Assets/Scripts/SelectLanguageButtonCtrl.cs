using UnityEngine;
using UnityEngine.UI;

//----------------------------------------
//  SelectLanguageButtonCtrl: the language button and its popup of languages
//----------------------------------------
public class SelectLanguageButtonCtrl : MonoBehaviour
{
    public GameObject _selectPopup;
    public Text _languageNameText;

    void Start()
    {
        ShowLanguage();
    }

    void ShowLanguage()
    {
        _languageNameText.text = DataMgr.Instance._multiLangMgr.GetLanguageName(DataMgr.Instance._multiLangMgr.GetCurrentLanguage());
        _languageNameText.font = DataMgr.Instance._multiLangMgr.GetFont();
    }

    public void SetActiveSelectPopup(bool active)
    {
        _selectPopup.SetActive(active);
    }

    public void DeActiveSelectPopup()
    {
        SetActiveSelectPopup(false);
    }

    // the language is kept for the next start; the texts follow it
    public void SelectLanguage(int idx)
    {
        DataMgr.Instance._multiLangMgr.SetLanguage(idx);
        ShowLanguage();
        DeActiveSelectPopup();
    }
}
