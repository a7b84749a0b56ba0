using System.Collections.Generic;

/// <summary>
/// Inputs for starting a battle; RNGSeed seeds its random number generation.
/// </summary>
public class BattleInitializationParams
{
    public DataLibrary DataLibrary;
    public string StoryId;
    public int ActIndex;
    public int ChapterIndex;
    public int RNGSeed;
    public List<BattleInitializationPlayerUnit> Player0Units;
    public List<BattleInitializationPlayerUnit> Player1Units;
}
