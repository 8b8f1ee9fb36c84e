using UnityEngine;

/*
 * Sends scores and achievement progress to the platform's social service.
 */
public static class SocialFeatures
{
    public static void ReportLeaderboard(int score, string id)
    {
        Social.ReportScore(score, id, (bool success) => { });
    }

    /// <summary>
    /// progress is a fraction (0 to 1); Social.ReportProgress takes percent.
    /// </summary>
    public static void ReportAchievement(string id, double progress)
    {
        Social.ReportProgress(id, progress * 100d, (bool success) => { });
    }
}
