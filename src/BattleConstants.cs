/*
 * Shared battle constants, grouped in nested structs that act as named integer sets: battle types
 * and modes, bonus-battle limits, state-machine states, grid size, elf kinds and magic sticks.
 * Other code compares plain ints against these values, so changing a number changes every
 * comparison that uses it.
 */
using UnityEngine;

public class BattleConstants
{
    /// <summary>
    /// Battle kinds. This set and BattleMode both start at 1, so normal is 1 in each and the two
    /// can't be told apart by value.
    /// </summary>
    public struct BattleType
    {
        public const int normal = 1;
        public const int bonus = 2;
    }

    public struct BattleMode
    {
        public const int normal = 1;
        public const int step = 2;
        public const int timing = 3;
    }

    public struct BonusBattle
    {
        public const int timeLimit = 60;
        public const int stepLimit = 30;
    }

    /// <summary>
    /// State ids run in sequence from NONE at 0 to BONUS_INIT at 12, so every state has its own
    /// number.
    /// </summary>
    public struct FSMState
    {
        public const int NONE               =   0;
        public const int INIT               =   1;
        public const int IDLE               =   2;
        public const int MATCH              =   3;
        public const int CLEAN              =   4;
        public const int FILL               =   5;
        public const int PREPARE_ITEM       =   6;
        public const int USE_ITEM           =   7;
        public const int SETTLE             =   8;
        public const int RESET_POS          =   9;
        public const int VICTORY            =   10;
        public const int FAILURE            =   11;
        public const int BONUS_INIT         =   12;
    }

    public struct CellGrid
    {
        /// <summary>
        /// A grid of 10 by 10 gives room for at most 100 cells.
        /// </summary>
        public const int CAPACITY_WIDTH     =   10;
        public const int CAPACITY_HEIGHT    =   10;
    }

    public const int ELF_XY_DIV_NUM         =   10000;
    public const float ELF_FALL_SPEED       =   0.07f;

    public static readonly Vector3 ELF_POSITION_OFFSET = new Vector3(64f, 62f, 0);

    /// <summary>
    /// Lower and upper bounds, 12 and 28, for the starting number of elves.
    /// </summary>
    public const int INIT_ELF_NUM_MIN       =   12;
    public const int INIT_ELF_NUM_MAX       =   28;

    /// <summary>
    /// SLEEP is -1, below every other kind. The five colours take 1 to 5, CROWN takes 6, and the
    /// magic kinds take 7 to 13.
    /// </summary>
    public struct ElfType
    {
        public const int SLEEP                  =   -1;
        public const int RED                    =   1;
        public const int YELLOW                 =   2;
        public const int BLUE                   =   3;
        public const int GREEN                  =   4;
        public const int PURPLE                 =   5;
        public const int CROWN                  =   6;
        public const int MAGIC_ONE_STAR         =   7;
        public const int MAGIC_TWO_STARS        =   8;
        public const int MAGIC_THREE_STARS      =   9;
        public const int MAGIC_BOMB             =   10;
        public const int MAGIC_CROSS            =   11;
        public const int MAGIC_VORTEX           =   12;
        public const int MAGIC_ULTIMATE         =   13;
    }

    /// <summary>
    /// These five values are exactly the cases that MagicGirlAvatar.SetMagicStick accepts. Any
    /// other number takes its error branch.
    /// </summary>
    public struct StickType
    {
        public const int common = 1;
        public const int stars  = 2;
        public const int love   = 3;
        public const int angel  = 4;
        public const int king   = 5;
    }

    /// <summary>
    /// StickPrice and StickAddition are matched by field name. Common has no price and an addition
    /// of 0, while king, for example, costs 300 and adds 2500.
    /// </summary>
    public struct StickPrice
    {
        public const int stars  = 100;
        public const int love   = 180;
        public const int angel  = 240;
        public const int king   = 300;
    }

    public struct StickAddition
    {
        public const int common = 0;
        public const int stars  = 500;
        public const int love   = 1000;
        public const int angel  = 1500;
        public const int king   = 2500;
    }

    public const int BONUS_BATTLE_DOOR_MONEY = 50;
    public const int BONUS_BATTLE_RAND = 50;
}
