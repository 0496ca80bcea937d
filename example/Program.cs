// The start. Unity can't run here, so this does the engine's part: it builds the two scenes from the game's
// classes, runs frames and time, and turns each word into a player's tap or a contact the physics reports.
//   dotnet run --project example -- personal|random privacy play bounce pass fail finish revive restart next
using System;
using System.Collections.Generic;
using System.Linq;
using SuperHelixJump;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] words)
    {
        // Settings are read from and saved to this file, so counters such as restartCounter carry
        // over from earlier runs.
        Console.WriteLine("launch (stored settings: " + PlayerPrefs.filePath + ")");
        Scenes.Launch();
        Scenes.Report();
        foreach (string word in words)
        {
            Console.WriteLine("> " + word);
            Scenes.Do(word);
            // Seven seconds of frames let a scene load asked for by the word finish at the end of
            // a frame, and let the new scene's Start calls run before the report.
            Engine.Run(7f);
            Scenes.Report();
        }
    }
}

/// <summary>The two scenes as the editor would hold them, and the player's hands.</summary>
public static class Scenes
{
    /// <summary>
    /// sceneBuilder must be set before the first load, because Frame calls it at the end of the
    /// frame that asked for a scene. The five seconds of frames then build scene 0 and give its
    /// behaviours their Start.
    /// </summary>
    public static void Launch()
    {
        Engine.sceneBuilder = Build;
        SceneManager.LoadScene(0);
        Engine.Run(5f);
    }

    /// <summary>
    /// Index 0 is the services scene. Every other index, including scene 1 that UiManager reloads,
    /// builds the game scene.
    /// </summary>
    public static void Build(int index)
    {
        if (index == 0)
            BuildServices();
        else
            BuildGame();
    }

    /// <summary>
    /// consentUi is an ordinary root object, created active. AdManager is handed it as the panel
    /// that the consent words check before they tap.
    /// </summary>
    static void BuildServices()
    {
        GameObject consentUi = new GameObject("Consent UI");
        // Make sets the consent panel, appID and test mode before SetActive, so AdManager's Awake
        // already sees them.
        Make<AdManager>("AdManager", ads =>
        {
            ads.consentUiObj = consentUi;
            ads.appID = "example-app-id";
            ads.enableTestMode = true;
        });
        // GooglePlayManager's Awake marks it DontDestroyOnLoad, so it outlives the load of scene
        // 1, which destroys every non-persistent root.
        Make<GooglePlayManager>("GooglePlayManager", play => play.leaderboardID = "highscores");
    }

    static void BuildGame()
    {
        GameObject themes = new GameObject("ColorThemes");
        // One hundred themes, all ColorTheme components on the single ColorThemes object. Index i
        // sets red to i/99, so theme 0 has red 0 and theme 99 has red 1.
        themes.AddComponent<ColorThemes>()._stageColors = Enumerable.Range(0, 100).Select(i => Theme(themes, i)).ToArray();

        Make<GameManager>("GameManager", game =>
        {
            // Each list holds one ring prefab whose trailing strings become its tagged parts. The
            // Hard ring gets one plain part and three fail parts, and the true flag gives it a
            // trigger collider to fall through.
            game.firstPlatform = Ring("First", true, "plain", "plain", "plain");
            game.startPlatforms = new List<GameObject> { Ring("Start", true, "plain", "plain", "plain", "fail") };
            game.easyPlatforms = new List<GameObject> { Ring("Easy", true, "plain", "plain", "fail") };
            game.mediumPlatforms = new List<GameObject> { Ring("Medium", true, "plain", "plain", "fail", "fail") };
            game.hardPlatforms = new List<GameObject> { Ring("Hard", true, "plain", "fail", "fail", "fail") };
            // The finish ring has no gap, so pass finds nothing to fall through there. It has only
            // a finish part, so bounce and fail find no part on it.
            game.finishPlatform = Ring("Finish", false, "finish");
            game.platforms = new List<GameObject>();
            game.start = new List<int>();
            game.easy = new List<int>();
            game.medium = new List<int>();
            game.hard = new List<int>();
            // Eleven entries per list, for levels 0 to 10, with integer division. At level 7 they
            // are start 2, easy 1 + 7/3 = 3, medium 7/2 = 3 and hard 7/4 = 1.
            for (int level = 0; level <= 10; level++)
            {
                game.start.Add(2);
                game.easy.Add(1 + level / 3);
                game.medium.Add(level / 2);
                game.hard.Add(level / 4);
            }
            game.helixRoot = new GameObject("Helix").transform;
            game.helixTower = Make<Renderer>("Tower").transform;
            game.backGround = Make<Renderer>("Background").gameObject;
            game.canRevive = true;
        });

        // The ball is active from creation, so each component wakes as it is added. The Rigidbody
        // must come before PlayerController, whose Awake fetches it at once.
        GameObject ball = new GameObject("Ball") { tag = "Player" };
        // Land and Pass change only y when they move the ball, keeping this x of 0 and z of -8.
        ball.transform.position = new Vector3(0f, 20f, -8f);
        ball.AddComponent<Renderer>();
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<Collider>();
        Make<ParticleSystemRenderer>("Particles", null, ball.transform);
        Make<TrailRenderer>("Trail", null, ball.transform);
        // bounceClip is set after Awake, which is enough because PlayerController only plays it on
        // a bounce.
        ball.AddComponent<PlayerController>().bounceClip = new AudioClip { name = "bounce" };

        // Tagged MainCamera so that Camera.main finds it for Report. The object is active, so any
        // Awake of CameraController runs before its follow target and offset are set below.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0f, 25f, -50f);
        camera.AddComponent<Camera>();
        CameraController follow = camera.AddComponent<CameraController>();
        follow._playerTransform = ball.transform;
        follow.yOffset = 5f;

        // The start menu is created active and shown at launch, while the game-over and
        // level-passed menus are hidden. Widgets made under those menus are active themselves but
        // not in the hierarchy until their menu is shown.
        Make<UiManager>("Canvas", ui =>
        {
            ui.scoreText = Make<Text>("Score");
            ui.levelFillBar = Make<Image>("Level Bar");
            ui.currentLevelText = Make<Text>("Current Level");
            ui.nextLevelText = Make<Text>("Next Level");
            ui.mainMenu = new GameObject("Start Menu");
            ui.gameOverMenu = Hidden("Game Over Menu");
            ui.gameOverPercentText = Make<Text>("Passed", null, ui.gameOverMenu.transform);
            // Tap needs the revive button active in the hierarchy. So revive works only after
            // InitGameOverMenu has turned the button on and the game-over menu is shown.
            ui.reviveButton = Make<Image>("Revive Button", null, ui.gameOverMenu.transform).gameObject;
            ui.levelPassedMenu = Hidden("Level Passed Menu");
            ui.levelPassedText = Make<Text>("Level Passed", null, ui.levelPassedMenu.transform);
        });

        GameObject audio = new GameObject("Audio");
        audio.AddComponent<AudioSource>();
        audio.AddComponent<AudioManager>();
    }

