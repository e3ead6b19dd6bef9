/*
 * Defines the serializable grid coordinate and the per-block record of position, block type, ice
 * type and balloon type that BlockScript keeps.
 */
using UnityEngine;

[System.Serializable]
public struct BlockPos
{
    public int column;
    public int row;
    public BlockPos(int columnValue, int rowValue)
    {
        this.column = columnValue;
        this.row = rowValue;
    }

    public bool IsEqualPos(BlockPos pos)
    {
        return (this.column == pos.column && this.row == pos.row);
    }

    public override string ToString()
    {
        // Produces text such as "3 : 5" for column 3, row 5.
        return string.Format("" + column + " : " + row);
    }
}

[System.Serializable]
public class BlockData
{
    public BlockPos pos = new BlockPos(){column=-1,row=-1};//---块位置
    public BlockType type = BlockType.empty; //---------------块类型
    public IceType iceType = IceType.none;//------------------冰冻类型
    public BalloonType ballType;//----------------------------气球类型
}
