/*
 * Fills the main menu's defence and story info panels from DataMgr state, choosing which child
 * objects to show and what localized text they carry. Awake caches the Text, Image and controller
 * components of the inspector-assigned objects, and Start then calls ResetInfo, which depends on
 * that cache. ResetInfo picks one branch per mode and calls GetInfoString for each message.
 * GetInfoString formats a localized template into one shared StringBuilder and returns a new
 * string from it.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;
using UnityEngine;

public class GamePlayInfoCtrl : MonoBehaviour
{
    public GameObject _defenceBestScoreNumberObj;
    MyNumber _defenceBestScoreNumberCtrl;

    public GameObject _defenceModeActivate;
    public GameObject _defenceModeActivateText;
    Text _defenceModeActivateTextCtrl;
    public GameObject _defenceNextMedalLevelIcon;
    DefenceModeSelectedLevelCtrl _defenceNextMedalLevelIconCtrl;
    public GameObject _defenceNextMedalCenter;
    public GameObject _defenceNextMedal;
    ModeMedalCtrl _defenceMedalCtrl;
    public GameObject _defenceNextMedalText;
    Text _defenceNextMedalTextCtrl;
    public GameObject _defenceHighestMedalText;

    public GameObject _storyNextSkill;
    private Image _storyNextSkillBGImg;
    public GameObject _storyNextSkillIcon;
    private Image _storyNextSkillIconImg;
    public GameObject _storyNextSkillText;
    private Text _storyNextSkillTextCtrl;
    public GameObject _storyNextSkillLevelUp;

    public GameObject _storyStarInfo;
    public GameObject _storyStarText;
    private Text _storyStartTextCtrl;

    public GameObject _storyMedalInfo;
    public GameObject _storyNextMedal;
    ModeMedalCtrl _storyMedalCtrl;
    public GameObject _storyNextMedalText;
    Text _storyNextMedalTextCtrl;
    public GameObject _storyHighestMedalText;

    public GameObject _skillIconListPrefab;
    SkillIconSpriteList _skillIconListCtrl;

    /// <summary>
    /// Shared by every GetInfoString call and cleared at the start of each one, so one builder
    /// serves all messages.
    /// </summary>
    StringBuilder _infoTextBuilder = new StringBuilder();

    /// <summary>
    /// Selects which localized template GetInfoString formats and which DataMgr values fill it.
    /// </summary>
    private enum GamePlayInfoType
    {
        DefenceActivate,
        DefenceOpened,
        DefenceMedal,
        DefenceHighestMedal,
        StoryNextSkill,
        StoryStarInfo,
        StoryNextMedal,
        StoryHighestMedal,
    }

    /// <summary>
    /// Caches components once; ResetInfo reads every one of these fields, so it can only run after
    /// Awake, which Unity calls before Start.
    /// </summary>
    void Awake()
    {
        _defenceBestScoreNumberCtrl = _defenceBestScoreNumberObj.GetComponent<MyNumber>();
        _defenceModeActivateTextCtrl = _defenceModeActivateText.GetComponent<Text>();
        _defenceNextMedalLevelIconCtrl = _defenceNextMedalLevelIcon.GetComponent<DefenceModeSelectedLevelCtrl>();
        _defenceMedalCtrl = _defenceNextMedal.GetComponent<ModeMedalCtrl>();
        _defenceNextMedalTextCtrl = _defenceNextMedalText.GetComponent<Text>();
        _storyNextSkillBGImg = _storyNextSkill.GetComponent<Image>();
        _storyNextSkillIconImg = _storyNextSkillIcon.GetComponent<Image>();
        _storyNextSkillTextCtrl = _storyNextSkillText.GetComponent<Text>();
        _storyStartTextCtrl = _storyStarText.GetComponent<Text>();
        _storyMedalCtrl = _storyNextMedal.GetComponent<ModeMedalCtrl>();
        _storyNextMedalTextCtrl = _storyNextMedalText.GetComponent<Text>();
        _skillIconListCtrl = _skillIconListPrefab.GetComponent<SkillIconSpriteList>();
    }

    // Use this for initialization
    void Start()
    {
        ResetInfo();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Recomputes both panels entirely from DataMgr on every call, so it can be called again to
    /// refresh them.
    /// </summary>
    public void ResetInfo()
    {
#region Defence Mode
        _defenceBestScoreNumberCtrl.SetNumber(DataMgr.Instance.GetDefenceLevelScore(-1), 0);

        // Defence mode is still locked. For example, an activation level of 10 and a last cleared
        // level of 7 produce a message built with 3.
        if (DataMgr.Instance.GetLastClearLevel() < DataMgr.Instance.GetGameSettingData(DataMgr.GameSettingDataType.DefenceModeActiveLevel))
        {
            // 디펜스모드 언락 레벨 전까지는
            _defenceModeActivateTextCtrl.text = GetInfoString(GamePlayInfoType.DefenceActivate);
            _defenceModeActivateTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

            _defenceModeActivate.SetActive(true);
            _defenceNextMedalCenter.SetActive(false);
        }
        else if (DataMgr.Instance.GetDefenceLevelScore(0) == 0)
        {
            // 디펜스 모드 첫 오픈
            _defenceModeActivateTextCtrl.text = GetInfoString(GamePlayInfoType.DefenceOpened);
            _defenceModeActivateTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

            _defenceModeActivate.SetActive(true);
            _defenceNextMedalCenter.SetActive(false);
        }
        else
        {
            // 가장 근접한 메달을 찾기
            bool nearestMedal = true;
            int levelRank = 0;
            // The -1 sentinel makes the first level that has a next rank always win, whatever its
            // gap.
            int remainScore = -1;
            int index = 0, rank = 0;

            for (int i = 0; i < DataMgr.Instance.GetDefenceModeLevelCount(); i++)
            {
                levelRank = DataMgr.Instance.GetDefenceRank(-1, i);

                // Levels already at the last rank (count - 1) have no next medal, so they are
                // skipped.
                if (levelRank < DataMgr.Instance.GetDefenceRankCount() - 1)
                {
                    nearestMedal = false;

                    // This is the score still needed for the next rank. For example, a next-rank
                    // score of 500 and a current score of 320 give 180. The smallest gap wins, and
                    // a tie keeps the earlier level because the comparison is strict.
                    int temp = DataMgr.Instance.GetDefenceRankScore(levelRank + 1, i) - DataMgr.Instance.GetDefenceLevelScore(i);

                    if (remainScore == -1 || temp < remainScore)
                    {
                        rank = levelRank;
                        index = i;
                        remainScore = temp;
                    }
                }
            }

            if (!nearestMedal)
            {
                _defenceNextMedalTextCtrl.text = GetInfoString(GamePlayInfoType.DefenceMedal, remainScore);
                _defenceNextMedalTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                _defenceNextMedalText.SetActive(true);
                _defenceHighestMedalText.SetActive(false);

                // Shows the icon of the rank being chased (rank + 1) on the level with the
                // smallest gap.
                _defenceMedalCtrl.SetIconImg(rank + 1, index);

                _defenceNextMedalLevelIconCtrl.SetLevel(index);

                _defenceModeActivate.SetActive(false);
                _defenceNextMedalCenter.SetActive(true);
            }
            else
            {
                _defenceNextMedalText.SetActive(false);
                _defenceHighestMedalText.SetActive(true);
                _defenceHighestMedalText.GetComponent<Text>().font = DataMgr.Instance._multiLangMgr.GetFont();
                
                // Every level is maxed, so this shows the top rank's icon for the highest
                // difficulty level.
                _defenceMedalCtrl.SetIconImg(DataMgr.Instance.GetDefenceRankCount() - 1, DataMgr.Instance.GetDefenceDifficultyLevelMax() - 1);
            }
        }

#endregion

#region Story Mode

        // The -1 argument asks for the overall story rank; it is compared against the rank count
        // below.
        int totalMedal = DataMgr.Instance.GetStoryRank(-1);
        // Hides all three story panels first, so whichever branch runs below enables exactly the
        // panel it needs.
        _storyMedalInfo.SetActive(false);
        _storyNextSkill.SetActive(false);
        _storyStarInfo.SetActive(false);

        // Already at the top story rank, so only the highest-medal text and top icon are shown.
        if (totalMedal == DataMgr.Instance.GetStoryRankCount() - 1)
        {
            _storyHighestMedalText.SetActive(true);
            _storyHighestMedalText.GetComponent<Text>().font = DataMgr.Instance._multiLangMgr.GetFont();

            _storyNextMedalText.SetActive(false);
            _storyMedalCtrl.SetIconImg(totalMedal, 0);
            _storyMedalInfo.SetActive(true);
        }
        else if(DataMgr.Instance.GetLastClearLevel() == DataMgr.Instance.GetMaxLevel()
            || DataMgr.Instance.GetAllSkillOpen())
        {
            // With full stars, this shows the score gap to the next story medal. Otherwise it
            // shows star progress.
            if(DataMgr.Instance.GetStageStarSum(-1) == DataMgr.Instance.GetStageStarMax())
            {
                _storyNextMedalTextCtrl.text = GetInfoString(GamePlayInfoType.StoryNextMedal);
                _storyNextMedalTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                _storyNextMedalText.SetActive(true);
                _storyHighestMedalText.SetActive(false);
                _storyMedalCtrl.SetIconImg(totalMedal + 1, 0);
                _storyMedalInfo.SetActive(true);
            }
            else
            {
                _storyStartTextCtrl.text = GetInfoString(GamePlayInfoType.StoryStarInfo);
                _storyStartTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                _storyStarInfo.SetActive(true);
            }
        }
        else
        {
            _storyNextSkillTextCtrl.text = GetInfoString(GamePlayInfoType.StoryNextSkill);
            _storyNextSkillTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
            // The same lookup is repeated inside GetInfoString to compute how many levels remain
            // until this skill opens.
            int openLevel = DataMgr.Instance.GetNextSkillOpenLevel(DataMgr.Instance.GetLastClearLevel());

            DataMgr.SkillOpenInfo info = DataMgr.Instance.GetSkillOpenInfo(openLevel);
            // Level-up entries show the generic level-up object instead of a skill-specific
            // background and icon.
            if (!info.levelUp)
            {
                _storyNextSkillBGImg.sprite = _skillIconListCtrl.GetSkillIconBGSprite(info.skillType);
                _storyNextSkillIconImg.sprite = _skillIconListCtrl.GetSkillIconSprite(info.skillType, info.skillLevel);

                _storyNextSkillIcon.SetActive(true);
                _storyNextSkillLevelUp.SetActive(false);
            }
            else
            {
                _storyNextSkillIcon.SetActive(false);
                _storyNextSkillLevelUp.SetActive(true);
            }
            
            _storyNextSkill.SetActive(true);
        }
#endregion
    }

    /// <summary>
    /// Only the DefenceMedal case reads option; every other case gets its numbers straight from
    /// DataMgr.
    /// </summary>
    string GetInfoString(GamePlayInfoType type, int option = 0)
    {
        // Empties the shared builder so text from the previous call is not carried over.
        _infoTextBuilder.Remove(0, _infoTextBuilder.Length);
        int temp = 0;

        switch (type)
        {
            case GamePlayInfoType.DefenceActivate:
                // The argument is the number of levels left to clear before defence unlocks.
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.defence_mode_activate), 
                    DataMgr.Instance.GetGameSettingData(DataMgr.GameSettingDataType.DefenceModeActiveLevel) - DataMgr.Instance.GetLastClearLevel());
                break;
            case GamePlayInfoType.DefenceOpened:
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.defence_mode_opened));
                break;
            case GamePlayInfoType.DefenceMedal:
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.defence_mode_next_medal), option);
                break;
            case GamePlayInfoType.DefenceHighestMedal:
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.defence_mode_highest_medal));
                break;
            case GamePlayInfoType.StoryNextSkill:
                int playLevel = DataMgr.Instance.GetLastClearLevel();
                int nextLevel = DataMgr.Instance.GetNextSkillOpenLevel(playLevel);

                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.story_mode_next_skill),
                    nextLevel - playLevel);
                break;
            case GamePlayInfoType.StoryStarInfo:
                {
                    // Float division keeps the fraction. For example, 45 of 60 stars gives remain
                    // 15 and percent 75.
                    float totalStar = DataMgr.Instance.GetStageStarSum(-1);
                    float maxStar = DataMgr.Instance.GetStageStarMax();
                    int remain = (int)(maxStar - totalStar);
                    float percent = (totalStar / maxStar) * 100.0f;

                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.story_mode_star_info),
                        remain, (int)percent);
                }
                break;
            case GamePlayInfoType.StoryNextMedal:
                {
                    // Score of the next story rank minus GetTotalScore(0). This case reuses the
                    // defence_mode_next_medal template.
                    temp = DataMgr.Instance.GetStoryRankScore(DataMgr.Instance.GetStoryRank(-1) + 1);
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.defence_mode_next_medal),
                        temp - DataMgr.Instance.GetTotalScore(0));
                }
                break;
            case GamePlayInfoType.StoryHighestMedal:
                // Uses the same defence_mode_highest_medal template as DefenceHighestMedal.
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(DataMgr.GameString.defence_mode_highest_medal));
                break;
        }

        return _infoTextBuilder.ToString();
    }
}
