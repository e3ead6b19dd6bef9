/*
 * Declares shared enums for block kinds and their lifecycle states, ice and bubble variants, level
 * goals, play phases, guide steps, message kinds and boosters, with no logic of its own.
 */
using UnityEngine;

/// <summary>
/// Members without explicit values take ordinals from 0 in order, so default(BlockType) is type1,
/// not empty.
/// </summary>
public enum BlockType
{
    //远古的木头块
    type1,
    type2,
    type3,
    type4,
    type5,
    type6,
    type7,
    //单层泡泡
    iceBubble,
    //随机模式下的泡泡
    balloon,
    balloon2,
    //纯随机
    random,
    //空方块
    empty,
    boosterBlock,
    //新障碍0 表示1格，1 表示4格，2 表示5格，3 表示6格,4 表示可触发的， 5 表示7格
    iceStone,
    //云
    cloud,
    cloudWithLeft,
    
    //单层泡泡空方块
    emptyBubble,
    emptyIce,
    lollipop,
    iceBubbleBlue,
    iceBubbleWhite,
    iceBubbleBlack,
    pandabambooLeft
}

public enum BlockState
{
    /// <summary>
    /// Values are set explicitly, so the later balloon and disappear states take 9 to 11 without
    /// shifting earlier ones.
    /// </summary>
    Normal = 0,
    Falling = 1,
    Touched = 2,
    Cleaning =3,
    Combine =4,
    InEffect = 5,
    InPileUpMoving = 6,
    BalloonFloat = 7,//正在上浮
    PendingForCollect = 8,

    BalloonStop = 9,//气球的停止态
    InDisappear = 10,//方块消失中
    BalloonAboutToFloat = 11,//即将到飘浮状态
}

public enum IceType
{
    ice,
    ice4,
    ice5,
    ice6,
    none,
    /// <summary>
    /// ice7 is 5 because none holds 4, matching the 0-to-5 numbering noted above iceStone.
    /// </summary>
    ice7
}

public enum IceBubbleType
{
    IceBubbleType_bubble,
    IceBubbleType_ice,
}

public enum LevelType
{
    TargetScore, IceBreak, CollectBalloon
}

public enum GamePlayState
{

    DropDownBlock, PileUpBlock, GamePlayNormal,  LevelComplete,
    InHappyTime, LevelFailed, PendingLevelFailed, UsingBooster, PlayingBoosterEffect, prepare
}

public enum PlayerGuideType
{
    First, PawHammerUnlocked, mapCatBombUnlocked, mapRainbowBombUnlocked, mapCrossBombUnlocked, switchUnlocked, unicornUnlocked, blueCandyUnlocked,
    Collect, blockBubble, cleanIce, blueAngel, bonusMoves
}

public enum BalloonType
{
    balloonType1, balloonType2
}


public enum MessageCellType
{
	give,ask
}
            
public enum SquareType
{
    ice, ice4, ice5, ice6, none
}


public enum BoosterType
{

    BoosterType_Hammer,//粉爪锤子 
    BoosterType_Switch,
    BoosterType_Unicorn,//独角兽
    BoosterType_BlueCandy,//蓝色糖果
    BoosterType_CatBomb,//猫咪炸弹
    BoosterType_RainbowBomb,
    BoosterType_CrossBomb,
    BoosterType_BonusMoves,
    /// <summary>
    /// BoosterType_None comes last with ordinal 8, after the eight real boosters.
    /// </summary>
    BoosterType_None
}
