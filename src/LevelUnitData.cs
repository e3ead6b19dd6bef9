/*
 * Holds one level's configuration as a Unity-serializable object. It carries string-keyed rate and
 * target dictionaries, the square layout, the move count, the star factor, drop-down and pile-up
 * switches with Vector2Int ranges, and the level type with its target score. The constructor makes
 * every collection non-null, so new level data can be filled without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelUnitData
{
    [SerializeField] public StringFloatDictionary dropRateDic;
    [SerializeField] public StringFloatDictionary pileRateDic;
    [SerializeField] public StringIntDictionary collectTargetDic;
    [SerializeField] public StringFloatDictionary randomRateDic;
    public List<SquareListWapper> squareBlockList;

    public int levelMoveNum;
    public BlockPos maxRowAndColumn = GameData.maxColumnAndRow;
    public int starFactor = 200;
    public bool isDropDownBlock;
    public bool isDropDownTrigger;
    public bool isPileUpBlock;
    public Vector2Int dropDownTime = new Vector2Int(1, 5);
    public Vector2Int dropDownNum = new Vector2Int(1, 5);
    public Vector2Int dropDownTrigger = new Vector2Int(1, 5);
    public Vector2Int pileUpTriggerNum = new Vector2Int(1, 5);
    public Vector2Int pileUpRowNum = new Vector2Int(1, 5);
    public List<int> pileUpPosList;
    public List<int> dropDownPosList;
    public LevelType type;
    public int targetScore;

    public LevelUnitData()
    {
        squareBlockList = new List<SquareListWapper>();
        dropRateDic = SerializableDictionary<string, float>.New<StringFloatDictionary>();
        pileRateDic = SerializableDictionary<string, float>.New<StringFloatDictionary>();
        randomRateDic = SerializableDictionary<string, float>.New<StringFloatDictionary>();
        // New data starts with five random-rate entries of 20f each, summing to 100, with keys
        // written as colon-separated pairs such as '0:4'.
        randomRateDic.dictionary = new Dictionary<string, float>
        {
            { "0:4", 20f },
            { "1:4", 20f },
            { "2:4", 20f },
            { "3:4", 20f },
            { "4:4", 20f }
        };
        collectTargetDic = SerializableDictionary<string, int>.New<StringIntDictionary>();
        pileUpPosList = new List<int>();
        dropDownPosList = new List<int>();
    }
}