    /// <summary>Like a scene object: its fields are set before it wakes.</summary>
    static T Make<T>(string name, Action<T> setup = null, Transform parent = null) where T : Component, new()
    {
        // Created inactive, so AddComponent does not wake the component before setup has filled
        // its fields.
        GameObject gameObject = Hidden(name);
        // The parent is set before activation. Under a hidden parent, SetActive(true) wakes
        // nothing, and the component wakes only when that parent is shown.
        gameObject.transform.parent = parent;
        T component = gameObject.AddComponent<T>();
        setup?.Invoke(component);
        gameObject.SetActive(true);
        return component;
    }

    static GameObject Hidden(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    static ColorTheme Theme(GameObject holder, int i)
    {
        ColorTheme theme = holder.AddComponent<ColorTheme>();
        // Shade(k) gives green k and blue 1 - k, so theme 99's fail colour is (1, 0.9, 0.1).
        Color Shade(float k) => new Color(i / 99f, k, 1f - k);
        theme.helixColor = Shade(0.1f);
        theme.solidColor = Shade(0.3f);
        theme.failColor = Shade(0.9f);
        theme.finishColor = Shade(0.6f);
        theme.comboColor = Shade(0.5f);
        theme.backgroundColor = Shade(0f);
        theme.ballColor = Shade(0.8f);
        return theme;
    }

    /// <summary>A ring prefab, kept inactive: blank parts with their tags and, if it has a gap, a trigger collider under them.</summary>
    static GameObject Ring(string name, bool gap, params string[] parts)
    {
        // Kept inactive like a prefab. Instantiate copies it, with its parts and colliders, into
        // an active ring.
        GameObject ring = Hidden(name);
        ring.AddComponent<PlatformBehavior>();
        // The gap's collider sits on the ring itself, where Pass finds it with GetComponent. The
        // ring keeps the default Untagged tag, so Land never picks this collider.
        if (gap)
            ring.AddComponent<Collider>();
        foreach (string tag in parts)
        {
            // The tag is what PlayerController and PlatformBehavior test. fail and finish have
            // their own branches, and plain falls to the else in both.
            GameObject part = new GameObject(tag + " part") { tag = tag };
            part.transform.parent = ring.transform;
            part.AddComponent<Renderer>();
            part.AddComponent<Collider>();
        }
        return ring;
    }

    public static void Do(string word)
    {
        AdManager ads = AdManager.instance;
        UiManager ui = UiManager.instance;
        // Consent words work in either scene, but every game word needs UiManager, which exists
        // only once the game scene is built.
        if (ui == null && new[] { "play", "revive", "restart", "next", "bounce", "pass", "fail", "finish" }.Contains(word))
        {
            Console.WriteLine("the game scene is not loaded");
            return;
        }
        switch (word)
        {
            case "personal": Tap(ads.consentUiObj, ads.OnConsentButtonPersonlized); break;
            case "random": Tap(ads.consentUiObj, ads.OnConsentButtonRandom); break;
            case "privacy": Tap(ads.consentUiObj, ads.OnAdMobPrivacyPolicy); break;
            case "play": Tap(ui.mainMenu, ui.OnPlayButton); break;
            case "revive": Tap(ui.reviveButton, ui.OnReviveButton); break;
            case "restart": Tap(ui.gameOverMenu, ui.OnRestartButton); break;
            case "next": Tap(ui.levelPassedMenu, ui.OnNextLevelButton); break;
            case "bounce": Land("plain"); break;
            case "fail": Land("fail"); break;
            case "finish": Land("finish"); break;
            case "pass": Pass(); break;
            default: Console.WriteLine("'" + word + "' is not a word this example knows: skipped"); break;
        }
    }

    /// <summary>
    /// The handler runs only if its button or panel is active in the hierarchy, since a tap can
    /// only reach something on screen.
    /// </summary>
    static void Tap(GameObject button, Action handler)
    {
        if (button.activeInHierarchy)
            handler();
        else
            Console.WriteLine(button.name + " is not on screen");
    }

    /// <summary>The highest ring left below the ball. The ball moves only in play: it is stopped at a game over.</summary>
    static GameObject RingUnderBall()
    {
        // Landing and passing are refused outside the running state. PlayerController ignores
        // contacts then as well.
        if (GameManager.instance.curGameState != GameManager.gameState.running)
        {
            Console.WriteLine("the ball is not in play");
            return null;
        }
        float y = PlayerController.instance.transform.position.y;
        // Destroyed rings stay in platforms but compare equal to null, so they are skipped. Of the
        // rest, the highest below the ball wins: with rings at y 10, 0 and -10 and the ball at 5,
        // the ring at 0 is chosen.
        return GameManager.instance.platforms.Where(p => p != null && p.transform.position.y < y)
            .OrderByDescending(p => p.transform.position.y).FirstOrDefault();
    }

    static void Land(string tag)
    {
        GameObject ring = RingUnderBall();
        // The part is looked up among the ring's children by tag. If there is no ring below, or
        // the ring has no part with that tag, part is null.
        Collider part = ring?.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.tag == tag);
        if (part == null)
        {
            Console.WriteLine("no " + tag + " part to land on");
            return;
        }
        // The ball is moved to just above the ring before the contact, so the ring it hit stays
        // the one below it.
        PlayerController.instance.transform.position = new Vector3(0f, ring.transform.position.y + 1f, -8f);
        // SendMessage reaches PlayerController.OnCollisionEnter, whose Collision reports the
        // part's object and so its tag.
        PlayerController.instance.gameObject.SendMessage("OnCollisionEnter", new Collision(part));
    }

