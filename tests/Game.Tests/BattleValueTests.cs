/*
 * Checks battle value types that need no battle: Fx fixed-point arithmetic and rounding, MathUtil,
 * round trips through CommandTokenUtil's tokens, BattleRNG's repeatability and ranges, and what
 * the Haste and Flying abilities do to a stats card. The constructor only resets the world; the
 * last test loads game data itself, because it reads a unit's meta.
 */
using System.Collections.Generic;
using Xunit;

public class BattleValueTests
{
	public BattleValueTests()
	{
		GameWorld.Reset();
	}

	[Fact]
	public void FxArithmeticAndRounding()
	{
		Assert.Equal(Fx.FromFloat(3.5f), Fx.FromInt(7) / Fx.FromInt(2));
		Assert.Equal(Fx.FromFloat(-3.75f), Fx.FromFloat(2.5f) * Fx.FromFloat(-1.5f));
		Assert.Equal(Fx.FromInt(-2), Fx.FromInt(6) / Fx.FromInt(-3));
		// The product 10^10 is too large for an int, yet dividing it back must give 100000
		// exactly.
		Assert.Equal(Fx.FromUint(100000u), Fx.FromUint(100000u) * Fx.FromUint(100000u) / Fx.FromUint(100000u));
		// Converting to int truncates toward zero: 3.99 gives 3 and -3.99 gives -3.
		Assert.Equal(3, (int)Fx.FromFloat(3.99f));
		Assert.Equal(-3, (int)Fx.FromFloat(-3.99f));
		Assert.Equal(3u, (uint)(Fx.FromInt(5) * Fx.Half + Fx.Half));
		Assert.Equal(1u, (uint)(Fx.FromInt(3) * Fx.Half));
		Assert.True(Fx.FromFloat(0.1f) < Fx.FromFloat(0.2f));
		Assert.Equal(Fx.One, Fx.Half + Fx.Half);
		Assert.Equal(Fx.FromInt(4), MathUtil.Sqrt(Fx.FromInt(16)));
		// Square root of 2 agrees to 4 decimal places.
		Assert.Equal(1.41421f, (float)MathUtil.Sqrt(Fx.FromInt(2)), 4);
		Assert.Equal(Fx.FromInt(15), MathUtil.Lerp(Fx.FromInt(10), Fx.FromInt(20), Fx.Half));
		// With t = 3 the result stays at 20 rather than 10 + 10 × 3 = 40, so t is clamped at one.
		Assert.Equal(Fx.FromInt(20), MathUtil.Lerp(Fx.FromInt(10), Fx.FromInt(20), Fx.FromInt(3)));
	}

	[Fact]
	public void CommandTokensParseBackWhatTheyWereCreatedWith()
	{
		CommandToken command;
		// Start and Revive carry no payload; only their kind is parsed back.
		Assert.True(CommandTokenUtil.TryParseCommandToken(CommandTokenUtil.CreateStartToken(), out command));
		Assert.Equal(CommandToken.Start, command);
		Assert.True(CommandTokenUtil.TryParseCommandToken(CommandTokenUtil.CreateReviveToken(), out command));
		Assert.Equal(CommandToken.Revive, command);

		uint value, other;
		bool flag;
		Assert.True(CommandTokenUtil.TryParseTickToken(CommandTokenUtil.CreateTickToken(123456), out value));
		Assert.Equal(123456u, value);
		Assert.True(CommandTokenUtil.TryParseStepToken(CommandTokenUtil.CreateStepToken(77, true), out value, out flag));
		Assert.Equal(77u, value);
		Assert.True(flag);
		Assert.True(CommandTokenUtil.TryParseAttackToken(CommandTokenUtil.CreateAttackToken(4001), out value));
		Assert.Equal(4001u, value);
		Assert.True(CommandTokenUtil.TryParseAbilityToken(CommandTokenUtil.CreateAbilityToken(12, 345), out value, out other));
		Assert.Equal(12u, value);
		Assert.Equal(345u, other);
		TimingScore score;
		Assert.True(CommandTokenUtil.TryParseScoreToken(CommandTokenUtil.CreateScoreToken(9, TimingScore.Perfect), out value, out score));
		Assert.Equal(9u, value);
		Assert.Equal(TimingScore.Perfect, score);
		Assert.True(CommandTokenUtil.TryParseMeterToken(CommandTokenUtil.CreateMeterToken(250), out value));
		Assert.Equal(250u, value);

		// The path includes a diagonal step, from (1,0) to (2,1), which must also come back
		// unchanged.
		List<Vector2i> path = new List<Vector2i> { new Vector2i(0, 0), new Vector2i(1, 0), new Vector2i(2, 1), new Vector2i(2, 2) };
		List<Vector2i> parsedPath;
		ulong moveToken = CommandTokenUtil.CreateMoveToken(31, path);
		Assert.True(CommandTokenUtil.TryParseCommandToken(moveToken, out command));
		Assert.Equal(CommandToken.Move, command);
		Assert.True(CommandTokenUtil.TryParseMoveToken(moveToken, out value, out parsedPath));
		Assert.Equal(31u, value);
		Assert.Equal(path, parsedPath);

		// Parsing a token as the wrong kind must fail.
		Assert.False(CommandTokenUtil.TryParseTickToken(CommandTokenUtil.CreateAttackToken(4001), out value));
	}

