using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton that owns consent, the banner, the interstitial and the rewarded video for
/// the whole session.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager instance;

    public GameObject consentUiObj;

    public  string publisherID;

    public string appID;

    public string bannerID;

    public string interstitialID;

    public string rewardedID;

    string bannerTestID = "ca-app-pub-3940256099942544/6300978111";

    string interstitialTestID = "ca-app-pub-3940256099942544/1033173712";

    string rewardedTestID = "ca-app-pub-3940256099942544/5224354917";

    public bool enableTestMode;

    private string curBannerID;

    private string curInterstitialID;

    private string curRewardedID;

    private BannerView bannerAd;

    private InterstitialAd interstitialAd;

    private RewardBasedVideoAd rewardBasedVideoAd;

    private bool isBannerAdLoaded = false;

    private bool interstitialAdClosed = false;

    private bool isPremium;


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        consentUiObj.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        if(enableTestMode)
        {
            curBannerID = bannerTestID;
            curInterstitialID = interstitialTestID;
            curRewardedID = rewardedTestID;
        }
        else
        {
            curBannerID = bannerID;
            curInterstitialID = interstitialID;
            curRewardedID = rewardedID;
        }

        // On first run both keys are seeded to 0, so InitializeAdSystem shows the consent UI until
        // a consent button writes UserConsentWasSet = 1.
        if (!PlayerPrefs.HasKey("UserConsentWasSet"))
        {
            PlayerPrefs.SetInt("UserConsentWasSet", 0);
            PlayerPrefs.SetInt("ConsentChoice", 0);
            PlayerPrefs.Save();
        }
        /*
        we're storing the value of the item "premium" saved in player's preferences. can be 0 or 1.
        if it exists, we store it locally in the "isPremium" variable by converting its value into a bool value
        else statement is executed if this vaue is not there, we'll set it to 0 since, it means player doesn't have premium
        and it is the case of fresh installs
        */
        if (PlayerPrefs.HasKey("premium"))
        {
            isPremium = (PlayerPrefs.GetInt("premium") == 0) ? false : true;
        }
        else
        {
            PlayerPrefs.SetInt("premium", 0);
        }

        InitializeAdSystem();

    }

    private void InitializeAdSystem()
    {

        // Runs from Start and again from each consent button; the SDK and ad requests start only
        // after consent has been stored.
        if (PlayerPrefs.GetInt("UserConsentWasSet") > 0)
        {
            MobileAds.Initialize(appID);
            InitializeAds();
        }
        else
        {
            consentUiObj.SetActive(true);
        }
    }

    private void InitializeAds()
    {
        // Premium skips banner and interstitial, but the rewarded video is always created because
        // it drives the revive.
        if (!isPremium)
        {
            CreateBannerAd();
            CreateInterstitialAd();
        }
        CreateRewardedAd();

        // Invoke looks the method up by name, so renaming LoadMainScene stops the scene change
        // without a compile error. The scene loads after 4 s whether or not any ad has loaded.
        Invoke("LoadMainScene", 4f);
    }

    private void LoadMainScene()
    {
        SceneManager.LoadScene(1);

    }


    #region Banner Ad

    public void CreateNewBannerAd()
    {
        // Reads PlayerPrefs rather than isPremium so a purchase made after Start is respected.
        if (PlayerPrefs.GetInt("premium") > 0)
        {
            return;
        }
        CreateBannerAd();
    }

    private void CreateBannerAd()
    {
        // The old view is unhooked and destroyed before it is replaced, so its late callbacks
        // cannot show or flag the new one.
        if (bannerAd != null)
        {
            UnregisterBannerHandlers();
            bannerAd.Destroy();
            bannerAd = null;
            isBannerAdLoaded = false;
        }
        // Ad size and position
        bannerAd = new BannerView(curBannerID, AdSize.Banner, AdPosition.Bottom);
        RegisterBannerHandlers();
        

    }

    private void RegisterBannerHandlers()
    {

        // Callback to perform actions when the ad is loaded.
        bannerAd.OnAdLoaded += HandleOnBannerAdLoaded;

        // Callback to perform actions when the ad fails to load.
        bannerAd.OnAdFailedToLoad += HandleOnBannerAdFailedToLoad;

        // Callback to perform actions when the ad is opened.
        bannerAd.OnAdOpening += HandleOnBannerAdOpened;

        // Callback to perform actions when the ad is closed.
        bannerAd.OnAdClosed += HandleOnBannerAdClosed;

        // Callback to perform actions when the ad makes the user leave the application.
        bannerAd.OnAdLeavingApplication += HandleOnBannerAdLeavingApplication;

        CreateBannerAdRequest();

    }

    private void UnregisterBannerHandlers()
    {

        // Called when an ad request has successfully loaded.
        bannerAd.OnAdLoaded -= HandleOnBannerAdLoaded;
        // Called when an ad request failed to load.
        bannerAd.OnAdFailedToLoad -= HandleOnBannerAdFailedToLoad;
        // Called when an ad is clicked.
        bannerAd.OnAdOpening -= HandleOnBannerAdOpened;
        // Called when the user returned from the app after an ad click.
        bannerAd.OnAdClosed -= HandleOnBannerAdClosed;
        // Called when the ad click caused the user to leave the application.
        bannerAd.OnAdLeavingApplication -= HandleOnBannerAdLeavingApplication;
    }

    private void CreateBannerAdRequest()
    {
        AdRequest request;
        //personalized ads
        if (PlayerPrefs.GetInt("ConsentChoice") > 0)
        {
            request = new AdRequest.Builder()
                .Build();
            bannerAd.LoadAd(request);
        }
        //non-personalized ads random ads
        else if (PlayerPrefs.GetInt("ConsentChoice") == 0)
        {
            request = new AdRequest.Builder()
                .AddExtra("npa", "1")
                .Build();
            bannerAd.LoadAd(request);
        }
    }

    private void ShowBannerAd()
    {
        bannerAd.Show();
    }
    /// <summary>
    /// Requires a live bannerAd; calling it twice in a row dereferences null.
    /// </summary>
    public void DestroyBannerAd()
    {
        UnregisterBannerHandlers();
        bannerAd.Destroy();
        bannerAd = null;
        isBannerAdLoaded = false;
    }

    public bool IsBannerAdReadyToShow()
    {
        return isBannerAdLoaded;
    }

    public void HandleOnBannerAdLoaded(object sender, System.EventArgs args)
    {
        isBannerAdLoaded = true;
        // The banner is shown as soon as it loads, never on demand.
        ShowBannerAd();
        print("HandleAdLoaded event received");
    }

    public void HandleOnBannerAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // Retries every 6 s until a load succeeds. It goes through CreateNewBannerAd so a premium
        // purchase saved to PlayerPrefs stops the retries.
        Invoke("CreateNewBannerAd", 6f);
        print("HandleFailedToReceiveAd event received with message: "
                            + args.Message);
    }

    public void HandleOnBannerAdOpened(object sender, System.EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    public void HandleOnBannerAdClosed(object sender, System.EventArgs args)
    {
        print("HandleAdClosed event received");
    }

    public void HandleOnBannerAdLeavingApplication(object sender, System.EventArgs args)
    {
        print("HandleAdLeavingApplication event received");
    }

    #endregion Banner Ad


    #region Interstitial Ad

    public void CreateNewInterstitialAd()
    {
        if (PlayerPrefs.GetInt("premium") > 0)
        {
            return;
        }
        CreateInterstitialAd();
    }


    private void CreateInterstitialAd()
    {
        if (interstitialAd != null)
        {
            UnregisterInterstitialHandlers();
            interstitialAd.Destroy();
            interstitialAd = null;
        }
        interstitialAd = new InterstitialAd(curInterstitialID);

        RegisterInterstitialHandlers();

    }

    private void RegisterInterstitialHandlers()
    {
        // Callback to perform actions when the ad is loaded.
        interstitialAd.OnAdLoaded += HandleOnInterstitialAdLoaded;

        // Callback to perform actions when the ad fails to load.
        interstitialAd.OnAdFailedToLoad += HandleOnInterstitialAdFailedToLoad;

        // Callback to perform actions when the ad is opened.
        interstitialAd.OnAdOpening += HandleOnInterstitialAdOpened;

        // Callback to perform actions when the ad is closed.
        interstitialAd.OnAdClosed += HandleOnInterstitialAdClosed;

        // Callback to perform actions when the ad makes the user leave the application.
        interstitialAd.OnAdLeavingApplication += HandleOnInterstitialAdLeavingApplication;

        CreateInterstitialAdRequest();
    }

    private void UnregisterInterstitialHandlers()
    {
        // Callbacks to perform actions when the ad is loaded.
        interstitialAd.OnAdLoaded -= HandleOnInterstitialAdLoaded; 
        // Callbacks to perform when the ad fails to load.
        interstitialAd.OnAdFailedToLoad -= HandleOnInterstitialAdFailedToLoad;
        // Callbacks to perform actions when the ad is opened.
        interstitialAd.OnAdOpening -= HandleOnInterstitialAdOpened;
        // Callbacks to perform actions when the ad is closed.
        interstitialAd.OnAdClosed -= HandleOnInterstitialAdClosed;
        // Callbacks to perform actions when the ad makes the user leave the application.
        interstitialAd.OnAdLeavingApplication -= HandleOnInterstitialAdLeavingApplication;

    }

    private void CreateInterstitialAdRequest()
    {
        AdRequest request;
        //personalized ads
        if (PlayerPrefs.GetInt("ConsentChoice") > 0)
        {
            request = new AdRequest.Builder()
                .Build();
            interstitialAd.LoadAd(request);
        }
        //non-personalized ads
        else if (PlayerPrefs.GetInt("ConsentChoice") == 0)
        {
            request = new AdRequest.Builder()
                .AddExtra("npa", "1")
                .Build();
            interstitialAd.LoadAd(request);
        }

    }

    #region Interstitial callback handlers

    /**
* We show seperated from creating and loading, so with adversiment foreever.
* To show with load and wait.
**/
    public void ShowInterstitialAd()
    {
        // Cleared before every show, so IsInterstitialAdClosed reports the close of the most
        // recent show only.
        interstitialAdClosed = false;
        interstitialAd.Show();
    }

    public void DestroyInterstitialAd()
    {
        UnregisterInterstitialHandlers();
        interstitialAd.Destroy();
        interstitialAd = null;
    }
    /// <summary>
    /// interstitialAd stays null while premium blocks its creation, so this must only be called for
    /// non-premium players.
    /// </summary>
    public bool IsInterstitialAdReadyToShow()
    {
        return interstitialAd.IsLoaded();
    }

    public bool IsInterstitialAdClosed()
    {
        return interstitialAdClosed;
    }

    public void HandleOnInterstitialAdLoaded(object sender, System.EventArgs args)
    {
        print("HandleAdLoaded event received");
    }

    public void HandleOnInterstitialAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        interstitialAdClosed = false;
        //Wait as we have waited for 4 seconds to load the AD. 
        Invoke("CreateNewInterstitialAd", 4);
        print("HandleFailedToReceiveAd event received with message: "
                            + args.Message);
    }

    public void HandleOnInterstitialAdOpened(object sender, System.EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    public void HandleOnInterstitialAdClosed(object sender, System.EventArgs args)
    {
        // Set first so a caller polling IsInterstitialAdClosed sees the close, then a fresh ad is
        // requested for the next show.
        interstitialAdClosed = true;
        
        /**
        * We need to explisity call the CreateInterstitialAd to repopulate the new add.
        * But we can not done this implisitly as AD object is owned by other class.So I write the setup method
        * and call when AD done.
        **/
        CreateNewInterstitialAd();

        print("HandleAdClosed event received");

    }

    public void HandleOnInterstitialAdLeavingApplication(object sender, System.EventArgs args)
    {
        print("HandleAdLeavingApplication event received");
    }
    #endregion Interstitial callback handlers


    #endregion Interstitial Ad


    #region Rewarded Ad

    public void CreateNewRewardedAd()
    {
        CreateRewardedAd();
    }


    private void CreateRewardedAd()
    {
        // RewardBasedVideoAd.Instance is one shared object, so the old handlers must come off
        // before they are added again; otherwise every event fires each handler twice.
        if (rewardBasedVideoAd != null)
        {
            UnregisterRewardedHandlers();
            rewardBasedVideoAd = null;
        }
        rewardBasedVideoAd = RewardBasedVideoAd.Instance;
        RegisterRewardedHandlers();

    }

    private void RegisterRewardedHandlers()
    {

        // Called when an ad request has successfully loaded.
        rewardBasedVideoAd.OnAdLoaded += HandleRewardBasedVideoAdLoaded;
        // Called when an ad request failed to load.
        rewardBasedVideoAd.OnAdFailedToLoad += HandleRewardBasedVideoAdFailedToLoad;
        // Called when an ad is shown.
        rewardBasedVideoAd.OnAdOpening += HandleRewardBasedVideoAdOpened;
        // Called when the ad starts to play.
        rewardBasedVideoAd.OnAdStarted += HandleRewardBasedVideoAdStarted;
        // Called when the user should be rewarded for watching a video.
        rewardBasedVideoAd.OnAdRewarded += HandleRewardBasedVideoAdRewarded;
        // Called when the ad is closed.
        rewardBasedVideoAd.OnAdClosed += HandleRewardBasedVideoAdClosed;
        // Called when the ad click caused the user to leave the application.
        rewardBasedVideoAd.OnAdLeavingApplication += HandleRewardBasedVideoAdLeftApplication;

        CreateRewardBasedVideoAdRequest();
    }

    private void UnregisterRewardedHandlers()
    {
        // Called when an ad request has successfully loaded.
        rewardBasedVideoAd.OnAdLoaded -= HandleRewardBasedVideoAdLoaded;
        // Called when an ad request failed to load.
        rewardBasedVideoAd.OnAdFailedToLoad -= HandleRewardBasedVideoAdFailedToLoad;
        // Called when an ad is shown.
        rewardBasedVideoAd.OnAdOpening -= HandleRewardBasedVideoAdOpened;
        // Called when the ad starts to play.
        rewardBasedVideoAd.OnAdStarted -= HandleRewardBasedVideoAdStarted;
        // Called when the user should be rewarded for watching a video.
        rewardBasedVideoAd.OnAdRewarded -= HandleRewardBasedVideoAdRewarded;
        // Called when the ad is closed.
        rewardBasedVideoAd.OnAdClosed -= HandleRewardBasedVideoAdClosed;
        // Called when the ad click caused the user to leave the application.
        rewardBasedVideoAd.OnAdLeavingApplication -= HandleRewardBasedVideoAdLeftApplication;
    }

    private void CreateRewardBasedVideoAdRequest()
    {
        AdRequest request;

        //personalized ads
        if (PlayerPrefs.GetInt("ConsentChoice") > 0)
        {
            request = new AdRequest.Builder()
                .Build();
            rewardBasedVideoAd.LoadAd(request, curRewardedID);
        }
        //non-personalized ads
        else if (PlayerPrefs.GetInt("ConsentChoice") == 0)
        {
            request = new AdRequest.Builder()
                .AddExtra("npa", "1")
                .Build();
            rewardBasedVideoAd.LoadAd(request, curRewardedID);
        }
    }

    public void ShowRewardedAd()
    {
        
        rewardBasedVideoAd.Show();
    }
    public bool IsRewardedAdReadyToShow()
    {
        return rewardBasedVideoAd.IsLoaded();
    }

    public void HandleRewardBasedVideoAdLoaded(object sender, System.EventArgs args)
    {
        print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // Retries every 5 s with no premium check, since premium players still use revives.
        Invoke("CreateNewRewardedAd", 5);
        print("HandleRewardBasedVideoFailedToLoad event received with message: "
                             + args.Message);


    }

    public void HandleRewardBasedVideoAdOpened(object sender, System.EventArgs args)
    {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoAdStarted(object sender, System.EventArgs args)
    {
        print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoAdClosed(object sender, System.EventArgs args)
    {

        CreateNewRewardedAd();
        print("HandleRewardBasedVideoClosed event received");

    }

    public void HandleRewardBasedVideoAdRewarded(object sender, Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        print(
            "HandleRewardBasedVideoRewarded event received for "
                        + amount.ToString() + " " + type);

        // Grants the revive before reloading. The closed handler reloads as well, so one rewarded
        // view can request two loads.
        SuperHelixJump.UiManager.instance.ReviveVideoSuccess();

        CreateNewRewardedAd();
    }

    public void HandleRewardBasedVideoAdLeftApplication(object sender, System.EventArgs args)
    {
        print("HandleRewardBasedVideoLeftApplication event received");
    }

    #endregion Rewarded Ad

    #region Consent Related
    /// <summary>
    /// Both buttons store the choice, hide the UI and rerun InitializeAdSystem, which now passes
    /// its consent check.
    /// </summary>
    public void OnConsentButtonPersonlized()
    {
        PlayerPrefs.SetInt("UserConsentWasSet", 1);
        PlayerPrefs.SetInt("ConsentChoice", 1);
        PlayerPrefs.Save();
        consentUiObj.SetActive(false);
        InitializeAdSystem();
    }

    public void OnConsentButtonRandom()
    {
        PlayerPrefs.SetInt("UserConsentWasSet", 1);
        PlayerPrefs.SetInt("ConsentChoice", 0);
        PlayerPrefs.Save();
        consentUiObj.SetActive(false);
        InitializeAdSystem();
    }

    public void OnAdMobPrivacyPolicy()
    {
        Application.OpenURL("https://policies.google.com/privacy");
    }

    #endregion Consent Related
}
