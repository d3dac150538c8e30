// PlayRead is the state a scene starts in: title, tutorial and warm-up.
public enum Rounds
{
    PlayRead,
    Setup,
    Action,
    Score,
    Win
}
