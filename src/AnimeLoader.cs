/*
 * Serializable data classes mirroring a ranked-list response: a page holds a list of entries, each
 * pairing a title node with its ranking, plus a paging link to the next page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class AnimeWrapper
{
    public AnimeNode node;
    public AnimeRanking ranking;
}

[Serializable]
public class AnimeMainWrapper
{
    public List<AnimeWrapper> data;
    public AnimePaging paging;

    /// <summary>
    /// Builds one line per entry from each wrapper's own ToString; data must be non-null or the
    /// loop throws.
    /// </summary>
    public override string ToString()
    {
        string str = "";

        foreach (AnimeWrapper wrapper in data)
        {
            str += wrapper.ToString() + "\n";
        }

        return str;
    }
}

[Serializable]
public class AnimeMainPicture
{
    public string large;
    public string medium;
}

[Serializable]
public class AnimeNode
{
    public int id;
    public string title;
    public AnimeMainPicture main_picture;
    public int rank;
    public string start_date;
    public int num_episodes;
    public int popularity;
    public float mean;
}

[Serializable]
public class AnimePaging
{
    public string next;
}

[Serializable]
public class AnimeRanking
{
    public int rank;
}
