using UnityEngine;

namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// Sits on a colour ball: its colour, and the tile it lies on or last rolled to, which undo
    /// clears.
    /// </summary>
    public class ColorBallVO : MonoBehaviour
    {
        public int Color;
        public TileVO tile;
    }
}
