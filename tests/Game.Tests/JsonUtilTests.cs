/*
 * Parses one object with JSONUtil.Deserialize and checks that each typed getter converts a
 * matching value and returns the caller's default when the key is missing, null or holds the wrong
 * type. It also covers TryGetIntFromJSON and checks that DeepCopyJsonObject copies nested lists
 * instead of sharing them.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class JsonUtilTests
{
	[Fact]
	public void GettersReadMiniJsonTypesAndFallBackToDefaults()
	{
		// The date is stored in the JSON as the long from ToBinary, and GetDateTimeFromJSON is
		// expected to rebuild the same UTC value from it.
		DateTime when = new DateTime(2016, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		Dictionary<string, object> json = JSONUtil.Deserialize(
			"{\"count\": 7, \"ratio\": 2.5, \"big\": 5000000000, \"negative\": -3, \"name\": \"Ember\", \"flag\": true," +
			" \"ids\": [1, 2, 3], \"mixed\": [1, \"two\"], \"nested\": {\"inner\": [4]}, \"when\": " + when.ToBinary() + ", \"nothing\": null}") as Dictionary<string, object>;

		Assert.Equal(7, JSONUtil.GetIntFromJSON(json, "count", -1));
		Assert.Equal(2.5f, JSONUtil.GetFloatFromJSON(json, "ratio", -1f));
		// An integer value can still be read as a float.
		Assert.Equal(7f, JSONUtil.GetFloatFromJSON(json, "count", -1f));
		// 5000000000 does not fit in an int, so it is read back as a long.
		Assert.Equal(5000000000L, JSONUtil.GetLongFromJSON(json, "big", -1));
		// A negative number does not convert to uint, so the getter returns the default 9.
		Assert.Equal(9u, JSONUtil.GetUintFromJSON(json, "negative", 9));
		Assert.Equal(-1, JSONUtil.GetIntFromJSON(json, "name", -1));
		Assert.Equal(-1, JSONUtil.GetIntFromJSON(json, "missing", -1));
		// A number is not turned into a string, so the default comes back.
		Assert.Equal("fallback", JSONUtil.GetStringFromJSON(json, "count", "fallback"));
		Assert.Equal("fallback", JSONUtil.GetStringFromJSON(json, "nothing", "fallback"));
		Assert.Equal("Ember", JSONUtil.GetStringFromJSON(json, "name", null));
		Assert.False(JSONUtil.GetBoolFromJSON(json, "count", false));
		Assert.True(JSONUtil.GetBoolFromJSON(json, "flag", false));
		Assert.Equal(when, JSONUtil.GetDateTimeFromJSON(json, "when", JSONUtil.NullDateTime));
		Assert.Equal(new List<uint> { 1, 2, 3 }, JSONUtil.GetUintListFromJSON(json, "ids", null));
		// One string in the list makes the whole int list read fail, and the getter returns the
		// default null.
		Assert.Null(JSONUtil.GetIntListFromJSON(json, "mixed", null));
		Assert.Null(JSONUtil.GetStringListFromJSON(json, "ids", null));

		int value;
		Assert.False(JSONUtil.TryGetIntFromJSON(json, "missing", out value));
		// A null object gives false instead of throwing.
		Assert.False(JSONUtil.TryGetIntFromJSON(null, "count", out value));
		Assert.True(JSONUtil.TryGetIntFromJSON(json, "count", out value));
		Assert.Equal(7, value);

		Dictionary<string, object> copy = JSONUtil.DeepCopyJsonObject(json);
		((List<object>)JSONUtil.GetObjectFromJSON(copy, "nested", null)["inner"]).Add(5L);
		// The added element went only into the copy, so the original nested list still holds its
		// single element.
		Assert.Single(JSONUtil.GetListFromJSON(JSONUtil.GetObjectFromJSON(json, "nested", null), "inner", null));
	}
}
