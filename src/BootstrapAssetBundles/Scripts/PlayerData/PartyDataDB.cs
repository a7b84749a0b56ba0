using System.Collections.Generic;

/// <summary>
///  This class handles the data representation for a party for a player.
/// </summary>
public class PartyDataDB {
	//////////////////
	/// Constants

	/// <summary>
	/// Key that stores this party's member ids.
	/// </summary>
	public const string DBKeyPartyMemberIds = "partyMemberIds";

	//////////////////
	/// Members

	private List<uint> m_partyMemberIds;

	//////////////////
	/// Methods

	/// <summary>
	/// Constructs a new <see cref="PartyDataDB"/> class.
	/// </summary>
	public PartyDataDB() {
		// Starts empty rather than null.
		m_partyMemberIds = new List<uint>();
	}
	
	/// <summary>
	/// Gets or sets the ids of all of the units that are members of this party.
	/// </summary>
	/// <value>The ids of all of the units that are members of this party.</value>
	public List<uint> PartyMemberIds {
		get { return m_partyMemberIds; }
		set {
			m_partyMemberIds = value;
		}
	}
	
	//////////////////
	/// Database transactions

	/// <summary>
	/// Imports party data from JSON.
	/// </summary>
	/// <param name="jsonData">The json data.</param>
	public void ImportFromJSON(Dictionary<string, object> jsonData) {
		List<uint> partyMemberIds;
		// A null dictionary or a missing or unparsable key leaves the current ids. Otherwise they
		// are replaced by a copy owned by this party.
		if (jsonData != null && JSONUtil.TryGetUintListFromJSON(jsonData, DBKeyPartyMemberIds, out partyMemberIds)) {
			PartyMemberIds = new List<uint>(partyMemberIds);
		}
	}
	
	/// <summary>
	/// Exports to a json-compatible dictionary.
	/// </summary>
	public Dictionary<string, object> ExportToJSON() {
		Dictionary<string, object> jsonDict = new Dictionary<string, object>();

		List<uint> memberIds = PartyMemberIds;
		if (memberIds != null) {
			// Ids are boxed into a List<object> so the result holds only JSON-compatible
			// collections. A null list leaves the key out.
			List<object> memberIdsJson = new List<object>();
			foreach (uint memberId in PartyMemberIds) {
				memberIdsJson.Add(memberId);
			}
			jsonDict.Add(DBKeyPartyMemberIds, memberIdsJson);
		}

		return jsonDict;
	}
}