    static void Pass()
    {
        GameObject ring = RingUnderBall();
        Collider gap = ring?.GetComponent<Collider>();
        if (gap == null)
        {
            Console.WriteLine("no gap to fall through");
            return;
        }
        // The ball is moved below the ring first, so once the trigger destroys the ring, the next
        // pass or landing targets the ring beneath.
        PlayerController.instance.transform.position = new Vector3(0f, ring.transform.position.y - 2f, -8f);
        // The trigger goes to the ring's behaviours: PlatformBehavior scores, raises the combo and
        // destroys the ring.
        ring.SendMessage("OnTriggerEnter", PlayerController.instance.GetComponent<Collider>());
    }

    public static void Report()
    {
        // The consent line is printed whenever the panel is shown, whichever scene is loaded.
        if (AdManager.instance.consentUiObj.activeInHierarchy)
            Console.WriteLine("  screen: consent (personal, random, privacy)");
        UiManager ui = UiManager.instance;
        // Before the game scene exists, only the consent state can be reported.
        if (ui == null)
            return;
        GameManager game = GameManager.instance;
        List<string> menus = new List<string>();
        if (ui.mainMenu.activeSelf)
            menus.Add("start (play)");
        if (ui.gameOverMenu.activeSelf)
            menus.Add("game over, " + ui.gameOverPercentText.text + " passed (" + (ui.reviveButton.activeSelf ? "revive, " : "") + "restart)");
        if (ui.levelPassedMenu.activeSelf)
            menus.Add(ui.levelPassedText.text + " (next)");
        // fillAmount prints with P0, so 0.25 shows as 25 percent. The theme is
        // GameManager.colorsToPic, the ColorThemes index that PlatformBehavior colours its parts
        // from.
        Console.WriteLine($"  score {ui.scoreText.text} (best {game.highscore}) | level {ui.currentLevelText.text} [{ui.levelFillBar.fillAmount:P0}] {ui.nextLevelText.text}"
            + $" | theme {game.colorsToPic} | menu: {(menus.Count > 0 ? string.Join("; ", menus) : "none")}"
            + $" | camera y {Camera.main.transform.position.y:0.#}, ball y {PlayerController.instance.transform.position.y:0.#}");
    }
}
