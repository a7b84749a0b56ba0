/*
 * Carries the setup for one battle into BattleRoot.Initialize: the party and preferred spawn
 * tiles, an optional helper unit and its id, the story, act and chapter, the server instance code,
 * a tutorial id and the PlayerUndying flag. Lists start empty rather than null unless a setter
 * replaces them.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleRootParameters : StateParameters
{
	private List<InventoryUnitDataDB> m_party = new List<InventoryUnitDataDB>();
	private List<Vector2i?> m_preferredSpawnTiles = new List<Vector2i?>();
	private InventoryUnitDataDB m_helperUnitData = null;
	private DungeonStory m_dungeonStory = null;
	private int m_act = 0;
	private int m_chapter = 0;
	/// <summary>
	/// BattleRoot keeps this and copies it onto the rewards parameters when the battle finishes.
	/// </summary>
	private uint m_instanceCode = 0;
    private string m_helperId = string.Empty;
	private string m_tutorialId = string.Empty;
    private bool m_playerUndying = false;
	
	public List<InventoryUnitDataDB> Party
	{
		get { return m_party; }
		set { m_party = value; }
	}
	
	public List<Vector2i?> PreferredSpawnTiles
	{
		get { return m_preferredSpawnTiles; }
		set { m_preferredSpawnTiles = value; }
	}
	
	public InventoryUnitDataDB HelperUnitData
	{
		get { return m_helperUnitData; }
		set { m_helperUnitData = value; }
	}
	
	public DungeonStory DungeonStory
	{
		get { return m_dungeonStory; }
		set { m_dungeonStory = value; }
	}
	
	public int Act
	{
		get { return m_act; }
		set { m_act = value; }
	}
	
	public int Chapter
	{
		get { return m_chapter; }
		set { m_chapter = value; }
	}
	
	public uint InstanceCode
	{
		get { return m_instanceCode; }
		set { m_instanceCode = value; }
	}
	
    public string HelperId
    {
        get { return m_helperId; }
        set { m_helperId = value; }
    } 

	public string TutorialId
	{
		get { return m_tutorialId; }
		set { m_tutorialId = value; }
	}
    
    public bool PlayerUndying
    {
        get { return m_playerUndying; }
        set { m_playerUndying = value; }
    }
}