	[Fact]
	public void BattleRngRepeatsItsSequenceForTheSameSeed()
	{
		BattleRNG first = new BattleRNG();
		BattleRNG second = new BattleRNG();
		BattleRNG third = new BattleRNG();
		first.Seed = 1234;
		second.Seed = 1234;
		third.Seed = 1235;
		bool differs = false;
		for (int i = 0; i < 50; i++)
		{
			// The upper bound is exclusive: NextInt(3, 10) stays within 3 to 9.
			int a = first.NextInt(3, 10);
			Assert.Equal(a, second.NextInt(3, 10));
			Assert.InRange(a, 3, 9);
			Fx f = first.NextFx(Fx.Half, Fx.FromInt(2));
			Assert.Equal(f, second.NextFx(Fx.Half, Fx.FromInt(2)));
			// NextFx(0.5, 2) stays within [0.5, 2).
			Assert.True(f >= Fx.Half && f < Fx.FromInt(2));
			differs |= third.NextInt(3, 10) != a;
			// Drawing an extra value keeps third's sequence in step with first, which draws twice
			// per round.
			third.NextFx();
		}
		// In 50 rounds at least one draw from seed 1235 must differ.
		Assert.True(differs);
	}

	[Fact]
	public void HasteAndFlyingAbilitiesSetTheStatsTheyMean()
	{
		GameMaster.Instance.LoadGameData();
		AbilityFactory factory = new AbilityFactory();
		AbilityBase haste = factory.CreateBattleAbility("Haste");
		AbilityBase flying = factory.CreateBattleAbility("Flying");
		Assert.IsType<AbilityKeywordHaste>(haste);
		Assert.IsType<AbilityFlying>(flying);

		UnitStatsCard card = DataLibrary.Instance.GetUnitMeta("101").CreateStatsCardByUnitLevel(1);
		Fx baseSpeed = card.ActionSpeedBase;
		Assert.Equal(Fx.FromFloat(0.4f), baseSpeed);
		// Modifiers are cleared, then each ability adds its own through UpdateStats, and only
		// RecomputeFinalStats applies them.
		card.ClearModifiers();
		haste.UpdateStats(card);
		flying.UpdateStats(card);
		card.RecomputeFinalStats();

		// Haste raises speed by half, from 0.4 to 0.6, and sets a haste meter of 4.
		Assert.Equal(baseSpeed * Fx.FromFloat(1.5f), card.ActionSpeedFinal);
		Assert.Equal(Fx.FromInt(4), card.HasteMeterAmount);
		Assert.True(card.IsFlying);
		// DPS is damage × number of attacks × speed.
		Assert.Equal((Fx)card.AttackDamageFinal * card.NumAttacksFinal * card.ActionSpeedFinal, card.DPSFinal);

		// Clearing and recomputing again removes both abilities' effects.
		card.ClearModifiers();
		card.RecomputeFinalStats();
		Assert.Equal(baseSpeed, card.ActionSpeedFinal);
		Assert.False(card.IsFlying);
		Assert.Empty(GameWorld.Errors);
	}
}
