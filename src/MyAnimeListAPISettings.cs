using UnityEngine;

public class MyAnimeListAPISettings
{
    /// <summary>
    /// A const is compiled into every caller, so they must be rebuilt when this changes.
    /// </summary>
    public const string CLIENT_ID = "YOUR_CLIENT_ID";

    /// <summary>
    /// The API's base address; a run can point it at another server.
    /// </summary>
    public static string API_URL = "https://api.myanimelist.net/v2";
}
