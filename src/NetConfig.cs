/*
 * Serialized API settings: after Unity deserializes the key/URL list, it is copied into a lookup
 * where the first entry for a duplicate key wins. GetApiUrl joins the base address with the stored
 * path, or returns an empty string for unknown keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetConfig : MonoBehaviourSingleton<NetConfig>,ISerializationCallbackReceiver
{
    public string Api => Instance._api;
    
    [SerializeField]
    private string _api = "";
    

    [SerializeField] 
    private List<ApiData> _apiDatas = new List<ApiData>();
    
    
    private Dictionary<string,string> _apiKeyValue = new Dictionary<string, string>();
    public static string GetApiUrl(string key)
    {
        if (!Instance._apiKeyValue.TryGetValue(key ,out var val))
        {
            return "";
        }
        return Instance.Api + val;
    }
    
    

    void OnValidate()
    {
        name = "[NetConfig]";
    }
    
    public void OnBeforeSerialize()
    {

    }

    public void OnAfterDeserialize()
    {
        _apiKeyValue.Clear();
        foreach (var apiData in _apiDatas)
        {
            if (!_apiKeyValue.ContainsKey(apiData.urlKey))
            {                
                _apiKeyValue.Add(apiData.urlKey, apiData.url);
            }
        }
    }
    
}
