using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SuperHelixJump
{
    /// <summary>
    /// The game's screen: score, level fill bar, the start, game-over and level-passed menus and their buttons.
    /// </summary>
    public class UiManager : MonoBehaviour
    {
        public static UiManager instance;

        public Text scoreText;
        public Image levelFillBar;
        public Text currentLevelText;
        public Text nextLevelText;

        public GameObject mainMenu;
        public GameObject gameOverMenu;
        public Text gameOverPercentText;
        public GameObject reviveButton;
        public GameObject levelPassedMenu;
        public Text levelPassedText;

        private bool waitForInterstitial;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // Shows the score carried from the last level and the new level's bar.
            UpdateScore(GameManager.instance.score);
            UpdateLevelFillBar(0, GameManager.instance.platforms.Count, GameManager.instance.level);
        }

        private void Update()
        {
            // The scene loads once the interstitial shown by a restart or a next level is closed.
            if (waitForInterstitial && AdManager.instance.IsInterstitialAdClosed())
            {
                waitForInterstitial = false;
                SceneManager.LoadScene(1);
            }
        }

        public void UpdateScore(int score)
        {
            scoreText.text = score.ToString();
        }

        public void UpdateLevelFillBar(int passed, int total, int level)
        {
            levelFillBar.fillAmount = (float)passed / total;
            currentLevelText.text = level.ToString();
            nextLevelText.text = (level + 1).ToString();
        }

        public void InitGameOverMenu(int passed, int total)
        {
            gameOverPercentText.text = passed * 100 / total + "%";
            reviveButton.SetActive(GameManager.instance.canRevive && AdManager.instance.IsRewardedAdReadyToShow());
            gameOverMenu.SetActive(true);
        }

        public void OnLevelPassed(int level)
        {
            levelPassedText.text = "Level " + level + " passed";
            levelPassedMenu.SetActive(true);
        }

        public void ReviveVideoSuccess()
        {
            gameOverMenu.SetActive(false);
            GameManager.instance.ReviveGame();
        }

        #region Buttons

        public void OnPlayButton()
        {
            mainMenu.SetActive(false);
            GameManager.instance.curGameState = GameManager.gameState.running;
        }

        public void OnReviveButton()
        {
            AdManager.instance.ShowRewardedAd();
        }

        public void OnRestartButton()
        {
            ReloadGame("restartCounter", 3);
        }

        public void OnNextLevelButton()
        {
            ReloadGame("stageCounter", 5);
        }

        #endregion Buttons

        private void ReloadGame(string counterKey, int adEvery)
        {
            // GameManager wraps the counter back to 0 once it reaches adEvery.
            int counter = PlayerPrefs.GetInt(counterKey) + 1;
            PlayerPrefs.SetInt(counterKey, counter);
            PlayerPrefs.Save();

            // Premium is checked first: a premium player has no interstitial to ask about.
            if (counter >= adEvery && PlayerPrefs.GetInt("premium") <= 0 && AdManager.instance.IsInterstitialAdReadyToShow())
            {
                AdManager.instance.ShowInterstitialAd();
                waitForInterstitial = true;
            }
            else
            {
                SceneManager.LoadScene(1);
            }
        }
    }
}
