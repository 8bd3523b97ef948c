// The game's own config entry: one API key and its path in NetConfig.
using System;

[Serializable]
public class ApiData
{
    public string urlKey;
    public string url;
}
