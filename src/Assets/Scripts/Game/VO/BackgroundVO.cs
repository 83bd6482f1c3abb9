using System;
using UnityEngine;

namespace Assets.Scripts.Game.VO
{
    /// <summary>
    /// The scenery colours and background of one theme.
    /// </summary>
    [Serializable]
    public class BackgroundVO
    {
        public Sprite Background;
        public Color RenderLightColor;
        public Color FogLightColor;
        public Color DirectionalLightColor;
    }
}
