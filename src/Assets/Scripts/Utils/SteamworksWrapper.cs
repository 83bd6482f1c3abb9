namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The Steam build's stats source; only its event is referenced (by UserData).
    /// </summary>
    public class SteamworksWrapper
    {
        public delegate void StatsReceivedAction();

        public event StatsReceivedAction StatsReceivedListener;
    }
}
