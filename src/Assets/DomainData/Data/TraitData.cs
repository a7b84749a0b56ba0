using UnityEngine;

public class TraitData
{
    /// <summary>Unique id that identifies the trait</summary>
    private string m_traitId;
    /// <summary>The ID of the ability to execute when equipping this trait</summary>
    private string m_abilityId;
	
    public TraitData()
    {
        // Ids start empty rather than null, so callers can compare them without a null check.
        m_traitId = string.Empty;
        m_abilityId = string.Empty;
    }

    public string TraitId
    {
        get { return m_traitId; }
        set { m_traitId = value; }
    }

    public string AbilityId
    {
        get { return m_abilityId; }
        set { m_abilityId = value; }
    }
}
