/*
 * Holds a player's saved state: per-level stars and high scores, boosts, lives and their timers,
 * friend life records, audio settings, review and login details, and coins. The constructor
 * creates every dictionary, so a new object never has a null dictionary to read or write. Star and
 * high-score data are keyed by level number. They are written by overwriting and read back with -1
 * for a level that has no entry. Star entries can also be removed.
 */
using System.Collections.Generic;
using Helpers;


public class GameSaveData
{
    /// <summary>
    /// Version number carried with the saved data; new objects start at 1.
    /// </summary>
    public int dataVersion = 1;
    public Dictionary<int, int> starData;
    public Dictionary<int, int> HighScoreData;
    public Dictionary<int, int> boostDic;
    public Dictionary<int, bool> boostCheckRecordDic;
    public Dictionary<int, bool> starRewardGetDic;
    public Dictionary<int, bool> showPlayerGuideRecordDic;
    public string playLocalName;
    public string uid;
    public float appVersion;
    public int avatarID;
    public int coinNum;

    #region 生命系統
    public int lifeNum;
    public double oldtime;
    public float liveCountDownTime;
    public uint localTime;
    //领取生命接受Fb始确
    public bool isClickAd;
    //需要领取生命的fb朋友列表
    public Dictionary<string, bool> friendLifeSendRecordDic;
    public Dictionary<string, bool> friendLifeReceiveRecordDic;  //以领取的朋友
    #endregion
    //幸运转盘
    public bool isSpinWheelEnable;
    public long spinWheelDay;//the server day on which the wheel last opened
    public bool isMuteSXF;//是否静音音效
    public bool isMuteBGM;
    //评论
    public int localReviewTime;       //0为开始记时，-1为已经成功评论/不再提示
    public string playerFacebookName = string.Empty;
    public string userID = string.Empty;
    public bool isFirstPlay;

    //微信
    public bool isWechatLogin;
    public string wechatImgURL;
    public string wechatOpenId;
    public string wechatName;

    //生成用户Id ("PM_00001" 從00001開始增值)
    public int userIdNumber;

    public string localFid = string.Empty;
    //用于记录是否是分享领取钻石（微信）邀请领取阶段 true为可以被领取 false分享 装扮商店分享领取未开启
    public bool isCoinShopShareToWechat;
    //用于装扮中心领取蒙层未点击生命阶段  true为资源领取button可以继续被点击 false button不可被点击（只有第一次进入领取阶段蒙层sharePanel关闭时且未点击button，并且本次会话没领取过生命则直接领取生命）
    public bool isSharePlayOnClose;

    /// <summary>
    /// Only the dictionaries are created here; string fields without an initializer, such as uid
    /// and playLocalName, stay null.
    /// </summary>
    public GameSaveData()
    {
        starData = new Dictionary<int, int>();
        HighScoreData = new Dictionary<int, int>();
        boostDic = new Dictionary<int, int>();
        boostCheckRecordDic = new Dictionary<int, bool>();
        starRewardGetDic = new Dictionary<int, bool>();
        showPlayerGuideRecordDic = new Dictionary<int, bool>();
        friendLifeSendRecordDic = new Dictionary<string, bool>();
        friendLifeReceiveRecordDic = new Dictionary<string, bool>();
    }

    #region 星星和分數
    /// <summary>
    /// Overwrites any earlier value for the level, whether it was higher or lower.
    /// </summary>
    public void SetStarData(int Lv, int star)
    {
        starData[Lv] = star;
    }

    /// <summary>
    /// Returns -1 for a level never set, so a stored 0 can be told apart from no entry.
    /// </summary>
    public int GetStarData(int lv)
    {
        int value = -1;
        if (starData.ContainsKey(lv))
        {
            value = starData[lv];
        }
        return value;
    }
    /// <summary>
    /// Removing a level that has no entry does nothing.
    /// </summary>
    public void DeleteStarData(int lv)
    {
        if (starData.ContainsKey(lv))
        {
            starData.Remove(lv);
        }
    }

    /// <summary>
    /// Stores the given score even if it is lower than the one already saved.
    /// </summary>
    public void SetHighScore(int lv, int highScore)
    {
        HighScoreData[lv] = highScore;
    }

    /// <summary>
    /// Uses the same -1 convention as GetStarData for levels without a saved score.
    /// </summary>
    public int GetHighScore(int lv)
    {
        int value = -1;
        if (HighScoreData.ContainsKey(lv))
        {
            value = HighScoreData[lv];
        }
        return value;
    }
    #endregion
}
