using Assets.Scripts.Game;
using Assets.Scripts.Game.VO;
using DG.Tweening;
using UnityEngine;

namespace Scripts.Game
{
    /// <summary>
    /// The robot on the board. Every move, pick, throw and undo is a tween; IsPlayerInAction is
    /// true while one runs. A step raises PlayerMoveListener when it ends, a pick or throw
    /// PickAnimationCompleteListener, the fall into a hole LoseAnimationCompleteListener.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public delegate void PlayerMoveAction(BoardCoordinate boardCoordinate);
        public delegate void PickAnimationCompleteAction();
        public delegate void LoseAnimationCompleteAction();

        public event PlayerMoveAction PlayerMoveListener;
        public event PickAnimationCompleteAction PickAnimationCompleteListener;
        public event LoseAnimationCompleteAction LoseAnimationCompleteListener;

        private const float Height = 0.5f;
        private const float StepTime = 0.25f;
        private const float ShootTime = 0.4f;
        private const float PickTime = 0.2f;
        // Grid directions turn with the board, which BoardController turns by -45 degrees.
        private const float BoardTurnY = -45f;

        // The model, which the hop and fall animations move.
        public GameObject Body;
        // Where a held colour picker sits.
        public GameObject Hand;

        private bool _isMoving;
        private GameObject _colorPicker;
        private int _color = -1;

        public void GoToNextTile(TileVO tile, SwipeDirection direction)
        {
            Walk(tile, direction, StepTime, () => { EndStep(tile); });
        }

        /// <summary>
        /// Walks onto the picker's tile, takes the picker (the step ends there), then lifts it.
        /// </summary>
        public void PickColorPicker(GameObject colorPicker, TileVO tile, SwipeDirection direction)
        {
            Walk(tile, direction, StepTime, () =>
            {
                _colorPicker = colorPicker;
                _color = tile.Type;
                colorPicker.transform.SetParent(Hand.transform, true);
                if (PlayerMoveListener != null)
                {
                    PlayerMoveListener(new BoardCoordinate(tile.X, tile.Y));
                }
                colorPicker.transform.DOMove(Hand.transform.position, PickTime).OnComplete(EndPick);
            });
        }

        /// <summary>
        /// Throws the held picker into the hole next to the player, who stays; the hole is solved
        /// when the picker lands.
        /// </summary>
        public void PutColorPickerToPosition(TileVO tile, SwipeDirection direction)
        {
            _isMoving = true;
            Face(direction);
            GameObject colorPicker = _colorPicker;
            _colorPicker = null;
            _color = -1;
            colorPicker.transform.SetParent(tile.Obj.transform, true);
            colorPicker.transform.DOMove(tile.Obj.transform.position, PickTime).OnComplete(() =>
            {
                ((TileController)tile.Controller).RemoveParticle(0f, true);
                EndPick();
            });
        }

        /// <summary>
        /// Walks onto the ball's tile while the board rolls the ball away.
        /// </summary>
        public void GoAndShoot(TileVO tile, SwipeDirection direction)
        {
            Walk(tile, direction, ShootTime, () => { EndStep(tile); });
        }

        /// <summary>
        /// Walks back to tile; a picker taken on currentTile is put back there first.
        /// </summary>
        public void Undo(TileVO tile, SwipeDirection direction, TileVO currentTile)
        {
            if (_colorPicker != null && currentTile.Controller.GetColorPicker() == _colorPicker)
            {
                Transform placeholder = ((TileController)currentTile.Controller).ColorPickerPlaceholder.transform;
                _colorPicker.transform.SetParent(placeholder, true);
                _colorPicker.transform.DOMove(placeholder.position, StepTime);
                _colorPicker = null;
                _color = -1;
            }
            Walk(tile, direction, StepTime, () => { EndStep(tile); });
        }

        public void PlayCantMoveAnimation(SwipeDirection direction)
        {
            Face(direction);
            Body.transform.DOKill(false);
            Body.transform.localPosition = Vector3.zero;
            Body.transform.DOLocalMoveY(0.2f, 0.1f).OnComplete(() => { Body.transform.DOLocalMoveY(0f, 0.1f); });
        }

        public void PlayLoseAnimation()
        {
            _isMoving = true;
            Body.transform.DOKill(false);
            Body.transform.DOLocalMoveY(-1f, 0.5f).OnComplete(() =>
            {
                if (LoseAnimationCompleteListener != null)
                {
                    LoseAnimationCompleteListener();
                }
            });
        }

        public void PlayIdleAnimation()
        {
            Body.transform.DOKill(false);
            Body.transform.localPosition = Vector3.zero;
        }

        public void StopAnimations()
        {
            transform.DOKill(false);
            PlayIdleAnimation();
        }

        /// <summary>
        /// Back on the start tile with empty hands; the board puts the picker back itself.
        /// </summary>
        public void Respawn(TileVO tile)
        {
            _colorPicker = null;
            _color = -1;
            transform.localScale = Vector3.one;
            UpdatePosition(tile);
            PlayIdleAnimation();
        }

        public void UpdatePosition(TileVO tile)
        {
            transform.position = tile.Obj.transform.position + new Vector3(0f, Height, 0f);
        }

        /// <summary>
        /// Turns to the ball next to the player, ready to push it.
        /// </summary>
        public void SetStick(SwipeDirection direction)
        {
            Face(direction);
        }

        public void SetIsMoving(bool isMoving)
        {
            _isMoving = isMoving;
        }

        public bool IsPlayerInAction()
        {
            return _isMoving;
        }

        public bool HasColorPicker()
        {
            return _colorPicker != null;
        }

        public int GetColor()
        {
            return _color;
        }

        public GameObject GetColorPicker()
        {
            return _colorPicker;
        }

        private void Walk(TileVO tile, SwipeDirection direction, float duration, TweenCallback onComplete)
        {
            _isMoving = true;
            Face(direction);
            Vector3 target = tile.Obj.transform.position;
            transform.DOMove(new Vector3(target.x, Height, target.z), duration).OnComplete(onComplete);
        }

        private void EndStep(TileVO tile)
        {
            _isMoving = false;
            if (PlayerMoveListener != null)
            {
                PlayerMoveListener(new BoardCoordinate(tile.X, tile.Y));
            }
        }

        private void EndPick()
        {
            _isMoving = false;
            if (PickAnimationCompleteListener != null)
            {
                PickAnimationCompleteListener();
            }
        }

        private void Face(SwipeDirection direction)
        {
            switch (direction)
            {
                case SwipeDirection.Up:
                    transform.rotation = Quaternion.Euler(0f, BoardTurnY + 0f, 0f);
                    break;
                case SwipeDirection.Right:
                    transform.rotation = Quaternion.Euler(0f, BoardTurnY + 90f, 0f);
                    break;
                case SwipeDirection.Down:
                    transform.rotation = Quaternion.Euler(0f, BoardTurnY + 180f, 0f);
                    break;
                case SwipeDirection.Left:
                    transform.rotation = Quaternion.Euler(0f, BoardTurnY + 270f, 0f);
                    break;
            }
        }
    }
}
