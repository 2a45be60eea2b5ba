/*
 * Holds one level's settings: mode, step, time, three score thresholds, a position and nine target
 * counts. The constructor sets every number to -1 and the position to zero.
 */
using UnityEngine;

public class LevelVO
{
    public int level;

    public int mode;

    public int step;

    public float time;

    public int score1;

    public int score2;

    public int score3;

    public Vector3 pos;

    public int blue;

    public int green;

    public int purple;

    public int red;

    public int yellow;

    public int crown;

    public int ice;

    public int snow;

    public int item;

    public LevelVO()
    {
        level = -1;
        mode = -1;
        pos = Vector3.zero;
        step = -1;
        time = -1;
        score1 = -1;
        score2 = -1;
        score3 = -1;
        blue = -1;
        green = -1;
        purple = -1;
        red = -1;
        yellow = -1;
        crown = -1;
        ice = -1;
        snow = -1;
        item = -1;
    }

    /// <summary>
    /// A level is a score goal only while all nine target counts are still -1; setting any one of
    /// them, even to 0, makes this false.
    /// </summary>
    public bool isScoreGoal
    {
        get
        {
            return blue == -1 && green == -1 && purple == -1 && red == -1 && yellow == -1 && crown == -1 && ice == -1 && snow == -1 && item == -1;
        }
    }
}
