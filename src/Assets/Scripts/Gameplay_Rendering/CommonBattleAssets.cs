using System;
using UnityEngine;

/// <summary>
/// Holds data for common world assets shared across a battle.
/// There should only be one instance of CommonBattleAssets.
/// </summary>
[Serializable]
public class CommonBattleAssets
{
	public GameObject IntroCardPrefab;

	public Sprite PausedSprite;
	public Sprite UnpausedSprite;

	public AudioClip BgMusic;
	public AudioClip BgMusicBoss;
	public AudioClip IntroCardSlamImpactSound;
	public AudioClip ReadySound;
	public AudioClip MoveSound;
	public AudioClip DeathSound;
	public AudioClip AttackCommandSentSound;
	public AudioClip MinigameMissSound;
	public AudioClip MinigameHitSound;
	public AudioClip MinigameCritSound;
	public AudioClip MinigameWhooshSound;
	public AudioClip FeedbackErrorSound;
	public AudioClip FeedbackNoticeSound;

	/// <summary>
	/// Fields are filled through Unity serialization. The constructor leaves every reference null.
	/// </summary>
	public CommonBattleAssets()
	{
	}
}
