using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// One tile of a level as the level data gives it. Obj and Controller are set when the board
    /// builds the tile. A colour hole, picker or ball carries its colour in Type.
    /// </summary>
    public class TileVO
    {
        public int Id;
        public int X;
        public int Y;
        public int Type;
        public List<int> BindIDs = new List<int>();
        public bool IsColorHole;
        public bool IsColorPicker;
        public bool IsColorBall;
        public bool IsColorHoleOrigin;
        public bool IsNormalTile;
        public bool IsFirstHint;
        public List<NextSolutionTileVO> NextSolutionTileVOList = new List<NextSolutionTileVO>();

        public GameObject Obj;
        public ITileController Controller;
    }
}
