/*
 * Builds and drives one board tile from its TileVO. SetModel has to run first: it caches the
 * tile's hole and normal-tile flags, creates the tile's own ball if it has one, links bridges with
 * the tiles they list, and ends with ResetTile, which puts the tile back into its level-start
 * state and can be called again later. After that the board works the tile through Execute (one
 * event per special tile type), the Activate and Deactivate tweens, the ball slot and
 * RemoveParticle, which solves a hole. The materials are static, so a single SetMaterials call
 * serves every tile.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Game;
using Assets.Scripts.Game.VO;
using DG.Tweening;
using UnityEngine;

namespace Scripts.Game
{
    /// <summary>
    /// One tile of the board. SetModel places it at its grid X, Y and shows what its data asks
    /// for: a colour picker or hint bulb at ColorPickerPlaceholder, a hole, a ball, a teleport
    /// colour or a bridge button. Tiles that a bridge lists in its BindIDs begin lowered.
    /// </summary>
    public class TileController : MonoBehaviour, ITileController
    {
        public delegate void SlideTriggerAction();
        public delegate void HintCollectTriggerAction();
        public delegate void BridgeTriggerAction(List<int> bindIDs);
        public delegate void TeleportTriggerAction(List<int> bindIDs);
        public delegate void PuzzleSolvedAction();

        public event SlideTriggerAction SlideTriggerListener;
        public event HintCollectTriggerAction HintCollectTriggerListener;
        /// <summary>
        /// The bridge and teleport events pass on the tile's own BindIDs list, so listeners get the
        /// list itself rather than a copy.
        /// </summary>
        public event BridgeTriggerAction BridgeTriggerListener;
        public event TeleportTriggerAction TeleportTriggerListener;
        public event PuzzleSolvedAction PuzzleSolvedListener;

        /// <summary>
        /// A tile that is lowered or gone sits at this height, three units under the playing
        /// surface at y 0.
        /// </summary>
        private const float LoweredY = -3f;
        private const float MoveTime = 0.3f;
        private const float ButtonUpY = 0.1f;

        public GameObject ColorPickerPlaceholder;
        // A colour picker on picker tiles, the hint bulb on hint-collect tiles.
        public GameObject ColorPicker;
        public GameObject Hole;
        public GameObject TeleportMarker;
        public GameObject BridgeButton;
        // The ball prefab, instantiated into the board for ball tiles.
        public GameObject ColorBallObject;

        public static Material ColumnMaterial { get; private set; }
        public static Material FinishMaterial { get; private set; }
        public static Material FinishBlockMaterial { get; private set; }
        /// <summary>
        /// This stays null until SetMaterials runs, and SetModel assigns it to the renderer, so
        /// SetMaterials has to be called before any tile is built.
        /// </summary>
        private static Material _tileMaterial;

        private TileVO _model;
        private bool _isActive;
        private bool _isRaisedByBridge;
        /// <summary>
        /// These hold the flags as the level data gave them. RemoveParticle and SetAsNormalTile
        /// change _model, and ResetTile copies these values back into it.
        /// </summary>
        private bool _isColorHole;
        private bool _isColorHoleOrigin;
        private bool _isNormalTile;
        /// <summary>
        /// _ownColorBall is the ball this tile started with. _colorBall is whichever ball is on the
        /// tile now, which can be a different tile's ball or none.
        /// </summary>
        private ColorBallVO _ownColorBall;
        private ColorBallVO _colorBall;

        public static void SetMaterials(TileMaterialVO materials)
        {
            _tileMaterial = materials.TileMaterial;
            ColumnMaterial = materials.ColumnMaterial;
            FinishMaterial = materials.FinishMaterial;
            FinishBlockMaterial = materials.FinishBlockMaterial;
        }

        public void SetModel(TileVO tile)
        {
            _model = tile;
            _isColorHole = tile.IsColorHole;
            _isColorHoleOrigin = tile.IsColorHoleOrigin;
            _isNormalTile = tile.IsNormalTile;
            name = "Tile" + tile.Id;
            GetComponent<Renderer>().material = _tileMaterial;
            // A hint-collect tile reuses the picker object as its bulb, and picker and hole
            // objects are named after the tile type.
            ColorPicker.name = tile.Type == TileType.HintCollect ? "HintBulb" : "ColorPicker" + tile.Type;
            Hole.name = "Hole" + tile.Type;
            TeleportMarker.SetActive(tile.Type == TileType.Teleport);
            BridgeButton.SetActive(tile.Type == TileType.Bridge);
            if (tile.IsColorBall)
            {
                _ownColorBall = CreateColorBall();
            }
            // Bridges and the tiles they raise find each other whichever is built first.
            foreach (TileController other in transform.parent.GetComponentsInChildren<TileController>())
            {
                if (other != this && other._model != null)
                {
                    if (other._model.Type == TileType.Bridge && other._model.BindIDs.Contains(tile.Id))
                    {
                        _isRaisedByBridge = true;
                    }
                    if (tile.Type == TileType.Bridge && tile.BindIDs.Contains(other._model.Id))
                    {
                        other._isRaisedByBridge = true;
                        // The other tile has already been reset as active, so it is reset a second
                        // time here to drop it to LoweredY and hide it.
                        other.ResetTile();
                    }
                }
            }
            ResetTile();
        }

        private ColorBallVO CreateColorBall()
        {
            GameObject ball = Instantiate(ColorBallObject, transform.position, Quaternion.identity);
            // The ball is a child of the board, not of this tile, so moving or deactivating the
            // tile does not take the ball with it.
            ball.transform.SetParent(transform.parent, true);
            ball.name = "ColorBall" + _model.Id;
            ColorBallVO colorBall = ball.GetComponent<ColorBallVO>();
            // The ball's colour is the tile's type number.
            colorBall.Color = _model.Type;
            return colorBall;
        }

        public TileVO GetModel()
        {
            return _model;
        }

        public bool IsActive()
        {
            return _isActive;
        }

        /// <summary>
        /// The tile counts as gone at once and drops out of sight.
        /// </summary>
        public void Deactivate()
        {
            _isActive = false;
            // DOKill(false) stops a running rise without completing it, so the Activate callback
            // it was carrying is never called.
            transform.DOKill(false);
            transform.DOMoveY(LoweredY, MoveTime).OnComplete(() => { gameObject.SetActive(false); });
        }

        /// <summary>
        /// The tile counts as there at once, rises, then calls back.
        /// </summary>
        public void Activate(Action callback)
        {
            _isActive = true;
            // The object is switched on before the tween starts so the rising tile can be seen.
            gameObject.SetActive(true);
            transform.DOKill(false);
            transform.DOMoveY(0f, MoveTime).OnComplete(() =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }

        /// <summary>
        /// Back to how the level began: in place (lowered if a bridge raises it), picker or bulb on
        /// the placeholder, hole unsolved, own ball back, button up, flags as in the data.
        /// </summary>
        public void ResetTile()
        {
            _model.IsColorHole = _isColorHole;
            _model.IsColorHoleOrigin = _isColorHoleOrigin;
            _model.IsNormalTile = _isNormalTile;
            // A tile that a bridge raises starts lowered and inactive, and Activate brings it up
            // when the bridge is triggered.
            _isActive = !_isRaisedByBridge;
            transform.DOKill(false);
            // The grid X and Y become the local x and z, so tile (2, 3) sits at (2, 0, 3), or at
            // (2, -3, 3) while lowered.
            transform.localPosition = new Vector3(_model.X, _isActive ? 0f : LoweredY, _model.Y);
            gameObject.SetActive(_isActive);

            ColorPicker.transform.DOKill(false);
            // worldPositionStays is false, so the picker comes back from the player's hand or a
            // hole tile and lands exactly on the placeholder.
            ColorPicker.transform.SetParent(ColorPickerPlaceholder.transform, false);
            ColorPicker.transform.localPosition = Vector3.zero;
            ColorPicker.transform.localRotation = Quaternion.identity;
            ColorPicker.SetActive(_model.IsColorPicker || _model.Type == TileType.HintCollect);
            ColorPickerPlaceholder.SetActive(ColorPicker.activeSelf);

            Hole.transform.DOKill(false);
            // RemoveParticle shrinks the hole to scale 0, so the scale has to be set back before
            // the hole is shown again.
            Hole.transform.localScale = Vector3.one;
            Hole.SetActive(_isColorHole);

            BridgeButton.transform.DOKill(false);
            BridgeButton.transform.localPosition = new Vector3(0f, ButtonUpY, 0f);

            // A ball that rolled in from another tile is cleared from this slot, and only this
            // tile's own ball is put back onto it.
            _colorBall = null;
            if (_model.IsColorBall)
            {
                // The own ball is rebuilt if it has been destroyed.
                if (_ownColorBall == null)
                {
                    _ownColorBall = CreateColorBall();
                }
                _ownColorBall.transform.DOKill(false);
                _ownColorBall.transform.position = transform.position;
                _ownColorBall.GetComponent<RotateController>().Stop();
                _ownColorBall.tile = _model;
                _colorBall = _ownColorBall;
            }
        }

        public void Execute()
        {
            // Any tile type not listed here does nothing, and so does a type whose event has no
            // listener.
            switch (_model.Type)
            {
                case TileType.Slide:
                    if (SlideTriggerListener != null)
                    {
                        SlideTriggerListener();
                    }
                    break;
                case TileType.HintCollect:
                    if (HintCollectTriggerListener != null)
                    {
                        HintCollectTriggerListener();
                    }
                    break;
                case TileType.Bridge:
                    if (BridgeTriggerListener != null)
                    {
                        BridgeTriggerListener(_model.BindIDs);
                    }
                    break;
                case TileType.Teleport:
                    if (TeleportTriggerListener != null)
                    {
                        TeleportTriggerListener(_model.BindIDs);
                    }
                    break;
            }
        }

        public void PressButton()
        {
            // Only bridge tiles show a button. On other tiles pressing and resetting do nothing.
            if (_model.Type == TileType.Bridge)
            {
                BridgeButton.transform.DOLocalMoveY(0f, MoveTime);
            }
        }

        public void ResetButton()
        {
            if (_model.Type == TileType.Bridge)
            {
                BridgeButton.transform.DOLocalMoveY(ButtonUpY, MoveTime);
            }
        }

        public void SetTeleportColor(int teleportColor)
        {
            TeleportMarker.name = "TeleportColor" + teleportColor;
        }

        /// <summary>
        /// Moves the tile by tweenY from where it is now.
        /// </summary>
        public void TweenTile(float tweenY, float tweenDuration, float delay, Action onCompleteAction, Ease easeType)
        {
            // The target is relative to the height at the moment of the call: a tile at y 0 with
            // tweenY -3 ends at -3, while one already at -1 ends at -4.
            transform.DOMoveY(transform.position.y + tweenY, tweenDuration).SetDelay(delay).SetEase(easeType).OnComplete(() =>
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction();
                }
            });
        }

        public GameObject GetColorPicker()
        {
            // Tiles without a picker or bulb return null even though their ColorPicker object
            // exists, and the player's undo relies on this comparison.
            if (_model.IsColorPicker || _model.Type == TileType.HintCollect)
            {
                return ColorPicker;
            }
            return null;
        }

        public ColorBallVO GetColorBall()
        {
            return _colorBall;
        }

        public void SetColorBall(ColorBallVO colorBall)
        {
            _colorBall = colorBall;
        }

        public void SetAsNormalTile()
        {
            _model.IsNormalTile = true;
        }

        /// <summary>
        /// A picker or a ball has filled the hole: it is solved once (PuzzleSolvedListener) and
        /// can be walked on until ResetTile. Its mark goes after the delay, shrinking if animate.
        /// </summary>
        public void RemoveParticle(float delay, bool animate)
        {
            // This guard solves a hole only once, so a second ball or picker landing on it raises
            // nothing.
            if (!_model.IsColorHole)
            {
                return;
            }
            _model.IsColorHole = false;
            // IsColorHoleOrigin stays true after solving to show the tile was a hole, and
            // ResetTile restores the original value.
            _model.IsColorHoleOrigin = true;
            // Without animation the shrink still runs as a 0.01 second tween after the delay, so
            // the mark disappears on the next frames rather than at once.
            Hole.transform.DOScale(0f, animate ? MoveTime : 0.01f).SetDelay(delay).OnComplete(() => { Hole.SetActive(false); });
            // The solved event fires at once and does not wait for the mark to shrink.
            if (PuzzleSolvedListener != null)
            {
                PuzzleSolvedListener();
            }
        }
    }
}
