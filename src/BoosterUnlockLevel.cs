/*
 * Holds one integer level constant per booster or map bomb name, read as the level unlocking it.
 */
using UnityEngine;

public class BoosterUnlockLevel
{
    public const int PAW_HAMMER = 4;
    public const int SWITCH = 11;
    public const int UNICORN = 16;
    public const int BLUE_CANDY = 20;
    public const int BONUS_MOVES = 7;
    public const int MAP_CAT_BOMB = 9;
    public const int MAP_RAINBOW_BOMB = 13;
    public const int MAP_CROSS_BOMB = 17;
}
