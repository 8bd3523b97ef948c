/*
 * Boots the game before the first scene loads. It shows a splash ad, hands goMain to that call,
 * and also runs goMain from a four-second check if the ad reports failure. MainLogic then loads
 * the Game scene, starts the game logic and wires the network and page-change handlers. A
 * registration event is sent once while PlayerPrefs keeps its flag.
 */
using System;
using System.Threading;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = System.Object;


public class Main : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Preprocessing()
    {
        Debug.unityLogger.logEnabled = ShareConfig.Instance.DebugEnable;
        bool sdkIsLoadSucceed = true;
        Action goMain = () => UnityDispatcher.PostTask(MainLogic);
        // System.Threading.Timer fires on a pool thread, so goMain posts MainLogic through
        // UnityDispatcher. The flag starts true, so this one-shot check after 4 s acts only if the
        // ad callback has reported failure, and a success disposes the timer.
        var checkSdkLoadTimer = new System.Threading.Timer(_ =>
        {
            if (!sdkIsLoadSucceed)
            {
                goMain();
            }
        });
        var timeOut = DateTime.Now.AddSeconds(4);
        checkSdkLoadTimer.Change(timeOut.Subtract(DateTime.Now), Timeout.InfiniteTimeSpan);
        
        
        ShareAd.ShowSplashAd(succeed =>
        {
            sdkIsLoadSucceed = succeed;
            if (sdkIsLoadSucceed)
            {
                checkSdkLoadTimer.Dispose();
            }
        },goMain, 3);
        DontDestroyOnLoad(new GameObject("[Main]", typeof(Main)));
    }

    private static void MainLogic()
    {
        Action onSceneLoaded = () =>
        {
            GameLogic.EnterLogic();
            // Any state other than NotReachable calls GameLogic.EnterMain, not only a return to
            // the network.
            MonoBehaviourSingleton<NetRequestUtil>.Instance.networkStateChange += state =>
            {
                if (state == NetworkReachability.NotReachable)
                {
                    PanelSystem.Instance.OpenWindow<TipWindow>("无网络连接！");
                }
                else
                {
                    GameLogic.EnterMain();
                }
            };

            MonoBehaviourSingleton<NetRequestUtil>.Instance.reportUWRException +=
                uwr => PanelSystem.Instance.OpenWindow<TipWindow>("请求失败，请稍后在试！");
        };

        const string gameSceneName = "Game";
        _ = MonoBehaviourSingleton<AudioManager>.Instance;
        PanelSystem.Instance.Init("UI");

        // If the Game scene is already active, onSceneLoaded runs at once instead of loading the
        // scene again.
        if (SceneManager.GetActiveScene().name==gameSceneName)
        {
            onSceneLoaded();
        }
        else
        {
            PanelSystem.Instance.LoadScene(gameSceneName, onSceneLoaded);
        }

        PanelSystem.Instance.PageChangeEvent += OnPageChangeEvent;
        ActiveSdkSystem();
    }

    private static void OnPageChangeEvent(string oldPage,string newPage)
    {
        if (oldPage != null && oldPage!=string.Empty)
        {
            ShareAd.TrackEndPage(oldPage);
        }
        if (newPage != null && newPage!=string.Empty)
        {
            ShareAd.TrackBeginPage(newPage);
        }
        // A full garbage collection runs on every page change.
        GC.Collect();
    }
    
    private static void ActiveSdkSystem()
    {
        // The Registered flag in PlayerPrefs limits registration to a single send. The purchase
        // event below is sent only when DebugEnable is on.
        if (PlayerPrefs.GetInt("Registered", 0)==1)
        {
            return;
        }
        
        ShareAd.SetRegister("RYW");
        PlayerPrefs.SetInt("Registered",1);


        if (!ShareConfig.Instance.DebugEnable)
        {
            return;
        }
        ShareAd.SetPurchase(null,null,0,"激活自付",1);

    }
    
}
