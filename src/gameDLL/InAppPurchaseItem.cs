/*
 * Describes one store item: its IAP product id, the rewards it grants and optional deal timing,
 * all read from JSON by ImportFromJsonData, with ItemId set separately by the caller.
 */
using System;
using System.Collections.Generic;

public class InAppPurchaseItem
{
	public InAppPurchaseItem()
	{
		m_itemId = String.Empty;
		m_iapProductId = String.Empty;
		m_rewards = new DungeonStatRewards();
		m_isDeal = false;
		m_dealInfo = null;
	}

	public string ItemId { get { return m_itemId; } set { m_itemId = value; } }
	
	public string IAPProductId { get { return m_iapProductId; } }
	public DungeonStatRewards Rewards { get { return m_rewards; } }

	//If IAP Item provides a deal
	public bool IsDeal { get { return m_isDeal; } }
	public InAppPurchaseDealInfo DealInfo { get { return m_dealInfo; } }

	/// <summary>
	/// If rewards is missing, the empty DungeonStatRewards from the constructor is kept. IsDeal is
	/// decided once, at import time, from whether the deal's start has already passed; EndTime is
	/// not consulted, and the flag is not refreshed later.
	/// </summary>
	public bool ImportFromJsonData(Dictionary<string,object> jsonData)
	{
		// Assume that all all required data is available
		bool requiredDataAvailable = true;

		Dictionary<string,object> valJsonData;
		
		m_iapProductId = JSONUtil.GetStringFromJSON( jsonData, "iapProductId", String.Empty );

		if ( JSONUtil.TryGetObjectFromJSON( jsonData, "rewards", out valJsonData ) )
		{
			m_rewards = DungeonStatRewards.ImportFromJsonObject( valJsonData );
		}
		
		m_isDeal = false;
		if (JSONUtil.TryGetObjectFromJSON(jsonData, "dealInfo", out valJsonData))
		{
			m_dealInfo = new InAppPurchaseDealInfo();
			requiredDataAvailable &= m_dealInfo.LoadFromJson(valJsonData);
			m_isDeal = DateTime.UtcNow > m_dealInfo.StartTime;
		}
		return requiredDataAvailable;
	}

	public class InAppPurchaseDealInfo
	{
		/// <summary>
		/// Without startTime or endTime keys, the deal runs from construction until one day later.
		/// </summary>
		public InAppPurchaseDealInfo()
		{
			m_startTime = DateTime.UtcNow;
			m_endTime = DateTime.UtcNow.AddDays(1);
		}

		public DateTime StartTime { get { return m_startTime; } }
		public DateTime EndTime { get { return m_endTime; } }

		public bool LoadFromJson(Dictionary<string, object> statJsonData)
		{
			m_startTime = JSONUtil.GetDateTimeFromJSON(statJsonData, "startTime", m_startTime);
			m_endTime = JSONUtil.GetDateTimeFromJSON(statJsonData, "endTime", m_endTime);
			return true;
		}

		private DateTime m_startTime;
		private DateTime m_endTime;
	}
	
	private string m_itemId;
	private string m_iapProductId;
	private DungeonStatRewards m_rewards;

	private bool m_isDeal;
	private InAppPurchaseDealInfo m_dealInfo;
}
