// Stands in for the GameScene's board objects and prefabs (tile, exit tile, ball, hint
// particle, board, player, camera, glows) as the Unity scene and prefab files held them; art is
// blank placeholders.
using Assets.Scripts.Game.VO;
using Scripts.Game;
using UnityEngine;

namespace GamePlayer
{
    public static class BoardParts
    {
        public static BoardController BuildBoard()
        {
            GameObject board = new GameObject("BoardController");
            board.AddComponent<AudioSource>();
            BoardController controller = board.AddComponent<BoardController>();
            controller.TileGameObject = Engine.BuildAsset(BuildTile);
            controller.ExitTileGameObject = Engine.BuildAsset(BuildExitTile);
            controller.HintParticle = Engine.BuildAsset(() => new GameObject("HintParticle"));
            controller.TileDownSound = new AudioClip("tileDown");
            controller.ExitLiftSound = new AudioClip("exitLift");
            controller.ShootShaibaSound = new AudioClip("shootBall");
            return controller;
        }

        /// <summary>
        /// The tile prefab: a renderer, the picker placeholder with the picker (or hint bulb), the
        /// hole mark, the teleport colour, the bridge button, and the ball prefab it spawns.
        /// </summary>
        public static GameObject BuildTile()
        {
            GameObject tile = new GameObject("Tile");
            tile.AddComponent<MeshRenderer>();
            TileController controller = tile.AddComponent<TileController>();
            controller.ColorPickerPlaceholder = Part("ColorPickerPlaceholder", tile, new Vector3(0f, 0.5f, 0f));
            controller.ColorPicker = Part("ColorPicker", controller.ColorPickerPlaceholder, Vector3.zero);
            controller.Hole = Part("Hole", tile, new Vector3(0f, 0.05f, 0f));
            controller.TeleportMarker = Part("TeleportColor", tile, new Vector3(0f, 0.05f, 0f));
            controller.BridgeButton = Part("BridgeButton", tile, new Vector3(0f, 0.1f, 0f));
            controller.ColorBallObject = Engine.BuildAsset(BuildColorBall);
            return tile;
        }

        public static GameObject BuildColorBall()
        {
            GameObject ball = new GameObject("ColorBall");
            ball.AddComponent<MeshRenderer>();
            ball.AddComponent<ColorBallVO>();
            ball.AddComponent<RotateController>();
            return ball;
        }

        /// <summary>
        /// The exit prefab: its two blocks stacked one step (0.15) apart, and the column below.
        /// </summary>
        public static GameObject BuildExitTile()
        {
            GameObject exit = new GameObject("ExitTile");
            exit.AddComponent<MeshRenderer>();
            ExitTileController controller = exit.AddComponent<ExitTileController>();
            controller.FirstBlock = Part("FirstBlock", exit, new Vector3(0f, 0.3f, 0f));
            controller.SecondBlock = Part("SecondBlock", exit, new Vector3(0f, 0.15f, 0f));
            controller.Column = Part("Column", exit, new Vector3(0f, -1f, 0f));
            return exit;
        }

        public static PlayerController BuildPlayer()
        {
            GameObject player = new GameObject("Player");
            PlayerController controller = player.AddComponent<PlayerController>();
            controller.Body = Part("PlayerBody", player, Vector3.zero);
            controller.Hand = Part("PlayerHand", controller.Body, new Vector3(0f, 0.5f, 0.3f));
            return controller;
        }

        /// <summary>
        /// The main camera, looking down on the board from the south-west.
        /// </summary>
        public static CameraControl BuildCamera()
        {
            GameObject cameraObject = new GameObject("MainCamera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
            CameraControl control = cameraObject.AddComponent<CameraControl>();
            control.CameraObject = cameraObject.AddComponent<Camera>();
            return control;
        }

        /// <summary>
        /// A glow, hidden until its animation starts.
        /// </summary>
        public static GlowController BuildGlow(string name)
        {
            GameObject glow = new GameObject(name);
            glow.SetActive(false);
            return glow.AddComponent<GlowController>();
        }

        /// <summary>
        /// The six themes: levels 0-19, 20-39, 40-59, 60-79, 80 on, and the Christmas map.
        /// </summary>
        public static TileMaterialVO[] BuildThemes()
        {
            TileMaterialVO[] themes = new TileMaterialVO[6];
            for (int i = 0; i < themes.Length; i++)
            {
                themes[i] = new TileMaterialVO
                {
                    TileMaterial = new Material { name = "Theme" + i + "Tile" },
                    ColumnMaterial = new Material { name = "Theme" + i + "Column" },
                    FinishMaterial = new Material { name = "Theme" + i + "Finish" },
                    FinishBlockMaterial = new Material { name = "Theme" + i + "FinishBlock" }
                };
            }
            return themes;
        }

        private static GameObject Part(string name, GameObject parent, Vector3 localPosition)
        {
            GameObject part = new GameObject(name);
            part.AddComponent<MeshRenderer>();
            part.transform.SetParent(parent.transform, false);
            part.transform.localPosition = localPosition;
            return part;
        }
    }
}
