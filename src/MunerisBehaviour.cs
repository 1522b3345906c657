/*
 * Drives the Muneris Manager from a scene object. Start picks the platform's identifiers, reads an
 * ads opt-out from PlayerPrefs and initializes the Manager. Update then synchronizes it every
 * frame, and pause events end or begin sessions.
 */
using UnityEngine;
using Muneris;

public class MunerisBehaviour : MonoBehaviour {
    public string androidPackageName;
    public string iosBundleId;
    public string appVersion;
    public string androidAppKey;
    public string iosAppKey;
    public bool debug;
    public string adsPrefName = "adsDisabled";

	// Use this for initialization
	void Start () {
        InitializeInfo info = new InitializeInfo();
        // Only the iPhone player uses the iOS values; every other platform, the editor included,
        // gets the Android ones.
        bool ios = Application.platform == RuntimePlatform.IPhonePlayer;
        info.bundleId = ios ? iosBundleId : androidPackageName;
        info.appKey = ios ? iosAppKey : androidAppKey;
        info.appVersion = appVersion;
        info.debug = debug;
        info.adsEnabled = IsAdsEnabled();
        if (info.adsEnabled)
        {
            Manager.Log("Ads are enabled");
        }
        else
        {
            Manager.Log("Ads are disabled");
        }
        
		Manager.Initialize(info);
		DontDestroyOnLoad(this);
	}

    private bool IsAdsEnabled()
    {
        // A missing key reads as 0, so ads stay enabled until a nonzero value is stored under
        // adsPrefName.
        int adsPrefValue = PlayerPrefs.GetInt(adsPrefName, 0);

        if (adsPrefValue != 0)
        {
            return false;
        }

        return true;
    }
	
	// Update is called once per frame
	void Update () {
		Manager.Synchronize();
	}
    
    void OnApplicationPause(bool paused) {
        if (paused) {
            Manager.EndSession();
        } else {
            Manager.BeginSession();
        }
    }
}
