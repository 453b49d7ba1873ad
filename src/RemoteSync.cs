/*
 * Publishes game tuning values as static properties, each read from Unity RemoteSettings with the
 * matching serialized field as fallback. Awake registers the singleton, applies the values once,
 * then subscribes to RemoteSettings.Updated so every update reapplies them all; OnDestroy
 * unsubscribes. Properties with internal setters can be changed by other code, but the next update
 * overwrites those changes.
 */
using UnityEngine;

public class RemoteSync : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static RemoteSync Inst { get; private set; }

    [Header("Defaults")]
    [SerializeField]    bool      bannerEnabled;
    [SerializeField]    int       jackpotStarsRequired = 15;
    [SerializeField]    int       freeAdHints          = 2;
    [SerializeField]    int       rateMeLevel          = 8;
    [SerializeField]    int       fppLevel             = 7;
    [SerializeField]    int       season2PackLevel     = 83;
    [SerializeField]    int       season3PackLevel     = 83;
    [SerializeField]    int       adCoinsMin           = 100;
    [SerializeField]    int       adCoinsMax           = 200;
    [SerializeField]    int       scratchieLevelFrequency = 3;
    /// <summary>
    /// These have no initializer, so they are 0 unless set in the inspector.
    /// </summary>
    [SerializeField]    float     interstitialInterval;
    [SerializeField]    float     coinBoostDurationHrs;
    [SerializeField]    float     coinBoostDurationMultiplier;
    [SerializeField]    float     localNotificationHrs1 = 48;
    [SerializeField]    float     localNotificationHrs2 = 168;

    public static bool  BannerEnabled                { get; private set; }
    public static float InterstitialInterval         { get; private set; }
    public static float CoinBoostDurationHrs         { get; private set; }
    public static float CoinBoostDurationMultiplier  { get; private set; }
    public static int   JackpotStarsRequired         { get; private set; }
    public static int   FreeAdHints                  { get; private set; }
    public static int   RateMeLevel                  { get; private set; }
    /// <summary>
    /// Overwritten by the next OnRemoteSettingsUpdated.
    /// </summary>
    public static int   FppLevel                     { get; internal set; }
    public static int   Season2PackLevel             { get; internal set; }
    public static int   Season3PackLevel             { get; internal set; }
    public static int   AdCoinsMin                   { get; internal set; }
    public static int   AdCoinsMax                   { get; internal set; }
    public static int   ScratchieLevelFrequency      { get; internal set; }
    public static float LocalNotificationHrs1        { get; internal set; }
    public static float LocalNotificationHrs2        { get; internal set; }

    void Awake()
    {
        Inst                                  = this;
        // Applied before subscribing, so the static values are usable right after Awake even if no
        // update ever arrives.
        OnRemoteSettingsUpdated();
        RemoteSettings.Updated                += OnRemoteSettingsUpdated;
    }

    void OnRemoteSettingsUpdated()
    {
        // Each key matches its property's name.
        BannerEnabled                = RemoteSettings.GetBool("BannerEnabled", bannerEnabled);
        InterstitialInterval         = RemoteSettings.GetFloat("InterstitialInterval", interstitialInterval);
        CoinBoostDurationHrs         = RemoteSettings.GetFloat("CoinBoostDurationHrs", coinBoostDurationHrs);
        CoinBoostDurationMultiplier  = RemoteSettings.GetFloat("CoinBoostDurationMultiplier", coinBoostDurationMultiplier);
        JackpotStarsRequired         = RemoteSettings.GetInt("JackpotStarsRequired", jackpotStarsRequired);
        FreeAdHints                  = RemoteSettings.GetInt("FreeAdHints", freeAdHints);
        RateMeLevel                  = RemoteSettings.GetInt("RateMeLevel", rateMeLevel);
        FppLevel                     = RemoteSettings.GetInt("FppLevel", fppLevel);
        Season2PackLevel             = RemoteSettings.GetInt("Season2PackLevel", season2PackLevel);
        Season3PackLevel             = RemoteSettings.GetInt("Season3PackLevel", season3PackLevel);
        AdCoinsMin                   = RemoteSettings.GetInt("AdCoinsMin", adCoinsMin);
        AdCoinsMax                   = RemoteSettings.GetInt("AdCoinsMax", adCoinsMax);
        ScratchieLevelFrequency      = RemoteSettings.GetInt("ScratchieLevelFrequency", scratchieLevelFrequency);
        LocalNotificationHrs1        = RemoteSettings.GetFloat("LocalNotificationHrs1", localNotificationHrs1);
        LocalNotificationHrs2        = RemoteSettings.GetFloat("LocalNotificationHrs2", localNotificationHrs2);
    }

    void OnDestroy()
    {
        // RemoteSettings.Updated is static. Without this line it would keep calling into a
        // destroyed component.
        RemoteSettings.Updated        -= OnRemoteSettingsUpdated;
    }
}
