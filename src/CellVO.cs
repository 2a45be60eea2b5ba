/*
 * Models one grid cell by column and row, with a combined integer key, a position, an initial elf
 * type and checks on its row.
 */
using UnityEngine;

public class CellVO
{
    public int xIndex;

    public int yIndex;

    public int cellKey;

    public Vector2 position;

    public int initElfType;

    public CellVO(int xIndex, int yIndex, int flag, int portalWayout)
    {
        this.xIndex = xIndex;
        this.yIndex = yIndex;
        this.cellKey = GetCellKey(this.xIndex, this.yIndex);
        this.initElfType = -1;
    }

    //是否为最上层的起始点
    public bool isBeginningPoint
    {
        get
        {
            return yIndex == 10;
        }
    }

    public bool isTop
    {
        get
        {
            return yIndex == 9;
        }
    }

    public bool isBottom
    {
        get
        {
            return yIndex == 0;
        }
    }

    /// <summary>
    /// Keys stay distinct only while yIndex is below ELF_XY_DIV_NUM; if that constant were 100,
    /// cell (3, 7) would get 307.
    /// </summary>
    public static int GetCellKey(int xIndex, int yIndex)
    {
        return xIndex * BattleConstants.ELF_XY_DIV_NUM + yIndex;
    }
}
