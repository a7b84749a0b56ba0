/*
 * Scene-side view of the rewards state. On Awake it finds the victory and defeat backgrounds; on
 * Initialize it fills one text label per unit reward and shows the background that matches the
 * outcome.
 */
using UnityEngine;

public class BattleRewardsRoot : LoadableSceneContent
{
	private SpriteRenderer m_victoryBg = null;
	private SpriteRenderer m_defeatBg = null;

	protected override void Awake()
	{
		//find the bg
		m_victoryBg = transform.FindChild("victoryBg").GetComponent<SpriteRenderer>();
		m_defeatBg = transform.FindChild("defeatBg").GetComponent<SpriteRenderer>();

		base.Awake();
	}
	
	public override void Initialize(StateParameters parameters)
	{
		//cast the state parameters
		BattleRewardsParameters stateInfo = parameters as BattleRewardsParameters;
		if(stateInfo != null)
		{
			for (int i = 0; i < stateInfo.UnitRewards.Count; ++i)
			{
				// Labels are numbered from 1, so reward index 0 fills "Reward1". A missing label
				// or component is skipped, and a unit with no metadata shows its raw id.
				Transform unitNameTransform = transform.FindChild("Reward" + (i + 1));
				if (unitNameTransform != null)
				{
					TextMesh unitName = unitNameTransform.GetComponent<TextMesh>();
					if (unitName != null)
					{
						string unitId = stateInfo.UnitRewards[i].UnitMetaId;
						UnitMetaData unitMetaData = DataLibrary.Instance.GetUnitMeta(unitId);
						if (unitMetaData != null)
						{
							unitName.text = Localization.Instance.Get(unitMetaData.StrDisplayName);
						}
						else
						{
							unitName.text = unitId;
						}
					}
				}
			}

			m_victoryBg.enabled = stateInfo.Victory;
			m_defeatBg.enabled = !stateInfo.Victory;
		}
	}
	
	// Use this for initialization
	void Start()
	{
		GameMaster.Instance.DefaultMusicPlayer.TransitionToClip(null, 0); 
	}
	
	// Update is called once per frame
	void Update()
	{	
	}

	private void DoDone()
	{
		StateBehavior.RunState("menu");
	}
}
