/*
 * Calendar events or seasons the game can switch to.
 */
namespace FireworksMania.Assets.FireworksMania.Scripts.Common
{
    public enum GameEvents { None, NewYear, FourthOfJuly, Christmas}
}
