/// <summary>
/// Callbacks for watching a BaseMinigame: started, each TimingScore it scores, and finished.
/// </summary>
public interface MiniGameListener
{
    void OnMinigameStarted(BaseMinigame minigame);
    void OnMinigameScored(BaseMinigame minigame, TimingScore score);
    void OnMinigameFinished(BaseMinigame minigame);
}
