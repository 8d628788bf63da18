/*
 * A language entry in a scrolling list. Reset binds it to a language index, setting the name text
 * and a font loaded by name from Resources. OnClick forwards that index to MainMenuMgr.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageNameButtonCtrl : ButtonInScrollArea
{
    public GameObject _nameObject;
    Text _nameText;

    void Awake ()
	{
        
	}

    // Use this for initialization
    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
	{
		
	}

    public override void Reset(int idx)
    {
        // Fetched lazily on the first Reset, since Awake leaves the field unset.
        if(_nameText == null)
        {
            _nameText = _nameObject.GetComponent<Text>();
        }

        _buttonIdx = idx;
        _nameText.text = DataMgr.Instance._multiLangMgr.GetLanguageName(_buttonIdx);
        _nameText.font = (Font)Resources.Load(DataMgr.Instance._multiLangMgr.GetFontName(_buttonIdx));
    }

    public override void UpdatePositionFromScreenCenter(float offset)
    {
        
    }

    public void OnClick()
    {
        MainMenuMgr.instance.OnClickLanguageButton(_buttonIdx);
    }
}
