/*
 * Wraps the APSDK ad and payment calls behind static methods, backed by one persistent instance
 * that holds the config and the pending order list. Awake loads the config, subscribes private
 * handlers to the SDK events, restores pending orders from PlayerPrefs and then initialises the
 * SDK; Start then requests every configured interstitial. SDK events are turned into AdState or
 * CheckOrderState values and forwarded to static events, which each Show, Load or Pay call
 * overwrites with the caller's handler, so only the latest request of each kind hears the results.
 * Static members that read _instance need Awake to have run first.
 */
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System;
using ElvoTro;
using UnityEngine;

/// <summary>
/// The interface class to use ad sdk. 
/// Usage: the component initializes the SDK in Awake with an ValvalioConfig file.
/// After the initialization, all interstitial ADs are preloaded in Start.
/// </summary>
public class ValvalioHub : MonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector; when empty, Init loads the Android_Default asset from Resources
    /// instead.
    /// </summary>
    [SerializeField]
    private ValvalioConfig valvalioConfig;

    // Callback Action define
    private static event Action<AdState> OnSplashCallback;
    /// <summary>
    /// These events are assigned rather than added to by the Show, Load and Pay methods, so each
    /// holds at most the latest caller's handler.
    /// </summary>
    private static event Action<AdState> OnInterstitialLoadCallback;
    private static event Action<AdState> OnInterstitialCallback;
    private static event Action<AdState> OnRewardVideoCallback;
    private static event Action<AdState> OnBannerLoadCallback;
    private static event Action<AdState> OnBannerCallback;

    /// <summary>
    /// Reward video skip and banner removal are both reported to callers as Closed.
    /// </summary>
    public enum AdState
    {
        Loaded,
        LoadFailed,
        Presented,
        PresentFailed,
        Clicked,
        Rewarded,
        Closed
    }

    /// <summary>
    /// ShowAd handles only Splash, Interstitial and RewardVideo; Banner and Native match no case,
    /// so nothing is shown and no callback runs.
    /// </summary>
    public enum AdType
    {
        Splash,
        Banner,
        Interstitial,
        RewardVideo,
        Native
    }

    /// <summary>
    /// Set by the first Awake; any later copy destroys itself, so static calls always reach this
    /// one.
    /// </summary>
    private static ValvalioHub _instance;

    private void InitAds()
    {
        // Handlers are attached before the config check, so they are in place even when the config
        // is missing.
        SetupAdsDelegate();

        // check config
        if (valvalioConfig == null)
        {
            Debug.LogError("No ads config is found.");
        }
    }

    /// <summary>
    /// Returns the id at index, or the first id when index is past the end, e.g. three ids and
    /// index 5 give ids[0]; with no ids it logs and returns a one-space string.
    /// </summary>
    public static string GetInterstitialId(int index)
    {
        if (_instance.valvalioConfig.interstitialIds == null || _instance.valvalioConfig.interstitialIds.Length == 0)
        {
            Debug.LogError("The ads config is null, please add a valid ads config!");
            return " ";
        }

        string[] idList = _instance.valvalioConfig.interstitialIds;
        if (index >= idList.Length)
        {
            return idList[0];
        }

        return idList[index];
    }

    /// <summary>
    /// Each call passes no callbacks and replaces the load handler, so these start-up loads report
    /// their results to no caller.
    /// </summary>
    void LoadAllInterstitial()
    {
        // load all interstitial
        for (int i = 0; i < valvalioConfig.interstitialIds.Length; ++i)
        {
            LoadInterstitial(valvalioConfig.interstitialIds[i]);
        }
    }

    public static bool IsRewardVideoAvailable()
    {
        return APSDK.isRewardVideoADAvaliable();
    }
    
    public static bool IsInterstitialAvailable(string slotId)
    {
        return APSDK.isInterstitialAvaliable(slotId);
    }

    // Splash Callback
    void OnSpLashPresentSuccess(string slotId)
    {
        // Each SDK handler below drops the slot id and error text and forwards only an AdState, so
        // a listener cannot tell which slot raised it.
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.Presented);
        }
    }

    void OnSplashPresentFailed(string slotId, string error)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.PresentFailed);
        }
    }

    void OnSplashAdClicked(string slotId)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.Clicked);
        }
    }

    void OnSplashClosed(string slotId)
    {
        if (OnSplashCallback != null)
        {
            OnSplashCallback(AdState.Closed);
        }
    }

    void OnInterstitialLoadSuccess(string slotId)
    {
        if (OnInterstitialLoadCallback != null)
        {
            OnInterstitialLoadCallback(AdState.Loaded);
        }
    }

    void OnInterstitialLoadFailed(string slotId, string error)
    {
        if (OnInterstitialLoadCallback != null)
        {
            OnInterstitialLoadCallback(AdState.LoadFailed);
        }
    }
    void OnInterstitialADPresent(string slotId)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.Presented);
        }
    }

    void OnInterstitialAdPresentFailed(string slotId, string error)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.PresentFailed);
        }
    }

    void OnInterstitialClick(string slotId)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.Clicked);
        }
    }

    void OnInterstitialClosed(string slotId)
    {
        if (OnInterstitialCallback != null)
        {
            OnInterstitialCallback(AdState.Closed);
        }
        
        // Reloads the slot that just closed so the next show for it finds an ad ready.
        LoadInterstitial(slotId);
    }

    //RewardVideo Callback
    void OnRewardVideoPresent()
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.Presented);
        }
    }

    void OnRewardVideoPresentFail(string error)
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.PresentFailed);
        }
    }

    void OnRewardVideoComplete()
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.Rewarded);
        }
    }

    void OnRewardVideoSkip()
    {
        if (OnRewardVideoCallback != null)
        {
            OnRewardVideoCallback(AdState.Closed);
        }
    }

    void OnBannerLoadSuccess(string slotId)
    {
        if (OnBannerLoadCallback != null)
        {
            OnBannerLoadCallback(AdState.Loaded);
        }
    }

    void OnBannerLoadFailed(string slotId, string error)
    {
        if (OnBannerLoadCallback != null)
        {
            OnBannerLoadCallback(AdState.LoadFailed);
        }
    }

    void OnBannerPresent(string slotId)
    {
        if (OnBannerCallback != null)
        {
            OnBannerCallback(AdState.Presented);
        }
    }

    void OnBannerRemoved(string slotId)
    {
        if (OnBannerCallback != null)
        {
            OnBannerCallback(AdState.Closed);
        }
    }
    
    /// <summary>
    /// Called once, from InitAds on the kept instance, so each SDK handler is subscribed a single
    /// time.
    /// </summary>
    void SetupAdsDelegate()
    {
        // Splash
        APSDK.splashPresentSuccess += OnSpLashPresentSuccess;
        APSDK.splashPresentFail += OnSplashPresentFailed;
        APSDK.splashADClick += OnSplashAdClicked;
        APSDK.splashADDismiss += OnSplashClosed;
        
        // Interstitial
        APSDK.interstitialADLoadSuccess += OnInterstitialLoadSuccess;
        APSDK.interstitialADLoadFail += OnInterstitialLoadFailed;
        APSDK.interstitialADClick += OnInterstitialClick;
        APSDK.interstitialADPresent += OnInterstitialADPresent;
        APSDK.interstitialShowFail += OnInterstitialAdPresentFailed;
        APSDK.interstitialADDismiss += OnInterstitialClosed;

        // Reward video
        APSDK.rewardVideoADPresentSuccess += OnRewardVideoPresent;
        APSDK.rewardVideoADPresentFail += OnRewardVideoPresentFail;
        APSDK.rewardVideoADPresentComplete += OnRewardVideoComplete;
        APSDK.rewardVideoADPresentSkip += OnRewardVideoSkip;

        // banner
        APSDK.bannerLoadComplete += OnBannerLoadSuccess;
        APSDK.bannerLoadFailed += OnBannerLoadFailed;
        APSDK.bannerPresentScreen += OnBannerPresent;
        APSDK.bannerPresentScreenDismissed += OnBannerRemoved;
    }
    
    /// <summary>
    /// Clears every subscriber and installs one lambda, so only the latest load's callbacks run,
    /// and they run for a load result from any slot because the state carries no slot id.
    /// </summary>
    private static void LoadInterstitial(string slotId, Action loadSuccess = null, Action loadFailed = null)
    {
        OnInterstitialLoadCallback = null;
        OnInterstitialLoadCallback += (state) =>
        {
            if (state == AdState.Loaded && loadSuccess != null)
            {
                loadSuccess();
            }
            else if (state == AdState.LoadFailed && loadFailed != null)
            {
                loadFailed();
            }
        };

        APSDK.loadInterstitial(slotId);
    }

    // Use this for show ad
    public static void ShowAd(AdType type, string slotId = "", Action<AdState> callback = null)
    {
        switch (type)
        {
            case AdType.Splash:
                ShowSplash(slotId, callback);
                break;
            case AdType.Interstitial:
                ShowInterstitial(slotId, callback);
                break;
            case AdType.RewardVideo:
                ShowRewardVideo(callback);
                break;
        }
    }

    public static void ShowSplash(string slotId, Action<AdState> callback = null)
    {
        // A null or empty slot returns without showing and without calling back.
        if (string.IsNullOrEmpty(slotId))
        {
            return;
        }
        
        OnSplashCallback = callback;
        APSDK.showSplash(slotId);
    }

    /// <summary>
    /// An empty slot becomes the first configured interstitial id. When no ad is ready, a load
    /// starts and the method returns without showing or calling back, so the caller must try again
    /// later.
    /// </summary>
    public static void ShowInterstitial(string slotId, Action<AdState> callback = null)
    {
        if (slotId == "")
        {
            slotId = GetInterstitialId(0);
        }
        
        if (!IsInterstitialAvailable(slotId))
        {
            LoadInterstitial(slotId);
            return;
        }

        OnInterstitialCallback = callback;
        APSDK.showInterstitial(slotId);
    }

    /// <summary>
    /// Same flow as the overload above, but pauses all audio before showing and runs closeCb once
    /// the ad closes or fails to present.
    /// </summary>
    public static void ShowInterstitial(string slotId, Action closeCb = null)
    {
        if (slotId == "")
        {
            slotId = GetInterstitialId(0);
        }
        
        if (!IsInterstitialAvailable(slotId))
        {
            LoadInterstitial(slotId);
            return;
        }

        AudioController.PauseAll(0);

        OnInterstitialCallback = null;
        OnInterstitialCallback = (state) =>
        {
            if ((state == AdState.Closed || state == AdState.PresentFailed) && closeCb != null)
            {
                closeCb();
            }
        };
        
        APSDK.showInterstitial(slotId);
    }

    /// <summary>
    /// Shows without checking availability, unlike the overload below.
    /// </summary>
    public static void ShowRewardVideo(Action<AdState> callback = null)
    {
        OnRewardVideoCallback = callback;
        APSDK.showRewardVideoAD();
    }

    /// <summary>
    /// Returns silently when no reward video is ready, so none of the callbacks run; otherwise it
    /// pauses audio and maps Presented, Rewarded, and Closed or PresentFailed to the three
    /// callbacks.
    /// </summary>
    public static void ShowRewardVideo(Action rewardCb = null, Action closeCb = null, Action presentCb = null)
    {
        if (!IsRewardVideoAvailable())
        {
            return;
        }
            
        AudioController.PauseAll(0);

        OnRewardVideoCallback = null;
        OnRewardVideoCallback = (state) =>
        {
            if (state == AdState.Presented && presentCb != null)
            {
                presentCb();
            }
            else if (state == AdState.Rewarded && rewardCb != null)
            {
                rewardCb();
            }
            else if ((state == AdState.Closed || state == AdState.PresentFailed) && closeCb != null)
            {
                closeCb();
            }
        };

        APSDK.showRewardVideoAD();
    }

    /// <summary>
    /// The callback hears only Presented and Closed; load results go through OnBannerLoadCallback
    /// instead.
    /// </summary>
    public static void ShowBanner(string slotId, APSDK.BANNER_SIZE bannerSize, int x, int y, Action<AdState> callback = null)
    {
        OnBannerCallback = callback;
        APSDK.loadAndPresentBanner(slotId, bannerSize, x, y);
    }

    /// <summary>
    /// presentCb runs on Presented and closeCb on Closed; the other states are dropped.
    /// </summary>
    public static void ShowBanner(string slotId, APSDK.BANNER_SIZE bannerSize, int x, int y, Action presentCb = null, Action closeCb = null)
    {
        OnBannerCallback = null;
        OnBannerCallback = (state) =>
        {
            if (state == AdState.Presented && presentCb != null)
            {
                presentCb();
            }
            else if (state == AdState.Closed && closeCb != null)
            {
                closeCb();
            }
        };
        APSDK.loadAndPresentBanner(slotId, bannerSize, x, y);
    }

    public static void ShowNative(string slotId)
    {
    }

    #region Monobehaviour Callback

    /// <summary>
    /// A later copy destroys its own GameObject before Init runs; the kept one survives scene
    /// loads.
    /// </summary>
    private void Awake()
    {
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
        Init();
    }

    void Init()
    {
        if (valvalioConfig == null)
        {
            valvalioConfig = Resources.Load<ValvalioConfig>("ValvalioConfigs/Android_Default");
        }

        InitAds();
        InitPayment();
        // The SDK is initialised last, after the ad and payment handlers are subscribed, so events
        // raised from init find them.
        APSDK.init(valvalioConfig.appInfo);
    }

    private void Start()
    {
        // Start runs after every Awake, so the config is set by the time interstitials are
        // requested.
        LoadAllInterstitial();
    }

    #endregion

    #region Payment Data

    // Payment Delegate
    public static event Action<bool> PaymentCallBack;
    /// <summary>
    /// Raised once per check result; unlike PaymentCallBack, no method here overwrites its
    /// subscribers.
    /// </summary>
    public static event Action<CheckOrderState> CheckOrderCallback;
    

    // Command Data
    private List<string> pendingOrders = new List<string>();
    /// <summary>
    /// Shared by OrdersToString and cleared after each use, so every call starts from an empty
    /// buffer.
    /// </summary>
    static StringBuilder _stringBuilder = new StringBuilder();

    // Setup payment callback
    void SetupPaymentDelegates()
    {
        APSDK.PaySuccess += OnPaymentSuccess;
        APSDK.PayFailed += OnPaymentFailed;

        APSDK.CheckOrderFailed += OnCheckOrderFailed;
        APSDK.CheckResultOrderCompleted += OnCheckOrderCompleted;
        APSDK.CheckResultOrderNotCompleted += OnCheckOrderIncomplete;
        APSDK.CheckResultOrderCompletedAndHasAlreadyCheckedBefore += OnCheckOrderDuplicated;
    }

    void InitPayment()
    {
        // PlayerPrefs gives an empty string when nothing was saved, which leaves the list empty.
        OrdersToList(PlayerPrefs.GetString("PendingOrders"));
        SetupPaymentDelegates();
    }
    
    void OnPaymentSuccess(string iapId, string orderId)
    {
        if (PaymentCallBack != null)
        {
            PaymentCallBack(true);
        }
    }

    void OnPaymentFailed(string iapId, string orderId, int errorCode, string errorMessage)
    {
        if (PaymentCallBack != null)
        {
            PaymentCallBack(false);
        }
    }

    // Custom Pay Method
    public static void Pay(string iapId, Action paymentSuccess, Action paymentFailed = null)
    {
        // Replaces any earlier payment handler, so only the latest Pay's actions run on the next
        // success or failure.
        PaymentCallBack = null;
        PaymentCallBack += (success) =>
        {
            if (success)
            {
                paymentSuccess();
            }
            else
            {
                if (paymentFailed != null)
                {
                    paymentFailed();
                }
            }
        };
        
        var orderId = GenerateOrderId(iapId);

        APSDK.pay(iapId, orderId);
    }

    /// <summary>
    /// Joins the current local time's ToString text, a bar and the iapId, so the item can be read
    /// back from the order id.
    /// </summary>
    static string GenerateOrderId(string iapId)
    {
        var orderCache = new StringBuilder();
        orderCache.Append(DateTime.Now);
        orderCache.Append("|");
        orderCache.Append(iapId);
        var orderId = orderCache.ToString();
        orderCache.Clear();
        return orderId;
    }
    
    #region Check Order

    /// <summary>
    /// Failed leaves the order pending, so the next CheckOrder asks about it again; the other three
    /// results remove it.
    /// </summary>
    void OnCheckOrderFailed(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Failed);
        }
    }

    void OnCheckOrderCompleted(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Completed);
        }

        SetPendingOrder(orderId, false);
    }

    void OnCheckOrderIncomplete(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Incomplete);
        }

        SetPendingOrder(orderId, false);
    }

    void OnCheckOrderDuplicated(string orderId)
    {
        if (CheckOrderCallback != null)
        {
            CheckOrderCallback(CheckOrderState.Duplicated);
        }

        SetPendingOrder(orderId, false);
    }

    /// <summary>
    /// Writes the whole list back to PlayerPrefs under PendingOrders and saves at once, so the
    /// pending set survives a quit. Removing an absent id only rewrites the same list; List.Remove
    /// drops just the first match if an id appears twice.
    /// </summary>
    static void SetPendingOrder(string orderId, bool adding)
    {
        if (adding)
        {
            _instance.pendingOrders.Add(orderId);
        }
        else
        {
            if (_instance.pendingOrders.Contains(orderId))
            {
                _instance.pendingOrders.Remove(orderId);
            }
        }
        
        PlayerPrefs.SetString("PendingOrders", OrdersToString(_instance.pendingOrders));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Asks the SDK about each pending order; results come back through the check handlers above,
    /// which remove finished orders from the list.
    /// </summary>
    public static void CheckOrder()
    {
        for (int i = 0; i < _instance.pendingOrders.Count; ++i)
        {
            APSDK.checkOrder(_instance.pendingOrders[i]);
        }
    }
    #endregion

    #region Orders Operation

    public enum CheckOrderState
    {
        Failed = 0,
        Completed = 1,
        Incomplete = 2,
        Duplicated = 3,
    }

    /// <summary>
    /// Joins with commas and no trailing one, e.g. a, b and c give a,b,c, and an empty list gives
    /// an empty string.
    /// </summary>
    public static string OrdersToString(List<string> list)
    {
        for (var i = 0; i < list.Count; ++i)
        {
            _stringBuilder.Append(list[i]);
            if (i != list.Count - 1)
            {
                _stringBuilder.Append(",");
            }
        }
        
        var output = _stringBuilder.ToString();
        _stringBuilder.Clear();
        return output;
    }

    private void OrdersToList(string orderStr)
    {
        // Empty pieces are dropped, e.g. a,,b gives a and b; when nothing remains the current list
        // is kept.
        string[] strArray = orderStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (strArray.Length != 0)
        {
            pendingOrders =  strArray.ToList();
        }
    }

    #endregion

    #endregion
}
