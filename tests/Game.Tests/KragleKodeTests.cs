/*
 * Parses the shipped Kragle module files and checks that every module named by an ability or a
 * tutorial mission exists among them. It then loads small inline scripts into a KragleNodeFactory
 * and KragleEnvironment and pushes values into their imports to check outputs, syntax errors,
 * tokenizing and division by zero. A Kode node runs when its inTrigger input receives the
 * environment's TriggerValue, so every test sets its other inputs first and sends the trigger
 * last.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class KragleKodeTests
{
	public KragleKodeTests()
	{
		GameWorld.Reset();
	}

	[Fact]
	public void ShippedModuleFilesParseWithoutErrors()
	{
		// Collects the module names from all four files, so a reference is found whichever file
		// defines the module.
		HashSet<string> names = new HashSet<string>();
		foreach (string file in new[] { "Core", "Abilities", "Visuals", "Tutorials" })
		{
			// Builds paths such as Common/GameData/KragleScriptsCore.txt.
			string text = GameMaster.Instance.FilePatcher.LoadStringFromFile("Common/GameData/KragleScripts" + file + ".txt");
			KragleModuleParser.ErrorOutput error;
			List<KragleModuleDefinition> modules = KragleModuleParser.ParseKragleModules(text, out error);
			Assert.Null(error);
			Assert.NotEmpty(modules);
			foreach (KragleModuleDefinition module in modules)
			{
				names.Add(module.Name);
			}
		}

		GameMaster.Instance.LoadGameData();
		foreach (UnitMetaData unit in DataLibrary.Instance.GetAllUnitMetas())
		{
			foreach (string abilityId in unit.Abilities)
			{
				AbilityMetaData meta = DataLibrary.Instance.GetAbilityMeta(abilityId);
				// Abilities of class AbilityKragleScript name their module in the string variable
				// Module, so that name must be among the parsed modules.
				if (meta.AbilityClassName == "AbilityKragleScript")
				{
					Assert.Contains(meta.GetStringVariable("Module"), names);
				}
				if (!string.IsNullOrEmpty(meta.VfxModule))
				{
					Assert.Contains(meta.VfxModule, names);
				}
			}
		}
		Engine.RunFrames(1);
		Assert.Contains(GameMaster.Instance.TutorialManager.GetMission("tutorialBattle1").ScriptModule, names);
	}

	[Fact]
	public void KodeWithIfWhileAndArithmeticFiresItsOutputs()
	{
		// With inLimit 5 the loop adds 0+2+4+6+8, giving a sum of 20. Because 20 > 15, the script
		// fires outBig = 5, then outSum = 20, then outDone with no value. With inLimit 2 the sum
		// is 0+2 = 2, so it fires outSmall = 2 instead of outBig.
		const string script =
			"module Sums\n" +
			"import inTrigger\n" +
			"import inLimit\n" +
			"export outSum @work.outSum\n" +
			"export outBig @work.outBig\n" +
			"export outSmall @work.outSmall\n" +
			"export outDone @work.outDone\n" +
			"node work : Kode\n" +
			"\tinTrigger = @inTrigger\n" +
			"\tinLimit = @inLimit\n" +
			"\tkode = {\n" +
			"\t\ti = 0;\n" +
			"\t\tsum = 0;\n" +
			"\t\twhile (i < inLimit) {\n" +
			"\t\t\tsum = sum + i * 2;\n" +
			"\t\t\ti = i + 1;\n" +
			"\t\t}\n" +
			"\t\tif (sum > 15) {\n" +
			"\t\t\tfire outBig = sum - 15;\n" +
			"\t\t} else {\n" +
			"\t\t\tfire outSmall = sum;\n" +
			"\t\t}\n" +
			"\t\tfire outSum = sum;\n" +
			"\t\tfire outDone;\n" +
			"\t}\n";
		KragleNodeFactory factory = new KragleNodeFactory();
		Assert.True(factory.AddModulesFromScript(script));
		KragleEnvironment environment = new KragleEnvironment(factory);
		Dictionary<string, object> outputs = new Dictionary<string, object>();
		// Records the last value fired under each output name.
		environment.OnKragleEvent += (name, value) => outputs[name] = value;
		Assert.True(environment.LoadModule("Sums"));

		environment.PropagateEnvironmentValue("inLimit", 5);
		// The limit is set first, because the kode reads inLimit when the trigger arrives.
		environment.PropagateEnvironmentValue("inTrigger", environment.TriggerValue);

		// The expected key order is the order in which the script fires its outputs.
		Assert.Equal(new[] { "outBig", "outSum", "outDone" }, new List<string>(outputs.Keys));
		Assert.Equal("5", outputs["outBig"].ToString());
		Assert.Equal("20", outputs["outSum"].ToString());

		// The outputs are cleared between runs, so the second check sees only what the second
		// trigger fired.
		outputs.Clear();
		environment.PropagateEnvironmentValue("inLimit", 2);
		environment.PropagateEnvironmentValue("inTrigger", environment.TriggerValue);
		Assert.Equal(new[] { "outSmall", "outSum", "outDone" }, new List<string>(outputs.Keys));
		Assert.Equal("2", outputs["outSmall"].ToString());
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void KodeSyntaxErrorsComeBackAsErrors()
	{
		const string good = "module Calc\nnode work : Kode\n\tkode = {\n\t\tx = (1 + 2) * 3;\n\t}\n";
		KragleModuleParser.ErrorOutput error;
		List<KragleModuleDefinition> modules = KragleModuleParser.ParseKragleModules(good, out error);
		Assert.Null(error);
		KragleKodeError kodeError = new KragleKodeError();
		// The good script must also produce an executable with no error flagged.
		Assert.NotNull(modules[0].Nodes[0].KodeStatement.GenerateExecutable(kodeError));
		Assert.False(kodeError.HasError);

		Assert.Null(KragleModuleParser.ParseKragleModules(good.Replace("(1 + 2)", "(1 + 2))"), out error));
		Assert.Equal("Generate intermediates Error! Closer ) does not match opener {", error.Message);
		Assert.Equal(1, error.Line);
		// Removing the kode block's closing brace line leaves its opener unmatched.
		Assert.Null(KragleModuleParser.ParseKragleModules(good.Replace("\t}\n", "\n"), out error));
		Assert.Equal("Generate intermediates Error! Unmatched opener {", error.Message);

		// "(1 + )" still parses as a module. The error appears only when GenerateExecutable builds
		// the expression, and it is written into the same kodeError object used above.
		modules = KragleModuleParser.ParseKragleModules(good.Replace("(1 + 2)", "(1 + )"), out error);
		modules[0].Nodes[0].KodeStatement.GenerateExecutable(kodeError);
		Assert.True(kodeError.HasError);
		Assert.StartsWith("Unhandled token: +", kodeError.Message);
	}

	[Fact]
	public void TokensKeepEmptyStringsAndBlockCommentsEndAtTheirCloser()
	{
		bool error;
		// The empty string literal stays as a token of its own, and the block comment is dropped
		// completely.
		List<KragleKodeToken> tokens = new KragleKodeTokenizer().Tokenize("a = \"\"; /** note **/ b = 1;", out error);
		Assert.False(error);
		Assert.Equal(new[] { "a", "=", "", ";", "b", "=", "1", ";" }, tokens.ConvertAll(token => token.Token));
	}

	[Fact]
	public void KodeDividingByZeroIsAScriptErrorAndFiresNothing()
	{
		// Division and remainder are both checked with a zero right operand.
		foreach (string op in new[] { "/", "%" })
		{
			string script =
				"module Divide\n" +
				"import inTrigger\n" +
				"import inDivisor\n" +
				"export outResult @work.outResult\n" +
				"node work : Kode\n" +
				"\tinTrigger = @inTrigger\n" +
				"\tinDivisor = @inDivisor\n" +
				"\tkode = {\n" +
				"\t\tfire outResult = 7 " + op + " inDivisor;\n" +
				"\t}\n";
			KragleNodeFactory factory = new KragleNodeFactory();
			Assert.True(factory.AddModulesFromScript(script));
			KragleEnvironment environment = new KragleEnvironment(factory);
			List<string> fired = new List<string>();
			environment.OnKragleEvent += (name, value) => fired.Add(name);
			Assert.True(environment.LoadModule("Divide"));

			// Errors are cleared after setup, so the check below sees only what the propagation
			// logged.
			GameWorld.Errors.Clear();
			environment.PropagateEnvironmentValue("inDivisor", 0);
			environment.PropagateEnvironmentValue("inTrigger", environment.TriggerValue);
			// The failing expression means outResult is never fired.
			Assert.Empty(fired);
			Assert.Contains(GameWorld.Errors, text => text.EndsWith("with a zero right operand"));
		}
	}
}
