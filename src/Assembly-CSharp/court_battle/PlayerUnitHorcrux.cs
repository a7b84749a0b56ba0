/// <summary>
/// Holds what a revive needs to bring a player unit back: its metadata, its stats card and the last
/// tile it stood on. The destroy task records that tile and the game-end task spawns the unit
/// there. The sync hash folds in the id, the tile coordinates with the board index, and the stats
/// card's hash when a card is set.
/// </summary>
public class PlayerUnitHorcrux
{
    private uint m_unitId;
    private UnitMetaData m_unitMetaData;
    private TilePosition m_lastTilePosition;
    private UnitStatsCard m_statsCard;

    public uint UnitId { get { return m_unitId; } set { m_unitId = value; } }
    public UnitMetaData UnitMetaData { get { return m_unitMetaData; } set { m_unitMetaData = value; } }
    public TilePosition LastTilePosition { get { return m_lastTilePosition; } set { m_lastTilePosition = value; } }
    public UnitStatsCard StatsCard { get { return m_statsCard; } set { m_statsCard = value; } }

    public SyncHash GetSyncHash()
    {
        SyncHash hash = new SyncHash(0);
        hash += m_unitId;
        hash += m_lastTilePosition.x;
        hash += m_lastTilePosition.y;
        hash += m_lastTilePosition.boardIndex;
        if (m_statsCard != null)
        {
            hash += m_statsCard.GetSyncHash();
        }
        return hash;
    }
}
