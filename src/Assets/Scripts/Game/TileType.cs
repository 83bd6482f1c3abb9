namespace Assets.Scripts.Game
{
    /// <summary>
    /// The kinds of tile that TileVO.Type holds. Holes, pickers and balls hold their colour
    /// instead, from 10 up.
    /// </summary>
    public static class TileType
    {
        public const int Normal = 0;
        public const int Start = 1;
        public const int Finish = 2;
        public const int Empty = 3;
        public const int Slide = 4;
        public const int Teleport = 5;
        public const int HintCollect = 6;
        public const int Bridge = 7;
    }
}
