/*
 * Serializable board data: each SquareBlock holds a column and row position, a square type that
 * starts as none, and block data, and SquareListWapper wraps a list of blocks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class SquareData//单位数据
{
    SquareType type = SquareType.none;

    public SquareType Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }
}

[Serializable]
public class SquareListWapper
{
    public List<SquareBlock> listItem;//包装的数据列

    public SquareListWapper()
    {
        listItem = new List<SquareBlock>();
    }
}

[Serializable]
public class SquareBlock
{
    public bool isNoneTile;
    public SquareData squareData;//单元数据
    public BlockData blockData;
    public BlockPos pos;

    /// <summary>
    /// Without arguments the position is (-1, -1).
    /// </summary>
    public SquareBlock(int col = -1, int row = -1)
    {
        squareData = new SquareData();
        pos = new BlockPos(col, row);
        blockData = new BlockData();
    }
}
