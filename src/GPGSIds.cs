/// <summary>
/// Identifier strings for five score achievements and one points leaderboard; UIController hands
/// them to SocialFeatures at game over, picking the achievement by final score tier.
/// </summary>
public static class GPGSIds
{
    public const string achievement_10000_points = "ACHIEVEMENT_10000_POINTS_ID";
    public const string achievement_2000_points = "ACHIEVEMENT_2000_POINTS_ID";
    public const string achievement_8000_points = "ACHIEVEMENT_8000_POINTS_ID";
    public const string achievement_1000_points = "ACHIEVEMENT_1000_POINTS_ID";
    public const string leaderboard_block_farm_points_leaders = "LEADERBOARD_POINTS_LEADERS_ID";
    public const string achievement_5000_points = "ACHIEVEMENT_5000_POINTS_ID";
}
