using UnityEngine;

namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// Sits on a colour ball: its colour, and the tile it last rolled from, which undo needs.
    /// </summary>
    public class ColorBallVO : MonoBehaviour
    {
        public int Color;
        public TileVO tile;
    }
}
