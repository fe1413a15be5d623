/*
 * Round criteria, each comparing year, episode count or rating as lowest or highest.
 */
using UnityEngine;

[System.Serializable]
public enum RoundCategories
{
    LOWEST_YEAR,
    LOWEST_EPISODE,
    LOWEST_RATING,

    HIGHEST_YEAR,
    HIGHEST_EPISODE,
    HIGHEST_RATING
}
