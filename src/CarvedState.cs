/// <summary>
/// Carved is a player's mark; AnswerGiven is a mark the stage gives, which the player cannot remove.
/// </summary>
public enum CarvedState
{
    None,
    Carved,
    AnswerGiven
}
