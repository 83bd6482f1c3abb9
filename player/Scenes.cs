// Stands in for the game's Unity scene files: builds each scene's objects and their inspector
// wiring in code, and registers the scenery prefabs that the levels load by name (blank art).
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Data;
using Assets.Scripts.Game;
using Assets.Scripts.Game.VO;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Store;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlayer
{
    /// <summary>
    /// Builders are only registered here. The engine runs each one when its scene is loaded by
    /// name, so objects exist only after that load.
    /// </summary>
    public static class Scenes
    {
        public static void Register(Options options)
        {
            // The lambda captures options, so Demo reaches UserData whenever the video scene is
            // built. The two map scenes register empty builders, so loading them creates nothing
            // from here.
            Engine.RegisterScene("VideoScene", () => BuildVideoScene(options));
            Engine.RegisterScene("IntroScene", BuildIntroScene);
            Engine.RegisterScene("GameScene", BuildGameScene);
            Engine.RegisterScene("MapScene", () => { });
            Engine.RegisterScene("ChristmasMapScene", () => { });

            // Every prefab is an empty GameObject named after its key: "tutorial", level1 to
            // level100 and christmas-level1 to christmas-level11.
            Engine.RegisterPrefab("tutorial", () => new GameObject("tutorial"));
            for (int i = 1; i <= 100; i++)
            {
                // The name is copied into a local declared inside the loop so each lambda captures
                // its own string. If the lambdas captured i instead, they would all share one
                // variable and read 101 once the loop had finished.
                string name = "level" + i;
                Engine.RegisterPrefab(name, () => new GameObject(name));
            }
            for (int i = 1; i <= 11; i++)
            {
                string name = "christmas-level" + i;
                Engine.RegisterPrefab(name, () => new GameObject(name));
            }
        }

        /// <summary>
        /// Sets a field as the inspector would, private serialized ones included.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            // Only the runtime type is searched, so a private field declared in a base class is
            // not found. A missing field name makes GetField return null, and the call then throws
            // NullReferenceException; a value of the wrong type makes SetValue throw.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// A null parent leaves the object at the root. With worldPositionStays false, the object's
        /// local position, rotation and scale are kept unchanged under the new parent.
        /// </summary>
        public static GameObject Make(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            return gameObject;
        }

        private static void BuildVideoScene(Options options)
        {
            // IsDemo is written right after UserData is added, before any other controller in this
            // scene exists.
            UserData userData = Make("UserData", null).AddComponent<UserData>();
            userData.IsDemo = options.Demo;
            ScreenParts.BuildPopupManager();
            Make("LevelController", null).AddComponent<LevelController>();
            ScreenParts.BuildAudioSourceController();
            Make("GesturesController", null).AddComponent<GesturesController>();
            GameObject natives = Make("NativesController", null);
            // The two save controllers and NativesController share one GameObject named
            // NativesController.
            natives.AddComponent<GooglePlaySaveController>();
            natives.AddComponent<ICloudSaveController>();
            natives.AddComponent<NativesController>();
            Make("StoreController", null).AddComponent<StoreController>();
            ScreenParts.BuildProcessingScreen();
            Make("AnalyticsController", null).AddComponent<AnalyticsController>();
            HeyzapController heyzap = Make("HeyzapController", null).AddComponent<HeyzapController>();
            // These private field names must match the ad controller's fields exactly, or Set
            // throws when the scene is built.
            Set(heyzap, "_publisherId", "publisher");
            Set(heyzap, "_levelsPlayedBeforeShowAd", 5);
            Set(heyzap, "_attemptCountForAd", 3);
            Set(heyzap, "_interstitialAdTimeThreshold", 60);
            Make("PlayFabController", null).AddComponent<PlayFabController>();
            ScreenParts.BuildWizzoController();
            Make("QualityController", null).AddComponent<QualityController>();
            Make("FPSDisplay", null).AddComponent<FPSDisplay>();
            Make("PushNotificationController", null).AddComponent<PushNotificationController>();

            GameObject video = Make("VideoController", null);
            VideoController videoController = video.AddComponent<VideoController>();
            // MediaPlayerCtrl goes on the same object as VideoController and is handed to it
            // through its public field.
            videoController._mediaPlayerCtrl = video.AddComponent<MediaPlayerCtrl>();
        }

        /// <summary>
        /// Duration is fixed at 0.8; callers choose only the distance and the delay, and they
        /// ignore the returned tween.
        /// </summary>
        private static TweenController AddTween(GameObject gameObject, float distance, float delay)
        {
            TweenController tween = gameObject.AddComponent<TweenController>();
            tween.Axis = "y";
            tween.Distance = distance;
            tween.Duration = 0.8f;
            tween.Delay = delay;
            return tween;
        }

        private static void BuildIntroScene()
        {
            // The canvas has the default sortingOrder of 0, so for Covered it sits with the other
            // roots in the order they were created.
            GameObject canvas = Make("IntroCanvas", null);
            canvas.AddComponent<Canvas>();
            IntroController intro = Make("IntroController", null).AddComponent<IntroController>();

            GameObject buttons = Make("ButtonsAndroid", canvas.transform);
            intro.ButtonsAndroid = buttons;
            intro.ButtonsIos = Make("ButtonsIos", canvas.transform);
            // Only the Android group stays active. Find skips inactive objects, so commands reach
            // the Android buttons and toggles but never MusicToggleIOS or SoundToggleIOS.
            intro.ButtonsIos.SetActive(false);
            intro.ButtonsSteam = Make("ButtonsSteam", canvas.transform);
            intro.ButtonsSteam.SetActive(false);

            // Each button is wired directly to an IntroController method, so clicking it calls
            // that method.
            intro.PlayButton = ScreenParts.MakeButton("PlayButton", buttons.transform, intro.PlayButtonListener);
            intro.PremiumButton = ScreenParts.MakeButton("PremiumButton", buttons.transform, intro.BuyPremiumButtonListener);
            intro.RemoveAdsButton = ScreenParts.MakeButton("RemoveAdsButton", buttons.transform, intro.BuyRemoveAdsButtonListener);
            Button settings = ScreenParts.MakeButton("SettingsButton", buttons.transform, intro.SettingsButtonListener);
            Button rate = ScreenParts.MakeButton("RateButton", buttons.transform, intro.RateButtonListener);
            Button achievements = ScreenParts.MakeButton("AchievementsButton", buttons.transform, intro.AchievmentButtonListener);
            Button restore = ScreenParts.MakeButton("RestorePurchasesButton", buttons.transform, intro.RestorePurchasesButtonListener);
            // The play button moves by +300 and settings and rate by -300, with delays of 0.2, 0.3
            // and 0.4 seconds that start them one after another.
            AddTween(intro.PlayButton.gameObject, 300f, 0.2f);
            AddTween(settings.gameObject, -300f, 0.3f);
            AddTween(rate.gameObject, -300f, 0.4f);

            intro.MusicToggleAndroid = Make("MusicToggle", buttons.transform).AddComponent<Toggle>();
            intro.SoundToggleAndroid = Make("SoundToggle", buttons.transform).AddComponent<Toggle>();
            intro.MusicToggleIOS = Make("MusicToggleIOS", intro.ButtonsIos.transform).AddComponent<Toggle>();
            intro.SoundToggleIOS = Make("SoundToggleIOS", intro.ButtonsIos.transform).AddComponent<Toggle>();

            // MainTile is a separate root, not a child of the canvas.
            intro.MainTile = Make("MainTile", null);
            intro.Player = ScreenParts.BuildIntroPlayer();
            intro.MovementSound = new AudioClip("movement");
            intro.TileSound = new AudioClip("tile");
            Set(intro, "_settingsPopup", ScreenParts.BuildSettingsPopup());

            GameObject sticker = Make("CrossPromoSticker", canvas.transform);
            // The RectTransform is added explicitly so that buttonTransform and anchoredPosition
            // can be set on the next lines.
            sticker.AddComponent<RectTransform>();
            CrossPromoController promo = sticker.AddComponent<CrossPromoController>();
            promo.buttonTransform = sticker.GetComponent<RectTransform>();
            promo.buttonTransform.anchoredPosition = new Vector2(0f, -200f);
            promo.promoImage = Make("PromoImage", sticker.transform).AddComponent<Image>();
            promo.promoOverlayImage = Make("PromoOverlay", sticker.transform).AddComponent<Image>();
            ScreenParts.MakeButton("CrossPromoButton", sticker.transform, promo.ShowCrossPromoPopup);
            // Created as the canvas's last child, so Covered places it after every intro button
            // while it is active.
            intro.Blocker = ScreenParts.MakePopup("Blocker", canvas.transform);
            intro.Blocker.SetActive(false);
        }

        private static void BuildGameScene()
        {
            GameObject root = Make("GameController", null);
            // The AudioSource sits on the same object as GameController.
            root.AddComponent<AudioSource>();
            GameController game = root.AddComponent<GameController>();

            game.CameraControlComponent = BoardParts.BuildCamera();
            // Six identical entries, each with a blank sprite and white lights.
            BackgroundVO[] backgrounds = new BackgroundVO[6];
            for (int i = 0; i < backgrounds.Length; i++)
            {
                backgrounds[i] = new BackgroundVO
                {
                    Background = new Sprite(),
                    RenderLightColor = Color.white,
                    FogLightColor = Color.white,
                    DirectionalLightColor = Color.white
                };
            }
            Set(game, "Backgrounds", backgrounds);
            Set(game, "Materials", BoardParts.BuildThemes());

            GameObject canvas = Make("GameCanvas", null);
            canvas.AddComponent<Canvas>();
            game.BackgroundImage = Make("Background", canvas.transform).AddComponent<Image>();
            // Fog and DirectionalLight are roots outside the canvas.
            game.FogImage = Make("Fog", null).AddComponent<SpriteRenderer>();
            game.DirectionalLight = Make("DirectionalLight", null).AddComponent<Light>();

            GameObject panel = Make("ButtonsPanel", canvas.transform);
            game.ButtonsPanel = panel;
            game.RestartButton = ScreenParts.MakeButton("RestartButton", panel.transform, game.RestartListener);
            game.MapButton = ScreenParts.MakeButton("MapButton", panel.transform, game.BackToLevelSelectScene);
            game.HomeButton = ScreenParts.MakeButton("HomeButton", panel.transform, game.HomeButtonListener);
            game.WinSimulateButton = ScreenParts.MakeButton("WinButton", panel.transform, game.SimulateLevelWin);

            // Each blocker covers the buttons before it; the one it leaves free comes after it.
            Image hintBlocker = ScreenParts.MakePopup("HintBlocker", panel.transform).GetComponent<Image>();
            // With both blockers hidden, nothing covers the panel. When HintBlocker is shown,
            // Restart, Map, Home and Win are reported as covered while Hint and Undo still click.
            // When UndoBlocker is shown, every button except Undo is covered.
            hintBlocker.gameObject.SetActive(false);
            Set(game, "_hintBlocker", hintBlocker);
            game.HintButton = ScreenParts.MakeButton("HintButton", panel.transform, game.HintButtonClickListener);
            // The hint count text is a child of the hint button, so it shows and hides with that
            // button.
            Make("HintsText", game.HintButton.transform).AddComponent<Text>();
            Image undoBlocker = ScreenParts.MakePopup("UndoBlocker", panel.transform).GetComponent<Image>();
            undoBlocker.gameObject.SetActive(false);
            Set(game, "_undoBlocker", undoBlocker);
            game.UndoButton = ScreenParts.MakeButton("UndoButton", panel.transform, game.UndoButtonListener);

            game.HintGlowController = BoardParts.BuildGlow("HintGlow");
            game.RestartGlowController = BoardParts.BuildGlow("RestartGlow");
            game.UndoGlowController = BoardParts.BuildGlow("UndoGlow");

            // These popup fields are public and are assigned directly; the private ones are filled
            // through Set.
            game._levelEndScene = ScreenParts.BuildLevelCompleteScene();
            game._hintPopup = ScreenParts.BuildHintPopup();
            game._notifyPopup = ScreenParts.BuildNotifyPopup();
            game._stuckPopup = ScreenParts.BuildUseHintsPopup();
            game._removeAdsPopup = ScreenParts.BuildRemoveAdsPopup();
            game._useHintPopup = ScreenParts.BuildFreeHintsPopup();
            game._ratePopup = ScreenParts.BuildRatePopup();
            game._newMechanics1Popup = ScreenParts.BuildSimplePopup("NewMechanics1Popup");
            game._newMechanics2Popup = ScreenParts.BuildSimplePopup("NewMechanics2Popup");
            Set(game, "_tutorialMobileController", ScreenParts.BuildTutorial());

            GameObject teleport = Make("TeleportParticle", null);
            Make("TeleportSparks", teleport.transform).AddComponent<ParticleSystem>();
            // The parent is deactivated only after its child exists, so the sparks start hidden
            // along with it.
            teleport.SetActive(false);
            game.TeleportParticle = teleport;

            // Each clip is a named AudioClip with no sound data.
            game.MainSound = new AudioClip("main");
            game.ChristmasSound = new AudioClip("christmas");
            game.NoMoveSound = new AudioClip("noMove");
            game.LoseSound = new AudioClip("lose");
            game.WinSound = new AudioClip("win");
            game.HintSound = new AudioClip("hint");
            game.ElevatorSound = new AudioClip("elevator");
            game.TeleportSound = new AudioClip("teleport");

            // The player and the board are built last and go into private fields through Set.
            Set(game, "_playerController", BoardParts.BuildPlayer());
            Set(game, "_boardController", BoardParts.BuildBoard());
        }
    }
}
