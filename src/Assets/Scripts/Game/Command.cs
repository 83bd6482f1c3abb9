namespace Assets.Scripts.Game
{
    /// <summary>
    /// A queued player action, run later through Execute.
    /// </summary>
    public abstract class Command
    {
        public abstract void Execute();
    }
}
