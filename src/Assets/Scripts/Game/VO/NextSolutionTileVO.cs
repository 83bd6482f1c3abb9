namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// A step of the solution path: the tile that follows, and the number of the hint chunk it
    /// belongs to (chunks are counted from 1, one per colour hole).
    /// </summary>
    public class NextSolutionTileVO
    {
        public int SolutionId;
        public int SolutionTileId;
    }
}
