using System.Linq;
using System.Reflection;
using UnityEngine;

//----------------------------------------
//  SceneTable: the scenes the game loads, with their root objects and components (the scene
//  files are not here); the references they would fill get blank placeholders from the host
//----------------------------------------
public static class SceneTable
{
    public const string Title = "scTitle";

    // what a level scene holds besides its managers (NPCs, scenery, targets): the tests place it
    public static System.Action<InGameMgr> levelContent;

    const int _spriteListLength = 32;

    // the look of each defence mob type (DefenceMgr.DefenceMobType)
    static readonly NPCCtrl.NPCLookType[] _mobLooks =
    {
        NPCCtrl.NPCLookType.Normal, NPCCtrl.NPCLookType.Small, NPCCtrl.NPCLookType.Big, NPCCtrl.NPCLookType.Leader,
        NPCCtrl.NPCLookType.Leader, NPCCtrl.NPCLookType.Normal, NPCCtrl.NPCLookType.Stone,
    };

    public static void Install()
    {
        Engine.sceneBuilder = Build;
        Engine.placeholdersFilled = Arrange;
        UnityEngine.UI.Toggle.valueChanged = toggle => toggle.GetComponentInParent<SkillPageIconCtrl>()?.ChangeToggle();
    }

    // what the scene holds hidden at its start, and the art lists that the code picks from by index
    static void Arrange(Component c)
    {
        if (c is TitleMgr title)
        {
            title._touchScreen.SetActive(false);
            title._cloudSyncPopup.SetActive(false);
        }
        else if (c is MainMenuMgr menu)
        {
            Hide(menu, "_menuPopup", "_replayListPopup", "_storyRankListPopup", "_defenceRankListPopup", "_difficultyHardInfoPopup",
                "_difficultyEasyInfoPopup", "_dailyRewardPopup", "_googleFestivalPopup", "_googleFestivalPopup_Limit", "_cloudSyncPopup",
                "_skillOptionBG", "_checkGoldUsePopup", "_purchaseResutlPopup", "_skinBuyEventPopup", "_skinAbilityInfoPopup", "_creditPanel");
            menu._defenceModeLockPopup.transform.localScale = Vector3.zero;
            // the rows of the replay page, and of the defence rank list, one a rank
            menu._replayListPopup.GetComponent<ButtonScrollAreaMgr>()._buttonPrefab.AddComponent<ReplayListButtonCtrl>();
            ButtonScrollAreaMgr ranks = menu._defenceRankListPopup.GetComponent<ButtonScrollAreaMgr>();
            ranks._buttonPrefab.AddComponent<DefenceRankListButtonCtrl>();
            ranks._buttonTotalCount = DataMgr.Instance.GetDefenceRankCount();
            // the game-centre buttons slide out from behind the screen's edge (x = 0) to where they stand
            ((RectTransform)menu._leaderBoardButton.transform).anchoredPosition3D = new Vector3(-150, 0, 0);
            ((RectTransform)menu._achievementButton.transform).anchoredPosition3D = new Vector3(-300, 0, 0);
            menu._gamePlayInfoCtrlObject.GetComponent<GamePlayInfoCtrl>();
            menu._skillOptionPopup.GetComponent<SkillButtonOptionCtrl>();
            menu._dailyRewardPopup.GetComponent<DailyRewardPopupCtrl>();
        }
        else if (c is EndingCtrl ending)
        {
            // the credits scroll up from below the screen to above it
            UIMovingCtrl credits = ending._movingPanel.GetComponent<UIMovingCtrl>();
            credits._targetPosition = new[] { new Vector3(0, -1500, 0), new Vector3(0, 1500, 0) };
            credits._movingTime = 8.0f;
        }
        else if (c is ButtonScrollAreaMgr list)
        {
            // the menu's lists are columns of rows
            list._direction = ButtonScrollAreaMgr.ScrollDirection.V;
            Sized(list._scrollRect, 800, 600);
            Sized(list._buttonPrefab, 800, 100);
        }
        else if (c is InGameMgr level)
        {
            level._wifeObject = null;
        }
        else if (c is PlayerCtrl hero)
        {
            // the arrow prefab: tagged, with its collider and its model inside, as the asset is
            hero._arrow = Engine.Asset("ArrowPrefab");
            hero._arrow.tag = "ARROW";
            hero._arrow.AddComponent<CapsuleCollider>().isTrigger = true;
            hero._arrow.GetComponent<ArrowCtrl>()._arrowModel.transform.SetParent(hero._arrow.transform);
        }
        else if (c is PCSkinListMgr skinHeroes)
        {
            // a hero prefab a skin
            skinHeroes._pcSkinPrefabArr = new GameObject[3];
            for (int i = 0; i < skinHeroes._pcSkinPrefabArr.Length; i++)
            {
                GameObject skinHero = Engine.Asset("PCSkinPrefab" + i);
                skinHero.AddComponent<Animator>();
                skinHero.AddComponent<UnityEngine.AI.NavMeshAgent>();
                skinHero.AddComponent<PlayerCtrl>();
                skinHeroes._pcSkinPrefabArr[i] = skinHero;
            }
        }
        else if (c is InGameUIMgr ui)
        {
            Hide(ui, "_optionSubPopup", "_skillButtonSettingPopup", "_skillBentShotRight");
            Engine.Placeholders(ui, "_abilityNItemUseButton", 3);
            Engine.Placeholders(ui, "_abilityNItemIconObject", 3);
        }
        else if (c is ReviewPopupCtrl review)
        {
            Hide(review, "_ratingPopup", "_feedbackPopup");
        }
        else if (c is SelectLanguageButtonCtrl language)
        {
            // the popup's list: a row a language of the language table (English, Korean)
            Hide(language, "_selectPopup");
            ButtonScrollAreaMgr languages = language._selectPopup.AddComponent<ButtonScrollAreaMgr>();
            languages._buttonPrefab.AddComponent<LanguageNameButtonCtrl>();
            languages._buttonTotalCount = 2;
        }
        else if (c is TutorialUI tutorial)
        {
            Engine.Placeholders(tutorial, "_tutorialAniPrefabList", 3);
        }
        else if (c is PCListCtrl skins)
        {
            Engine.Placeholders(skins, "_pcList", 3);
        }
        else if (c is GoldCointUICtrl gold)
        {
            Engine.Placeholders(gold, "_goldGetEffectObjects", 1);
        }
        else if (c is SkillPageCtrl page)
        {
            page._skillAllOpenInfoPopup.SetActive(false);
        }
        else if (c is DefencePopupCtrl defence)
        {
            Engine.Placeholders(defence, "_difficultySelectButtons", 2);
            Engine.Placeholders(defence, "_itemSlots", 4);
            Engine.Placeholders(defence, "_itemSlotCancelButtons", 4);
            Engine.Placeholders(defence, "_itemSlotEmptyCountShadows", 4);
        }
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType == typeof(Sprite[]) && ((Sprite[])f.GetValue(c)).Length == 0)
            {
                f.SetValue(c, Enumerable.Range(0, _spriteListLength).Select(i => new Sprite()).ToArray());
            }
        }
    }

    // what the scene holds hidden until the code shows it
    static void Hide(Component c, params string[] fields)
    {
        foreach (string field in fields)
        {
            ((GameObject)c.GetType().GetField(field).GetValue(c)).SetActive(false);
        }
    }

    // an NPC as a level or a prefab holds it: its head collider and its sight; make gives each object
    static NPCCtrl NPC(System.Func<string, GameObject> make, NPCCtrl.NPCLookType look)
    {
        GameObject npc = make("NPC");
        npc.AddComponent<UnityEngine.AI.NavMeshAgent>();
        npc.AddComponent<Animator>();
        NPCCtrl ctrl = npc.AddComponent<NPCCtrl>();
        ctrl._npcLookType = look;
        Engine.Placeholders(ctrl, "_spellEffectObjects", 4);
        GameObject head = make("Head");
        head.transform.SetParent(npc.transform);
        head.transform.localPosition = new Vector3(0, 1.7f, 0);
        head.AddComponent<Rigidbody>();
        head.AddComponent<SphereCollider>().isTrigger = true;
        head.AddComponent<NPCHeadCollisionCtrl>()._npcObject = npc;
        ctrl._headModel = head;
        GameObject sight = make("LineOfSight");
        sight.transform.SetParent(npc.transform);
        sight.AddComponent<LineOfSight>();
        return ctrl;
    }

    public static NPCCtrl PlaceNPC(InGameMgr level, Vector3 position, NPCCtrl.NPCLookType look = NPCCtrl.NPCLookType.Normal, float yaw = 0.0f)
    {
        NPCCtrl ctrl = NPC(name => new GameObject(name), look);
        ctrl.transform.SetParent(level._npcGroup.transform);
        ctrl.transform.position = position;
        ctrl.transform.rotation = Quaternion.Euler(0, yaw, 0);
        return ctrl;
    }

    // a defence mob's prefab, one a DefenceMobType, with the look of its type and its body materials
    static GameObject MobPrefab(int type)
    {
        NPCCtrl ctrl = NPC(Engine.Asset, _mobLooks[type]);
        ctrl._bodyMaterial = new[] { new Material(), new Material() };
        return ctrl.gameObject;
    }

    // what a level holds where no content is given: one NPC, or one target rod with its board, in front of
    // the hero, and a wall behind that takes the arrows that pass
    static void DefaultContent(InGameMgr level)
    {
        if (level._eInGameMode == InGameMgr.InGameMode.Story)
        {
            PlaceNPC(level, new Vector3(0, 0, 10));
        }
        else if (level._eInGameMode == InGameMgr.InGameMode.TargetRange)
        {
            TargetCtrl target = Root("Target", typeof(TargetCtrl)).GetComponent<TargetCtrl>();
            target._targetRodPivot = Root("TargetRod", typeof(Animator), typeof(TargetRodCtrl));
            target._targetRodPivot.transform.SetParent(target.transform);
            GameObject board = Root("Board", typeof(TargetBoardCtrl));
            board.AddComponent<Collider>().isTrigger = true;
            board.transform.SetParent(target._targetRodPivot.transform);
            // the rod and board stand on the target, as it is placed
            target.transform.position = new Vector3(0, 0, 10);
            target.transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        GameObject wall = Root("Wall", typeof(WallCtrl));
        wall.AddComponent<Collider>().isTrigger = true;
        wall.transform.position = new Vector3(0, 0, 20);
    }

    static GameObject Root(string name, params System.Type[] components)
    {
        GameObject g = new GameObject(name);
        foreach (System.Type type in components)
        {
            g.AddComponent(type);
        }
        return g;
    }

    static GameObject Sized(GameObject g, float width, float height)
    {
        ((RectTransform)g.transform).sizeDelta = new Vector2(width, height);
        return g;
    }

    // an array the code walks: children of the owner, each with the components
    static GameObject[] Children(GameObject owner, string name, int count, params System.Type[] components)
    {
        GameObject[] list = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            list[i] = Root(name + i, components);
            list[i].transform.SetParent(owner.transform);
        }
        return list;
    }

    // a level: its managers, the hero and the light the code finds by name; its NPCs, scenery and
    // targets are the level's own content
    static void Level(InGameMgr.InGameMode mode)
    {
        Root("DefaultDirectionalLight", typeof(Light));
        GameObject player = Root("Player", typeof(Animator), typeof(UnityEngine.AI.NavMeshAgent), typeof(PlayerCtrl));
        player.tag = "Player";
        InGameMgr level = Root("InGameMgr", typeof(InGameMgr)).GetComponent<InGameMgr>();
        level._eInGameMode = mode;
        level._npcGroup = Root("NPCGroup");
        if (mode == InGameMgr.InGameMode.Defence)
        {
            // the field the mobs come from, in front of the hero
            DefenceMgr defence = Root("DefenceMgr", typeof(DefenceMgr)).GetComponent<DefenceMgr>();
            defence._mobGenLeft = Root("MobGenLeft");
            defence._mobGenLeft.transform.position = new Vector3(-15, 0, 5);
            defence._mobGenRight = Root("MobGenRight");
            defence._mobGenRight.transform.position = new Vector3(15, 0, 27);
            defence._mobPrefab = Enumerable.Range(0, _mobLooks.Length).Select(MobPrefab).ToArray();
        }
        else if (mode == InGameMgr.InGameMode.TargetRange)
        {
            Root("TargetRangeMgr", typeof(TargetRangeMgr));
        }
        (levelContent ?? DefaultContent)(level);
        Root("InGameUIMgr", typeof(UnityEngine.UI.CanvasScaler), typeof(InGameUIMgr));
    }

    static void Build(string scene)
    {
        Root("Main Camera", typeof(Camera));
        switch (scene)
        {
            case "scTitle":
                Root("SoundMgr", typeof(SoundMgr));
                Root("StoreMgr", typeof(StoreMgr));
                Root("TutorialMgr", typeof(TutorialMgr));
                Root("TitleMgr", typeof(TitleMgr));
                break;
            case "scCartoon":
                GameObject cartoon = Root("CartoonMgr", typeof(CartoonMgr));
                cartoon.GetComponent<CartoonMgr>()._sceneList = Children(cartoon, "Scene", 3, typeof(Animator), typeof(CartoonSceneMgr));
                break;
            case "scMainMenu":
                Root("MainMenuMgr", typeof(MainMenuMgr));
                LevelButtonScrollPanel levels = Root("LevelList", typeof(LevelButtonScrollPanel)).GetComponent<LevelButtonScrollPanel>();
                levels._scrollRectObject = Sized(Root("LevelScroll"), 1000, 300);
                levels._firstButton = Sized(Root("LevelButton", typeof(MainMenuLevelButton)), 200, 200);
                levels._buttonPrefab = Sized(Engine.Asset("LevelButton"), 200, 200);
                levels._buttonPrefab.AddComponent<MainMenuLevelButton>();
                break;
            case "scEnding":
                Root("EndingCtrl", typeof(EndingCtrl));
                break;
            default:
                if (scene.StartsWith("scStage_"))
                {
                    Level(InGameMgr.InGameMode.Story);
                }
                else if (scene.StartsWith("scDefence_"))
                {
                    Level(InGameMgr.InGameMode.Defence);
                }
                else if (scene == DataMgr._targetRangeSceneName)
                {
                    Level(InGameMgr.InGameMode.TargetRange);
                }
                else
                {
                    Debug.Log("no scene " + scene);
                }
                break;
        }
    }
}
