using System.Collections.Generic;

/// <summary>
/// Receives the game board's feedback messages and the player's interactions with units, each
/// naming the unit by id.
/// </summary>
public interface GameBoardListener
{
    void OnGameBoardFeedbackMessage(string strMessage, BattleConstants.FeedbackType type);
    bool OnGameBoardUnitInteractionStarted(uint unitId);
    void OnGameBoardUnitTapped(uint unitId);
    void OnGameBoardUnitDragged(uint unitId, Vector2i targetTile);
    void OnGameBoardUnitPathed(uint unitId, List<Vector2i> movementPath);
    void OnGameBoardUnitAbility(uint unitId, uint abilityInstanceId);
    void OnGameBoardUnitDetails(uint unitId);
    void OnGameBoardUnitBuffs(uint unitId);
    void OnGameBoardUnitInteractionEnded(uint unitId);
}
