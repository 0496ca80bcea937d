/*
 * Builds and runs one level of the helix game. Awake restores the level, scores and ad counters
 * from PlayerPrefs, derives a colour theme index from the level and stacks the tower's platforms
 * below a first platform; Start then paints the ball, tower and background from that theme. During
 * play AddScore, GameOver, Finish and ReviveGame move curGameState and scaleCounter and report
 * progress to UiManager. Finish saves the raised level and the running score under "tempscore",
 * which the next Awake restores and clears, so a score carries across a passed level while
 * GameOver keeps only the high score.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

namespace SuperHelixJump
{
    public class GameManager : MonoBehaviour
    {
        public static GameManager instance;
        /// <summary>
        /// Starts in menu; within this class only GameOver, Finish and ReviveGame change it.
        /// </summary>
        public gameState curGameState = gameState.menu;

        public GameObject finishPlatform;
        public GameObject firstPlatform;
        public GameObject backGround;

        /// <summary>
        /// Prefab pools for each difficulty band; CreateHelixTower picks one at random for each
        /// slot in that band.
        /// </summary>
        public List<GameObject> startPlatforms;
        public List<GameObject> easyPlatforms;
        public List<GameObject> mediumPlatforms;
        public List<GameObject> hardPlatforms;
        /// <summary>
        /// Every platform in the tower from the top: the first platform, the banded platforms, then
        /// the finish; ReviveGame inserts more.
        /// </summary>
        public List<GameObject> platforms;
        /// <summary>
        /// Per-level platform counts for each band, indexed by level and clamped to the last entry,
        /// so levels past the table reuse its final row.
        /// </summary>
        public List<int> start,easy,medium,hard;

        public Transform helixRoot;
        public Transform helixTower;

        public bool worldCreated;

        public int level = 1;
        public int passedPlatforms = 0;
        public int colorsToPic;
        /// <summary>
        /// Index into ColorThemes._stageColors, derived from level in Awake.
        /// </summary>
        public int score;
        public int highscore;
        

        public bool gameOver;
        public bool canRevive;
        /// <summary>
        /// Platforms passed so far, raised by AddScore and lowered by ReviveGame; it also serves as
        /// an index into platforms.
        /// </summary>
        public int scaleCounter;

        public int levelPassed;
        private int tempScore;

        private int restartAdCounter;
        private int stageAdCounter;

        public enum gameState
        {
            menu,
            running,
            gameover,
            none,
        }
        void Awake()
        {
            Application.targetFrameRate = 60; //to make the game run smoothly

            instance = this;

            // A missing or non-positive stored level falls back to 1, so level is at least 1 after
            // this block.
            if(PlayerPrefs.HasKey("level"))
            {
                if (PlayerPrefs.GetInt ("level") > 0)
                {
                    level = PlayerPrefs.GetInt ("level");
                }
                else
                {
                    level = 1;
                }
            }
            else
            {
                level = 1;
            }
            

            if (PlayerPrefs.HasKey("highscore"))
            {
                highscore = PlayerPrefs.GetInt("highscore");
            }
            else
            {
                highscore = 0;
            }

            // A positive tempscore saved by Finish seeds score and is zeroed at once, so it
            // carries into only the next load; otherwise score keeps its inspector value.
            if (PlayerPrefs.HasKey("tempscore"))
            {
                tempScore = PlayerPrefs.GetInt("tempscore");
                if (tempScore > 0)
                {
                    score = tempScore;
                    PlayerPrefs.SetInt("tempscore", 0);
                }
            }

           

            // Finish stores 1 and GameOver stores 0; a missing or non-positive value reads as 0.
            if (PlayerPrefs.HasKey("levelPassed"))
            {
                if (PlayerPrefs.GetInt("levelPassed") > 0)
                {
                    levelPassed = PlayerPrefs.GetInt("levelPassed");
                }
                else
                {
                    levelPassed = 0;
                }
            }
            else
            {
                levelPassed = 0;
            }

            // stage ad counter
            if (PlayerPrefs.HasKey("stageCounter"))
            {
                stageAdCounter = PlayerPrefs.GetInt("stageCounter");
                // A stored stage counter of 5 or more is written back as 0 before use.
                if (stageAdCounter >= 5)
                {
                    stageAdCounter = 0;
                    PlayerPrefs.SetInt("stageCounter", stageAdCounter);
                }
            }
            else
            {
                PlayerPrefs.SetInt("stageCounter", 0);
            }

            //restart ad counter
            if (PlayerPrefs.HasKey("restartCounter"))
            {
                restartAdCounter = PlayerPrefs.GetInt("restartCounter");
                // The restart counter likewise wraps to 0 once it reaches 3.
                if (restartAdCounter >= 3)
                {
                    restartAdCounter = 0;
                    PlayerPrefs.SetInt("restartCounter", restartAdCounter);
                }
            }
            else
            {
                PlayerPrefs.SetInt("restartCounter", 0);
            }

            // One Save flushes all the defaults and resets written above.
            PlayerPrefs.Save();



            //this will select the next color theme


            if (level > 10)
            {
                string _level = level.ToString();
                // Above 10 the theme index is the level's last two decimal digits: level 123 gives
                // 23 and level 100 gives 0; levels 1 to 10 use the level itself.
                string lastTwoDigits = _level.Substring(_level.Length - 2);
                int.TryParse(lastTwoDigits, out colorsToPic);
            }
            else
            {
                colorsToPic = level;
            }

            // Built in Awake, so platforms is filled before Start runs on any object.
            CreateHelixTower();
        }

        private void Start()
        {
            // Start runs after every Awake, so ColorThemes.instance is set; one theme colours the
            // ball mesh, its particles and its trail.
            PlayerController.instance.gameObject.GetComponentInChildren<Renderer>().material.color = ColorThemes.instance._stageColors [colorsToPic].ballColor;
            PlayerController.instance.gameObject.GetComponentInChildren<ParticleSystemRenderer>().material.color = ColorThemes.instance._stageColors [colorsToPic].ballColor;
            PlayerController.instance.gameObject.GetComponentInChildren<TrailRenderer>().material.color = ColorThemes.instance._stageColors [colorsToPic].ballColor;
            helixTower.GetComponent<Renderer> ().material.color = ColorThemes.instance._stageColors [colorsToPic].helixColor;
            backGround.GetComponent<Renderer> ().material.color = ColorThemes.instance._stageColors [colorsToPic].backgroundColor;
        }

        void CreateHelixTower()
        {
            // Banded platforms start at y 0 and step downward, while the first platform sits above
            // them at y 15.
            float curAngleY = -20f;
            float curPosY = 0f;

            int divFactor = 1;

            // The clamp keeps levels beyond the table on its last row: with four entries, level 9
            // reads row 3.
            int curLevel = Mathf.Min(level, start.Count - 1);

            // Dividing by divFactor 1 leaves each count unchanged; the sum is the number of banded
            // platforms before the finish.
            int curTotalPlatforms = start[curLevel]/divFactor + easy[curLevel]/divFactor + medium[curLevel] / divFactor + hard[curLevel] / divFactor;

            GameObject firstPlat = Instantiate(firstPlatform, new Vector3(0f, 15f, 0f), firstPlatform.transform.rotation);
            platforms.Add(firstPlat);
            firstPlat.transform.parent = helixRoot.transform;
            firstPlat.GetComponent<PlatformBehavior>().ChangeColorTheme();

            // One extra pass places the finish: with counts 2, 3, 1 and 1 the loop runs 8 times, i
            // 0-1 start, 2-4 easy, 5 medium, 6 hard and 7 finish.
            for (int i = 0; i < curTotalPlatforms+1; i++)
            {
                GameObject plat;
                if ( i < start[curLevel]/divFactor)
                {
                    int rand = UnityEngine.Random.Range(0, startPlatforms.Count);
                    plat = Instantiate(startPlatforms[rand], new Vector3(0f, curPosY, 0f), Quaternion.Euler(new Vector3(0f, curAngleY, 0f)));
                    platforms.Add(plat);

                    // Random.Range(-5, 5) yields -5 to 4 and Mathf.Sign maps 0 to 1, so turns go
                    // either way with equal odds; the int range 20 to 60 yields 20 to 59 degrees.
                    curAngleY += Mathf.Sign(UnityEngine.Random.Range(-5,5)) * UnityEngine.Random.Range(20, 60);
                    curPosY += -15f;

                }
                else if (i < start[curLevel]/divFactor + easy[curLevel] /divFactor)
                {
                    int rand = UnityEngine.Random.Range(0, easyPlatforms.Count);
                    plat = Instantiate(easyPlatforms[rand], new Vector3(0f, curPosY, 0f), Quaternion.Euler(new Vector3(0f, curAngleY, 0f)));

                    platforms.Add(plat);

                    curAngleY += Mathf.Sign(UnityEngine.Random.Range(-5, 5)) * UnityEngine.Random.Range(60, 80);
                    curPosY += -15f;
                }
                else if (i < start[curLevel]/divFactor + easy[curLevel] /divFactor + medium[curLevel] /divFactor )
                {
                    // Medium and hard platforms turn before placement, so the new angle applies to
                    // themselves, while start and easy turn only for the next platform.
                    curAngleY += Mathf.Sign(UnityEngine.Random.Range(-5, 5)) * UnityEngine.Random.Range(80, 120);

                    int rand = UnityEngine.Random.Range(0, mediumPlatforms.Count);
                    plat = Instantiate(mediumPlatforms[rand], new Vector3(0f, curPosY, 0f), Quaternion.Euler(new Vector3(0f, curAngleY, 0f)));
                    platforms.Add(plat);
                    // Medium steps are 17.5 apart against 15 for start and easy and 18 for hard.
                    curPosY += -17.5f;
                }
                else if (i < start[curLevel]/divFactor + easy[curLevel] /divFactor+ medium[curLevel] / divFactor + hard[curLevel] / divFactor)
                {
                    curAngleY += Mathf.Sign(UnityEngine.Random.Range(-5, 5)) * UnityEngine.Random.Range(90, 180);

                    int rand = UnityEngine.Random.Range(0, hardPlatforms.Count);
                    plat = Instantiate(hardPlatforms[rand], new Vector3(0f, curPosY, 0f), Quaternion.Euler(new Vector3(0f, curAngleY, 0f)));
                    platforms.Add(plat);
                    curPosY += -18f;
                }
                else
                {
                    // The finish sits at the current curPosY without stepping it, so the tower
                    // sized below ends at the finish's height.
                    plat = Instantiate(finishPlatform, new Vector3(0f, curPosY, 0f), Quaternion.Euler(new Vector3(0f, curAngleY, 0f)));
                    curAngleY += Mathf.Sign(UnityEngine.Random.Range(-5, 5)) * UnityEngine.Random.Range(90, 180);
                    platforms.Add(plat);
                }
                plat.transform.parent = helixRoot.transform;
                plat.GetComponent<PlatformBehavior>().ChangeColorTheme();
                //set the scale of helix
                helixTower.transform.position = new Vector3(0f, 45f + curPosY / 2f, 0f);
                // Recomputed on every pass from curPosY, so only the last pass counts: curPosY -60
                // gives centre y 15 and y scale 75.
                helixTower.transform.localScale = new Vector3(10f, (90f - curPosY) / 2f, 10f);
                worldCreated = true;
            }
        }

        public void AddScore()
        {
            // Each passed platform adds (combo + 1) times level: a combo of 2 at level 3 adds 9.
            score += (PlayerController.instance.comboCounter + 1) * level;
            UiManager.instance.UpdateScore(score);
            // scaleCounter against platforms.Count drives the level progress bar.
            scaleCounter++;
            UiManager.instance.UpdateLevelFillBar(scaleCounter, platforms.Count, level);
        }

        public void GameOver() // normal game over, not at end
        {
            curGameState = gameState.gameover;
            UiManager.instance.InitGameOverMenu(scaleCounter, platforms.Count);

            // Only GameOver raises highscore, and the leaderboard receives the best score rather
            // than this run's.
            if (score > highscore)
            {
                highscore = score;
                PlayerPrefs.SetInt("highscore", highscore);
            }

            if (GooglePlayManager.instance.IsPlayerLoggedIn())
            {
                GooglePlayManager.instance.UploadScoreToLeaderboard(highscore);
            }

            // Clearing levelPassed records that the last level ended in failure.
            PlayerPrefs.SetInt("levelPassed", 0);
            PlayerPrefs.Save();
        }

        public void Finish() // when player passes the last platform. final
        {
            curGameState = gameState.gameover;
            // The raised level is saved while OnLevelPassed receives the level just finished:
            // finishing level 4 stores 5 and passes 4.
            level++;
            PlayerPrefs.SetInt("level", level);
            UiManager.instance.UpdateLevelFillBar(0, platforms.Count, level);

            if(score > 0)
            {
                // A score of 0 is not written, and Awake reads tempscore only when it is positive.
                PlayerPrefs.SetInt("tempscore", score);
            }

            PlayerPrefs.SetInt("levelPassed", 1);
            PlayerPrefs.Save();

            UiManager.instance.OnLevelPassed(level - 1);
        }

        public void ReviveGame()
        {
            canRevive = false;
            // The new platform goes 15 above platforms[scaleCounter] and is inserted one index
            // back: with scaleCounter 4 it sits above platforms[4] and lands at 3, pushing the old
            // entry 3 to 4.
            GameObject plat = Instantiate(firstPlatform, new Vector3(0f, platforms[scaleCounter].gameObject.transform.position.y + 15f, 0f), Quaternion.Euler(new Vector3(0f, -45f, 0f)));
            scaleCounter--;
            platforms.Insert(scaleCounter, plat);
            plat.transform.parent = helixRoot.transform;
            plat.GetComponent<PlatformBehavior>().ChangeColorTheme();

            UiManager.instance.UpdateLevelFillBar(scaleCounter, platforms.Count, level);

            // Restores the ball's size and physics and drops it 5 above the new platform.
            PlayerController.instance.transform.localScale = new Vector3(1.816f, 1.816f, 1.816f);
            PlayerController.instance.GetComponent<Rigidbody>().isKinematic = false;
            PlayerController.instance.transform.position = new Vector3(0f, plat.transform.position.y + 5f, -8f);
            // The camera is lifted by hand because CameraController only lets it follow the ball
            // downward.
            Camera.main.transform.position += new Vector3(0f, 20f, 0f);
            // Setting running last lets CameraController resume following the ball.
            curGameState = gameState.running;
        }

    }
}
