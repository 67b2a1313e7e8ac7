namespace web_trunk.Enums;

// the state of a game's icon, as Thumbs/gameicon.ashx names it
public enum GameIconState
{
    Completed,
    Pending,
    Blocked,
    Failed
}
