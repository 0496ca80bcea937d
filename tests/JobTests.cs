/*
 * Drives the game through scripted scene actions and checks its consent, ad, scoring, level, theme
 * and leaderboard behaviour by reading console output and stored preferences. The constructor
 * clears the engine, video ad, social user and preference file, then captures the console into a
 * buffer. Said drains that buffer, so each assertion sees only what was written since the previous
 * call. Launch stores consent before loading so the game scene opens at once, and Do plays named
 * actions with a tenth of a second of engine time after each. Tests run one at a time because they
 * share static engine state and the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GoogleMobileAds.Api;
using SuperHelixJump;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game's jobs, played through the example's scenes. Each test is a fresh install.</summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Collects everything the game writes to the console during one test; Said reads and empties
    /// it.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The real console writer, kept so Dispose can put it back.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public JobTests()
    {
        // xUnit creates a new instance per test, so these static singletons and stores are cleared
        // here or they would carry state from one test into the next.
        Engine.Reset();
        RewardBasedVideoAd.Reset();
        Social.localUser = new LocalUser();
        // Preferences live in one fixed file under the temp directory; DeleteAll empties it, so
        // level, scores, consent and counters all start absent.
        PlayerPrefs.filePath = Path.Combine(Path.GetTempPath(), "helix-tower-tests", "playerprefs.txt");
        PlayerPrefs.DeleteAll();
        // Output is redirected only after the resets, so anything they print goes to the real
        // console and not into the buffer.
        Console.SetOut(output);
    }

    public void Dispose() => Console.SetOut(console);

    string Said()
    {
        // Returns the buffer and clears it. For example, calling Said right after Launch drops the
        // launch lines, so the next call shows only what a later action wrote.
        string said = output.ToString();
        output.GetStringBuilder().Clear();
        return said;
    }

    /// <summary>
    /// Counts literal occurrences; Escape is needed because parts such as "[ads]" would otherwise
    /// be read as a regex character class.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    /// <summary>A launch with consent stored, so the game scene is loaded.</summary>
    static void Launch(int consentChoice = 0)
    {
        // With the consent flag stored, the consent prompt is skipped; the first test shows the
        // prompt when the flag is absent.
        PlayerPrefs.SetInt("UserConsentWasSet", 1);
        PlayerPrefs.SetInt("ConsentChoice", consentChoice);
        Scenes.Launch();
    }

    static void Do(params string[] words)
    {
        foreach (string word in words)
        {
            // The 0.1 s after each action lets the step settle before the next one; waits longer
            // than that need an explicit Engine.Run.
            Scenes.Do(word);
            Engine.Run(0.1f);
        }
    }

    /// <summary>
    /// The properties re-read the singletons on every use, so after a scene reload they return the
    /// current instances.
    /// </summary>
    static GameManager Game => GameManager.instance;
    static UiManager Ui => UiManager.instance;

    [Fact]
    public void ConsentIsAskedOnceThenAdsStartAndTheGameLoads4SecondsLater()
    {
        Scenes.Launch();
        Assert.True(AdManager.instance.consentUiObj.activeSelf);
        Assert.DoesNotContain("[ads]", Said());

        Scenes.Do("personal");
        Assert.False(AdManager.instance.consentUiObj.activeSelf);
        string said = Said();
        Assert.Contains("[ads] SDK started", said);
        Assert.Contains("[ads] banner request for 'ca-app-pub-3940256099942544/6300978111' extras {}", said);
        Assert.Equal(1, PlayerPrefs.GetInt("ConsentChoice"));
        // The game scene arrives between 3.9 s and 4.1 s after consent: UiManager is still null at
        // 3.9 s and exists after another 0.2 s.
        Engine.Run(3.9f);
        Assert.True(Ui == null);
        Engine.Run(0.2f);
        Assert.False(Ui == null);

        // Simulates a relaunch: engine state is reset but preferences are kept, so the stored
        // consent skips the prompt and the game loads at once.
        Engine.Reset();
        RewardBasedVideoAd.Reset();
        Scenes.Launch();
        Assert.False(AdManager.instance.consentUiObj.activeSelf);
        Assert.False(Ui == null);
    }

    [Fact]
    public void NonPersonalisedBannerAsksNpaIsShownOnLoadAndIsDestroyed()
    {
        Scenes.Launch();
        // The "random" choice yields a non-personalised banner request marked npa=1, and the
        // banner is shown as soon as it loads.
        Scenes.Do("random");
        string said = Said();
        Assert.Contains("[ads] banner request for 'ca-app-pub-3940256099942544/6300978111' extras {npa=1}", said);
        Assert.Contains("[ads] banner shown", said);
        Assert.True(AdManager.instance.IsBannerAdReadyToShow());

        AdManager.instance.DestroyBannerAd();
        Assert.Contains("[ads] banner destroyed", Said());
        Assert.False(AdManager.instance.IsBannerAdReadyToShow());
    }

    [Fact]
    public void FailedLoadsRetry_BannerEvery6sUntilPremium_Interstitial4s_VideoEvery5sForPremiumToo()
    {
        // The scene is loaded by hand instead of through Launch, so test mode can be switched off
        // between the first two frames; with no ad unit id, every load fails.
        PlayerPrefs.SetInt("UserConsentWasSet", 1);
        Engine.sceneBuilder = Scenes.Build;
        SceneManager.LoadScene(0);
        Engine.Frame();
        AdManager.instance.enableTestMode = false;
        Engine.Frame();
        Assert.Contains("no ad unit id", Said());

        // By 4.1 s exactly one interstitial retry and no banner retry have run; the banner retry
        // appears within the next 2 s, in line with its 6 s period.
        Engine.Run(4.1f);
        string said = Said();
        Assert.Equal(1, Count(said, "[ads] interstitial request"));
        Assert.Equal(0, Count(said, "[ads] banner request"));
        Engine.Run(2f);
        Assert.Equal(1, Count(Said(), "[ads] banner request"));

        // Once premium is set, 12 s bring no banner or interstitial retries but two rewarded video
        // requests, in line with a 5 s video period.
        PlayerPrefs.SetInt("premium", 1);
        Engine.Run(12f);
        said = Said();
        Assert.Equal(0, Count(said, "[ads] banner request"));
        Assert.Equal(0, Count(said, "[ads] interstitial request"));
        Assert.Equal(2, Count(said, "[ads] rewarded video request"));
    }

    [Fact]
    public void InterstitialReportsItsCloseAndReloads()
    {
        Launch();
        // Discards the launch output so only the interstitial's lines are matched.
        Said();
        AdManager.instance.ShowInterstitialAd();
        // The interstitial reports closed straight after showing, and the match requires its
        // reload request to come after the show.
        Assert.True(AdManager.instance.IsInterstitialAdClosed());
        Assert.Matches("interstitial shown(.|\n)*interstitial request", Said());
        Assert.True(AdManager.instance.IsInterstitialAdReadyToShow());
    }

    [Fact]
    public void ReviveOncePerRunAfterTheRewardedVideo()
    {
        Launch();
        // Starts a run, falls through two rings, then hits a fail part, which offers a revive.
        Do("play", "pass", "pass", "fail");
        Assert.True(Ui.reviveButton.activeInHierarchy);
        int rings = Game.platforms.Count;

        // The rewarded video's reward resumes the run: ball physics back on, one ring added to the
        // tower, scaleCounter at 1, and a new video loaded.
        Do("revive");
        Assert.Contains("HandleRewardBasedVideoRewarded", Said());
        Assert.Equal(GameManager.gameState.running, Game.curGameState);
        Assert.False(Ui.gameOverMenu.activeSelf);
        Assert.False(PlayerController.instance.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(rings + 1, Game.platforms.Count);
        Assert.Equal(1, Game.scaleCounter);
        Assert.True(AdManager.instance.IsRewardedAdReadyToShow());

        // A second failure in the same run goes straight to game over with no revive button.
        Do("pass", "pass", "fail");
        Assert.True(Ui.gameOverMenu.activeSelf);
        Assert.False(Ui.reviveButton.activeSelf);
    }

    [Fact]
    public void PrivacyPolicyOpensItsUrl()
    {
        Scenes.Launch();
        Scenes.Do("privacy");
        Assert.Contains("[browser] https://policies.google.com/privacy", Said());
    }

    [Fact]
    public void PremiumGetsNoBannerNorInterstitialButStillTheVideo()
    {
        // A counter of 2 makes this restart the third, which shows an interstitial for non-premium
        // players; premium suppresses it but still returns to the menu.
        PlayerPrefs.SetInt("premium", 1);
        PlayerPrefs.SetInt("restartCounter", 2);
        Launch();
        Do("play", "pass", "fail", "restart");
        string said = Said();
        Assert.DoesNotContain("banner", said);
        Assert.DoesNotContain("interstitial", said);
        Assert.Contains("[ads] rewarded video request", said);
        Assert.Equal(GameManager.gameState.menu, Game.curGameState);
    }

    [Fact]
    public void LevelStartReadsTheSavedGameBuildsTheTowerAndColoursIt()
    {
        // The saved score is carried into the running score and the stored copy is zeroed.
        PlayerPrefs.SetInt("level", 12);
        PlayerPrefs.SetInt("highscore", 50);
        PlayerPrefs.SetInt("tempscore", 7);
        PlayerPrefs.SetInt("levelPassed", 1);
        Launch();
        Assert.Equal(50, Game.highscore);
        Assert.Equal(7, Game.score);
        Assert.Equal("7", Ui.scoreText.text);
        Assert.Equal(0, PlayerPrefs.GetInt("tempscore"));
        Assert.Equal(1, Game.levelPassed);
        // For level 12 with the level passed, the tower holds 15 rings in all.
        Assert.Equal(2 + 4 + 5 + 2 + 2, Game.platforms.Count);

        ColorTheme theme = ColorThemes.instance._stageColors[12];
        // Ring 1 carries a fail part and plain parts; the last ring is the finish ring.
        Renderer[] parts = Game.platforms[1].GetComponentsInChildren<Renderer>();
        Assert.Equal(theme.failColor, parts.Single(p => p.tag == "fail").material.color);
        Assert.All(parts.Where(p => p.tag == "plain"), p => Assert.Equal(theme.solidColor, p.material.color));
        Assert.Equal(theme.finishColor, Game.platforms.Last().GetComponentInChildren<Renderer>().material.color);
        Assert.All(PlayerController.instance.GetComponentsInChildren<Renderer>(), r => Assert.Equal(theme.ballColor, r.material.color));
        Assert.Equal(theme.helixColor, Game.helixTower.GetComponent<Renderer>().material.color);
        Assert.Equal(theme.backgroundColor, Game.backGround.GetComponent<Renderer>().material.color);
    }

    [Theory]
    [InlineData(null, 1, 1)]
    [InlineData(-3, 1, 1)]
    [InlineData(123, 123, 23)]
    [InlineData(100, 100, 0)]
    public void StoredLevelFallsBackTo1AndAbove10ItsLastTwoDigitsPickTheTheme(int? stored, int level, int theme)
    {
        // A null case leaves "level" unset.
        if (stored.HasValue)
            PlayerPrefs.SetInt("level", stored.Value);
        Launch();
        // Traced cases: unset or -3 gives level 1 and theme 1; 123 gives theme 123 % 100 = 23; 100
        // gives theme 0.
        Assert.Equal(level, Game.level);
        Assert.Equal(theme, Game.colorsToPic);
    }

    [Fact]
    public void PlayStartsTheRunAndTheCameraFollowsTheBallDownOnlyWhileRunning()
    {
        Launch();
        Transform ball = PlayerController.instance.transform;
        // In the menu the camera stays at 25 with the ball at 10. After play it sits at 15, and
        // lifting the ball to 18 leaves it there because it follows only downward.
        ball.position = new Vector3(0f, 10f, -8f);
        Engine.Frame();
        Assert.Equal(25f, Camera.main.transform.position.y);

        Do("play");
        Assert.Equal(GameManager.gameState.running, Game.curGameState);
        Assert.Equal(15f, Camera.main.transform.position.y);
        ball.position = new Vector3(0f, 18f, -8f);
        Engine.Frame();
        Assert.Equal(15f, Camera.main.transform.position.y);
    }

    [Fact]
    public void BounceOnAPlainPartPlaysTheSoundAndResetsTheCombo()
    {
        Launch();
        Do("play", "pass");
        // Each pass raises the combo by one; bouncing on a plain part resets it to 0 and sends the
        // ball upward.
        Assert.Equal(1, PlayerController.instance.comboCounter);
        Do("bounce");
        Assert.Contains("[sound] bounce", Said());
        Assert.Equal(0, PlayerController.instance.comboCounter);
        Assert.True(PlayerController.instance.GetComponent<Rigidbody>().velocity.y > 0f);
    }

    [Fact]
    public void EachRingFallenThroughScoresComboPlusOneTimesLevel()
    {
        PlayerPrefs.SetInt("level", 3);
        Launch();
        Do("play", "pass", "pass", "pass");
        // At level 3 the combo before the three passes is 0, 1 and 2, so the score is 3×1 + 3×2 +
        // 3×3 = 18, and the fill bar shows 3 rings out of the total.
        Assert.Equal(3 + 6 + 9, Game.score);
        Assert.Equal("18", Ui.scoreText.text);
        Assert.Equal(3f / Game.platforms.Count, Ui.levelFillBar.fillAmount);
    }

    [Theory]
    [InlineData(0, 3)]
    [InlineData(100, 100)]
    public void FailEndsTheRunAndKeepsTheHighscoreOnlyWhenBeaten(int storedHighscore, int highscore)
    {
        // At level 1, two passes score 1 + 2 = 3. That beats a stored 0 but not 100, and the
        // leaderboard gets the same kept value.
        PlayerPrefs.SetInt("highscore", storedHighscore);
        PlayerPrefs.SetInt("levelPassed", 1);
        Launch();
        Do("play", "pass", "pass", "fail");
        Assert.Equal(GameManager.gameState.gameover, Game.curGameState);
        Assert.True(PlayerController.instance.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Ui.gameOverMenu.activeSelf);
        // The percentage uses integer division: rings passed × 100 / ring count.
        Assert.Equal(2 * 100 / Game.platforms.Count + "%", Ui.gameOverPercentText.text);
        Assert.Equal(highscore, PlayerPrefs.GetInt("highscore"));
        Assert.Equal(highscore, Social.scores["highscores"]);
        Assert.Equal(0, PlayerPrefs.GetInt("levelPassed"));
    }

    [Fact]
    public void FinishSavesTheNextLevelAndNextLoadsIt_The5thStageShowsAnInterstitialFirst()
    {
        // A stored counter of 4 makes this finish the fifth stage. Four passes at level 1 score
        // 1+2+3+4 = 10, which is saved as tempscore along with level 2.
        PlayerPrefs.SetInt("stageCounter", 4);
        Launch();
        Do("play", "pass", "pass", "pass", "pass", "finish");
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
        Assert.Equal(10, PlayerPrefs.GetInt("tempscore"));
        Assert.Equal(1, PlayerPrefs.GetInt("levelPassed"));
        Assert.Equal("Level 1 passed", Ui.levelPassedText.text);
        Said();

        Do("next");
        // The interstitial shows and closes before the next level loads; loading then carries over
        // the score of 10 and zeroes the stage counter.
        Assert.Matches("interstitial shown(.|\n)*HandleAdClosed", Said());
        Assert.Equal(2, Game.level);
        Assert.Equal(2, Game.colorsToPic);
        Assert.Equal("10", Ui.scoreText.text);
        Assert.Equal(0, PlayerPrefs.GetInt("tempscore"));
        Assert.Equal(0, PlayerPrefs.GetInt("stageCounter"));
    }

    [Fact]
    public void RestartLoadsAtOnceAndEveryThirdRestartAfterAnInterstitial()
    {
        // Starting at 1, the first restart raises the counter to 2 with no ad; the second reaches
        // the third restart, shows an interstitial and resets the counter to 0.
        PlayerPrefs.SetInt("restartCounter", 1);
        Launch();
        Do("play", "pass", "fail", "restart");
        Assert.DoesNotContain("interstitial shown", Said());
        Assert.Equal(2, PlayerPrefs.GetInt("restartCounter"));
        Assert.Equal(0, Game.score);

        Do("play", "pass", "fail", "restart");
        Assert.Contains("interstitial shown", Said());
        Assert.Equal(0, PlayerPrefs.GetInt("restartCounter"));
        Assert.Equal(GameManager.gameState.menu, Game.curGameState);
    }

    [Fact]
    public void SignsInAtStartAndUploadsToItsLeaderboard()
    {
        // The local user starts signed out, and launching the scene signs them in.
        Assert.False(Social.localUser.authenticated);
        Scenes.Launch();
        Assert.True(GooglePlayManager.instance.IsPlayerLoggedIn());
        GooglePlayManager.instance.UploadScoreToLeaderboard(42);
        Assert.Equal(42, Social.scores["highscores"]);
    }
}
