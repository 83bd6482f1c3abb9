/*
 * Lists the game's outcome states and the player's states, with idle and walking each split by
 * whether an item is carried.
 */
using UnityEngine;

namespace Assets.Scripts.Game
{
    public enum GameState
    {
        Win,
        Playing,
        Lost
    }
    
    public enum PlayerState
    {
        IdleNoItem,
        IdleWithItem
        , WalkNoItem,
        WalkWithItem,
        PickItem,
        ThrowItem
    }
}
