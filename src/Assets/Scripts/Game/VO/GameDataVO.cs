namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// Unlocked progress as it is saved to the cloud, serialized with Json.NET.
    /// </summary>
    public class GameDataVO
    {
        public int LastUnlockedLevel;
        public int LastUnlockedChristmasLevel;
    }
}
