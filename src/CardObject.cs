/*
 * Editor-creatable asset storing one card's name, image, year, season and episode counts.
 */
using UnityEngine;

[CreateAssetMenu]
public class CardObject : ScriptableObject
{
    public string DsiplayName;

    public Sprite DisplayImage;

    public int ReleaseYear;

    public int SeasonCount;

    public int EpisodeCount;
}
