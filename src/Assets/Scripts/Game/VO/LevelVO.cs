/*
 * Describes one level: its width, height and title, plus a list of tiles that starts empty.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Game.VO
{
    public class LevelVO
    {
        public int Width;
        public int Height;
        public string Title;
        public List<TileVO> Tiles = new List<TileVO>();
    }
}
