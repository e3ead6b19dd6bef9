/*
 * Static shortcuts and shared utilities. The one- and two-letter accessors all read through
 * GameData.Instance, so that singleton must exist before they are used. DW and DE hand their
 * actions to GameData's coroutine helpers. The rest are helpers: save file paths under the
 * persistent data folder, star and progress totals from save data, block-type checks, string
 * conversions, and avatar loading that shows a built-in sprite first and swaps in an online
 * picture when one arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;
using System.Linq;

public class Helper {


    public static GameData GD() { return GameData.Instance; }
    public static GameController GC() { return GameData.Instance.GameController; }
    public static UIController UC() { return GameData.Instance.UIController; }
    public static Coroutine DW(float delay, Action act) { return GD().DoActionWithDelay(delay, act); }
    public static Coroutine DE(Func<bool> exist, Action act) { return GD().DoActionAfterExist(exist, act); }
    public static LevelUnitData SD() { return GameData.Instance.SelectedLvData; }
    public static GameSaveData SV() { return GameData.Instance.GameSaveData; }
    public static GameSparkManager GS() { return GameData.Instance.gameSparkManager; }

    public static ShareSDKLoginManager SM() { return GameData.Instance.shareSDKLoginManager; }

    public const string MESSAGE_GIVE_ID = "*&^";
    public const string MESSAGE_ASK_ID = "#@!";
    public const string UID_KEY = "uid5";

    public const string TEST_RUN_LEVEL_KEY = "LevelTestNum";

    public const int DEFAULT_LEVEL_SELECTED_NUM = -1;

    public static string GetSaveDataPath()
    {
        return Application.persistentDataPath + "/sav";
    }

    public static string GetShareIconPath()
    {
        return Application.persistentDataPath + "/Icon.png";
    }


    public static string GetBakSaveDataPath()
    {
        return Application.persistentDataPath + "/Data.dll";
    }

    public static int GetPlayerTotalStarsNumber() {
        int totalStars = 0;
        // Levels are numbered 1 to the level count; stops at the first level with no star
        // record (-1), so stars after a gap are ignored.
        for (int i = 1; i <= GD()._levelDataList.item.Count; i++)
        {
            int star = SV().GetStarData(i);
            if (star != -1)
            {
                totalStars += star;
            }
            else {
                break;
            }
        }

        return totalStars;
    }

    /// <summary>
    /// Returns the number of the last level in the unbroken run of levels that have a star record.
    /// Example: levels 1 to 3 have records and level 4 returns -1, so the result is 3. If level 1
    /// has no record, the result is 0.
    /// </summary>
    public static int GetPlayerLevelProgress()
    {
        int lastLevel = 0;
        for (int i = 1; i <= GD()._levelDataList.item.Count; i++)
        {
            int star = SV().GetStarData(i);
            if (star != -1)
            {
                lastLevel = i;
            }
            else
            {
                break;
            }
        }
        return lastLevel;
    }

    public static double GetLocalTime()
    {
        // Seconds since the Unix epoch in UTC, as a double with a fractional part.
        return (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
    }

    public static Boolean IsIceBubble(BlockType bType)
    {
        if (bType == BlockType.iceStone || bType == BlockType.iceBubble)
        {
            return true;
        }
        return false;
    }

    public static Boolean IsClound(BlockType bType)
    {
        if (bType == BlockType.cloud || bType == BlockType.cloudWithLeft)
        {
            return true;
        }
        return false;
    }

    public static Boolean IsAnimal(BlockType bType)
    {
        var ret = false;
        // The animal blocks are type1 to type7.
        if (bType == BlockType.type1 || bType == BlockType.type2 || bType == BlockType.type3
            || bType == BlockType.type4 || bType == BlockType.type5 || bType == BlockType.type6 || bType == BlockType.type7)
        {
            ret = true;
        }

        return ret;
    }

    public static Boolean IsBalloon(BlockType bType)
    {
        if (bType == BlockType.balloon || bType == BlockType.balloon2)
        {
            return true;
        }
        return false;
    }

    public static Boolean IsBlockIce(IceType tType)
    {
        if (tType == IceType.ice || tType == IceType.ice7)
        {
            return true;
        }

        return false;
    }

    public static String ConverCountryStr(String country) {
        var ret = country;
        try {
            // RegionInfo throws on a name it does not know, and the empty catch then leaves the
            // input as the result. Example: "US" becomes "United States", while an unknown code is
            // returned unchanged.
            var tRegion = new System.Globalization.RegionInfo(ret);
            ret = tRegion.EnglishName;
        }
        catch {
        }

        return ret;
    }

    public static String CheckAndGetStr(string key, Dictionary<string, object> data)
    {
        string ret = String.Empty;
        // A missing key gives String.Empty rather than an exception.
        if (data.ContainsKey(key))
        {
            ret = data[key].ToString();
        }
        return ret;
    }

    public static void AvatarProcess(Image avatarImg, Dictionary<string, object> data, int avatarId)
    {
        // The built-in avatar is shown at once, and an online picture, if any, replaces it when
        // the download callback runs. A WeChat image takes priority over a Facebook id when both
        // keys exist.
        avatarImg.sprite = GD().GetAvatarSprite(avatarId);
        if (data.ContainsKey("wechatImg"))
        {
            string wechatUrl = data["wechatImg"].ToString();
            SM().GetWechatAvatarSP((sp) =>
            {
                // The image may have been destroyed before the callback runs, and Unity's null
                // check covers that case.
                if (avatarImg != null && sp != null)
                {
                    avatarImg.sprite = sp;
                }
            }, wechatUrl);
        }
        else if (data.ContainsKey("fb"))
        {
            string fid = data["fb"].ToString();
            GS().GetFacebookAvatarSPByFID((sp) =>
            {
                if (avatarImg != null && sp != null)
                {
                    avatarImg.sprite = sp;
                }
            }, fid, false);
        }
    }

    public static String GetAppName()
    {
        // The literal is converted through I2's LocalizedString and back to a string.
        LocalizedString lStr = "Toon Puzzle Quest";
        return lStr;
    }

    public static String MyIdNumberIsStrEn() { return "My ID number is "; }
    public static String MyIdNumberIsStrCn() { return "我的欢乐号是："; }
    public static string GetNumbers(string input)
    {
        // Keeps only the characters for which char.IsDigit is true, in their order; for example
        // "ab12c3" gives "123".
        return new string(input.Where(char.IsDigit).ToArray());
    }

    public static string AvatarIDSeparator = "Ω®@";
}
