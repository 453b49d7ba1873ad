// Stand-in for the ElvoTro ad and payment SDK. Ads always load and play at once: an interstitial
// loads into its slot and is used up when shown, a reward video presents and completes, a splash
// presents and is dismissed, a banner loads and presents. Billing answers unpaid: pay raises PayFailed
// unless a test's own call approves the next payment; checkOrder raises CheckOrderFailed.
using System;
using System.Collections.Generic;

namespace ElvoTro
{
    public static class APSDK
    {
        public enum BANNER_SIZE { BANNER_SIZE_320_50, BANNER_SIZE_728_90 }

        static HashSet<string> loadedInterstitials = new HashSet<string>();
        static bool approveNextPayment;

        public static event Action<string> splashPresentSuccess, splashADClick, splashADDismiss;
        public static event Action<string, string> splashPresentFail;
        public static event Action<string> interstitialADLoadSuccess, interstitialADClick, interstitialADPresent, interstitialADDismiss;
        public static event Action<string, string> interstitialADLoadFail, interstitialShowFail;
        public static event Action rewardVideoADPresentSuccess, rewardVideoADPresentComplete, rewardVideoADPresentSkip;
        public static event Action<string> rewardVideoADPresentFail;
        public static event Action<string> bannerLoadComplete, bannerPresentScreen, bannerPresentScreenDismissed;
        public static event Action<string, string> bannerLoadFailed;
        public static event Action<string, string> PaySuccess;
        public static event Action<string, string, int, string> PayFailed;
        public static event Action<string> CheckOrderFailed, CheckResultOrderCompleted, CheckResultOrderNotCompleted, CheckResultOrderCompletedAndHasAlreadyCheckedBefore;

        public static void init(string appInfo) { }

        public static bool isInterstitialAvaliable(string slotId) => loadedInterstitials.Contains(slotId);
        public static void loadInterstitial(string slotId)
        {
            loadedInterstitials.Add(slotId);
            interstitialADLoadSuccess?.Invoke(slotId);
        }
        public static void showInterstitial(string slotId)
        {
            if (!loadedInterstitials.Remove(slotId))
            {
                interstitialShowFail?.Invoke(slotId, "not loaded");
                return;
            }
            interstitialADPresent?.Invoke(slotId);
            interstitialADDismiss?.Invoke(slotId);
        }

        public static bool isRewardVideoADAvaliable() => true;
        public static void showRewardVideoAD()
        {
            rewardVideoADPresentSuccess?.Invoke();
            rewardVideoADPresentComplete?.Invoke();
        }

        public static void showSplash(string slotId)
        {
            splashPresentSuccess?.Invoke(slotId);
            splashADDismiss?.Invoke(slotId);
        }

        public static void loadAndPresentBanner(string slotId, BANNER_SIZE size, int x, int y)
        {
            bannerLoadComplete?.Invoke(slotId);
            bannerPresentScreen?.Invoke(slotId);
        }

        /// <summary>For a test's own use only: the next payment succeeds.</summary>
        public static void ApproveNextPaymentForTest() => approveNextPayment = true;

        public static void pay(string iapId, string orderId)
        {
            if (approveNextPayment)
            {
                approveNextPayment = false;
                PaySuccess?.Invoke(iapId, orderId);
            }
            else PayFailed?.Invoke(iapId, orderId, 1, "billing unavailable");
        }

        public static void checkOrder(string orderId) => CheckOrderFailed?.Invoke(orderId);
    }
}
