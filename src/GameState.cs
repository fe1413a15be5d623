/*
 * Match phases, from setup through selection and evaluation to game end.
 */
using UnityEngine;

public enum GameState
{
    PRE_GAME,
    CATEGORY_SELECT,
    CARD_SELECT,
    EVALUATE,
    RESOLVE,
    END_ROUND,
    END_GAME,
}
