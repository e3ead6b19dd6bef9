/*
 * Holds the game's persistent state in a single object that survives scene loads. Awake loads a
 * GameSaveData from the main save file or its backup, and pause and quit write it back to both.
 * Lives, coins and boosters are read and written through members that change the save data and
 * then invoke Action callbacks, so listeners can refresh. Update runs two clocks: a timestamp kept
 * in oldtime, and a life refill timer that grants a life for every LIFE_REFILL_TIME seconds up to
 * MAX_LIFE_NUM. It also pools block outline effects by block and ice type, caches WaitForSeconds
 * objects for delayed actions, and picks level data with optional remote overrides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using DG.Tweening;
using System.IO;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using I2.Loc;

/// <summary>
/// Only one copy is kept: Awake destroys any later GameData and marks the first one with
/// DontDestroyOnLoad.
/// </summary>
public class GameData : MonoBehaviour
{
    /// <summary>
    /// Set at the very end of Awake, so Instance returns null until the first GameData has finished
    /// Awake.
    /// </summary>
    private static GameData _instance;
	
	public const string LEVEL_ASSET_PATH = "Assets/LevelData.asset";

    public const string INAPP_ASSET_PATH = "Assets/InApp.asset";
    
	public Sprite[] _blockSprites;

    public Sprite[] _blockEyeCloseSprites;

    public Sprite[] _blockShadowSprite;

	public Sprite[] _iceSprites;

	public Sprite[] _iconSprites;

	public Sprite[] _balloonSprites;
    
    public Sprite[] iceBubleArr;

	public LevelDataList _levelDataList;

	public GamePlayState gamePlayState = GamePlayState.GamePlayNormal;

	private int _selectedLevelNum;

	private GameController _gameController;

	public GameObject _blockPrefabs;

	public GameObject _blockTilePrefabs;

	public GameObject _blockEffectIconPrefabs;
    
	public static BlockSize blockSize = new BlockSize () { width = 1.36f, height = 1.36f };

	/// <summary>
	/// Board limits of 9 columns by 12 rows, held statically so every scene reads the same values.
	/// </summary>
	public static BlockPos maxColumnAndRow = new BlockPos () { column = 9, row = 12 };

	public static Vector2 portalPos = new Vector2();

	public int _currentStarNum;

	//GameSparkMnager
    public GameSparkManager gameSparkManager;

    //ShareSDKManager
    public ShareSDKLoginManager shareSDKLoginManager;
    
    /// <summary>
    /// Created in Awake, so it is null before Awake runs.
    /// </summary>
    public Dictionary<string,Sprite> avatarSpCacheDic;

    public Sprite[] boosterBombSpArr;

    public static float GRAVITY = -20f;

    public static float BALLOON_FLOAT = 6f;
    
    public System.Action<bool> setLevelMapClickEnableAct;

    public Action showBuyCoinPanelCommand;

    public Action<BoosterType> showBoosterLockPanelCommand;

    public Action<BoosterType> showBuyBoosterPanelCommand;

    public Action<int> addCurrentMoveCommand;

    public Action<PlayerGuideType> showPlayGuideCommand;

    public int LivesFullPrice = 25;

    public int continuePlayPrice = 25;

    public int continueMoveNum = 5;

    public GameObject loadingPrefabs;

    //device type
    public DeviceType deviceType;
    
    /// <summary>
    /// Life cap. The LifeNum setter, StartLiveCountDown and Update all compare against it.
    /// </summary>
    public static int MAX_LIFE_NUM = 5;
    
    /// <summary>
    /// Seconds of refill clock per life. Update grants one life for each full period, e.g. 3700
    /// accumulated seconds grant 2 lives and carry 100 over.
    /// </summary>
    public static int LIFE_REFILL_TIME = 1800;

    public AudioSource BGMOpen;

    public AudioSource BGMPlaying;

    public AudioSourcePlayer audioSourcePlayer;

    public bool isJumpToGamePlay = false;

    public bool isOpenAd = false;

    /// <summary>
    /// Not created in this class, so it must be assigned before AddMessageData or DeleteMessageData
    /// run.
    /// </summary>
    public List<Dictionary<string, object>> messageList;

    /// <summary>
    /// User ids that already have a queued ReceiveLife message, so a later one from the same user
    /// is dropped.
    /// </summary>
    public Dictionary<string, bool> messageRec = new Dictionary<string, bool>();

    public bool isAddFriendFromClipBoard;

    public int AddFriendFromClipBoardUserNumber;

    public Action messageDataChangeAct;

    public bool isHideMapApi;

    public Sprite shareIconSp;

    /// <summary>
    /// Maps a gameplay level number to its guide. The BoosterUnlockLevel keys must differ from each
    /// other and from 1, 6, 12, 14 and 19, because the collection initializer calls Add, which
    /// throws on a duplicate key.
    /// </summary>
    public Dictionary<int, PlayerGuideType> playGuideSettingData = new Dictionary<int, PlayerGuideType>()
    {
            {1,PlayerGuideType.First},
            {6,PlayerGuideType.Collect},
            {12,PlayerGuideType.blockBubble},
            {14,PlayerGuideType.cleanIce},
            {19,PlayerGuideType.blueAngel},
            {BoosterUnlockLevel.PAW_HAMMER,PlayerGuideType.PawHammerUnlocked},
            {BoosterUnlockLevel.SWITCH,PlayerGuideType.switchUnlocked},
            {BoosterUnlockLevel.UNICORN,PlayerGuideType.unicornUnlocked},
            {BoosterUnlockLevel.BLUE_CANDY,PlayerGuideType.blueCandyUnlocked}
    };

    /// <summary>
    /// Same scheme as playGuideSettingData, for guides shown on level select; a duplicate key
    /// throws here too.
    /// </summary>
    public Dictionary<int, PlayerGuideType> playGuideLevelSelectSettingData = new Dictionary<int, PlayerGuideType>()
    {
            {BoosterUnlockLevel.MAP_CAT_BOMB, PlayerGuideType.mapCatBombUnlocked},
            {BoosterUnlockLevel.MAP_RAINBOW_BOMB, PlayerGuideType.mapRainbowBombUnlocked},
            {BoosterUnlockLevel.MAP_CROSS_BOMB, PlayerGuideType.mapCrossBombUnlocked},
            {BoosterUnlockLevel.BONUS_MOVES, PlayerGuideType.bonusMoves}
    };
    
    public Action spinWheelChangeAct;

    /// <summary>
    /// Backing store for nearly every persisted value. InitGameSaveData fills it in Awake, and the
    /// accessors below dereference it directly.
    /// </summary>
    private GameSaveData gameSaveData;
    
    //avatar list
    public Sprite[] avatarArr;

	/// <summary>
	/// While true, Update advances gameSaveData.oldtime by frame time, and StartCountDown ignores
	/// calls.
	/// </summary>
	public bool isTimeCountDown = false;

	/// <summary>
	/// While true, Update advances the refill clock. It is cleared on pause and when lives reach
	/// the cap.
	/// </summary>
	public bool isLiveTimeCountDown = false;

	public Action lifeNumChangeAct;

	public Action saveDataChangeAct;

    public Action boosterNumChangeAct;

    public bool isMapCharacterWalk = false;

    public bool isNextBtnClick = false;

    public GameObject angelWingsPrefabs;

    public Sprite angelWithoutWingSp;

    public Action<BlockScript,Vector2> currentUsingBoosterCommand;
    
    public Action<string> showMessageNoticePanelCommand;

    public Action currentUsingBoosterCompletedCommand;

    public Purchaser inAppPurchaser;

    public Sprite pileUpArrow, dropDownArrow;

    public Sprite levelCellLockSp;

    public Sprite levelCellSp;

    public Sprite muteIcon;

    public DialogMessagePanel currentDialogMessagePanel;

    //is set name and avatar
    public bool isInitAccount;

    public bool isChinese;

    /// <summary>
    /// Set by OnApplicationPause and cleared by OnApplicationFocus, so the time away is credited
    /// once per pause.
    /// </summary>
    private bool isPause;

    private DateTime lastPauseTime;
    
    /// <summary>
    /// Pool of idle outline effects keyed by the BlockType and IceType names joined by a colon.
    /// GetBlockOutLineEffect takes from the front of a list, and SetBlockOutLineEffect appends to
    /// it.
    /// </summary>
    private Dictionary<string, List<SpriteToParticlesAsset.SpriteToParticles>> blockOutLineEffectDic = new Dictionary<string, List<SpriteToParticlesAsset.SpriteToParticles>>();

    public UIController UIController;

    private LevelUnitData _selectedLvData;
    
	public static GameData Instance
	{
		get
		{
			return _instance;
		}
	}
    
    /// <summary>
    /// Appends a message and notifies listeners. For a ReceiveLife summary the message is kept only
    /// if its sender is neither in messageRec nor in Helper.SV().friendLifeReceiveRecordDic, so at
    /// most one such message per user is queued.
    /// </summary>
    public void AddMessageData(Dictionary<string, object> dataUnit)
    {
        // dataUnit must contain "data" and "summary" keys; the dictionary indexer throws
        // KeyNotFoundException otherwise.
        Dictionary<string, object> data = dataUnit["data"] as Dictionary<string, object>;
        string userId = Helper.CheckAndGetStr("userId", data);

        string summary = dataUnit["summary"].ToString();
        if (string.Equals(summary,"ReceiveLife"))
        {
            Debug.Log("1");
            if(messageRec.ContainsKey(userId) == false && Helper.SV().friendLifeReceiveRecordDic.ContainsKey(userId) == false)
            {
                Debug.Log("2");
                // Marking the sender makes later ReceiveLife messages from the same user do
                // nothing for this session.
                messageRec[userId] = true;
                messageList.Add(dataUnit);
                if(messageDataChangeAct != null)
                {
                    messageDataChangeAct();
                }
            }
        }
        else
        {
            messageList.Add(dataUnit);
            if(messageDataChangeAct != null)
            {
                messageDataChangeAct();
            }
        }
    }

    /// <summary>
    /// List.Remove compares dictionaries by reference, so only the same object is removed.
    /// Listeners are notified even when nothing matched.
    /// </summary>
    public void DeleteMessageData(Dictionary<string, object> dataUnit)
    {
        messageList.Remove(dataUnit);
        if(messageDataChangeAct != null)
        {
            messageDataChangeAct();
        }
    }

    /// <summary>
    /// spinWheelChangeAct fires only when the stored value actually changes.
    /// </summary>
    public bool isSpinWheelEnable
    {
        get{
            return gameSaveData.isSpinWheelEnable;
        }
        set{
            if(gameSaveData.isSpinWheelEnable != value)
            {
                gameSaveData.isSpinWheelEnable = value;
                if(spinWheelChangeAct != null)
                {
                    spinWheelChangeAct();
                }
            }
        }
    }

    /// <summary>
    /// Replacing the whole save object fires saveDataChangeAct; changing its fields directly does
    /// not.
    /// </summary>
    public GameSaveData GameSaveData
    {
        get{
            return gameSaveData;
        }
        set{
            gameSaveData = value;
            if(saveDataChangeAct != null)
            {
                saveDataChangeAct();
            }
        }
    }

    /// <summary>
    /// Negative values are clamped to 0; values above the cap are stored as given. At or above
    /// MAX_LIFE_NUM the refill clock stops and resets. Below it, StartLiveCountDown(1) starts the
    /// clock at 1 second, which does nothing if the clock is already running.
    /// </summary>
    public int LifeNum
    {
        get{
            return gameSaveData.lifeNum;
        }
        set{
            gameSaveData.lifeNum = value;

            if(gameSaveData.lifeNum < 0)
            {
                gameSaveData.lifeNum = 0;
            }

            if(gameSaveData.lifeNum >= MAX_LIFE_NUM)
            {
                isLiveTimeCountDown = false;
                gameSaveData.liveCountDownTime = 0;
            }

            if(lifeNumChangeAct != null)
            {
                lifeNumChangeAct();
            }

            // Runs after the listener, so a listener still sees the previous isLiveTimeCountDown
            // state.
            if(gameSaveData.lifeNum < MAX_LIFE_NUM)
            {
                StartLiveCountDown(1);
            }
        }
    }

	/// <summary>
	/// Object.Destroy removes the object at the end of the current frame, not at once.
	/// </summary>
	public void DestoyObj(GameObject obj)
	{
		UnityEngine.Object.Destroy (obj);
	}

    /// <summary>
    /// Found lazily with FindObjectOfType and cached. Unity's null check on a destroyed object,
    /// e.g. after a scene change, makes the next get search again.
    /// </summary>
    public GameController GameController
    {
        get
        {
            if (!_gameController) 
            {
                _gameController = UnityEngine.Object.FindObjectOfType<GameController> ();
            }
            return _gameController;
        }
        set
        {
            _gameController = value;
        }
    }

	/// <summary>
	/// Acts once until ReStartCountDown or a pause clears isTimeCountDown. It credits the time
	/// passed since the stored oldtime to the refill clock, then stores time as the new oldtime.
	/// </summary>
	public void StartCountDown(double time)
	{
		if (isTimeCountDown == false)
		{
			LifeCountDownWork(time);

            // Must follow LifeCountDownWork, which measures the gap against the previous oldtime.
            gameSaveData.oldtime = time;

			isTimeCountDown = true;
		}
	}

    public void ReStartCountDown(double time)
    {
        isTimeCountDown = false;
        StartCountDown(time);
    }

	/// <summary>
	/// Adds newTime minus oldtime to the refill clock only when positive, so a clock that went
	/// backward adds nothing; e.g. oldtime 1000 and newTime 1600 add 600 seconds. It then starts
	/// the refill clock from the new total.
	/// </summary>
	public void LifeCountDownWork(double newTime)
	{
		var timeDis = newTime - gameSaveData.oldtime;
		if (timeDis > 0) 
		{
			gameSaveData.liveCountDownTime += (float)timeDis;
		}

		StartLiveCountDown (gameSaveData.liveCountDownTime);
	}

	/// <summary>
	/// Acts only when the clock is stopped and lives are below the cap; otherwise the running value
	/// is kept and time is ignored.
	/// </summary>
	public void StartLiveCountDown(float time)
	{
		if (isLiveTimeCountDown == false && gameSaveData.lifeNum < MAX_LIFE_NUM)
		{
			isLiveTimeCountDown = true;
			gameSaveData.liveCountDownTime = time;
		}
	}

    /// <summary>
    /// Takes an effect from the pool for this block and ice pair, creating one when the list is
    /// empty. It enables the renderer and component and removes the effect from the pool; the
    /// caller holds it until it returns it through SetBlockOutLineEffect.
    /// </summary>
    public SpriteToParticlesAsset.SpriteToParticles GetBlockOutLineEffect(BlockType bType, IceType bIceType)
    {
        var bIceTypeKey = bType + ":" + bIceType;
        if (blockOutLineEffectDic.ContainsKey(bIceTypeKey) == false)
        {
            blockOutLineEffectDic[bIceTypeKey] = new List<SpriteToParticlesAsset.SpriteToParticles>();
        }
        if (blockOutLineEffectDic[bIceTypeKey].Count() <= 0)
        {
            var item = CreateABlockOutLineEffect(bType, bIceType);
            
            blockOutLineEffectDic[bIceTypeKey].Add(item);
        }

        var spt = blockOutLineEffectDic[bIceTypeKey][0];

        spt.GetComponent<SpriteRenderer>().enabled = true;
        spt.enabled = true;
        blockOutLineEffectDic[bIceTypeKey].RemoveAt(0);

        return spt;
    }
    public void RegisterNotification()
    {
    }
    
    /// <summary>
    /// Maps an unlock level to a booster and its starting count: 4 for most, 3 for cross bomb, 2
    /// for unicorn and blue candy. Other levels do nothing. The BoosterUnlockLevel values must be
    /// distinct constants to serve as switch labels.
    /// </summary>
    public void UnlockBoosterWithLevel(int lvNum)
    {
        BoosterType bType = BoosterType.BoosterType_None;
        int bNum = -1;
        
        switch (lvNum) {
            case BoosterUnlockLevel.PAW_HAMMER:
                bType = BoosterType.BoosterType_Hammer;
                bNum = 4;
                break;
            case BoosterUnlockLevel.BONUS_MOVES:
                bType = BoosterType.BoosterType_BonusMoves;
                bNum = 4;
                break;
            case BoosterUnlockLevel.MAP_CAT_BOMB:
                bType = BoosterType.BoosterType_CatBomb;
                bNum = 4;
                break;
            case BoosterUnlockLevel.SWITCH:
                bType = BoosterType.BoosterType_Switch;
                bNum = 4;
                break;
            case BoosterUnlockLevel.MAP_RAINBOW_BOMB:
                bType = BoosterType.BoosterType_RainbowBomb;
                bNum = 4;
                break;
            case BoosterUnlockLevel.UNICORN:
                bType = BoosterType.BoosterType_Unicorn;
                bNum = 2;
                break;
            case BoosterUnlockLevel.MAP_CROSS_BOMB:
                bType = BoosterType.BoosterType_CrossBomb;
                bNum = 3;
                break;
            case BoosterUnlockLevel.BLUE_CANDY:
                bType = BoosterType.BoosterType_BlueCandy;
                bNum = 2;
                break;
            default:
                break;
        }
        
        if(bType != BoosterType.BoosterType_None)
        {
            UnlockBooster(bType,bNum);
        }
    }
    
    /// <summary>
    /// -1 means no entry yet, so each booster is granted once. A booster already recorded, even at
    /// 0, is left as it is.
    /// </summary>
    public void UnlockBooster(BoosterType bType ,int bNum)
    {
        if(GetBoosterNumByType(bType) == -1)
        {
            SetBoosterNumByType(bType,bNum);
        }
    }
    
    /// <summary>
    /// Returns an effect to the pool in a disabled state. A list accepts an effect only while it
    /// holds three or fewer, so it keeps at most four. A rejected effect stays disabled under its
    /// current parent.
    /// </summary>
    public void SetBlockOutLineEffect(BlockType bType, IceType bIceType, SpriteToParticlesAsset.SpriteToParticles spt)
    {
        var bIceTypeKey = bType + ":" + bIceType;

        spt.enabled = false;
        spt.GetComponent<SpriteRenderer>().enabled = false;

        if (blockOutLineEffectDic.ContainsKey(bIceTypeKey) == false)
        {
            blockOutLineEffectDic[bIceTypeKey] = new List<SpriteToParticlesAsset.SpriteToParticles>();
        }
        if (blockOutLineEffectDic[bIceTypeKey].Count() <= 3)
        {
            // Reparented under this DontDestroyOnLoad object, so pooled effects outlive the scene
            // that used them.
            spt.transform.SetParent(this.transform);
            
            if (blockOutLineEffectDic.ContainsKey(bIceTypeKey) == false)
            {
                blockOutLineEffectDic[bIceTypeKey] = new List<SpriteToParticlesAsset.SpriteToParticles>();
            }
            blockOutLineEffectDic[bIceTypeKey].Add(spt);
        }
    }

    /// <summary>
    /// The prefab is chosen by ice type: ice4, ice5 and ice6 map to the snow, fire and purple
    /// effects. The sprite comes from Helper.UC().blockOutlineArr, indexed by the block type's
    /// integer value.
    /// </summary>
    private SpriteToParticlesAsset.SpriteToParticles CreateABlockOutLineEffect(BlockType bType, IceType bIceType)
    {
        SpriteToParticlesAsset.SpriteToParticles spt = null;
        switch (bIceType)
        {
            case IceType.ice4:
                spt = Instantiate(Helper.UC().blockSnowEffect);
                break;
            case IceType.ice5:
                spt = Instantiate(Helper.UC().blockFireEffect);
                break;
            case IceType.ice6:
                spt = Instantiate(Helper.UC().blockPurpleEffect);
                break;
            default:
                break;
        }
        
        spt.gameObject.GetComponent<SpriteRenderer>().sprite = Helper.UC().blockOutlineArr[(int)bType];
        spt.Awake();
        
        return spt;
    }

	/// <summary>
	/// Advances both clocks by frame time. With 2 lives and 3700 refill seconds, adLive is 2, lives
	/// become 4 and 100 seconds carry over. With 4 lives the same 3700 seconds reach the cap and
	/// the clock stops.
	/// </summary>
	void Update()
	{
		if (isTimeCountDown) 
		{
			gameSaveData.oldtime += 1 * Time.deltaTime;
		}

		if (isLiveTimeCountDown) 
		{
			gameSaveData.liveCountDownTime += 1 * Time.deltaTime;
			if (gameSaveData.liveCountDownTime >= LIFE_REFILL_TIME) 
			{
				// The float is truncated before dividing, so 3599.9 seconds count as one period.
				int adLive = (int)gameSaveData.liveCountDownTime / LIFE_REFILL_TIME;
				// Lives are capped at MAX_LIFE_NUM before the LifeNum setter notifies listeners. The
				// branch below then either keeps the remainder or caps lives at MAX_LIFE_NUM and
				// stops the clock.
				LifeNum = Mathf.Min(gameSaveData.lifeNum + adLive, MAX_LIFE_NUM);

				if (gameSaveData.lifeNum < MAX_LIFE_NUM) 
				{
					gameSaveData.liveCountDownTime = gameSaveData.liveCountDownTime % LIFE_REFILL_TIME;
				} 
				else 
				{
					gameSaveData.lifeNum = MAX_LIFE_NUM;
                    gameSaveData.liveCountDownTime = 0;
					isLiveTimeCountDown = false;
				}
			}
		}
	}

    /// <summary>
    /// Setting it loads the 1-based level's data from _levelDataList, so level 1 is item[0]. A
    /// positive remote Level_&lt;n&gt; value then overrides that level's move count.
    /// </summary>
    public int SelectedLevelNum
    {
        set{
            _selectedLevelNum = value;
            if (_levelDataList == null) 
            {
           	 	UnityEngine.Debug.Log("Level Data is Null");
            }
            _selectedLvData = _levelDataList.item[_selectedLevelNum - 1];

            // RemoteSettings.GetInt returns 0 for a missing key, so only a positive value replaces
            // the move count.
            var levelReSetNum = UnityEngine.RemoteSettings.GetInt("Level_" + _selectedLevelNum);
            if (levelReSetNum > 0) 
            {
                _selectedLvData.levelMoveNum = levelReSetNum;
            }
        }

        get{
            return _selectedLevelNum;
        }
    }

    public LevelUnitData SelectedLvData
    {
        get
        {
            return _selectedLvData;
        }
    }
    
    /// <summary>
    /// Shorthand for Instance.SelectedLvData; it dereferences Instance, so a GameData must exist.
    /// </summary>
    public static LevelUnitData SD()
    {
        return Instance.SelectedLvData;
    }

    /// <summary>
    /// Order matters here. A second GameData destroys itself before touching shared state. The
    /// first loads save data before StartCountDown reads gameSaveData.oldtime, and sets _instance
    /// last.
    /// </summary>
    void Awake() 
	{
        if(_instance != null && _instance != this)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        // Camera aspect is width over height, formatted to two decimals with invariant culture so
        // the comparison does not depend on the locale's decimal separator. Other aspects leave
        // deviceType at its serialized value.
        string s = UnityEngine.Camera.main.aspect.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);

        if (s.Equals("0.56")) 
        {
            deviceType = DeviceType.Iphone6;
        } 
        else if (s.Equals("0.75")) 
        {
            deviceType = DeviceType.Ipad;
        }
        else if (s.Equals("0.46")) 
        {
            deviceType = DeviceType.IphoneX;
        }

        avatarSpCacheDic = new Dictionary<string, Sprite>();
        
        UnityEngine.Application.targetFrameRate = 60;

        InitGameSaveData();

        gameSparkManager = new GameSparkManager();

        shareSDKLoginManager = new ShareSDKLoginManager();

		// Credits the time between the saved oldtime and now to the refill clock.
		StartCountDown(Helper.GetLocalTime());
        
        // A LevelTestNum key opens GamePlay with that level selected. The key is deleted, so it
        // applies to one launch only.
        if (PlayerPrefs.HasKey("LevelTestNum")) 
        {
            gameSparkManager.InitManager();

            SelectedLevelNum =
                PlayerPrefs.GetInt("LevelTestNum");

            SceneManager.LoadScene("GamePlay");

            PlayerPrefs.DeleteKey("LevelTestNum");
            PlayerPrefs.Save();
        } 
        else 
        {
            // Only the backing field is set here, so no level data is loaded until
            // SelectedLevelNum is assigned.
            _selectedLevelNum = Helper.DEFAULT_LEVEL_SELECTED_NUM;
        }

        if (string.Equals(LocalizationManager.CurrentLanguage, "Chinese (Simplified)"))
        {
            isChinese = true;
        }
        else
        {
            isChinese = false;
        }

        Application.logMessageReceived += OnLogException;
        
        _instance = this;
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    void OnDisable()
    {
        // A duplicate that destroys itself leaves the first instance's handler in place.
        if (_instance == this)
        {
            Application.logMessageReceived -= OnLogException;
        }
    }

    public static bool Crash()
    {
        return Crash();
    }

    /// <summary>
    /// Pauses the editor on each logged exception; other log types and player builds return without
    /// doing anything.
    /// </summary>
    private static void OnLogException(string _message, string _stackTrace, LogType _logType)
    {
        if (_logType == LogType.Exception)
        {
            if (Application.isEditor)
            {
                Debug.Break();
                return;
            }
        }
        else
        {
            return;
        }

    }
    
    /// <summary>
    /// Creates the purchaser, then replaces the static coin amounts in InAppPurchaseNumber with any
    /// positive remote Coin_1 to Coin_6 values.
    /// </summary>
    public void Start()
    {
        inAppPurchaser = new Purchaser();
        inAppPurchaser.Init();

        RetriveCoinDataFromRemove(1, ref InAppPurchaseNumber.Coin1);
        RetriveCoinDataFromRemove(2, ref InAppPurchaseNumber.Coin2);
        RetriveCoinDataFromRemove(3, ref InAppPurchaseNumber.Coin3);
        RetriveCoinDataFromRemove(4, ref InAppPurchaseNumber.Coin4);
        RetriveCoinDataFromRemove(5, ref InAppPurchaseNumber.Coin5);
        RetriveCoinDataFromRemove(6, ref InAppPurchaseNumber.Coin6);
    }

    /// <summary>
    /// ref lets a remote value overwrite the static field; zero, negative or missing keys keep the
    /// default.
    /// </summary>
    private void RetriveCoinDataFromRemove(int index, ref int coinNum)
    {
        var remoteCoinNum = UnityEngine.RemoteSettings.GetInt("Coin_" + index);
        if (remoteCoinNum > 0) 
        {
            coinNum = remoteCoinNum;
        }
    }
    
    /// <summary>
    /// Fills the pool when it has fewer than 7 keys. Three passes over 7 block types and ice values
    /// 1 to 3 make 63 calls across 21 keys, 3 effects each, within the per-key limit.
    /// </summary>
    public void CacheBlockOutlineEffects()
    {
        if (blockOutLineEffectDic.Count() < 7)
        {
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 7; j++)
                {
                    for (var k = 1; k < 4; k++)
                    {
                        var bType = (BlockType) j;
                        var bIceType = (IceType) k;
                        SetBlockOutLineEffect(bType, bIceType, CreateABlockOutLineEffect(bType, bIceType));
                    }
                }
            }
        }
    }

	/// <summary>
	/// On return from a pause, adds the wall-clock seconds spent away to oldtime and calls
	/// StartCountDown, which the pause left free to run. That gap is credited to the refill clock,
	/// e.g. 900 seconds away add 900 toward the next life.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		if (focus && isPause) 
		{
			isPause = false;
			
            var distance = (DateTime.Now - lastPauseTime).TotalSeconds;

            StartCountDown(gameSaveData.oldtime + distance);

            CheckClipBoardAddFriend();
		}
	}

	void OnApplicationQuit()
	{
		SaveGameData ();

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Records the pause time once and stops both clocks, so the time away is credited only by
	/// OnApplicationFocus. Saving and notifications run on both pause and resume.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
        if (pause && !isPause)
        {
            isPause = true;
            lastPauseTime = DateTime.Now;

            isLiveTimeCountDown = false;
            isTimeCountDown = false;
        }
		
		SaveGameData ();

        ClearNotification ();

        ScheduleLocalNotification ();
	}

	public void ScheduleLocalNotification()
	{

	}

    public void ClearNotification()
    {
    }

	/// <summary>
	/// Bumps dataVersion, serializes to JSON, passes the text through Crypt.Encrypt and writes the
	/// same result to the main and backup paths. Any exception is caught, so callers never see a
	/// failed write.
	/// </summary>
	public void SaveGameData()
	{
		try {

            // Incremented before serializing, so the written file carries the new number.
            gameSaveData.dataVersion ++;

			var saveGameText = JsonConvert.SerializeObject(gameSaveData);

            var saveGameTextEncrypt = Crypt.Encrypt(saveGameText);
            
			File.WriteAllText (Helper.GetSaveDataPath (), saveGameTextEncrypt);

			File.WriteAllText(Helper.GetBakSaveDataPath (), saveGameTextEncrypt);
		} 
		catch 
		{

		}
	}
    
	/// <summary>
	/// Reads the backup here only when the main file is missing; ProcessData itself falls back to
	/// the backup on an error or a uid mismatch. If nothing loads, a new save starts with full
	/// lives, a random uid from 0 to 99999 and an avatar from 0 to 13.
	/// </summary>
	public void InitGameSaveData()
	{
		if (File.Exists (Helper.GetSaveDataPath ())) 
		{
			ProcessData(Helper.GetSaveDataPath(),false);

		} 
		else if( File.Exists( Helper.GetBakSaveDataPath ()))
		{
            ProcessData(Helper.GetBakSaveDataPath(),false);
		}

		if (gameSaveData == null) 
		{
			gameSaveData = new GameSaveData ();
			gameSaveData.isFirstPlay = true;

            isJumpToGamePlay = true;

            var uid = UnityEngine.Random.Range(0, 100000).ToString();

            gameSaveData.uid = uid;
            // This PlayerPrefs copy is what ProcessData compares against a loaded file's uid.
            UnityEngine.PlayerPrefs.SetString("uid5", Crypt.Encrypt(uid));


            var avatarID  = UnityEngine.Random.Range(0, 14);

            string playerName = "Player";

            gameSaveData.avatarID = avatarID;
            gameSaveData.playLocalName = playerName;
            gameSaveData.lifeNum = MAX_LIFE_NUM;

            UnityEngine.Debug.Log("init game save data : " + avatarID);
        }
        else 
		{
			gameSaveData.isFirstPlay = false;
		}
	}

	/// <summary>
	/// A name may carry an avatar id after Helper.AvatarIDSeparator, which Regex.Split treats as a
	/// pattern. The part before it is returned, or the whole name when there is no separator.
	/// </summary>
	public string GetPlayerRealLocalName(string name)
	{
		var realName = name;
		if (name.Contains (Helper.AvatarIDSeparator)) 
		{
            var result = Regex.Split(name, Helper.AvatarIDSeparator);
			if (result.Count () > 0) 
			{
				realName = result [0];
			}
		}

		return realName;
	}

    /// <summary>
    /// Returns the text after the first separator, or "1" when there is none or nothing follows it.
    /// </summary>
    public string GetPlayerRealLocalAvatarID(string name)
    {
        var avatarID = "1";
        if (name.Contains (Helper.AvatarIDSeparator)) 
        {
            var result = Regex.Split(name, Helper.AvatarIDSeparator);
            if (result.Count () > 1) 
            {
                avatarID = result [1];
            }
        }

        return avatarID;
    }

    /// <summary>
    /// Accepts a file only when PlayerPrefs has uid5 and its decoded value equals the file's uid as
    /// integers; otherwise gameSaveData is unchanged. A mismatch or any exception retries once with
    /// the backup, and isBak stops further retries.
    /// </summary>
    private void ProcessData(string path,bool isBak = false)
    {
        try
        {
            var fileText = File.ReadAllText(path);
            var fileTextDecrypt = Crypt.Decrypt(fileText);

            var tmpSaveData = JsonConvert.DeserializeObject<GameSaveData>(fileTextDecrypt);

            if(PlayerPrefs.HasKey("uid5"))
            {
                var uid = Crypt.Decrypt(PlayerPrefs.GetString("uid5"));
                if(int.Parse(tmpSaveData.uid) == int.Parse(uid))
                {
                    gameSaveData = tmpSaveData;
                    Debug.Log("uid match");
                }
                else if(isBak == false)
                {
                    ProcessData(Helper.GetBakSaveDataPath(),true);
                    Debug.Log("uid not match");
                }
            }
        }
        catch
        {
            Debug.Log("error");
            if(isBak == false)
            {
                Debug.Log("error go back");
                ProcessData(Helper.GetBakSaveDataPath(),true);
            }
        }

    }

	public void TestBtnClick() 
	{
        
	}

    public void TestBtn2Click()
    {
      


    }

    /// <summary>
    /// Holds one WaitForSeconds per distinct delay; the whole cache is cleared once it holds more
    /// than 200 delays.
    /// </summary>
    private Dictionary<float, WaitForSeconds> waitForSecondsDic = new Dictionary<float, WaitForSeconds>();

	/// <summary>
	/// this != null uses Unity's overloaded check, so a destroyed GameData returns null instead of
	/// starting a coroutine.
	/// </summary>
	public Coroutine DoActionWithDelay(float delay, System.Action act) {
        if(this != null)
        {
            return StartCoroutine(ActionWithDelay(delay, act));
        }
        return null;
    }

    /// <summary>
    /// WaitForSeconds waits in scaled time, so a zero timeScale postpones act.
    /// </summary>
    public IEnumerator ActionWithDelay(float delay, System.Action act) {
        if(waitForSecondsDic.ContainsKey(delay) == false)
        {
            if (waitForSecondsDic.Keys.Count > 200)
            {
               waitForSecondsDic.Clear();
            }
            waitForSecondsDic[delay] = new WaitForSeconds(delay);
        }

        yield return waitForSecondsDic[delay];
        act();
    }

    /// <summary>
    /// WaitUntil checks exist once per frame and runs act on the first frame it returns true.
    /// </summary>
    public Coroutine DoActionAfterExist(System.Func<bool> exist, System.Action act) {
            return StartCoroutine(ActionAfterExist(exist, act));
    }
    
    public IEnumerator ActionAfterExist(System.Func<bool> exist, System.Action act) {
        yield return new WaitUntil (exist);
        act();
    }


	/// <summary>
	/// Returns null for ids at or past avatarArr.Length, unlike GetAvatarSprite, which falls back
	/// to the first avatar.
	/// </summary>
	public Sprite GetAvatarSPByID(int id)
	{
		Sprite avatarSp = null;

		if (avatarArr.Length > id) 
		{
			avatarSp = avatarArr[id];
		}

		return avatarSp;
	}

    /// <summary>
    /// -1 means the booster was never granted, which UnlockBooster relies on.
    /// </summary>
    public int GetBoosterNumByType(BoosterType bType)
    {
        var bTypeInt = (int)bType;
        var rNum = -1;

        if(gameSaveData.boostDic.ContainsKey(bTypeInt))
        {
            rNum = gameSaveData.boostDic[bTypeInt];
        }

        return rNum;
    }
    
	/// <summary>
	/// When the new total is lower, the CoinSpend sound is handed to Helper.DW with 0.15. The value
	/// is stored and listeners notified either way.
	/// </summary>
	public void SetCoinNum(int num)
	{
		if (num < gameSaveData.coinNum) 
		{
            Helper.DW(0.15f,() => {
                audioSourcePlayer.PlayWithName("CoinSpend");
            });
		}
        
        gameSaveData.coinNum = num;

        if(coinNumChangeAct != null)
        {
            coinNumChangeAct();
        }
    }

    public Action coinNumChangeAct;

    public int GetCoinNum()
    {
        return gameSaveData.coinNum;
    }

    /// <summary>
    /// Overwrites any count, unlike UnlockBooster, which only sets a missing one.
    /// </summary>
    public void SetBoosterNumByType(BoosterType bType , int bNum)
    {
        var bTypeInt = (int)bType;

        gameSaveData.boostDic[bTypeInt] = bNum;

        if(boosterNumChangeAct != null)
        {
            boosterNumChangeAct();
        }
    }

    /// <summary>
    /// A booster with no record reads as false.
    /// </summary>
    public bool GetBoosterIsCheckByType(BoosterType bType)
    {
        var bTypeInt = (int)bType;
        bool rBool = false;

        if(gameSaveData.boostCheckRecordDic.ContainsKey(bTypeInt))
        {
            rBool = gameSaveData.boostCheckRecordDic[bTypeInt];
        }

        return rBool;
    }

    public void SetBoosterIsCheckByType(BoosterType bType , bool isCheck)
    {
        var bTypeInt = (int)bType;
        
        gameSaveData.boostCheckRecordDic[bTypeInt] = isCheck;

        if(boosterIsCheckChangeAct != null)
        {
            boosterIsCheckChangeAct();
        }
    }

    /// <summary>
    /// Sums the star counts of every entry in starData.
    /// </summary>
    public int GetCurrentGetedStarNum()
    {
        int allStarNum = 0;
        var starList = gameSaveData.starData.Values.ToList();
        foreach (var item in starList)
        {
            allStarNum += item;
        }
        
        return allStarNum;
    }

    public Action boosterIsCheckChangeAct;

    /// <summary>
    /// Does nothing when music is muted or the opening track is already playing; otherwise it stops
    /// the gameplay track so only one plays.
    /// </summary>
    public void PlayBGMOpen()
    {
        if(gameSaveData.isMuteBGM == false)
        {
            if(BGMOpen.isPlaying == false)
            {
                BGMPlaying.Stop();
                BGMOpen.Play();
            }
        }
    }

    public void StopBGM()
    {
        BGMOpen.Stop();
        BGMPlaying.Stop();
    }

    /// <summary>
    /// Stops both tracks, then plays the opening track in the Start and Map scenes and the gameplay
    /// track elsewhere. When muted, both stay stopped.
    /// </summary>
    public void RestartBGM()
    {
        BGMOpen.Stop();
        BGMPlaying.Stop();

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("Start") || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("Map"))
        {
            PlayBGMOpen();
        }
        else
        {
            PlayBGMPlaying();
        }
    }

    public void PlayBGMPlaying()
    {
        if(gameSaveData.isMuteBGM == false)
        {
            if(BGMPlaying.isPlaying == false)
            {
                BGMOpen.Stop();
                BGMPlaying.Play();
            }
        }
    }
    
    /// <summary>
    /// Takes comma-separated ids and returns true if at least one had no send record, recording
    /// each one. The full list, recorded ids included, is passed to Helper.GS().
    /// </summary>
    public bool SendLifeToFriend(string frinedIdsStr)
    {
        bool isSendLife = false;

        var friendIdArr = frinedIdsStr.Split(',');

        foreach(var item in friendIdArr)
        {
            if(Helper.SV().friendLifeSendRecordDic.ContainsKey(item) == false)
            {
                isSendLife = true;
                Helper.SV().friendLifeSendRecordDic[item] = true;
            }
        }

        Helper.GS().SendLifeToFriend(frinedIdsStr);
        
        return isSendLife;
    }

    /// <summary>
    /// Parses the id after the separator and looks up its sprite. It returns null without a
    /// separator, and int.Parse throws on a non-numeric id.
    /// </summary>
    public Sprite GetLocaAvatarSprite(string playerName)
    {
        Sprite avatarSp = null;
        if(playerName.Contains(Helper.AvatarIDSeparator))
        {
            var avatarIDStr = Helper.GD().GetPlayerRealLocalAvatarID(playerName);
            
            if(avatarIDStr.Length > 0)
            {
                var avatarIndex = int.Parse(avatarIDStr);
                avatarSp = Helper.GD().GetAvatarSPByID(avatarIndex);
            }
        }

        return avatarSp;
    }

    //get avatar sp with avatar id
    public Sprite GetAvatarSprite(int avatarID)
    {
        Sprite avatarSp = null;
        // Ids at or past the end fall back to the first avatar rather than null.
        if(avatarID < avatarArr.Length)
        {
            avatarSp = avatarArr[avatarID];
        }
        else
        {
            avatarSp = avatarArr[0];
        }
        return avatarSp;
    }

    /// <summary>
    /// Counts three stars per level, e.g. 120 levels give 360.
    /// </summary>
    public int GetTotalLevelStarNum()
    {
        return _levelDataList.item.Count * 3;
    }

    /// <summary>
    /// If the clipboard holds one of the localized my-id phrases and a number other than the
    /// player's own id, stores that number for a friend request and loads the Map scene.
    /// </summary>
    public void CheckClipBoardAddFriend()
    {
        string ctx = UniClipboard.GetText();

        if (ctx != null && ctx.Length > 0)
        {
            if (ctx.Contains(Helper.MyIdNumberIsStrCn()) || ctx.Contains(Helper.MyIdNumberIsStrEn()))
            {
                var numberStr = Helper.GetNumbers(ctx);
                
                if (numberStr.Length > 0 && int.Parse(numberStr) != Helper.SV().userIdNumber)
                {
                    Helper.GD().isAddFriendFromClipBoard = true;

                    Helper.GD().AddFriendFromClipBoardUserNumber = int.Parse(numberStr);

                    // Clearing the clipboard stops the same text from triggering again on the next
                    // focus.
                    UniClipboard.SetText(string.Empty);
                    
                    Ricimi.Transition.LoadLevel("Map", 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// These lookups index arrays by the enum's integer value, so each array must follow
    /// BoosterType's order.
    /// </summary>
    public string GetBoosterNameByType(BoosterType bType)
    {
        return boosterNameStrArr[(int)bType];
    }

    public string GetBoosterDescriptionByType(BoosterType bType)
    {
        return boosterDescriptStrArr[(int)bType];
    }

    public ArrayIntInt GetBoosterShopDataByType(BoosterType bType)
    {
        return boosterShopDataArr[(int) bType];
    }

    public Sprite GetBoosterSpByType(BoosterType bType)
    {
        return boosterSpArr[(int) bType];
    }

	public Sprite[] boosterSpArr;

	public string[] boosterNameStrArr;
    
    public string[] boosterLockDescriptStrArr;
    
    public string[] boosterDescriptStrArr;
    
    public ArrayIntInt[] boosterShopDataArr;

    public string GetBoosterLockDescriptionByType(BoosterType boosterType)
    {
        return boosterLockDescriptStrArr[(int)boosterType];
    }
}

/// <summary>
/// Wraps an int array in a serializable class, since Unity's serializer does not handle an array of
/// arrays directly.
/// </summary>
[System.Serializable]
public class ArrayInt 
{
    public int [] data;
}
