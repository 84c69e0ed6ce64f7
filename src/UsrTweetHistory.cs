/// <summary>
/// Serializable weekly tally of likes, reposts and comments.
/// </summary>
[System.Serializable]
public class UsrTweetHistory
{
    public int WeekNum;
    public int GoodNum; // 良いね
    public int RepostNum; // リポスト
    public int CommentNum; // コメント

    public UsrTweetHistory()
    {

    }
}
