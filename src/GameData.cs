/*
 * Exposes identifiers through the singleton: a game id set in the inspector, a static Uid, and the
 * device's unique identifier, which stays empty until Awake reads it from SystemInfo.
 */
using UnityEngine;

public class GameData : MonoBehaviourSingleton<GameData>
{
    [SerializeField]
    private string _gameId = "";

    public static string GameId {
        get {
            return Instance._gameId;
        }
    }

 
	public static string Uid = "";


    private string _deviceId = "";

    public static string deviceId { 
        get {
            return Instance._deviceId;
        }
    }

    protected override void Awake()
	{
        base.Awake();

        _deviceId =  SystemInfo.deviceUniqueIdentifier;
	}

	private void OnValidate()
	{
		gameObject.name = "[GameData]";
	}
}
