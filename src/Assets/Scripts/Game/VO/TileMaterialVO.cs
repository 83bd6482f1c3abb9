using System;
using UnityEngine;

namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// The materials of one theme, handed to TileController.SetMaterials.
    /// </summary>
    [Serializable]
    public class TileMaterialVO
    {
        public Material TileMaterial;
        public Material ColumnMaterial;
        public Material FinishMaterial;
        public Material FinishBlockMaterial;
    }
}
