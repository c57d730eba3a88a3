// Stand-in for the ad service (ZENBEVAN.PremiumFeatures.AdDisplayer). There is no ad network here: an
// interstitial ad is a line on standard output.
using System;

namespace ZENBEVAN.PremiumFeatures
{
    public class AdDisplayer
    {
        public static AdDisplayer Instance { get; } = new AdDisplayer();

        public bool CanShowInterstitialAd() => true;

        public void ShowInterstitialAd(Action callback)
        {
            Console.WriteLine("ad: interstitial");
            callback?.Invoke();
        }
    }
}
