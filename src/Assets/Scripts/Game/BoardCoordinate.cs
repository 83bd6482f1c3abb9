namespace Assets.Scripts.Game
{
    /// <summary>
    /// A position on the board grid.
    /// </summary>
    public struct BoardCoordinate
    {
        public int X;
        public int Y;

        public BoardCoordinate(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
