/*
 * A lazily created singleton. It sends a poke request for a friend and, when the request succeeds,
 * records the UTC time of the poke. BlacklistTimeLeft counts down the cooldown from that time. The
 * times are held only in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class PokeMaster
{
	private static PokeMaster s_instance;

	private Dictionary<string, DateTime> m_pokeTimes;

	public static PokeMaster Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new PokeMaster();
			}
			return s_instance;
		}
	}

	private PokeMaster()
	{
		m_pokeTimes = new Dictionary<string, DateTime>();
	}

	public IEnumerator SendPoke(string friendId)
	{
		TPokeFriend poke = new TPokeFriend(friendId);
		yield return GameMaster.Instance.NetworkManager.SendRequest(poke);

		if (poke.Success)
		{
			m_pokeTimes[friendId] = DateTime.UtcNow;
		}
	}

	public TimeSpan BlacklistTimeLeft(string friendId)
	{
		DateTime pokeTime;
		if (!m_pokeTimes.TryGetValue(friendId, out pokeTime))
		{
			return TimeSpan.Zero;
		}

		TimeSpan timeLeft = pokeTime.AddMinutes(GameConstants.PokeBlacklistCooldownMinutes) - DateTime.UtcNow;
		// The result is never negative: a friend never poked, or one whose cooldown has passed,
		// gives zero.
		return timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero;
	}
}
