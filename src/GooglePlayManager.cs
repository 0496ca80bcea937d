/*
 * Keeps one instance across scene loads, signs the local user in through Social when it starts,
 * and reports scores to the leaderboard named by leaderboardID. Both callbacks only print whether
 * the call succeeded.
 */
using UnityEngine;

/// <summary>
/// Persistent sign-in and leaderboard access through Social.
/// </summary>
public class GooglePlayManager : MonoBehaviour
{
    public static GooglePlayManager instance;

    public string leaderboardID;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        Social.localUser.Authenticate(success => print("Sign-in " + (success ? "succeeded" : "failed")));
    }

    public bool IsPlayerLoggedIn()
    {
        return Social.localUser.authenticated;
    }

    public void UploadScoreToLeaderboard(int score)
    {
        Social.ReportScore(score, leaderboardID, success => print("Score upload " + (success ? "succeeded" : "failed")));
    }
}
