/*
 * Runs one puzzle level scene. It builds the board for the current level, turns swipes into queued
 * move commands, runs them one at a time through the player and board controllers, and reacts to
 * their events to step, bounce, undo, teleport, lose or finish. Swipes enter through
 * AddMoveCommand, MovePlayer decides each step, and PlayerMovedListener settles the result and
 * pulls the next command, so _nextTile, _commands and _isUndo are shared across these callbacks.
 * Hints, undo and a set of popups pause swipe input by unsubscribing AddMoveCommand, and
 * AddGestureListener restores it. A won level writes progress to UserData, then either builds the
 * next board in this scene or loads a map or intro scene.
 */
using DG.Tweening;
using I2.Loc;
using Scripts;
using Scripts.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Game.VO;
using Assets.Scripts.UIControllers;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// Expects an AudioSource on the same object, and single scene instances of PopupManager,
    /// LevelController, UserData and the other controllers that Awake looks up by type.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        public delegate void GameAction();

        /// <summary>
        /// Raised from NextListener with the board's original-path flag, its clean-board flag and
        /// its total puzzle count, in that order.
        /// </summary>
        public delegate void LevelPassedAction(bool isOriginalPath, bool isBoardClean, int colorsNumber);

        public delegate void LevelFailedAction();

        public delegate void PlayerMovedAction();

        public delegate void HintUsedAction();

        public delegate void ShareAction();

        /// <summary>
        /// Caps undos in a row. SetUndoButtonActive compares _undoCounter against it, and only a
        /// real move in PlayerMovedListener resets the counter. With a value of 1 the player gets a
        /// single undo step, then has to move before undo is offered again.
        /// </summary>
        private const int MAX_UNDO_IN_SEQUENCE = 1;

        public CameraControl CameraControlComponent;
        
        [SerializeField]
        private BackgroundVO[] Backgrounds = new BackgroundVO[6];

        public LevelCompleteSceneController _levelEndScene;

        public HintPopupController _hintPopup;

        public NotifyPopupController _notifyPopup;

        public UseHintsPopupController _stuckPopup;

        public RemoveAdsPopupController _removeAdsPopup;

        public FreeHintsPopupController _useHintPopup;

        public RatePopupController _ratePopup;

        public SimplePopup _newMechanics1Popup;

        public SimplePopup _newMechanics2Popup;

        /// <summary>
        /// Raised after each real step that doesn't finish the level, whether it ended normally or
        /// on a colour hole.
        /// </summary>
        public event GameAction GameActionListener;

        /// <summary>
        /// Raised from NextListener when the player leaves the level end popup.
        /// </summary>
        public event LevelPassedAction LevelPassedListener;

        public event ShareAction NativeShareListener;

        /// <summary>
        /// Raised when a real step ends on a colour hole, before the lose animation plays.
        /// </summary>
        public event LevelFailedAction LevelFailedListener;

        /// <summary>
        /// Raised at the start of handling each real step that doesn't finish the level.
        /// </summary>
        public event PlayerMovedAction PlayerMoveListener;

        /// <summary>
        /// Raised from StartHint each time a hint is actually spent.
        /// </summary>
        public event HintUsedAction HintUsedListener;
        
        /// <summary>
        /// GetBonusHintListener shows this blocker after the free hints are granted. The next hint
        /// button press hides it, restores swipes and takes a new screenshot.
        /// </summary>
        [SerializeField]
        Image _hintBlocker;

        /// <summary>
        /// Shown when undo is introduced in ExecuteNextCommandIfPossible. Swipes stay off until
        /// UndoButtonListener hides it and restores them.
        /// </summary>
        [SerializeField]
        Image _undoBlocker;

        [SerializeField]
        TileMaterialVO[] Materials = new TileMaterialVO[6];

        public Image BackgroundImage;

        public SpriteRenderer FogImage;

        public Light DirectionalLight;

        private LevelCompleteSceneController _levelCompleteScene;

        /// <summary>
        /// Counts restarts of the current level from level index 3 upward. RequestHintUsage turns
        /// it into hint prompts. A new board and a spent hint both set it back to zero.
        /// </summary>
        private int _currentSessionNumber;

        public GlowController HintGlowController;

        public GlowController RestartGlowController;

        public GlowController UndoGlowController;

        public Button HintButton;

        public Button RestartButton;

        public Button MapButton;

        public Button HomeButton;

        public Button UndoButton;

        public Button WinSimulateButton;

        public GameObject ButtonsPanel;

        public GameObject TeleportParticle;

        public AudioClip MainSound;

        public AudioClip ChristmasSound;

        public AudioClip NoMoveSound;

        public AudioClip LoseSound;

        public AudioClip WinSound;

        public AudioClip HintSound;

        public AudioClip ElevatorSound;

        public AudioClip TeleportSound;

        /// <summary>
        /// Set only while the intro level isn't passed. Its other uses are guarded by
        /// IsIntroLevelPassed == 0 or a null check, and FinishLevel destroys and clears it.
        /// </summary>
        private ITutorial _tutorialController;

        [SerializeField]
        private TutorialController _tutorialMobileController;

        [SerializeField]
        private TutorialStandaloneController _tutorialStandaloneController;

        [SerializeField]
        private PlayerController _playerController;

        [SerializeField]
        private BoardController _boardController;

        private LevelVO _originLevelData;

        private IList<TileVO> _currentLevelData;

        private IList<TileVO> _destroyedTilesData;

        private TileController _currentTile;

        private PopupManager _popupManager;

        private LevelController _levelController;

        private WizzoController _wizzoController;

        private BoardCoordinate _spawnBoardCoordinates;

        private float _currentLevelY;

        private Vector3 _adjustedPosition;

        private float _defaultCameraY;

        private Tweener _levitateTween;
        
        private List<TileVO> _previousLevelTileMap;

        private List<TileVO> _hintTiles;
        
        /// <summary>
        /// Pending moves in arrival order. ExecuteNextCommandIfPossible takes from index 0, and
        /// SlideListener puts the running command back at index 0. Undo, restart, finishing and the
        /// next level all clear it.
        /// </summary>
        private List<Command> _commands = new List<Command>();

        /// <summary>
        /// The command being executed, kept so that SlideListener can put it back at the front of
        /// the queue.
        /// </summary>
        private Command _currentCommand;

        /// <summary>
        /// Target tile of the current step. MovePlayer writes it, and so do the undo and teleport
        /// paths. PlayerMovedListener and FinishLevel read it to know where the player ended up.
        /// </summary>
        private TileVO _nextTile;

        private GameObject _houses;

        /// <summary>
        /// Set when MovePlayer sends the player onto the finish of a solved puzzle. From then on
        /// AddMoveCommand drops swipes, and the next PlayerMovedListener call hands over to
        /// FinishLevel.
        /// </summary>
        private bool _isLevelPassed;

        private AudioSource _audioSource;

        private bool _isSoundEnabled;

        /// <summary>
        /// True while a hint the player asked for is in effect. PuzzleSolvedListener needs it to
        /// give the hint button back, and any accepted step clears it.
        /// </summary>
        private bool _hintButtonWasClicked;

        private HeyzapController _heyzapController;

        private StoreController _storeController;

        private NativesController _nativesController;

        private AnalyticsController _analyticsController;

        private UserData _userData;

        private Texture2D _screenShot;

        private Text _hintsAvailableText;

        /// <summary>
        /// Latest board render from TakeScreenshot. Save reads it when the level end popup opens.
        /// </summary>
        private RenderTexture currentRT;

        /// <summary>
        /// Tint for the disabled restart button image and for the hint count text while the hint
        /// button is disabled.
        /// </summary>
        private Color disabledRestartColor;
        
        private SwipeDirection _lastDirection;

        /// <summary>
        /// True from UndoButtonListener until an undo step lands on a non-slide tile. While it is
        /// set, PlayerMovedListener and TeleportDelayCoroutine walk backwards instead of treating
        /// arrivals as moves.
        /// </summary>
        private bool _isUndo;

        /// <summary>
        /// Undos since the last real move. UndoButtonListener adds one, and PlayerMovedListener
        /// resets it on a real step.
        /// </summary>
        private int _undoCounter;

        private string _levelPrefix;

        /// <summary>
        /// Set when the board reports that a hint was received. FinishLevel then records the hint
        /// for this level in UserData. CreateBoard and ResetBoardAndPlayer clear it.
        /// </summary>
        private bool _isHintReceived;
        
        /// <summary>
        /// Number of hints granted by the level-3 bonus popup. GoToNextLevel sets it and
        /// GetBonusHintListener adds it to the player's hints.
        /// </summary>
        private int _freeHintsAmount;


        /// <summary>
        /// Resolves the scene's controllers and sets the initial UI state before Start runs. The
        /// hint count label is the Text child of the hint button.
        /// </summary>
        private void Awake()
        {
            // The localised word plus a space, used in front of level numbers in loading screen
            // titles.
            _levelPrefix = LocalizationManager.GetTermTranslation("level") + " ";
            
            disabledRestartColor = new Color();
            ColorUtility.TryParseHtmlString("#C8C8C880", out disabledRestartColor);

            _audioSource = GetComponent<AudioSource>();

            _popupManager = FindObjectOfType<PopupManager>();
            // The popup canvas renders through the game camera.
            _popupManager.GetComponent<Canvas>().worldCamera = CameraControlComponent.CameraObject;

            _levelController = FindObjectOfType<LevelController>();
            _wizzoController = FindObjectOfType<WizzoController>();

            _heyzapController = FindObjectOfType<HeyzapController>();
            _storeController = FindObjectOfType<StoreController>();
            _nativesController = FindObjectOfType<NativesController>();
            _analyticsController = FindObjectOfType<AnalyticsController>();

            _userData = FindObjectOfType<UserData>();

            // The Christmas map gets its own music clip and the main map uses MainSound.
            if (_userData.IsChristmasMap)
            {
                _audioSource.clip = ChristmasSound;
            }
            else
            {
                _audioSource.clip = MainSound;
            }

            // Playback starts here unconditionally, and Start then applies the music setting.
            _audioSource.Play();

            _userData.HintsUpdated += HintsUpdated;
            _userData.InterstitialClosedListener += InterstitialClosedListener;
            _userData.LevelFailedListener += CheckForCrossPromo;

            _hintsAvailableText = HintButton.GetComponentInChildren<Text>();
            _hintsAvailableText.text = _userData.HintsAvailable.ToString();

            FindObjectOfType<NativesController>().AchievementController.SetGameController(this);

            // A tutorial controller exists only for the intro level, so every later use must guard
            // against it being unset.
            if (_userData.IsIntroLevelPassed == 0)
            {
                _tutorialController = _tutorialMobileController;
            }
            
            if (!Debug.isDebugBuild)
            {
                WinSimulateButton.gameObject.SetActive(false);
            }

            // Demo mode hides the map and hint buttons and moves the home and undo buttons into
            // their slots.
            if (_userData.IsDemo)
            {
                MapButton.gameObject.SetActive(false);
                HomeButton.transform.position = MapButton.transform.position;
                HintButton.gameObject.SetActive(false);
                UndoButton.transform.position = HintButton.transform.position;
            }
        }

        /// <summary>
        /// Re-checks the music setting, because Awake already started the clip regardless of it.
        /// </summary>
        private void Start()
        {
            if (_userData.IsMusicEnabled)
            {
                _audioSource.Play();
            }
            else
            {
                _audioSource.Stop();
            }

            _hintButtonWasClicked = false;
            _isHintReceived = false;

            _isSoundEnabled = _userData.IsSoundEnabled;

            // Silences the AudioSource of the scene's AudioSourceController, so only this scene's
            // clip keeps playing.
            FindObjectOfType<AudioSourceController>().GetComponent<AudioSource>().Stop();
            _popupManager.StopLoadingScene();

            AddListeners();

            CreateHouses();
            CreateBoard(_levelController.GetCurrentLevel());
        }

        /// <summary>
        /// Runs once from Start and is undone by RemoveListeners before each scene load. Board
        /// events are wired per board in CreateBoard instead.
        /// </summary>
        private void AddListeners()
        {
            AddGestureListener();
            GesturesController.BackButtonListener += BackToLevelSelectScene;

            _playerController.PlayerMoveListener += PlayerMovedListener;
            // When a pick animation ends, the command queue resumes.
            _playerController.PickAnimationCompleteListener += ExecuteNextCommandIfPossible;
            // When the lose animation ends, the level restarts through the same path as the
            // restart button.
            _playerController.LoseAnimationCompleteListener += RestartListener;
        }

        /// <summary>
        /// Builds a board for levelData and resets per-level state. Start and GoToNextLevel both
        /// call it, so it also has to tear down a previous board.
        /// </summary>
        private void CreateBoard(LevelVO levelData)
        {
            SetBackground();

            RestartButton.interactable = false;
            RestartButton.GetComponent<Image>().color = disabledRestartColor;

            // The restart counter, the undo counter and both hint flags start from zero for each
            // new board.
            _currentSessionNumber = 0;
            _undoCounter = 0;
            _hintButtonWasClicked = false;
            _isHintReceived = false;

            SetHintButtonActive(true);

            if (_userData.IsIntroLevelPassed == 0)
            {
                MapButton.interactable = false;
            }
            else
            {
                MapButton.interactable = true;
            }

            _isLevelPassed = false;

            // The old board's events are unsubscribed before it is destroyed, so the subscriptions
            // below don't add a second handler to any event.
            if (_boardController.IsActive())
            {
                _boardController.LevelCompleteListener -= LevelCompleteListener;
                _boardController.StartTileLiftCompleteListener -= StartTileAnimationFinished;
                _boardController.RestoreBoardCompleteListener -= RestoreBoardCompleteListener;
                _boardController.DestroyLevelCompleteListener -= DestroyLevelCompleteListener;
                _boardController.TeleportEventListener -= TeleportEventListener;
                _boardController.PreviousTileActivatedListener -= PreviousTileActivatedListener;
                _boardController.SlideListener -= SlideListener;
                _boardController.HintReceivedListener -= HintReceivedListener;
                _boardController.PuzzleSolvedListener -= PuzzleSolvedListener;
                _boardController.DestroyLevel();
            }

            _boardController.CreateLevel(levelData);
            _boardController.AdjustBoardForCamera(CameraControlComponent);
            _boardController.LevelCompleteListener += LevelCompleteListener;
            _boardController.StartTileLiftCompleteListener += StartTileAnimationFinished;
            _boardController.RestoreBoardCompleteListener += RestoreBoardCompleteListener;
            _boardController.DestroyLevelCompleteListener += DestroyLevelCompleteListener;
            _boardController.TeleportEventListener += TeleportEventListener;
            _boardController.PreviousTileActivatedListener += PreviousTileActivatedListener;
            _boardController.SlideListener += SlideListener;
            _boardController.PuzzleSolvedListener += PuzzleSolvedListener;
            _boardController.HintReceivedListener += HintReceivedListener;
            
            // The player is parented to the start tile so it rises with LiftStartTile, and
            // movement is locked meanwhile. StartTileAnimationFinished detaches the player and
            // releases the lock.
            _playerController.transform.SetParent(_boardController.GetCurrentTile().Obj.transform);
            _playerController.SetIsMoving(true);

            _boardController.LiftStartTile();

            _playerController.UpdatePosition(_boardController.GetCurrentTile());
            
            _analyticsController.SendLevelStartEvent(_userData.SelectedLevel, _userData.IsChristmasMap);

            // Each mechanics popup stops swipes. CloseInfoPopup brings them back and takes the
            // screenshot that StartTileAnimationFinished skipped while the popup covered the
            // board.
            if (_userData.ShowNewMechanics1)
            {
                GesturesController.SwipeListener -= AddMoveCommand;
                _popupManager.ShowPopup(_newMechanics1Popup.gameObject);
                _newMechanics1Popup.SubmitListener += CloseInfoPopup;
            }

            if (_userData.ShowNewMechanics2)
            {
                GesturesController.SwipeListener -= AddMoveCommand;
                _popupManager.ShowPopup(_newMechanics2Popup.gameObject);
                _newMechanics2Popup.SubmitListener += CloseInfoPopup;
            }
        }

        /// <summary>
        /// Subscribed by both mechanics popups. It removes the current popup, renders a fresh
        /// screenshot and resumes swipe input.
        /// </summary>
        public void CloseInfoPopup()
        {
            _popupManager.RemoveCurrentPopup();
            StartCoroutine(TakeScreenshot());
            AddGestureListener();
        }

        private void HintReceivedListener()
        {
            _isHintReceived = true;
        }

        /// <summary>
        /// Picks one theme slot for materials, background, ambient, fog and light colours. Main-map
        /// levels go in bands of 20: SelectedLevel 45 gives slot 2, and 80 or more gives slot 4.
        /// The Christmas map always uses slot 5.
        /// </summary>
        private void SetBackground()
        {
            int i = 0;
            if (!_userData.IsChristmasMap)
            {
                if (_userData.SelectedLevel < 20)
                {
                    i = 0;
                }
                else if (_userData.SelectedLevel < 40)
                {
                    i = 1;
                }
                else if (_userData.SelectedLevel < 60)
                {
                    i = 2;
                }
                else if (_userData.SelectedLevel < 80)
                {
                    i = 3;
                }
                else
                {
                    i = 4;
                }
            }
            else
            {
                i = 5;
            }

            TileController.SetMaterials(Materials[i]);
            BackgroundImage.sprite = Backgrounds[i].Background;
            RenderSettings.ambientLight = Backgrounds[i].RenderLightColor;
            FogImage.color = Backgrounds[i].FogLightColor;
            DirectionalLight.color = Backgrounds[i].DirectionalLightColor;
        }

        /// <summary>
        /// Instantiates the scene decor from Resources by name. The intro uses the tutorial prefab.
        /// Main-map names count from one, so SelectedLevel 7 loads level8, and an index of 100 or
        /// more loads nothing. Christmas levels follow the same naming with their own prefix.
        /// </summary>
        private void CreateHouses()
        {
            if (_userData.IsIntroLevelPassed == 0)
            {
                _houses = (GameObject)Instantiate(Resources.Load("tutorial"));
                _houses.transform.position = Vector3.zero;
            }
            else if (!_userData.IsChristmasMap)
            {
                if (_userData.SelectedLevel < 100)
                {
                    _houses = (GameObject)Instantiate(Resources.Load("level" + (_userData.SelectedLevel + 1).ToString()));
                    _houses.transform.position = Vector3.zero;
                }
            }
            else
            {
                _houses = (GameObject)Instantiate(Resources.Load("christmas-level" + (_userData.SelectedChristmasLevel + 1).ToString()));
                _houses.transform.position = Vector3.zero;
            }
        }
        
        /// <summary>
        /// Entry point for swipes. Each swipe is queued even while the player is busy, so quick
        /// swipes run in order later. Once the finishing step is taken, further swipes are dropped.
        /// </summary>
        public void AddMoveCommand(SwipeDirection direction)
        {
            if (_isLevelPassed)
            {
                return;
            }

            _commands.Add(new PlayerMoveCommand(this, direction));
            ExecuteNextCommandIfPossible();
        }

        /// <summary>
        /// Runs at most one queued command per call. A finished step, a pick animation, a bounce, a
        /// slide and a teleport each call it again, so the queue drains one step at a time.
        /// </summary>
        private void ExecuteNextCommandIfPossible()
        {
            // The first time the player leaves the original path on level index 3 or later,
            // pending moves are dropped and swipes are cut off until the undo button is pressed.
            // The flag keeps this introduction to a single occurrence. It is checked before the
            // busy test below.
            if (!_userData.IsUndoIntroduced && !_boardController.IsOriginalPath())
            {
                if (_userData.SelectedLevel >= 3)
                {
                    _undoBlocker.gameObject.SetActive(true);
                    _commands.Clear();
                    GesturesController.SwipeListener -= AddMoveCommand;
                    _userData.IsUndoIntroduced = true;
                    UndoGlowController.StartAnimation();
                }
            }

            // While the player is animating, the queue is left alone; the end-of-animation
            // callbacks call back in.
            if (_playerController.IsPlayerInAction())
            {
                return;
            }

            // An empty queue means the player is idle, so undo, within its limits, and restart
            // become available again.
            if (_commands.Count == 0)
            {
                SetUndoButtonActive(true);
                RestartButton.interactable = true;
                return;
            }

            // The oldest command runs first.
            _currentCommand = _commands[0];
            _commands.RemoveAt(0);
            _currentCommand.Execute();
        }

        /// <summary>
        /// Decides one move. The order of checks matters: a colour ball on the next tile is handled
        /// before colour pickers, exit tiles and colour holes, and every blocked case goes
        /// through HandleCantMoveState so the queue keeps draining.
        /// </summary>
        public void MovePlayer(SwipeDirection direction)
        {
            // _nextTile is the adjacent tile in the swipe direction, and field is the tile the
            // board reports for the move, which can lie beyond it. For a colour picker the player
            // first walks to _nextTile unless the picker sits on it.
            _nextTile = _boardController.GetNextTile(_boardController.GetCurrentTile(), direction);

            TileVO field = _boardController.CheckTileByDirection(_boardController.GetCurrentTile(), direction);

            // No reachable tile: the player bounces and the queue keeps draining.
            if (field == null) 
            {
                HandleCantMoveState(direction);
                return;
            }

            // Undo and restart stay locked for the whole step. The empty-queue case in
            // ExecuteNextCommandIfPossible unlocks them.
            UndoButton.interactable = false;
            RestartButton.interactable = false;
            
            _lastDirection = direction;

            // Pushing a ball is allowed only without a picker in hand, and only when the tile
            // behind the ball is active, free of another ball and Normal, Empty or a normal tile,
            // or is a colour hole of the ball's own colour; any other case bounces.
            if (_nextTile.Controller.GetColorBall() != null)
            {
                if (_playerController.HasColorPicker())
                {
                    HandleCantMoveState(direction);
                    return;
                }

                TileVO farthestTile = _boardController.GetNextTile(_nextTile, direction);

                if (farthestTile != null
                    && farthestTile.Controller.IsActive()
                    && farthestTile.Controller.GetColorBall() == null
                    && (farthestTile.Type == TileType.Normal || farthestTile.Type == TileType.Empty || farthestTile.IsNormalTile)
                    && !_playerController.HasColorPicker())
                {
                    ShootTheBall();
                    _playerController.GoAndShoot(_nextTile, direction);
                    return;
                }

                if (farthestTile != null
                    && farthestTile.IsColorHole
                    && farthestTile.Type == _nextTile.Controller.GetColorBall().Color)
                {
                    ShootTheBall();
                    _playerController.GoAndShoot(_nextTile, direction);
                    return;
                }

                HandleCantMoveState(direction);
                return;
            }

            // A second picker can't be taken while one is held, so that case bounces.
            if (field.IsColorPicker)
            {
                if (!_playerController.HasColorPicker())
                {
                    // Any accepted step cancels an offered hint. The button is disabled, the glow
                    // stops, and _hintButtonWasClicked is cleared so PuzzleSolvedListener won't
                    // give the button back.
                    if (HintButton.interactable)
                    {
                        _hintButtonWasClicked = false;
                        SetHintButtonActive(false);
                        HintGlowController.StopAnimation();
                    }

                    if (_nextTile == field)
                    {
                        _playerController.PickColorPicker(_nextTile.Controller.GetColorPicker(), _nextTile, direction);
                    }
                    else
                    {
                        _playerController.GoToNextTile(_nextTile, direction);
                    }
                }
                else
                {
                    HandleCantMoveState(direction);
                    return;
                }
            }
            else if (field.Type == TileType.Finish && !_boardController.IsPuzzleSolved)
            {
                HandleCantMoveState(direction);
                return;
            }
            else if (_nextTile.IsColorHole && _nextTile.Type == _playerController.GetColor())
            {
                _playerController.PutColorPickerToPosition(_nextTile, direction);
            }
            else if (_nextTile.Type == TileType.Finish && _boardController.IsPuzzleSolved)
            {
                if (HintButton.interactable)
                {
                    _hintButtonWasClicked = false;
                    SetHintButtonActive(false);
                    HintGlowController.StopAnimation();
                }

                _playerController.GoToNextTile(_nextTile, direction);
                // With this flag set, the next PlayerMovedListener call runs FinishLevel instead
                // of the normal step handling.
                _isLevelPassed = true;
            }
            else if (_nextTile.Type == TileType.Finish && !_boardController.IsPuzzleSolved)
            {
                HandleCantMoveState(direction);
            }
            else
            {
                if (HintButton.interactable)
                {
                    _hintButtonWasClicked = false;
                    SetHintButtonActive(false);
                    HintGlowController.StopAnimation();
                }

                // On a plain step the target tile's button is pressed before the player walks onto
                // it.
                _nextTile.Controller.PressButton();
                _playerController.GoToNextTile(_nextTile, direction);
            }
        }

        /// <summary>
        /// Hands the ball on _nextTile to the board and fires it along _lastDirection, which
        /// MovePlayer stores just before it calls this.
        /// </summary>
        private void ShootTheBall()
        {
            _boardController.SetCurrentColorBall(_nextTile.Controller.GetColorBall());
            _boardController.ShootColorBall(_nextTile, _lastDirection);
        }

        /// <summary>
        /// Gives sound and animation feedback only. The queue continues, so later swipes still run
        /// after a bounce.
        /// </summary>
        private void HandleCantMoveState(SwipeDirection direction)
        {
            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(NoMoveSound);
            }
            
            _playerController.PlayCantMoveAnimation(direction);
            ExecuteNextCommandIfPossible();
        }

        /// <summary>
        /// Invoked after each step of the player. In undo mode it only updates the board (slide
        /// tiles chain straight into another undo step); in normal mode it resets the undo counter
        /// so undo is offered again after a real move.
        /// </summary>
        private void PlayerMovedListener(BoardCoordinate boardCoordinate)
        {
            if (!_isUndo)
            {
                _undoCounter = 0;
                RestartButton.GetComponent<Image>().color = Color.white;

                // Arriving on the finish hands over to FinishLevel and skips the tutorial, loss
                // and queue handling below.
                if (_isLevelPassed)
                {
                    FinishLevel();
                    return;
                }

                if (PlayerMoveListener != null)
                {
                    PlayerMoveListener();
                }

                // During the intro the hint arrow is stopped after every step. After board steps
                // 2, 5 and 8 it is shown again, pointing up, left and down.
                if (_userData.IsIntroLevelPassed == 0)
                {
                    _tutorialController.Stop();
                    if (_boardController.StepNumber == 2)
                    {
                        _tutorialController.Activate(SwipeDirection.Up);
                    }
                    else if (_boardController.StepNumber == 5)
                    {
                        _tutorialController.Activate(SwipeDirection.Left);
                    }
                    else if (_boardController.StepNumber == 8)
                    {
                        _tutorialController.Activate(SwipeDirection.Down);
                    }
                }

                // Ending a real step on any colour hole is a loss. When the lose animation
                // finishes, RestartListener runs through the listener added in AddListeners.
                if (_nextTile.IsColorHole)
                {
                    if (LevelFailedListener != null)
                    {
                        LevelFailedListener();
                    }

                    if (_isSoundEnabled)
                    {
                        _audioSource.PlayOneShot(LoseSound);
                    }

                    _analyticsController.SendLevelLoseEvent(_userData.SelectedLevel, _userData.IsChristmasMap);
                    _playerController.PlayLoseAnimation();
                }
                else
                {
                    _boardController.SetCurrentTile(_nextTile, true, false);

                    SwipeDirection direction;

                    // A colour ball next to the new tile puts the player into the stick pose
                    // facing it.
                    if (_boardController.CheckForNeighbourColorBall(out direction))
                    {
                        _playerController.SetStick(direction);
                    }

                    // If no legal move is left for the current picker state, the restart button
                    // starts glowing.
                    if (!_boardController.IsAvailableToMove(_playerController.HasColorPicker()))
                    {
                        RestartGlowController.StartAnimation();
                    }

                    ExecuteNextCommandIfPossible();
                }

                if (GameActionListener != null)
                {
                    GameActionListener();
                }
            }
            else
            {
                _boardController.SetCurrentTile(_nextTile, false, true);

                if (_boardController.GetCurrentTile().Type == TileType.Slide)
                {
                    SwipeDirection direction = _boardController.GetDirectionByTiles(_boardController.GetCurrentTile(),
                    _boardController.GetPreviousTile());

                    _nextTile = _boardController.GetPreviousTile();
                    _playerController.Undo(_nextTile, direction, _boardController.GetCurrentTile());
                }
                else
                {
                    // The undo ends on a non-slide tile. _isUndo is cleared before the queue
                    // resumes, so the next arrival is handled as a real move.
                    _isUndo = false;
                    ExecuteNextCommandIfPossible();
                }
            }
        }

        /// <summary>
        /// Starts one undo step. Pending moves are dropped, the board rewinds, and the board's undo
        /// callbacks plus PlayerMovedListener in undo mode walk the player back. Each press adds
        /// one to _undoCounter, which keeps the button disabled until a real move.
        /// </summary>
        public void UndoButtonListener()
        {
            if (_boardController.UndoIsAvailable())
            {
                // Any undo press counts as having learnt undo, so the forced introduction in
                // ExecuteNextCommandIfPossible is skipped from then on.
                _userData.IsUndoIntroduced = true;

                if (_undoBlocker.gameObject.activeSelf)
                {
                    _undoBlocker.gameObject.SetActive(false);
                    AddGestureListener();

                    UndoGlowController.StopAnimation();
                }

                _commands.Clear();
                _isUndo = true;

                _boardController.Undo();
                _undoCounter += 1;
                UndoButton.interactable = false;
                RestartButton.interactable = false;
                _playerController.SetIsMoving(true);
            }
        }

        /// <summary>
        /// Raised by the board during undo; two consecutive teleport tiles, so the way
        /// back is a teleport rather than a walk.
        /// </summary>
        private void PreviousTileActivatedListener()
        {
            // Moving back clears the glow that marks a stuck board.
            RestartGlowController.StopAnimation();

            SwipeDirection direction = _boardController.GetDirectionByTiles(_boardController.GetCurrentTile(),
                _boardController.GetPreviousTile());

            _nextTile = _boardController.GetPreviousTile();

            if (_nextTile.Type == TileType.Teleport && _boardController.GetCurrentTile().Type == TileType.Teleport)
            {
                TeleportEventListener(_nextTile);
            }
            else
            {
                _playerController.Undo(_nextTile, direction, _boardController.GetCurrentTile());
            }
        }

        /// <summary>
        /// Mirrors AddListeners, the swipe subscription and the UserData subscriptions made in
        /// Awake. It is called before each scene load, because GesturesController's events are
        /// static and would otherwise keep pointing at this destroyed object.
        /// </summary>
        private void RemoveListeners()
        {
            GesturesController.SwipeListener -= AddMoveCommand;
            GesturesController.BackButtonListener -= BackToLevelSelectScene;

            _userData.HintsUpdated -= HintsUpdated;
            _userData.InterstitialClosedListener -= InterstitialClosedListener;
            _userData.LevelFailedListener -= CheckForCrossPromo;

            _playerController.PlayerMoveListener -= PlayerMovedListener;
            _playerController.LoseAnimationCompleteListener -= RestartListener;
            _playerController.PickAnimationCompleteListener -= ExecuteNextCommandIfPossible;
        }

        /// <summary>
        /// Handles the back button, and the first match wins. The bonus hint popup is accepted, the
        /// level end popup moves on, any other popup is closed with swipes restored, and otherwise
        /// the scene is left behind the loading overlay.
        /// </summary>
        public void BackToLevelSelectScene()
        {
            if (_useHintPopup.gameObject.activeSelf)
            {
                GetBonusHintListener();
            }
            else if (_levelEndScene.gameObject.activeSelf)
            {
                NextListener();
            }
            else if (_popupManager.IsPopupShown())
            {
                _popupManager.RemoveCurrentPopup();
                AddGestureListener();
                ButtonsPanel.SetActive(true);
            }
            else
            {
                RemoveListeners();
                _popupManager.ShowLoadingScene(string.Empty, 0);
                StartCoroutine(ChangeScreen());
            }
        }

        /// <summary>
        /// Waits 0.8 seconds behind the loading overlay. Demo players and intro players then go to
        /// the intro scene, and everyone else goes to the map that matches the current map flag.
        /// </summary>
        public IEnumerator ChangeScreen()
        {
            yield return new WaitForSeconds(0.8f);
            if (_userData.IsDemo)
            {
                SceneManager.LoadSceneAsync("IntroScene");
            }
            else if (_userData.IsIntroLevelPassed == 0)
            {
                SceneManager.LoadSceneAsync("IntroScene");
            }
            else
            {
                GotoMapScene();
            }
        }

        /// <summary>
        /// Gives the hint button back only when the player used a hint, is still on the original
        /// path and the board doesn't yet report the puzzle solved.
        /// </summary>
        public void PuzzleSolvedListener()
        {
            if (_boardController.IsOriginalPath() && !_boardController.IsPuzzleSolved && _hintButtonWasClicked)
            {
                SetHintButtonActive(true);
            }
        }

        /// <summary>
        /// Restart sequence that runs behind the loading overlay. One second later the board and
        /// player are reset, the overlay is removed and the hint prompts are checked. After another
        /// second, the intro's first tutorial arrow returns.
        /// </summary>
        private IEnumerator FadeInScreen()
        {
            yield return new WaitForSeconds(1);
            ResetBoardAndPlayer();
            _popupManager.StopLoadingScene();

            RequestHintUsage();

            yield return new WaitForSeconds(1);
            if (_userData.IsIntroLevelPassed == 0)
            {
                Debug.Log("Tutorial");
                _tutorialController.Activate(SwipeDirection.Right);
            }
        }

        /// <summary>
        /// Returns the board to its start and respawns the player. The restart counter only grows
        /// from level index 3. For example, the third restart without a spent hint makes it 3, so
        /// RequestHintUsage starts the hint glow.
        /// </summary>
        private void ResetBoardAndPlayer()
        {
            if (_userData.SelectedLevel >= 3)
            {
                _currentSessionNumber += 1;
            }

            _undoCounter = 0;
            _isHintReceived = false;
            _hintButtonWasClicked = false;
            HintGlowController.StopAnimation();
            SetHintButtonActive(true);

            _isLevelPassed = false;

            _commands.Clear();
            // A held picker is sent back to its tile before the board is restored.
            if (_playerController.HasColorPicker())
            {
                PutColorPickerBack();
            }

            _playerController.SetIsMoving(false);

            _boardController.RestoreLevel();
            _playerController.StopAnimations();
            _playerController.Respawn(_boardController.GetCurrentTile());

            // If the respawn tile is a colour hole, it is reset as well.
            if (_boardController.GetCurrentTile().IsColorHole)
            {
                _boardController.GetCurrentTile().Controller.ResetTile();
            }

            // A restart reports a loss and then a new start, and it also requests an interstitial
            // ad.
            _analyticsController.SendLevelLoseEvent(_userData.SelectedLevel, _userData.IsChristmasMap);
            _analyticsController.SendLevelStartEvent(_userData.SelectedLevel, _userData.IsChristmasMap);

            _heyzapController.ShowInterstitialAd();
        }

        /// <summary>
        /// Shared by the restart button and the end of the lose animation. It locks movement and
        /// buttons, counts a failure, shows the loading overlay and leaves the reset to
        /// FadeInScreen. Because the coroutine is started by name, renaming FadeInScreen breaks
        /// this without a compile error.
        /// </summary>
        public void RestartListener()
        {
            if (_userData.IsIntroLevelPassed == 0)
            {
                _tutorialController.Stop();
            }

            _playerController.SetIsMoving(true);
            RestartButton.GetComponent<Image>().color = disabledRestartColor;
            RestartButton.interactable = false;

            SetUndoButtonActive(false);

            RestartGlowController.StopAnimation();

            _popupManager.ShowLoadingScene(string.Empty, 0);
            StartCoroutine("FadeInScreen");

            _userData.IncrementLevelFailure();
            _analyticsController.SendLevelStartEvent(_userData.SelectedLevel, _userData.IsChristmasMap);
        }

        /// <summary>
        /// Finds the picker's home tile: the tile the player stands on, or else an active previous
        /// tile that holds a picker. The held picker is reparented there and tweened onto the
        /// placeholder with zero rotation over half a second. If neither tile qualifies, the picker
        /// is left where it is.
        /// </summary>
        private void PutColorPickerBack()
        {
            TileController tile = null;
            if (_boardController.GetCurrentTile().IsColorPicker)
            {
                tile = (TileController)_boardController.GetCurrentTile().Controller;
            }
            else if (_boardController.GetPreviousTile().Obj.activeSelf && _boardController.GetPreviousTile().IsColorPicker)
            {
                tile = (TileController)_boardController.GetPreviousTile().Controller;
            }

            if (tile != null)
            {
                GameObject colorPicker = _playerController.GetColorPicker();
                colorPicker.transform.SetParent(tile.transform);

                float animationDuration = 0.5f;

                colorPicker.transform.DOMove(tile.ColorPickerPlaceholder.transform.position, animationDuration);
                colorPicker.transform.DORotate(Vector3.zero, animationDuration);
            }
        }

        /// <summary>
        /// Loads the intro scene straight away, without the loading overlay and delay that the back
        /// button uses.
        /// </summary>
        public void HomeButtonListener()
        {
            RemoveListeners();
            SceneManager.LoadSceneAsync("IntroScene");
        }

        public void HintCloseButtonListener()
        {
            CloseHintPopup();
			SetHintButtonActive(true);
        }

        /// <summary>
        /// Closes whatever popup is current, not only the hint popup, and restores the buttons and
        /// swipes. It does nothing when no popup is shown.
        /// </summary>
        void CloseHintPopup()
        {
            if (_popupManager.IsPopupShown())
            { 
                ButtonsPanel.SetActive(true);
                _popupManager.RemoveCurrentPopup();
                AddGestureListener();
            }
        }

        /// <summary>
        /// If the rewarded video can't be started, the popup just closes. When it can,
        /// VideoWatchedListener grants the hint once the video is watched.
        /// </summary>
        public void WatchVideoListener()
        {
            if (!_heyzapController.ShowIncentivizedAd(VideoWatchedListener))
            {
                CloseHintPopup();
            }
        }

        /// <summary>
        /// With no hints left, the hint popup opens and swipes stop. Otherwise a hint is spent: for
        /// example 3 available becomes 2 on the label. The restart counter also returns to zero, so
        /// the hint prompts start counting again.
        /// </summary>
        public void HintButtonClickListener()
        {
            HintGlowController.StopAnimation();

            // The first press after the bonus grant also removes the blocker, resumes swipes and
            // takes a new screenshot.
            if (_hintBlocker.gameObject.activeSelf)
            {
                _hintBlocker.gameObject.SetActive(false);
                StartCoroutine(TakeScreenshot());
                AddGestureListener();
            }

            if (_userData.HintsAvailable == 0)
            {
                ButtonsPanel.SetActive(false);
                _popupManager.ShowPopup(_hintPopup.gameObject);
				_hintPopup.CloseListener += HintCloseButtonListener;
                _hintPopup.WatchListener += WatchVideoListener;
			
                GesturesController.SwipeListener -= AddMoveCommand;
            }
            else
            {
                StartHint();

                _userData.HintsAvailable -= 1;
                _hintsAvailableText.text = _userData.HintsAvailable.ToString();
                _currentSessionNumber = 0;
   
                _analyticsController.SendHintNormalUsedEvent(_userData.SelectedLevel, _userData.IsChristmasMap);
            }
        }

        /// <summary>
        /// Called by UserData when the hint count changes outside this scene's own flow. The label
        /// is refreshed and an open hint popup is closed.
        /// </summary>
        public void HintsUpdated(int hintsAvailable)
        {
            _hintsAvailableText.text = hintsAvailable.ToString();

            if (_hintPopup.gameObject.activeSelf)
            {
                CloseHintPopup();
            }
        }

        /// <summary>
        /// Marks the hint as requested and disables the button until PuzzleSolvedListener or a
        /// reset enables it again. It then closes any popup and asks the board to show the hint.
        /// </summary>
        private void StartHint()
        {
            _hintButtonWasClicked = true;
            SetHintButtonActive(false);
            CloseHintPopup();
            _boardController.ActivateHint();

            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(HintSound);
            }

            if (HintUsedListener != null)
            {
                HintUsedListener();
            }
        }

        /// <summary>
        /// A watched video grants one hint. The notification opt-in popup appears until the player
        /// answers it once, and a video reminder is scheduled whenever notifications are on.
        /// </summary>
        public void VideoWatchedListener()
        {
            _userData.HintsAvailable += 1;
            CloseHintPopup();

            if (!_userData.IsNotifyPopupShown)
            {
                _popupManager.ShowPopup(_notifyPopup.gameObject);
                _notifyPopup.CloseListener += CloseNotifyPopup;
                _notifyPopup.NotifyListener += NotifyListener;
            
                GesturesController.SwipeListener -= AddMoveCommand;
            }

            if (_userData.IsNotifyEnabled)
            {
                _nativesController.SetupVideoAvailableNotification();
            }

            _analyticsController.SendHintVideoUsedEvent(_userData.SelectedLevel, _userData.IsChristmasMap);
        }

        /// <summary>
        /// Accepting the opt-in turns notifications on and schedules the reminder. Both answers
        /// mark the popup as shown so it won't appear again.
        /// </summary>
        void NotifyListener()
        {
            AddGestureListener();
            _userData.IsNotifyPopupShown = true;
            _popupManager.RemoveCurrentPopup();
            _userData.IsNotifyEnabled = true;
            _nativesController.SetupVideoAvailableNotification();

            _analyticsController.SendNotifyEvent(true);
        }

        void CloseNotifyPopup()
        {
            AddGestureListener();
            _userData.IsNotifyPopupShown = true;
            _popupManager.RemoveCurrentPopup();

            _analyticsController.SendNotifyEvent(false);
        }

        /// <summary>
        /// The hint button can only be used on the Christmas map or from level index 3 up. On main
        /// levels 0 to 2 it is disabled whatever active says. The count text tint follows the
        /// button state.
        /// </summary>
        private void SetHintButtonActive(bool active)
        {
            if (_userData.IsChristmasMap || _userData.SelectedLevel >= 3)
            {
                if(active)
                {
                    HintButton.interactable = true;
                    _hintsAvailableText.color = Color.white;
                }
                else
                {
                    HintButton.interactable = false;
                    _hintsAvailableText.color = disabledRestartColor;
                }
            }
            else
            {
                HintButton.interactable = false;
                _hintsAvailableText.color = disabledRestartColor;
            }
        }

        /// <summary>
        /// Enabling needs an undoable board, fewer than MAX_UNDO_IN_SEQUENCE undos in a row, and
        /// level index 3 or more, the demo or the Christmas map. For example, after one undo
        /// _undoCounter is 1, the test 1 &lt; 1 fails, and the button stays off.
        /// </summary>
        private void SetUndoButtonActive(bool active)
        {
            if (!active)
            {
                UndoButton.interactable = false;
                return;
            }

            if (_boardController.UndoIsAvailable() && _undoCounter < MAX_UNDO_IN_SEQUENCE && (_userData.SelectedLevel >= 3 || _userData.IsDemo || _userData.IsChristmasMap))
            {
                UndoButton.interactable = true;
            }
            else
            {
                UndoButton.interactable = false;
            }
        }

        /// <summary>
        /// Offers hints to a player who keeps restarting. Swipes stay off until UseHintsListener or
        /// CloseStuckPopup runs.
        /// </summary>
        private void ShowStuckPopup()
        {
            _popupManager.ShowPopup(_stuckPopup.gameObject);
            _stuckPopup.UseListener += UseHintsListener;
            _stuckPopup.CloseListener += CloseStuckPopup;

            GesturesController.SwipeListener -= AddMoveCommand;
        }

        /// <summary>
        /// Restores swipes before spending the hint, so the zero-hint branch of
        /// HintButtonClickListener can remove them again when it opens its own popup.
        /// </summary>
        private void UseHintsListener()
        {
            _popupManager.RemoveCurrentPopup();
            AddGestureListener();
            HintButtonClickListener();
        }

        public void CloseStuckPopup()
        {
            _popupManager.RemoveCurrentPopup();
            AddGestureListener();
        }

        /// <summary>
        /// Both answers lead on to the level end popup, and the buttons panel stays hidden
        /// meanwhile.
        /// </summary>
        private void ShowRatePopup()
        {
            _popupManager.ShowPopup(_ratePopup.gameObject);
            _ratePopup.LaterListener += CloseRatePopup;
            _ratePopup.RateListener += RateListener;

            ButtonsPanel.SetActive(false);
        }

        /// <summary>
        /// Marks the game as rated so CheckIfRatePopupShouldBeShown never offers the popup again.
        /// It opens the store page and continues to the level end popup. The analytics flag is
        /// false here and true for the later answer.
        /// </summary>
        private void RateListener()
        {
            _userData.IsRated = true;
            _popupManager.RemoveCurrentPopup();
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.puzzlegame");
            ShowSharePopup();
            _analyticsController.SendRateEvent(_userData.SelectedLevel, false);
        }

        private void CloseRatePopup()
        {
            _popupManager.RemoveCurrentPopup();
            ShowSharePopup();
            _analyticsController.SendRateEvent(_userData.SelectedLevel, true);
        }

        /// <summary>
        /// On main-map level indices below 4, the rate and level end popups are skipped and
        /// NextListener runs at once. Otherwise the rate popup may come first, and either way the
        /// level end popup follows.
        /// </summary>
        public void LevelCompleteListener()
        {
            if (!_userData.IsChristmasMap && _userData.SelectedLevel < 4)
            {
                NextListener();
                return;
            }

            if (CheckIfRatePopupShouldBeShown())
            {
                ShowRatePopup();
            }
            else
            {
                ShowSharePopup();
            }
        }

        /// <summary>
        /// Offers the rate popup at level indices 10, 20 and 100, once each. The matching flag is
        /// set here, so calling this also uses up that prompt.
        /// </summary>
        private bool CheckIfRatePopupShouldBeShown()
        {
            if (_userData.IsRated)
            {
                return false;
            }

            if (!_userData.IsRateShown10 && _userData.SelectedLevel == 10)
            {
                _userData.IsRateShown10 = true;
                return true;
            }

            if (!_userData.IsRateShown20 && _userData.SelectedLevel == 20)
            {
                _userData.IsRateShown20 = true;
                return true;
            }

            if (!_userData.IsRateShown100 && _userData.SelectedLevel == 100)
            {
                _userData.IsRateShown100 = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Save copies the latest screenshot into the popup before it opens, so the popup can show
        /// the board.
        /// </summary>
        private void ShowSharePopup()
        {
            Save();
            _popupManager.ShowPopup(_levelEndScene.gameObject);
            _levelEndScene.Spin();

            _levelEndScene.NextListener += NextListener;
            _levelEndScene.ShareListener += ShareListener;
            ButtonsPanel.SetActive(false);
        }

        /// <summary>
        /// Leaves the level end popup. The player is detached from the exit tile and dropped to
        /// height 0, a loading title is chosen, and FadeOutLevelScene then picks the next board or
        /// another scene.
        /// </summary>
        private void NextListener()
        {
            _popupManager.RemoveCurrentPopup();

            _playerController.transform.parent = null;
            _playerController.transform.position -= new Vector3(0, _playerController.transform.position.y, 0);

            if (!_userData.IsChristmasMap)
            {
                // From level index 3, the title shows the prefix, the next level number and
                // LevelController's title; index 6, for example, shows the prefix, 7 and the
                // title. It stays empty when there is no title or the index is a multiple of 20. A
                // passed game goes straight to the map.
                if (_userData.SelectedLevel >= 3 && !_userData.IsGamePassed)
                {
                    string levelTitle = _levelController.GetLevelTitle();

                    if (levelTitle == null)
                    {
                        _popupManager.ShowLoadingScene(string.Empty, 0);
                    }
                    else if (_userData.SelectedLevel % 20 == 0)
                    {
                        _popupManager.ShowLoadingScene(string.Empty, 0);
                    }
                    else
                    {
                        _popupManager.ShowLoadingScene(_levelPrefix + (_userData.SelectedLevel + 1) + levelTitle, 0);
                    }
                }
                else if (_userData.IsGamePassed)
                {
                    RemoveListeners();
                    GotoMapScene();
                    return;
                }
            }

            StartCoroutine(FadeOutLevelScene());
            if (LevelPassedListener != null)
            {
                LevelPassedListener(_boardController.IsOriginalPath(), _boardController.IsBoardClean(), _boardController.GetTotalPuzzlesNumber());
            }

            // An interstitial ad is requested on every exit through here, as it is on every
            // restart.
            _heyzapController.ShowInterstitialAd();
        }

        /// <summary>
        /// Closes out a won level. Input and buttons lock, the tutorial is destroyed, the exit tile
        /// lifts with the elevator sound, and progress is written to UserData before the loading
        /// overlay appears.
        /// </summary>
        private void FinishLevel()
        {
            _commands.Clear();
            
            if (_nextTile != null)
            {
                _boardController.SetCurrentTile(_nextTile, false, false);
            }

            // The player is parented to the exit tile so it rides the lift.
            if (_boardController.GetCurrentTile() != null)
            {
                _playerController.transform.SetParent(_boardController.GetCurrentTile().Obj.transform, true);
            }

            ButtonsPanel.SetActive(false);

            SetUndoButtonActive(false);

            if (_tutorialController != null)
            {
                _tutorialController.Destroy();
                _tutorialController = null;
            }

            MapButton.interactable = false;
            HomeButton.interactable = false;
            RestartButton.interactable = false;

            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(ElevatorSound);
            }

            _boardController.LiftExitTile();

            if (_isHintReceived)
            {
                _userData.SetBoardHintReceived(_userData.SelectedLevel);
            }
            _analyticsController.SendLevelWinEvent(_userData.SelectedLevel, _userData.IsChristmasMap);

            // The intro only flips its flag. On the Christmas map the next Christmas level is
            // selected, or the pack is marked passed. On the main map the last level marks the
            // game passed and stops early; otherwise SelectedLevel goes from 4 to 5, say, and
            // LastLevel rises to 5 if it was lower.
            if (_userData.IsIntroLevelPassed == 0)
            {
                _userData.IsIntroLevelPassed = 1;
            }
            else if(_userData.IsChristmasMap)
            {
                if (!_levelController.IsLastLevel)
                {
                    _userData.SelectedChristmasLevel += 1;

                    if (_userData.LastChristmasLevel < _userData.SelectedChristmasLevel)
                    {
                        _userData.LastChristmasLevel = _userData.SelectedChristmasLevel;
                    }
                }
                else
                {
                    _userData.IsChristmasPackPassed = true;
                }
            }
            else
            {
                if (_levelController.IsLastLevel)
                {
                    _userData.IsGamePassed = true;                  
                    _popupManager.ShowLoadingScene(string.Empty, 0.5f);
                    return;
                }

                _userData.SelectedLevel += 1;

                if (_userData.LastLevel < _userData.SelectedLevel)
                {
                    _userData.LastLevel = _userData.SelectedLevel;
                    // A completion is tracked only when the level is reached for the first time.
                    _wizzoController.TrackAction(Wizzo.ACTION.LEVELCOMPLETE);
                }
            }

            // Only early main-map levels get a title here. After finishing index 1 the new index
            // is 2, and the overlay shows the prefix and 3. From index 3 the title is left empty
            // here, and the intro shows none.
            string levelTitleString = string.Empty;

            if (!_userData.IsChristmasMap)
            {
                if (_userData.SelectedLevel < 3)
                {
                    levelTitleString = _levelPrefix + (_userData.SelectedLevel + 1);
                    if (_userData.IsIntroLevelPassed == 0)
                    {
                        levelTitleString = string.Empty;
                    }
                    _popupManager.ShowLoadingScene(levelTitleString, 1.3f);
                }
                else
                {
                    _popupManager.ShowLoadingScene(levelTitleString, 1.3f);
                }
            }
            else
            {
                _popupManager.ShowLoadingScene(string.Empty, 1.3f);
            }
        }

        /// <summary>
        /// ChristmasPackListener invokes this by name, so renaming it breaks that delayed call
        /// without a compile error.
        /// </summary>
        private void GotoMapScene()
        {
            if(_userData.IsChristmasMap)
            {
				SceneManager.LoadSceneAsync("ChristmasMapScene");
            }
            else
            {
				SceneManager.LoadSceneAsync("MapScene");
            }
        }

        /// <summary>
        /// One second after the level ends, the player idles at ground level. On the main map,
        /// every twentieth index (20, 40 and so on) returns to the map, the same boundary where
        /// SetBackground changes theme; otherwise the next board is built while levels remain. On
        /// the Christmas map, the free tier stops one past the last free level unless the player is
        /// premium or deprecated, and a passed pack returns to the map.
        /// </summary>
        public IEnumerator FadeOutLevelScene()
        {
            Debug.Log("FadeOutLevelScene");
            yield return new WaitForSeconds(1f);

            _playerController.transform.parent = null;
            _playerController.transform.position -= new Vector3(0, _playerController.transform.position.y, 0);
            _playerController.PlayIdleAnimation();

            ButtonsPanel.SetActive(true);

            if (!_userData.IsChristmasMap)
            {
                if (_userData.SelectedLevel % 20 == 0 && !_userData.IsDemo)
                {
                    RemoveListeners();
                    if (_userData.IsDemo)
                    {
                        SceneManager.LoadSceneAsync("IntroScene");
                    }
                    else
                    {
                        GotoMapScene();
                    }
                }
                else if (_userData.SelectedLevel < _levelController.TotalLevels)
                {
                    GoToNextLevel();
                }
            }
            else
            {
                if (!_userData.IsPremium && _userData.LastChristmasLevel == UserData.LAST_FREE_CHRISTMAS_LEVEL_NUMBER + 1 && !_userData.IsDeprecated)
                {
                    RemoveListeners();
                    GotoMapScene();
                }
                else if (_userData.IsChristmasPackPassed)
                {
                    RemoveListeners();
                    GotoMapScene();
                }
                else
                {
                    GoToNextLevel();
                }
            }
        }

        /// <summary>
        /// Builds the next level inside this scene. The queue is cleared, the decor replaced, a new
        /// board created and the player turned to a fixed facing. Two one-off popups can follow,
        /// the free hints at level index 3 and the Christmas pack offer at CHRISTMAS_POPUP_LEVEL,
        /// and both pause swipes.
        /// </summary>
        private void GoToNextLevel()
        {
            _commands.Clear();
            Destroy(_houses);
            CreateBoard(_levelController.GetCurrentLevel());
            CreateHouses();
            
            _playerController.SetIsMoving(true);
            _playerController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 270, 0));

            if (_userData.SelectedLevel == 3 && !_userData.GotBonusHint && !_userData.IsDemo)
            {
                _freeHintsAmount = 3;
                ButtonsPanel.SetActive(false);
                _popupManager.ShowPopup(_useHintPopup.gameObject);         
                _useHintPopup.SetHintsAmount(_freeHintsAmount);
                _useHintPopup.UseListener += GetBonusHintListener;
                GesturesController.SwipeListener -= AddMoveCommand;
            }

            if (!_userData.IsChristmasPopupShown && _userData.SelectedLevel == UserData.CHRISTMAS_POPUP_LEVEL)
            {
                GesturesController.SwipeListener -= AddMoveCommand;
                _userData.IsChristmasPopupShown = true;
                _popupManager.ShowChristmasPopup();
                _popupManager.ChristmasPackListener += ChristmasPackListener;
                _popupManager.ChristmasCloseListener += AddGestureListener;
            }

            _popupManager.StopLoadingScene();
        }

        /// <summary>
        /// Skips play and runs the level win path straight away.
        /// </summary>
        public void SimulateLevelWin()
        {
            FinishLevel();
        }

        /// <summary>
        /// Switches the saved map flag to the Christmas map, removes listeners and loads that map
        /// one second later, behind the loading overlay.
        /// </summary>
        private void ChristmasPackListener()
        {
            _popupManager.ShowLoadingScene("Christmas Pack", 0f);
            _userData.IsChristmasMap = true;            
            RemoveListeners();

            Invoke("GotoMapScene", 1f);
        }

        /// <summary>
        /// Accepts the bonus. It closes the popup, tweens the bulb toward the hint button, adds
        /// _freeHintsAmount hints (0 becomes 3, for example) and raises the hint blocker. Swipes
        /// come back only when the hint button is pressed, through HintButtonClickListener.
        /// </summary>
        public void GetBonusHintListener()
        {
            ButtonsPanel.SetActive(true);

            if (_popupManager.IsPopupShown())
            {
                _popupManager.RemoveCurrentPopup();
            }

            _useHintPopup.TweenBulb(RemoveBulbImage, HintButton.GetComponent<RectTransform>().anchoredPosition, HintButton.transform.parent);
            _userData.GotBonusHint = true;
            _userData.HintsAvailable += _freeHintsAmount;
            SetHintButtonActive(true);
            _hintsAvailableText.text = _userData.HintsAvailable.ToString();
            _hintBlocker.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs when the bulb tween ends. It hides the bulb, enables the hint button and starts its
        /// glow to point the player at it.
        /// </summary>
        public void RemoveBulbImage()
        {
            _useHintPopup.BulbImage.gameObject.SetActive(false);
            SetHintButtonActive(true);
            HintGlowController.StartAnimation();
        }

        /// <summary>
        /// Starts a teleport from the player's current spot. Movement locks, the particle effect
        /// replays 0.6 units above the player and the sound plays, then TeleportDelayCoroutine
        /// completes the jump. Deactivating the effect before moving it restarts it cleanly.
        /// </summary>
        public void TeleportEventListener(TileVO tile)
        {
            _playerController.SetIsMoving(true);
            TeleportParticle.SetActive(false);
            TeleportParticle.transform.position = _playerController.transform.position + new Vector3(0, 0.6f, 0);
            TeleportParticle.SetActive(true);

            ParticleSystem[] particles = TeleportParticle.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem particle in particles)
            {
                particle.Play();
            }

           StartCoroutine(TeleportDelayCoroutine(tile));

            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(TeleportSound);
            }
        }

        /// <summary>
        /// Shrinks the player over 0.2 seconds and waits 0.3 seconds so the shrink has finished.
        /// The effect and the player then move to tile, and the player grows back. During undo the
        /// backward walk continues from the arrival tile; otherwise movement unlocks and the queue
        /// resumes.
        /// </summary>
        private IEnumerator TeleportDelayCoroutine(TileVO tile)
        {
            _playerController.transform.DOScale(0f, 0.2f);
            yield return new WaitForSeconds(0.3f);

            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(TeleportSound);
            }

            TeleportParticle.SetActive(false);
            TeleportParticle.transform.position = tile.Obj.transform.position + new Vector3(0, 0.6f, 0);
            TeleportParticle.SetActive(true);
            
            foreach (ParticleSystem particle in TeleportParticle.GetComponentsInChildren<ParticleSystem>())
            {
                particle.Play();
            }

            _playerController.transform.DOScale(1f, 0.2f);
            _playerController.PlayIdleAnimation();
            _playerController.UpdatePosition(tile);

            if (_isUndo)
            {
                _boardController.SetCurrentTile(tile, false, true);

                SwipeDirection direction = _boardController.GetDirectionByTiles(_boardController.GetCurrentTile(),
                _boardController.GetPreviousTile());

                _nextTile = _boardController.GetPreviousTile();
                _playerController.Undo(_nextTile, direction, _boardController.GetCurrentTile());
            }
            else
            {
                _boardController.SetCurrentTile(tile, false, false);
                _playerController.SetIsMoving(false);
                ExecuteNextCommandIfPossible();
            }
        }

        /// <summary>
        /// A slide tile repeats the move. The command that just ran goes back to the front of the
        /// queue, so the player keeps going in the same direction ahead of any later swipes.
        /// </summary>
        public void SlideListener()
        {
            _commands.Insert(0, _currentCommand);
            ExecuteNextCommandIfPossible();
        }

        public void RestoreBoardCompleteListener()
        {
        }

        public void DestroyLevelCompleteListener()
        {
            
        }

        /// <summary>
        /// End of the start tile lift begun in CreateBoard. Hint prompts are checked, and the
        /// screenshot is taken unless a popup covers the board. The intro arrow starts, the map and
        /// home buttons enable, and the player is released and detached from the tile.
        /// </summary>
        public void StartTileAnimationFinished()
        {
            RequestHintUsage();

            if (!_useHintPopup.gameObject.activeSelf && !_newMechanics1Popup.gameObject.activeSelf && !_newMechanics2Popup.gameObject.activeSelf)
            {
                StartCoroutine(TakeScreenshot());
            }

            if (_userData.IsIntroLevelPassed == 0)
            {
                _tutorialController.Activate(SwipeDirection.Right);
            }

            if (!_useHintPopup.gameObject.activeSelf)
            {
                ButtonsPanel.SetActive(true);
            }
            MapButton.interactable = true;
            HomeButton.interactable = true;
            _playerController.SetIsMoving(false);
            _playerController.transform.parent = null;
        }

        /// <summary>
        /// Periodic hint prompts keyed on the restart count. The glow shows at 3, 7, 11 and every 4
        /// after that. The stuck popup shows at 5, 11, 17 and every 6 after that, so 11 triggers
        /// both.
        /// </summary>
        private void RequestHintUsage()
        {
            if (_currentSessionNumber % 4 == 3)
            {
                HintGlowController.StartAnimation();
            }

            if (_currentSessionNumber % 6 == 5)
            {
                ShowStuckPopup();
            }
        }

        /// <summary>
        /// Renders the main camera into a 640 by 640 render texture after a 0.01 second wait, with
        /// the buttons and player hidden for that one frame. Save later reads the result for the
        /// level end popup.
        /// </summary>
        private IEnumerator TakeScreenshot()
        {
            int width = 640;
            int height = 640;

            yield return new WaitForSeconds(0.01f);
            
            // The previous screenshot is replaced, so its render texture is freed first.
            if (currentRT != null)
            {
                Destroy(currentRT);
            }
            currentRT = new RenderTexture(width, height, 24);

            ButtonsPanel.SetActive(false);
            _playerController.gameObject.SetActive(false);

            Camera.main.targetTexture = currentRT;
            Camera.main.Render();
            Camera.main.targetTexture = null;

            _playerController.gameObject.SetActive(true);
            ButtonsPanel.SetActive(true);
        }

        /// <summary>
        /// Copies currentRT into a new 640 by 640 texture and hands it to the level end popup. It
        /// relies on TakeScreenshot having already filled currentRT.
        /// </summary>
        void Save()
        {
            int width = 640;
            int height = 640;

            Texture2D result = new Texture2D(width, height, TextureFormat.RGB24, false);

            // Read screen contents into the texture
            RenderTexture.active = currentRT;
            result.ReadPixels(new Rect(0, 0, width, height), 0, 0);

            _levelEndScene.SetTexture(result);
        }

        public void ShareListener()
        {
            _analyticsController.SendShareEvent(_userData.SelectedLevel, _userData.IsChristmasMap);
            if (NativeShareListener != null)
            {
                NativeShareListener();
            }
        }

        #region Promo

        /// <summary>
        /// When amount is 10 or 25, deprecated users see the remove-ads popup, and swipes stop
        /// until they buy or close it.
        /// </summary>
        public void InterstitialClosedListener(int amount)
        {
            if (amount == 10 || amount == 25)
            {
                if (_userData.IsDeprecated)
                {
                    _popupManager.ShowPopup(_removeAdsPopup.gameObject);
                    _removeAdsPopup.RemoveAdsListener += RemoveAdsListener;
                    _removeAdsPopup.CloseListener += CloseSimplePopup;

                    GesturesController.SwipeListener -= AddMoveCommand;
                }
            }
        }

        /// <summary>
        /// Starts the remove-ads purchase after closing the popup, then resumes swipes.
        /// </summary>
        public void RemoveAdsListener()
        {     
            _popupManager.RemoveCurrentPopup();
            _storeController.BuyRemoveAdsProduct(false);
            AddGestureListener();
        }

        public void CloseSimplePopup()
        {
            _popupManager.RemoveCurrentPopup();
            AddGestureListener();
        }

        /// <summary>
        /// Subscribed in Awake to UserData's level failure event. At amounts 10, 20 and 30 the
        /// cross promo shows, unless it was already clicked.
        /// </summary>
        public void CheckForCrossPromo(int amount)
        {
            if (amount == 10 || amount == 20 || amount == 30)
            {
                if (!_userData.IsPromoClicked)
                {
                    _popupManager.ShowCrossPromo();
                }
            }
        }

        #endregion

        /// <summary>
        /// Removing before adding keeps a single subscription, so any popup close can call this
        /// without doubling swipe handling.
        /// </summary>
        void AddGestureListener()
        {
            GesturesController.SwipeListener -= AddMoveCommand;
            GesturesController.SwipeListener += AddMoveCommand;
        }
    }
}
