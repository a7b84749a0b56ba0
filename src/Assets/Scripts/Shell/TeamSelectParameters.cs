/*
 * Carries the dungeon story, chapter and act, plus the chosen helper, into team selection.
 */
using UnityEngine;

using TMPro;

public class TeamSelectParameters : StateParameters
{
    public DungeonStory dungeonStory;
    public DungeonChapter dungeonChapter;
    public DungeonAct dungeonAct;
    public string helperId;
    public bool helperIsVisitor;
}
