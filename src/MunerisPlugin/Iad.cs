/*
 * A banner-ads plugin with no native backing: initialization, reconfiguration, closing and
 * synchronization do nothing, and each load request is refused.
 */
using UnityEngine;
using Muneris;

namespace MunerisPlugin {
    public class Iad : BannerAdsPlugin, Plugin, SynchronizePlugin 
    {
        private BannerAdsDelegate pending;

        private static int STATUS_LOADING = 1;
        private static int STATUS_DONE = 2;
        private static int STATUS_ERROR = 3;

        public void Initialize(VariableProvider data)
        {
        }

        public void Reconfigure(VariableProvider data)
        {
        }

        public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
        {
            // Failure is reported synchronously, inside the caller's LoadAds call.
            del.FailedAds();
        }

        public void CloseAds()
        {
        }

        public void Synchronize(float delta)
        {
        }
    }
}
