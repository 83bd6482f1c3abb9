/*
 * Command object holding a swipe direction; Execute moves the player that way through
 * GameController.MovePlayer.
 */
using Assets.Scripts.Game;
public class PlayerMoveCommand : Command
{
    public SwipeDirection _direction;
    public GameController _gameController;

    public PlayerMoveCommand(GameController gameController, SwipeDirection direction)
    {
        _gameController = gameController;
        _direction = direction;
    }

    public override void Execute()
    {
        _gameController.MovePlayer(_direction);
    }
}
