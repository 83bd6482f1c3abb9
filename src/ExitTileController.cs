/*
 * Tracks progress through a level's puzzles on an exit tile by sinking two blocks with DOTween,
 * then lifts the tile. SetTotalPuzzles splits the total between the blocks. Each RemoveBlock call
 * tweens the block for the current half and advances the puzzle count. The tween callbacks hide a
 * block once its share is used up, and RestoreTile puts both back. Most ITileController members do
 * nothing here.
 */
using Assets.Scripts.Game.VO;
using DG.Tweening;
using System;
using UnityEngine;

public class ExitTileController : MonoBehaviour, ITileController
{
    public delegate void LiftUpEvent();

    protected int _totalPuzzles;

    protected int _currentPuzzle;

    protected int _firstCounter;

    protected int _secondCounter;

    protected int _currentBlock = 1;

    protected static float BlockStepY = 0.15f;

    public GameObject FirstBlock;

    public GameObject SecondBlock;

    public GameObject Column;

    public event LiftUpEvent LiftUpListener;

    public void ResetButton()
    {
    }

    public GameObject GetColorPicker()
    {
        return null;
    }

    public ColorBallVO GetColorBall()
    {
        return null;
    }

    public void SetAsNormalTile()
    {
    }

    public void PressButton()
    {
    }

    public bool IsActive()
    {
        // Start sets the count to 1, so with 4 puzzles this turns true after four RemoveBlock
        // calls bring it to 5.
        return _currentPuzzle > _totalPuzzles;
    }

    public void Execute()
    {
    }

    public void SetTeleportColor(int teleportColor)
    {
    }

    public void Deactivate()
    {
    }

    public void ResetTile()
    {
    }

    public void Activate(Action callback)
    {
    }

    public void TweenTile(float tweenY, float tweenDuration, float delay, Action onCompleteAction, Ease easeType)
    {
    }

    private void Start()
    {
        _currentPuzzle = 1;
    }

    public void SetTotalPuzzles(int totalPuzzles)
    {
        _totalPuzzles = totalPuzzles;
        SetCounters();
    }

    public void RemoveBlock()
    {
        float ratio = (float)_currentPuzzle / _totalPuzzles;
        // With 4 puzzles, puzzle 2 gives a ratio of 0.5 and picks block 1, while puzzle 3 gives
        // 0.75 and picks block 2.
        _currentBlock = ratio <= 0.5f ? 1 : 2;
        switch (_currentBlock)
        {
            case 1:
                // Lowering by BlockStepY divided by this block's share means its whole share of
                // calls sinks it one BlockStepY in total.
                FirstBlock.transform.DOLocalMoveY(FirstBlock.transform.localPosition.y - BlockStepY / _firstCounter, 0.5f).OnComplete(FirstBlockRemove);
                break;
            case 2:
                if (FirstBlock.activeSelf)
                {
                    FirstBlock.transform.DOLocalMoveY(FirstBlock.transform.localPosition.y - BlockStepY * 2f, 0.5f).OnComplete(FirstBlockRemove);
                }
                SecondBlock.transform.DOLocalMoveY(SecondBlock.transform.localPosition.y - BlockStepY / _secondCounter, 0.5f).OnComplete(SecondBlockRemove);
                break;
            case 3:
                break;
        }
        // The count rises before either tween ends, so the remove callbacks see the advanced
        // value.
        _currentPuzzle++;
    }

    public void RestoreTile()
    {
        SetCounters();
        _currentBlock = 1;
        _currentPuzzle = 1;
        FirstBlock.SetActive(true);
        SecondBlock.SetActive(true);
        FirstBlock.transform.DOLocalMoveY(2f * BlockStepY, 0.5f);
        SecondBlock.transform.DOLocalMoveY(BlockStepY, 0.5f);
    }

    public void LiftUp()
    {
        base.transform.DOLocalMoveY(5f, 2.5f).OnComplete(LiftUpCompleteListener).SetEase(Ease.InBack);
    }

    public void LiftUpCompleteListener()
    {
        if (this.LiftUpListener != null)
        {
            this.LiftUpListener();
        }
    }

    public void FirstBlockRemove()
    {
        // Hides the first block once at least as many puzzles have been counted as it holds.
        if (_firstCounter <= _currentPuzzle - 1)
        {
            FirstBlock.SetActive(false);
        }
    }

    public void SecondBlockRemove()
    {
        // With 4 puzzles, the fourth call leaves the count at 5, and 5 - 2 - 1 equals the second
        // share of 2.
        if (_secondCounter == _currentPuzzle - _firstCounter - 1)
        {
            SecondBlock.SetActive(false);
        }
    }

    public void SetCounters()
    {
        // Integer division gives any odd puzzle to the second block: 5 splits into 2 and 3.
        _firstCounter = _totalPuzzles / 2;
        _secondCounter = _totalPuzzles - _firstCounter;
    }

    public void SetTexture(Material material, Material blockMaterial)
    {
        GetComponent<Renderer>().material = material;
        FirstBlock.GetComponent<Renderer>().material = blockMaterial;
        SecondBlock.GetComponent<Renderer>().material = blockMaterial;
    }

    public void SetCurrentPuzzle(int currentPuzzle)
    {
        // Only the count changes; counters and block heights stay as they were.
        _currentPuzzle = currentPuzzle;
    }
}
