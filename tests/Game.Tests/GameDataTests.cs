/*
 * Loads the shipped data tables and text through GameMaster, then checks sample entries in
 * DataLibrary, the new-player defaults from ResetPlayerData and Localization lookups. Each test
 * begins from GameWorld.Reset, so the game's singleton instances are cleared and errors logged
 * during the test collect in GameWorld.Errors. Only the reset test skips LoadGameData, so its
 * values come from ResetPlayerData alone.
 */
using System.Collections.Generic;
using Xunit;

public class GameDataTests
{
	public GameDataTests()
	{
		GameWorld.Reset();
	}

	[Fact]
	public void LoadGameDataReadsTheShippedTablesIntoDataLibrary()
	{
		GameMaster.Instance.LoadGameData();

		// Any error or exception logged while the tables load lands in GameWorld.Errors, so this
		// also checks that every table parsed.
		Assert.Empty(GameWorld.Errors);
		UnitMetaData knight = DataLibrary.Instance.GetUnitMeta("100");
		Assert.Equal("strUnitKnight", knight.StrDisplayName);
		Assert.Equal(DamageType.Fire, knight.UnitType);
		Assert.Equal(120u, knight.MaxHealthBase);
		Assert.Equal(new List<string> { "Slam", "Knockback", "Toughness", "Retaliate" }, knight.Abilities);
		// The unit table is also expected to hold an entry under the id "-1".
		Assert.NotNull(DataLibrary.Instance.GetUnitMeta("-1"));

		AbilityMetaData knockback = DataLibrary.Instance.GetAbilityMeta("Knockback");
		Assert.Equal("AbilityDirectDamageKnockback", knockback.AbilityClassName);
		Assert.Equal(AbilityActivationRule.EnemySameLane, knockback.ActivationRule);
		Assert.Equal(2u, knockback.ActionPointCost);

		// GetActChapter takes zero-based indexes: act 0 and chapter 1 resolve to the id ending in
		// act1_chapter2.
		DungeonChapter chapter = DataLibrary.Instance.GetDungeonStory("mainStory").GetActChapter(0, 1);
		Assert.Equal("mainStory_act1_chapter2", chapter.ChapterId);
		Assert.Equal(3u, chapter.EnergyCost);
		Assert.Equal(2, chapter.Battles.Count);

		BoosterPack pack = DataLibrary.Instance.GetBoosterPack("premiumPack");
		Assert.Equal(5, pack.Cost.Gems);
		Assert.Equal(new List<int> { 1, 10 }, pack.PackCounts);
		Assert.Equal("105", pack.SpecialInfo.UnitMetaId);
	}

	[Fact]
	public void ResetPlayerDataGivesTheNewPlayersUnitsAndParty()
	{
		GameMaster.Instance.ResetPlayerData();

		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		Assert.Equal(4, player.UnitInventoryMap.Count);
		// The inventory map is keyed by inventory unit id, so key 2 holds the unit whose
		// InventoryUnitId is also 2.
		Assert.Equal("101", player.UnitInventoryMap[2].UnitMetaId);
		Assert.Equal(2u, player.UnitInventoryMap[2].InventoryUnitId);
		Assert.Equal(new List<uint> { 1, 2, 3 }, player.Parties[0].PartyMemberIds);
		Assert.Equal(1000, player.Stats.Coins);
		Assert.Equal(10u, player.Stats.Energy);
		Assert.Equal(1u, player.HelperInventoryUnitId);
	}

	[Fact]
	public void ShippedTextComesThroughFilePatcherIntoLocalization()
	{
		string path = "Common/Localizations/TextStrings_en.txt";
		// The raw file is read first to show that the text arrives through FilePatcher before
		// Localization parses it.
		string text = GameMaster.Instance.FilePatcher.LoadStringFromFile(path);
		Assert.Contains("strUnitKnight=Ember Knight", text);

		GameMaster.Instance.LoadGameData();

		Assert.Equal("Ember Knight", Localization.Instance.Get("strUnitKnight"));
		// An unknown key comes back as the key itself rather than as null or an error.
		Assert.Equal("strNoSuchKey", Localization.Instance.Get("strNoSuchKey"));
		// The arguments after the key are name/value pairs. Each name fills its placeholder in the
		// text: coins gives 5, points gives 2 and helperCoins gives 7.
		Assert.Equal("You received 5 coins and 2 helper points, worth 7 coins.",
			Localization.Instance.Get("strDailyLoginRewardDescription", "coins", "5", "points", "2", "helperCoins", "7"));
	}
}
