/*
 * Default coin amounts for six purchase tiers; GameData.Start overwrites them with positive remote
 * values.
 */
using UnityEngine;

public class InAppPurchaseNumber
{
    public static int Coin1 = 60;
    public static int Coin2 = 135;
    public static int Coin3 = 275;
    public static int Coin4 = 575;
    public static int Coin5 = 1475;
    public static int Coin6 = 3125;
}
