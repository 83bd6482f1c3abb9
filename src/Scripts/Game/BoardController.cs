/*
 * Builds a tile board from a LevelVO and keeps the player's walk across it as an ordered history,
 * handling forward moves, undo, colour-ball shots and hints. CreateLevel must run first, because
 * every other method reads the grid, the id map, the start tile or the finish controller that it
 * fills in. Tile and exit controllers report triggers through events that this class subscribes to
 * in CreateTile and forwards through its own public events. SetCorrectPathIds walks the level's
 * solution links once to record the expected tile ids and split them into hint segments.
 * SetCurrentTile then compares each step against those ids, and ActivateHint starts a coroutine
 * that sends particles along the current segment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Assets.Scripts.Game.VO;
using System;
using Assets.Scripts;
using Assets.Scripts.Game;

namespace Scripts.Game
{
    /// <summary>
    /// Awake needs an AudioSource on the same GameObject and a UserData object in the scene;
    /// FindObjectOfType returns null when none exists, and reading IsSoundEnabled from it would
    /// then throw.
    /// </summary>
    public class BoardController : MonoBehaviour
    {
        /// <summary>
        /// Prefab instantiated for every non-finish tile; it must carry a TileController, because
        /// CreateTile fetches it and casts through that type elsewhere.
        /// </summary>
        public GameObject TileGameObject;
        /// <summary>
        /// Prefab for the finish tile; it must carry an ExitTileController with a Column object
        /// that has a Renderer.
        /// </summary>
        public GameObject ExitTileGameObject;

        private LevelVO _levelVO;
        /// <summary>
        /// Every tile keyed by its Id; Dictionary.Add in CreateTile throws if two tiles share an
        /// Id.
        /// </summary>
        private Dictionary<int, TileVO> _levelTileMap;
        /// <summary>
        /// Grid indexed [X, Y] and sized Width by Height; a null cell has no tile, and a tile whose
        /// coordinates fall outside this size makes CreateTile throw.
        /// </summary>
        private TileVO[,] _tiles;
        /// <summary>
        /// History of visited tiles: index 0 is the start tile and the last entry is always
        /// _currentTile, because AppendTileToList writes both together.
        /// </summary>
        private List<TileVO> _tilesStepList;
        private ExitTileController _finishTileController;
        private TileVO _startTile;

        private TileVO _currentTile;

        private GameObject _levelContainer;
        /// <summary>
        /// Stays true while every step matches _correctPathIds at the same index; once false it
        /// stays false, even after undoing back onto the path, until CreateLevel or RestoreLevel
        /// sets it again.
        /// </summary>
        private Boolean _isOriginalPath = false;
        /// <summary>
        /// Number of colour-hole tiles counted in CreateTile, passed to the exit controller and
        /// compared against _currentPuzzle.
        /// </summary>
        private int _totalPuzzles = 0;
        private int _totalHintChunks = 0;
        /// <summary>
        /// Index into _hintPathList used by SetHintTiles; it rises in SolvePuzzle and when a shot
        /// ball stops on a normal tile.
        /// </summary>
        private int _currentHint = 0;
        private int _currentPuzzle = 0;

        public AudioClip TileDownSound;
        public AudioClip ExitLiftSound;
        public AudioClip ShootShaibaSound;
        public GameObject HintParticle;

        private AudioSource _audioSource;
        private Boolean _isSoundEnabled;

        private List<TileVO> _teleportTiles;
        private bool _isHintEnabled;
        /// <summary>
        /// Expected tile Id for each step number, with the start tile at index 0, so
        /// _currentStepNumber indexes it directly.
        /// </summary>
        private List<int> _correctPathIds;
        /// <summary>
        /// Particles that are alive; the list is recreated each time CreateHintParticles starts,
        /// and RemoveParticle drops each one when its path tween completes.
        /// </summary>
        private List<GameObject> _hintParticles;
        /// <summary>
        /// Moves taken since the start; it goes up on a forward step and down on an undo, and it
        /// indexes _correctPathIds.
        /// </summary>
        private int _currentStepNumber;

        public event DestroyLevelComplete DestroyLevelCompleteListener;
        public event PreviousTileActivatedAction PreviousTileActivatedListener;
        public event RestoreBoardComplete RestoreBoardCompleteListener;
        public event LevelComplete LevelCompleteListener;
        public event SlideEvent SlideListener;
        public event HintReceivedAction HintReceivedListener;
        public event TeleportEvent TeleportEventListener;
        public event StartTileLiftComplete StartTileLiftCompleteListener;
        public event PuzzleSolvedAction PuzzleSolvedListener;

        public delegate void DestroyLevelComplete();
        public delegate void RestoreBoardComplete();
        public delegate void LevelComplete();
        public delegate void SlideEvent();
        public delegate void HintReceivedAction();
        public delegate void TeleportEvent(TileVO tile);
        public delegate void StartTileLiftComplete();
        public delegate void PuzzleSolvedAction();
        public delegate void PreviousTileActivatedAction();

        public bool IsPuzzleSolved
        {
            // Also true on a level with no colour holes, since both counters are then 0.
            get { return _currentPuzzle == _totalPuzzles; }
        }

        public bool IsOriginalPath()
        {
            return _isOriginalPath;
        }

        void Awake()
        {
            _correctPathIds = new List<int>();
            // The sound setting is copied once here, so a later change in UserData is not seen
            // until the component wakes again.
            _isSoundEnabled = FindObjectOfType<UserData>().IsSoundEnabled;
            _audioSource = GetComponent<AudioSource>();
            _tilesStepList = new List<TileVO>();
        }

        public int StepNumber { get { return _currentStepNumber; } }

        /// <summary>
        /// Only clears the flag: the coroutine ends at its next loop check, up to a second later,
        /// and particles already moving finish their paths.
        /// </summary>
        void StopHintAnimation()
        {
            _isHintEnabled = false;
        }

        /// <summary>
        /// Resets all per-level counters and rebuilds the board under a new container object. Tiles
        /// are created in level order, and the Start tile sets _currentTile as it is created.
        /// </summary>
        public void CreateLevel(LevelVO levelVO)
        {
            _isOriginalPath = true;
            _levelVO = levelVO;

            _currentStepNumber = 0;
            _levelContainer = new GameObject();
            _levelContainer.name = "BoardContainer";
            // The container is turned -45 degrees about Y; every tile is parented to it, so
            // destroying it in DestroyLevel removes the whole board.
            _levelContainer.transform.rotation = Quaternion.Euler(0, -45, 0);
            _currentHint = 0;
            _currentPuzzle = 0;
            _totalPuzzles = 0;
            _isHintEnabled = false;
            _tiles = new TileVO[_levelVO.Width, _levelVO.Height];
            _levelTileMap = new Dictionary<int, TileVO>();
            // Cleared before tiles are created, so the Start tile appended by CreateTile becomes
            // entry 0.
            _tilesStepList.Clear();
            _correctPathIds.Clear();
            _teleportTiles = new List<TileVO>();
            foreach (TileVO tileVO in _levelVO.Tiles)
            {
                CreateTile(tileVO);
            }
            // Runs only after all tiles exist, because it looks up each teleport's partner by Id
            // in _levelTileMap.
            SetTeleportTileColors();
            // Reads _currentTile, so the level must contain a Start tile; hint and path tracking
            // are built only when that tile has solution links.
            if (_currentTile.NextSolutionTileVOList != null)
            {
                SetCorrectPathIds();
            }
            // Needs a Finish tile, since _finishTileController is set only in CreateTile's finish
            // branch.
            _finishTileController.SetTotalPuzzles(_totalPuzzles);
        }

        public void DestroyLevel()
        {
            // Deactivates every tile except the finish, then destroys the container and every tile
            // parented under it; Unity carries out the Destroy at the end of the frame.
            StopHintAnimation();
            foreach (TileVO tileVO in _levelTileMap.Values)
            {
                if (tileVO.Type != TileType.Finish)
                {
                    tileVO.Controller.Deactivate();
                }
            }
            Destroy(_levelContainer.gameObject);
        }

        /// <summary>
        /// Set from outside; Undo moves this ball back onto the current tile and reads its tile
        /// field, which ShootColorBall fills in.
        /// </summary>
        private ColorBallVO _currentColorBall;

        public void SetCurrentColorBall(ColorBallVO colorBall)
        {
            _currentColorBall = colorBall;
        }

        /// <summary>
        /// Rolls the ball on tile in direction across consecutive tiles that are active, ball-free,
        /// and Normal, Empty or marked IsNormalTile, counting them. finalTile starts as the first
        /// neighbour, so when the loop never runs the ball targets that neighbour directly.
        /// </summary>
        public void ShootColorBall(TileVO tile, SwipeDirection direction)
        {
            // The move and the shot sound both wait startDelay; travel time is 0.2 s plus 0.15 s
            // per passed tile, so three passed tiles give 0.65 s.
            const float startDelay = 0.4f;
            float delay = 0.2f;
            ColorBallVO colorBallVO = tile.Controller.GetColorBall();
            TileVO nextTile = GetNextTile(tile, direction);
            TileVO finalTile = nextTile;
            int count = 0;
            while (nextTile != null && nextTile.Controller.IsActive() && (nextTile.Type == TileType.Normal || nextTile.Type == TileType.Empty || nextTile.IsNormalTile) && nextTile.Controller.GetColorBall() == null)
            {
                count++;
                finalTile = nextTile;
                nextTile = GetNextTile(nextTile, direction);

            }
            // Invoke calls the method by its name string, so renaming PlayShootSound stops the
            // sound without any compile error.
            Invoke("PlayShootSound", startDelay);
            // A colour hole is matched when its Type equals the ball's Color. This branch changes
            // neither hint nor puzzle counters; those change in SolvePuzzle, which CreateTile
            // subscribes to each colour hole's PuzzleSolvedListener.
            if (nextTile != null && nextTile.IsColorHole && nextTile.Type == colorBallVO.Color)
            {
                // Both the source tile and the hole are cleared of the ball before the tween, so
                // neighbour checks made during the flight see neither as holding it.
                finalTile = nextTile;
                ((TileController)tile.Controller).SetColorBall(null);
                ((TileController)finalTile.Controller).SetColorBall(null);
                colorBallVO.gameObject.transform.DOMove(finalTile.Obj.transform.position, delay + 0.15f * count).SetEase(Ease.OutExpo).SetDelay(startDelay).OnComplete(() => { PutColorBallInHole(colorBallVO, finalTile.Controller); });
            }
            else
            {
                // The spin started here is stopped in the move's OnComplete.
                colorBallVO.gameObject.GetComponent<RotateController>().Rotate();
                // Marking the vacated tile normal lets later shots and CheckForNeighbourColorBall
                // treat it as passable.
                tile.IsNormalTile = true;
                ((TileController)tile.Controller).SetColorBall(null);
                colorBallVO.gameObject.transform.DOMove(finalTile.Obj.transform.position, delay + 0.15f * count).SetEase(Ease.OutCirc).SetDelay(startDelay).OnComplete(() => { colorBallVO.gameObject.GetComponent<RotateController>().Stop(); });
                ((TileController)finalTile.Controller).SetColorBall(colorBallVO);
                // The tile it stopped on is kept on the ball so that Undo can find and clear it.
                colorBallVO.tile = finalTile;
                // Stopping by name works only because ActivateHint starts the coroutine with the
                // same string.
                StopCoroutine("CreateHintParticles");
                _isHintEnabled = false;

                // A ball that stops on a normal tile advances the hint index just as a solved hole
                // does, so the next hint segment is used.
                _currentHint++;
                if (PuzzleSolvedListener != null)
                {
                    PuzzleSolvedListener.Invoke();
                }

            }
        }

        void PlayShootSound()
        {
            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(ShootShaibaSound);
            }
        }

        /// <summary>
        /// Sinks the ball to Y = -1 over 0.2 s and destroys it afterwards. The hole is marked
        /// normal so later moves and shots treat it as passable ground, and its particle is removed
        /// over the same 0.2 s.
        /// </summary>
        private void PutColorBallInHole(ColorBallVO colorBall, ITileController holeTileController)
        {
            colorBall.gameObject.GetComponent<RotateController>().Stop();
            colorBall.gameObject.transform.DOMoveY(-1f, 0.2f).OnComplete(() => { Destroy(colorBall.gameObject); });
            ((TileController)holeTileController).GetModel().IsNormalTile = true;
            ((TileController)holeTileController).RemoveParticle(0.2f, false);
        }

        /// <summary>
        /// Looks for a ball on a tile next to the current tile with a usable cell beyond it,
        /// checking Left, Right, Down and Up in that order and returning the first match. The far
        /// tile must be active and either passable (Normal, Empty or IsNormalTile) or a colour hole
        /// of the ball's colour. For example, with the current tile at (3,2), a ball at (2,2) and
        /// an active Normal tile at (1,2), it returns Left.
        /// </summary>
        public bool CheckForNeighbourColorBall(out SwipeDirection direction)
        {
            TileVO currentTileVO = _currentTile;
            // The bounds and null tests come first in each && chain, so the later array reads
            // cannot go out of range.
            if (currentTileVO.X - 1 >= 0 && _tiles[currentTileVO.X - 1, currentTileVO.Y] != null && _tiles[currentTileVO.X - 1, currentTileVO.Y].Controller.GetColorBall() != null && currentTileVO.X - 2 >= 0 && _tiles[currentTileVO.X - 2, currentTileVO.Y] != null && (
                (_tiles[currentTileVO.X - 2, currentTileVO.Y].Type == TileType.Normal || _tiles[currentTileVO.X - 2, currentTileVO.Y].Type == TileType.Empty || _tiles[currentTileVO.X - 2, currentTileVO.Y].IsNormalTile) ||
                (_tiles[currentTileVO.X - 2, currentTileVO.Y].IsColorHole && _tiles[currentTileVO.X - 2, currentTileVO.Y].Type == _tiles[currentTileVO.X - 1, currentTileVO.Y].Controller.GetColorBall().Color)))
            {
                if (_tiles[currentTileVO.X - 2, currentTileVO.Y].Controller.IsActive())
                {
                    direction = SwipeDirection.Left;
                    return true;
                }
            }
            if (currentTileVO.X + 1 < _levelVO.Width && _tiles[currentTileVO.X + 1, currentTileVO.Y] != null && _tiles[currentTileVO.X + 1, currentTileVO.Y].Controller.GetColorBall() != null && currentTileVO.X + 2 < _levelVO.Width && _tiles[currentTileVO.X + 2, currentTileVO.Y] != null && (
                (_tiles[currentTileVO.X + 2, currentTileVO.Y].Type == TileType.Normal || _tiles[currentTileVO.X + 2, currentTileVO.Y].Type == TileType.Empty || _tiles[currentTileVO.X + 2, currentTileVO.Y].IsNormalTile) ||
                (_tiles[currentTileVO.X + 2, currentTileVO.Y].IsColorHole && _tiles[currentTileVO.X + 2, currentTileVO.Y].Type == _tiles[currentTileVO.X + 1, currentTileVO.Y].Controller.GetColorBall().Color)))
            {
                if (_tiles[currentTileVO.X + 2, currentTileVO.Y].Controller.IsActive())
                {
                    direction = SwipeDirection.Right;
                    return true;
                }
            }
            // Down is Y - 1 and Up is Y + 1, matching the offsets in GetNextTile.
            if (currentTileVO.Y - 1 >= 0 && _tiles[currentTileVO.X, currentTileVO.Y - 1] != null && _tiles[currentTileVO.X, currentTileVO.Y - 1].Controller.GetColorBall() != null && currentTileVO.Y - 2 >= 0 && _tiles[currentTileVO.X, currentTileVO.Y - 2] != null && (
                (_tiles[currentTileVO.X, currentTileVO.Y - 2].Type == TileType.Normal || _tiles[currentTileVO.X, currentTileVO.Y - 2].Type == TileType.Empty || _tiles[currentTileVO.X, currentTileVO.Y - 2].IsNormalTile) ||
                (_tiles[currentTileVO.X, currentTileVO.Y - 2].IsColorHole && _tiles[currentTileVO.X, currentTileVO.Y - 2].Type == _tiles[currentTileVO.X, currentTileVO.Y - 1].Controller.GetColorBall().Color)))
            {
                if (_tiles[currentTileVO.X, currentTileVO.Y - 2].Controller.IsActive())
                {
                    direction = SwipeDirection.Down;
                    return true;
                }
            }
            if (currentTileVO.Y + 1 < _levelVO.Height && _tiles[currentTileVO.X, currentTileVO.Y + 1] != null && _tiles[currentTileVO.X, currentTileVO.Y + 1].Controller.GetColorBall() != null && currentTileVO.Y + 2 < _levelVO.Height && _tiles[currentTileVO.X, currentTileVO.Y + 2] != null && (
                (_tiles[currentTileVO.X, currentTileVO.Y + 2].Type == TileType.Normal || _tiles[currentTileVO.X, currentTileVO.Y + 2].Type == TileType.Empty || _tiles[currentTileVO.X, currentTileVO.Y + 2].IsNormalTile) ||
                (_tiles[currentTileVO.X, currentTileVO.Y + 2].IsColorHole && _tiles[currentTileVO.X, currentTileVO.Y + 2].Type == _tiles[currentTileVO.X, currentTileVO.Y + 1].Controller.GetColorBall().Color)))
            {
                if (_tiles[currentTileVO.X, currentTileVO.Y + 2].Controller.IsActive())
                {
                    direction = SwipeDirection.Up;
                    return true;
                }
            }
            direction = SwipeDirection.None;
            return false;
        }

        /// <summary>
        /// Returns the board to its starting state without creating objects again. Tiles are reset,
        /// hint particles are removed and the history is cut back to the start tile; _totalPuzzles
        /// and the solution data stay as they are.
        /// </summary>
        public void RestoreLevel()
        {
            _currentStepNumber = 0;
            StopHintAnimation();
            foreach (TileVO tileVO in _levelTileMap.Values)
            {
                if (tileVO.Type == TileType.Finish)
                {
                    tileVO.Obj.GetComponent<ExitTileController>().RestoreTile();
                }
                else
                {
                    tileVO.Controller.ResetTile();
                }
            }
            if (_hintParticles != null)
            {
                foreach (GameObject particle in _hintParticles)
                {
                    if (particle != null)
                    {
                        // Killing without completing keeps the OnComplete callback,
                        // RemoveParticle, from running; that callback would remove items from
                        // _hintParticles while this foreach is still reading it.
                        particle.transform.DOKill(false);
                        UnityEngine.Object.Destroy(particle);
                    }
                }
                _hintParticles.Clear();

            }
            _tilesStepList.Clear();
            AppendTileToList(_startTile);
            _finishTileController.RestoreTile();
            _currentHint = 0;
            _currentPuzzle = 0;
            _isOriginalPath = true;
            // Teleport colours are applied again after every tile has been reset.
            SetTeleportTileColors();
        }

        /// <summary>
        /// Every push onto the history goes through here, so _currentTile always equals the last
        /// entry.
        /// </summary>
        private void AppendTileToList(TileVO tile)
        {
            _currentTile = tile;
            _tilesStepList.Add(tile);
        }

        /// <summary>
        /// Raises the same RestoreBoardComplete event as onBridgeActivate.
        /// </summary>
        public void onActivate()
        {
            if (RestoreBoardCompleteListener != null)
            {
                RestoreBoardCompleteListener();
            }
        }

        public int GetTotalPuzzlesNumber()
        {
            return _totalPuzzles;
        }

        /// <summary>
        /// Tiles other than the finish share TileGameObject, and their Type decides which trigger
        /// this class subscribes to. Colour holes are counted separately through the IsColorHole
        /// flag, because a hole's Type carries its colour. Both branches register the tile in the
        /// grid and in the id map.
        /// </summary>
        private void CreateTile(TileVO tile)
        {
            if (tile.Type != TileType.Finish)
            {
                GameObject tileInstance = UnityEngine.Object.Instantiate(TileGameObject);
                TileController tileController = tileInstance.GetComponent<TileController>();
                tileInstance.transform.SetParent(_levelContainer.transform);
                tile.Obj = tileInstance;
                tile.Controller = tileController;

                tileController.SetModel(tile);
                switch (tile.Type)
                {
                    case TileType.Start:
                        _startTile = tile;
                        // The Start tile is pushed onto the history as it is created, so
                        // _currentTile is set before CreateLevel reads it.
                        AppendTileToList(_startTile);
                        break;
                    case TileType.Slide:
                        tileController.SlideTriggerListener += SlideTriggerListener;
                        break;
                    case TileType.HintCollect:
                        tileController.HintCollectTriggerListener += HintCollectTriggerListener;
                        break;
                    case TileType.Bridge:
                        tileController.BridgeTriggerListener += BridgeTriggerListener;
                        break;
                    case TileType.Teleport:
                        _teleportTiles.Add(tile);
                        tileController.TeleportTriggerListener += TeleportTriggerListener;
                        break;
                }
                if (tile.IsColorHole)
                {
                    _totalPuzzles++;
                    tileController.PuzzleSolvedListener += SolvePuzzle;
                }
            }
            else
            {
                GameObject tileInstance = UnityEngine.Object.Instantiate(ExitTileGameObject);
                GameObject exitColumn = tileInstance.GetComponent<ExitTileController>().Column;
                exitColumn.GetComponent<Renderer>().material = TileController.ColumnMaterial;
                tileInstance.transform.SetParent(_levelContainer.transform);
                // Only the finish tile is placed here, at local (X, 0, Y) inside the rotated
                // container.
                tileInstance.transform.localPosition = new Vector3(tile.X, 0f, tile.Y);
                tile.Obj = tileInstance;
                _finishTileController = tileInstance.GetComponent<ExitTileController>();
                _finishTileController.SetTexture(TileController.FinishMaterial, TileController.FinishBlockMaterial);
                // Reaching the exit is reported through the exit controller's LiftUpListener and
                // then forwarded as LevelComplete.
                _finishTileController.LiftUpListener += FinishTriggerListener;
                tile.Controller = _finishTileController;
            }
            _tiles[tile.X, tile.Y] = tile;
            _levelTileMap.Add(tile.Id, tile);
        }

        /// <summary>
        /// When isUndo is true, the passed tile is ignored: the last step is dropped and the
        /// previous one becomes current and the step counter falls; otherwise it rises. Playing the
        /// sound comes first.
        /// </summary>
        public void SetCurrentTile(TileVO tile, bool execute, bool isUndo)
        {
            // The tile-down sound plays on every move, forward or undo.
            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(TileDownSound);
            }
            if (!isUndo)
            {
                AppendTileToList(tile);
                // Must come after the append, because DeactivatePreviousTile reads the
                // second-to-last entry.
                DeactivatePreviousTile();
            }
            else
            {
                // Needs at least two history entries; with one, the following index becomes -1 and
                // throws. UndoIsAvailable reports false below two.
                _tilesStepList.RemoveAt(_tilesStepList.Count - 1);
                _currentTile = _tilesStepList[_tilesStepList.Count - 1];
            }
            _currentStepNumber += isUndo ? -1 : 1;
            if (_correctPathIds.Count > 0)
            {
                // Compares the tile just reached with the expected Id for this step. For example,
                // after the first forward move the step number is 1, so the current Id is checked
                // against _correctPathIds[1]. Steps past the end of the list leave the flag
                // unchanged.
                if (_isOriginalPath && _currentStepNumber < _correctPathIds.Count && _currentTile.Id != _correctPathIds[_currentStepNumber])
                {
                    _isOriginalPath = false;
                }
                if (_isHintEnabled)
                {
                    // Leaving the solution path ends the hint at once and clears its particles;
                    // the kill-without-complete has the same reason as in RestoreLevel.
                    if (!_isOriginalPath)
                    {
                        _isHintEnabled = false;
                        if (_hintParticles != null)
                        {
                            foreach (GameObject particle in _hintParticles)
                            {
                                if (particle != null)
                                {
                                    particle.transform.DOKill(false);
                                    UnityEngine.Object.Destroy(particle);
                                }
                            }
                            _hintParticles.Clear();
                        }
                    }
                    else
                    {
                        // Still on the path, so the particle positions are rebuilt from the new
                        // current tile and the next particle starts here.
                        SetHintTiles();
                    }
                }
            }
            if (execute)
            {
                // Lets the tile controller run its own action only after the history and hint
                // state have been updated.
                _currentTile.Controller.Execute();
            }
        }

        /// <summary>
        /// Returns the orthogonal neighbour in direction, or null when that cell is off the grid,
        /// empty, or holds an inactive tile. The finish tile is returned whether active or not.
        /// With None the coordinates do not change, so the tile itself comes back if it is active.
        /// </summary>
        public TileVO GetNextTile(TileVO tile, SwipeDirection direction)
        {
            int x = tile.X;
            int y = tile.Y;
            switch (direction)
            {
                case SwipeDirection.Right:
                    x++;
                    break;
                case SwipeDirection.Left:
                    x--;
                    break;
                case SwipeDirection.Up:
                    y++;
                    break;
                case SwipeDirection.Down:
                    y--;
                    break;
            }
            if (x >= 0 && y >= 0 && x < _levelVO.Width && y < _levelVO.Height && _tiles[x, y] != null)
            {
                if (_tiles[x, y].Type == TileType.Finish)
                {
                    return _tiles[x, y];
                }
                if (_tiles[x, y].Controller.IsActive())
                {
                    return _tiles[x, y];
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Follows Slide tiles in the same direction and returns the first tile that is not a
        /// Slide, or null. For example, current, Slide, Slide, Normal returns the Normal tile. Each
        /// call moves one cell, so the recursion ends at the grid edge.
        /// </summary>
        public TileVO CheckTileByDirection(TileVO tile, SwipeDirection direction)
        {
            TileVO nextTile = GetNextTile(tile, direction);
            if (nextTile != null && nextTile.Type == TileType.Slide)
            {
                return CheckTileByDirection(nextTile, direction);
            }
            return nextTile;
        }

        public void DeactivatePreviousTile()
        {
            // The finish tile is skipped here, as it is in DestroyLevel.
            if (_tilesStepList[_tilesStepList.Count - 2].Type != TileType.Finish)
            {
                _tilesStepList[_tilesStepList.Count - 2].Controller.Deactivate();
            }
        }

        /// <summary>
        /// Reverses the current tile's effect and reactivates the tile to step back to; the history
        /// itself is shortened later by SetCurrentTile with isUndo. The PreviousTileActivated event
        /// fires when that reactivation calls back.
        /// </summary>
        public void Undo()
        {
            if (_tilesStepList.Count > 1)
            {
                _tilesStepList[_tilesStepList.Count - 2].Controller.Activate(PreviousTileActivatedCallback);
                if (_currentTile.Type == TileType.Bridge)
                {
                    _currentTile.Controller.ResetButton();
                    // Inverse of BridgeTriggerListener: the bound tiles are switched off again,
                    // and Ids missing from the map are skipped.
                    foreach (int bindTileId in _currentTile.BindIDs)
                    {
                        if (_levelTileMap.ContainsKey(bindTileId))
                        {
                            _levelTileMap[bindTileId].Controller.Deactivate();
                        }
                    }
                }
                else if (_currentTile.Type == TileType.HintCollect)
                {
                    // Inverse of HintCollectTriggerListener: the picker is shown again and moved
                    // back down from RECEIVED_HINT_TWEEN_HEIGHT to local Y 0.
                    _currentTile.Controller.GetColorPicker().SetActive(true);
                    _currentTile.Controller.GetColorPicker().transform.DOLocalMoveY(0, 1f);
                }
                else if (_currentTile.IsColorBall)
                {
                    ((TileController)_currentColorBall.tile.Controller).SetColorBall(null);
                    ((TileController)_currentTile.Controller).SetColorBall(_currentColorBall);
                    // The ball is taken off the tile recorded on it in ShootColorBall and moved
                    // back onto the current tile over 0.5 s.
                    _currentColorBall.gameObject.transform.DOMove(_currentTile.Obj.transform.position, 0.5f);
                }
                else if (_tilesStepList.Count > 2)
                {
                    if (_tilesStepList[_tilesStepList.Count - 2].Type == TileType.Slide)
                    {
                        _tilesStepList[_tilesStepList.Count - 3].Controller.Activate(null);
                        if (_tilesStepList[_tilesStepList.Count - 3].Type == TileType.Slide)
                        {
                            _tilesStepList[_tilesStepList.Count - 4].Controller.Activate(null);
                        }
                    }
                    else if (_tilesStepList[_tilesStepList.Count - 1].Type == TileType.Teleport && _tilesStepList[_tilesStepList.Count - 2].Type == TileType.Teleport)
                    {
                        _tilesStepList[_tilesStepList.Count - 3].Controller.Activate(null);
                    }
                }
            }
        }

        private void PreviousTileActivatedCallback()
        {
            if (PreviousTileActivatedListener != null)
            {
                PreviousTileActivatedListener.Invoke();
            }
        }

        /// <summary>
        /// Activates every bound tile found in the map; each one calls onBridgeActivate when done,
        /// so RestoreBoardComplete fires once per bound tile.
        /// </summary>
        void BridgeTriggerListener(List<int> bindTileIDs)
        {
            foreach (int bindTileId in bindTileIDs)
            {
                if (_levelTileMap.ContainsKey(bindTileId))
                {
                    _levelTileMap[bindTileId].Controller.Activate(onBridgeActivate);
                }
            }
        }

        void TeleportTriggerListener(List<int> bindTileIDs)
        {
            // Only the first bound Id is used; an empty list or an Id that is not in the map
            // throws.
            TileVO otherTile = _levelTileMap[bindTileIDs[0]];
            if (TeleportEventListener != null)
            {
                TeleportEventListener(otherTile);
            }
        }

        public void onBridgeActivate()
        {
            if (RestoreBoardCompleteListener != null)
            {
                RestoreBoardCompleteListener();
            }
        }

        public void FinishTriggerListener()
        {
            if (LevelCompleteListener != null)
            {
                LevelCompleteListener();
            }
        }

        public void SlideTriggerListener()
        {
            if (SlideListener != null)
            {
                SlideListener();
            }
        }

        /// <summary>
        /// Local Y height the colour picker rises to before it is hidden; Undo moves it back to 0.
        /// </summary>
        int RECEIVED_HINT_TWEEN_HEIGHT = 6;

        public void HintCollectTriggerListener()
        {
            // The tile is captured in a local, so the OnComplete closure hides the picker that
            // triggered it even if _currentTile changes during the one-second tween.
            TileVO tile = _currentTile;
            tile.Controller.GetColorPicker().transform.DOLocalMoveY(RECEIVED_HINT_TWEEN_HEIGHT, 1f).OnComplete(() =>
            {
                tile.Controller.GetColorPicker().SetActive(false);
            });
            if (HintReceivedListener != null)
            {
                HintReceivedListener();
            }

        }

        public TileVO GetCurrentTile()
        {
            return _currentTile;
        }

        public void AdjustBoardForCamera(CameraControl cameraControlComponent)
        {
            // Includes the finish tile, so the camera framing covers the whole board.
            List<Transform> transforms = new List<Transform>();
            foreach (TileVO tileVO in _levelTileMap.Values)
            {
                transforms.Add(tileVO.Obj.transform);
            }
            Vector3 newPosition = cameraControlComponent.GetAdjustedPosition(transforms);
            cameraControlComponent.transform.position = newPosition;
        }

        /// <summary>
        /// Runs once for each colour hole that reports it is solved. It ends the current hint,
        /// advances both the hint and puzzle counters, and removes one block from the exit;
        /// IsPuzzleSolved becomes true once _currentPuzzle reaches _totalPuzzles.
        /// </summary>
        void SolvePuzzle()
        {
            StopCoroutine("CreateHintParticles");
            _isHintEnabled = false;

            _currentHint++;
            _currentPuzzle++;
            _finishTileController.RemoveBlock();

            if (PuzzleSolvedListener != null)
            {
                PuzzleSolvedListener.Invoke();
            }



        }

        /// <summary>
        /// SetHintTiles must fill the position arrays before the coroutine reads them. It also
        /// needs _hintPathList from SetCorrectPathIds and a _currentHint still within that list.
        /// </summary>
        public void ActivateHint()
        {
            _isHintEnabled = true;
            SetHintTiles();
            // Started by its name string so that the StopCoroutine calls with the same string can
            // stop it.
            StartCoroutine("CreateHintParticles");
        }

        /// <summary>
        /// After one frame, sends a particle along the first segment, and along the second too when
        /// it has at least two points, once per second. SetCurrentTile can replace both arrays
        /// between passes, so each new particle follows the latest path. The loop ends when the
        /// hint is switched off or the first segment has fewer than two points.
        /// </summary>
        IEnumerator CreateHintParticles()
        {
            yield return new WaitForEndOfFrame();
            _hintParticles = new List<GameObject>();
            while (_isHintEnabled && _hintTilesPositions.Length > 1)
            {
                TweenHintParticle(_hintTilesPositions);
                if (_hintTilesPositions2.Length > 1)
                {
                    TweenHintParticle(_hintTilesPositions2);
                }
                yield return new WaitForSeconds(1f);
            }
            _isHintEnabled = false;
        }

        /// <summary>
        /// The particle is created with no parent, so the local path coordinates equal world
        /// positions. Path time is 0.3 s per point, so four points take 1.2 s; the particle is then
        /// destroyed and dropped from the list.
        /// </summary>
        private void TweenHintParticle(Vector3[] positions)
        {
            GameObject particle = UnityEngine.Object.Instantiate(HintParticle, _currentTile.Obj.transform.position, Quaternion.identity);
            particle.transform.position = positions[0];
            particle.transform.DOLocalPath(positions, positions.Length * 0.3f, PathType.Linear, PathMode.TopDown2D).OnComplete(() => { RemoveParticle(particle); });
            _hintParticles.Add(particle);
        }

        void RemoveParticle(GameObject particle)
        {
            Destroy(particle);
            _hintParticles.Remove(particle);
        }

        /// <summary>
        /// Current tile followed by the current hint segment up to the next teleport, with Y
        /// flattened to 0.
        /// </summary>
        Vector3[] _hintTilesPositions;
        /// <summary>
        /// The rest of the segment from that teleport on; it is empty when no teleport lies ahead.
        /// </summary>
        Vector3[] _hintTilesPositions2;
        Array[] _hintTilesPositionsChunks;
        /// <summary>
        /// One tile list per solution segment, filled by SetCorrectPathIds and indexed by
        /// _currentHint.
        /// </summary>
        List<List<TileVO>> _hintPathList;

        /// <summary>
        /// Finds the last position of the current tile in the hint segment and the position of its
        /// last teleport. If that teleport lies ahead, the segment is split there, so no single
        /// particle travels straight across the jump. For example, with a path p0..p4, the current
        /// tile at p1 and a teleport at p3, the first array holds current and p2, and the second
        /// holds p3 and p4.
        /// </summary>
        private void SetHintTiles()
        {
            List<TileVO> path = _hintPathList[_currentHint];
            int currentTileIndex = -1;
            int teleportIndex = 0;
            for (int i = 0; i < path.Count; i++)
            {
                if (_currentTile == path[i])
                {
                    currentTileIndex = i;
                }
                if (path[i].Type == TileType.Teleport)
                {
                    teleportIndex = i;
                }
            }
            // An index of -1, meaning the current tile is not on the segment, becomes 0, so the
            // whole segment is shown.
            currentTileIndex++;
            int newSubpathLimit = path.Count;

            if (teleportIndex > currentTileIndex)
            {
                newSubpathLimit = teleportIndex;
            }

            // When the current tile is the segment's last tile, nothing is rebuilt and the arrays
            // keep their earlier contents.
            if (path.Count - currentTileIndex == 0) return;

            _hintTilesPositions = new Vector3[(newSubpathLimit - currentTileIndex) + 1];
            _hintTilesPositions[0] = new Vector3(_currentTile.Obj.transform.position.x, 0, _currentTile.Obj.transform.position.z);

            int coordinateArrayCounter = 1;
            for (int i = currentTileIndex; i < newSubpathLimit; i++)
            {
                _hintTilesPositions[coordinateArrayCounter++] = new Vector3(path[i].Obj.transform.position.x, 0, path[i].Obj.transform.position.z);
            }

            _hintTilesPositions2 = new Vector3[path.Count - newSubpathLimit];
            coordinateArrayCounter = 0;
            for (int i = newSubpathLimit; i < path.Count; i++)
            {
                _hintTilesPositions2[coordinateArrayCounter++] = new Vector3(path[i].Obj.transform.position.x, 0, path[i].Obj.transform.position.z);
            }

        }

        public bool IsActive()
        {
            // True once CreateLevel has stored a level.
            return _levelVO != null;
        }

        public void LiftExitTile()
        {
            if (_isSoundEnabled)
            {
                _audioSource.PlayOneShot(ExitLiftSound);
            }
            _finishTileController.LiftUp();
        }

        public bool IsAvailableToMove(bool hasColorPicker)
        {
            // From a teleport, a move is always possible, so its neighbours are not checked.
            if (_currentTile.Type == TileType.Teleport)
            {
                return true;
            }
            int x = _currentTile.X;
            int y = _currentTile.Y;

            bool isLeftAvailable = CheckTileAvailable(hasColorPicker, x - 1, y);
            bool isRightAvailable = CheckTileAvailable(hasColorPicker, x + 1, y);
            bool isUpAvailable = CheckTileAvailable(hasColorPicker, x, y + 1);
            bool isDownAvailable = CheckTileAvailable(hasColorPicker, x, y - 1);
            return isLeftAvailable || isRightAvailable || isUpAvailable || isDownAvailable;
        }

        /// <summary>
        /// A cell is usable when it is inside the grid, holds a tile and that tile is active. When
        /// hasColorPicker is true, colour-picker tiles are excluded as well.
        /// </summary>
        bool CheckTileAvailable(bool hasColorPicker, int x, int y)
        {
            if (x < 0 || y < 0 || x > _levelVO.Width - 1 || y > _levelVO.Height - 1 || _tiles[x, y] == null || !_tiles[x, y].Controller.IsActive())
            {
                return false;
            }
            if (hasColorPicker && _tiles[x, y].IsColorPicker)
            {
                return false;
            }
            return true;
        }

        public void LiftStartTile()
        {
            // The current tile is dropped 2 units at once and then handed to TweenTile, with
            // StartTileLiftCompleteHandler as its completion callback.
            _currentTile.Obj.transform.position -= new Vector3(0f, 2f, 0f);
            _currentTile.Controller.TweenTile(2f, 1f, 0f, StartTileLiftCompleteHandler, Ease.OutBack);
        }

        public void StartTileLiftCompleteHandler()
        {
            if (StartTileLiftCompleteListener != null)
            {
                StartTileLiftCompleteListener();
            }
        }

        /// <summary>
        /// True when every tile except the finish is inactive; it returns false at the first active
        /// one.
        /// </summary>
        public bool IsBoardClean()
        {
            foreach (KeyValuePair<int, TileVO> kvp in _levelTileMap)
            {
                if (kvp.Value.Controller.IsActive() && kvp.Value.Type != TileType.Finish)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gives each teleport and its partner (BindIDs[0]) the same number, counting from 1. A
        /// partner stays in the list and is numbered again later. For example, with pairs A-B and
        /// C-D listed A, B, C, D, the calls give A and B 1, then B and A 2, C and D 3, and D and C
        /// 4, so each pair ends with one shared number.
        /// </summary>
        void SetTeleportTileColors()
        {
            int colorCounter = 1;
            List<TileVO> templist = new List<TileVO>();
            foreach (TileVO teleportVO in _teleportTiles)
            {
                templist.Add(teleportVO);
            }
            while (templist.Count > 0)
            {
                TileVO teleportSourceVO = templist[0];
                if (teleportSourceVO != null)
                {
                    teleportSourceVO.Controller.SetTeleportColor(colorCounter);
                    TileVO teleportTargetVO = _levelTileMap[teleportSourceVO.BindIDs[0]];
                    teleportTargetVO.Controller.SetTeleportColor(colorCounter);
                    templist.Remove(teleportSourceVO);
                    colorCounter++;
                }
            }

        }

        /// <summary>
        /// Walks the solution links from the current tile, recording each tile's Id in step order
        /// and collecting tiles into one hint segment per SolutionId. When a link's SolutionId
        /// differs from the counter, the segment is closed and the same link is tried again; a jump
        /// from 1 to 3 therefore also adds one empty segment. The walk ends at a tile with no
        /// links, which is not recorded, and the segment open at that point is not added to
        /// _hintPathList.
        /// </summary>
        public void SetCorrectPathIds()
        {
            int solutionId = 1;
            TileVO tileVO = _currentTile;
            NextSolutionTileVO nextSolutionTileVO = _currentTile.NextSolutionTileVOList[0];
            _correctPathIds.Clear();
            _correctPathIds.Add(_currentTile.Id);
            _hintPathList = new List<List<TileVO>>();
            List<TileVO> hintPath = new List<TileVO>();
            while (true)
            {
                if (nextSolutionTileVO.SolutionId != solutionId)
                {

                    solutionId++;
                    _hintPathList.Add(hintPath);
                    hintPath = new List<TileVO>();

                    continue;

                }
                tileVO = _levelTileMap[nextSolutionTileVO.SolutionTileId];
                if (tileVO.NextSolutionTileVOList.Count == 0)
                    break;
                _correctPathIds.Add(tileVO.Id);
                hintPath.Add(tileVO);
                if (tileVO.NextSolutionTileVOList.Count == 1)
                {
                    nextSolutionTileVO = tileVO.NextSolutionTileVOList[0];
                }
                else if (tileVO.IsFirstHint)
                {
                    nextSolutionTileVO = tileVO.NextSolutionTileVOList[0];
                    tileVO.IsFirstHint = false;
                }
                else
                {
                    nextSolutionTileVO = tileVO.NextSolutionTileVOList[1];
                    tileVO.IsFirstHint = true;
                }
            }
        }

        public TileVO GetPreviousTile()
        {
            // Null until a move has been made.
            if (_tilesStepList.Count > 1)
            {
                return _tilesStepList[_tilesStepList.Count - 2];
            }
            return null;
        }

        public TileVO GetPrePreviousTile()
        {
            // Null until at least two moves have been made.
            if (_tilesStepList.Count > 2)
            {
                return _tilesStepList[_tilesStepList.Count - 3];
            }
            return null;
        }

        public bool UndoIsAvailable()
        {
            // No undo from the start tile alone, from a colour-hole origin tile, or from the
            // finish.
            if (_tilesStepList.Count < 2 || GetCurrentTile().IsColorHoleOrigin || GetCurrentTile().Type == TileType.Finish)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// X is compared before Y, so for tiles differing on both axes the horizontal direction
        /// wins; for example, (2,5) to (4,1) gives Right. Equal coordinates give None, and the
        /// mapping matches GetNextTile.
        /// </summary>
        public SwipeDirection GetDirectionByTiles(TileVO tileStart, TileVO tileEnd)
        {
            if (tileStart.X > tileEnd.X)
            {
                return SwipeDirection.Left;
            }
            else if (tileStart.X < tileEnd.X)
            {
                return SwipeDirection.Right;
            }
            else if (tileStart.Y > tileEnd.Y)
            {
                return SwipeDirection.Down;
            }
            else if (tileStart.Y < tileEnd.Y)
            {
                return SwipeDirection.Up;
            }
            return SwipeDirection.None;
        }

    }
}
