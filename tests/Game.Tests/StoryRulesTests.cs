// Parsing of conditions, instructions and choice entries, and the flow player's moves and instruction rules.
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test seeds the flow player's variables with known numbers, so parsed values can be checked
/// against them.
/// </summary>
public class StoryRulesTests
{
	/// <summary>
	/// Builds a scene with only a flow player and runs one frame so AJFlowPlayer.instance is set,
	/// then replaces its variables: Keys 3, Premium 20, Good 7, Helped 1.
	/// </summary>
	static void Variables()
	{
		G.Scene(() => new GameObject("Book").AddComponent<AJFlowPlayer>());
		Player.Frame();
		AJFlowPlayer fp = AJFlowPlayer.instance;
		fp.GlobalVariablesList = new Dictionary<string, ObscuredInt>
		{
			{ "Currency.Keys", 3 }, { "Currency.Premium", 20 }, { "Currency.Good", 7 }, { "Remember.Helped", 1 }
		};
	}

	/// <summary>
	/// Spaces and a trailing semicolon are accepted; "true" becomes 1; a variable on the right side
	/// is read as its value (Premium gives 20); an unknown name on either side, or a missing
	/// operator, marks the parse bad.
	/// </summary>
	[Theory]
	[InlineData("Currency.Good >= 5;", "Currency.Good", EChoiceEntryCompareType.MoreOrEqual, 5, false)]
	[InlineData(" Currency.Good<=5 ", "Currency.Good", EChoiceEntryCompareType.LessOrEqual, 5, false)]
	[InlineData("Currency.Good != 5", "Currency.Good", EChoiceEntryCompareType.NonEqual, 5, false)]
	[InlineData("Currency.Good < 5", "Currency.Good", EChoiceEntryCompareType.Less, 5, false)]
	[InlineData("Remember.Helped == true", "Remember.Helped", EChoiceEntryCompareType.Equal, 1, false)]
	[InlineData("Currency.Good > Currency.Premium", "Currency.Good", EChoiceEntryCompareType.More, 20, false)]
	[InlineData("Unknown == 5", "Unknown", EChoiceEntryCompareType.Equal, 5, true)]
	[InlineData("Currency.Good == Unknown", "Currency.Good", EChoiceEntryCompareType.Equal, 0, true)]
	[InlineData("Currency.Good 5", null, EChoiceEntryCompareType.Equal, 0, true)]
	public void ConditionParsing(string _script, string _var, EChoiceEntryCompareType _type, int _value, bool _bad)
	{
		Variables();
		var c = new ACondition(_script);
		Assert.Equal(_bad, c.BadParse);
		Assert.Equal(_var, c.Variable);
		Assert.Equal(_type, c.CompareType);
		Assert.Equal(_value, c.Value);
		Assert.Equal(_bad, G.Out.Contains("CONDITION PARSE ERROR!"));
	}

	/// <summary>
	/// "false" becomes 0, and "= Currency.Keys" copies the value 3.
	/// </summary>
	[Theory]
	[InlineData("Currency.Premium -= 5;", DInstuctionAction.Minus, 5, false)]
	[InlineData("Currency.Good+=2", DInstuctionAction.Plus, 2, false)]
	[InlineData("Currency.Good /= 2", DInstuctionAction.Divide, 2, false)]
	[InlineData("Remember.Helped = false", DInstuctionAction.Equal, 0, false)]
	[InlineData("Currency.Good = Currency.Keys", DInstuctionAction.Equal, 3, false)]
	[InlineData("Currency.Good = Unknown", DInstuctionAction.Equal, 0, true)]
	[InlineData("Unknown += 1", DInstuctionAction.Plus, 0, true)]
	[InlineData("Currency.Good 1", DInstuctionAction.Equal, 0, true)]
	public void InstructionParsing(string _script, DInstuctionAction _action, int _value, bool _bad)
	{
		Variables();
		var i = new AInstruction(_script);
		Assert.Equal(_bad, i.BadParse);
		Assert.Equal(_action, i.ActionType);
		Assert.Equal(_value, i.Value);
		Assert.Equal(_bad, G.Out.Contains("INSTRUCTION PARSE ERROR!"));
	}

	/// <summary>
	/// The short names keys and good stand for the seeded currencies. The display value is what
	/// passes: with 3 keys, "&gt; 3" needs 4, and "&lt; Premium" with 20 shows 19.
	/// </summary>
	[Theory]
	[InlineData("keys >= 3", true, 3, false)]
	[InlineData("keys > 3", false, 4, false)]
	[InlineData("good < Currency.Premium", true, 19, false)]
	[InlineData("keys == nothing", false, 0, true)]
	[InlineData("keys ? 3", false, 0, true)]
	public void ChoiceConditionParsing(string _condition, bool _result, int _display, bool _bad)
	{
		Variables();
		var e = new ChoiceEntryWithCondition("text", _condition);
		Assert.Equal(_bad, e.BadParse);
		Assert.Equal(_result, e.CompareResult);
		Assert.Equal(_display, e.CompareDisplayValue);
	}

	/// <summary>
	/// keys&gt;=1 is true (3) and premium&gt;=100 is false (20), so &amp;&amp; fails and || passes;
	/// premium&gt;=10 makes &amp;&amp; pass.
	/// </summary>
	[Theory]
	[InlineData("keys>=1&&premium>=100", false)]
	[InlineData("keys>=1||premium>=100", true)]
	[InlineData("keys>=1&&premium>=10", true)]
	public void MultiConditionCombinesParts(string _condition, bool _result)
	{
		Variables();
		var e = new ChoiceEntryWithMultiCondition("text", _condition);
		Assert.False(e.BadParse);
		Assert.Equal(_result, e.CompareResult);
	}

	/// <summary>
	/// Premium 20 covers a price of 10 but not 30; "good -= Currency.Keys" prices at 3 against 7
	/// good; an unreadable amount still marks the parse bad.
	/// </summary>
	[Theory]
	[InlineData("premium -= 10;", EChoiceEntryPriceType.Variations, 10, true, false)]
	[InlineData("premium -= 30", EChoiceEntryPriceType.Variations, 30, false, false)]
	[InlineData("keys += 2", EChoiceEntryPriceType.Increase, 2, true, false)]
	[InlineData("good -= Currency.Keys", EChoiceEntryPriceType.Variations, 3, true, false)]
	[InlineData("good -= lots", EChoiceEntryPriceType.Variations, 0, true, true)]
	[InlineData("good * 3", EChoiceEntryPriceType.Variations, 0, false, true)]
	public void PricedChoiceParsing(string _condition, EChoiceEntryPriceType _type, int _price, bool _enough, bool _bad)
	{
		Variables();
		var e = new ChoiceEntryWithPrice("text", _condition);
		Assert.Equal(_bad, e.BadParse);
		Assert.Equal(_type, e.DiffType);
		Assert.Equal(_price, e.PriceValue);
		Assert.Equal(_enough, e.EnoughResources);
	}

	/// <summary>
	/// Good 7 + 20 = 27 is held at the karma TopLimit of 10; 7 - 20 stops at 0; 20 - 25 stops at 0
	/// and logs negative_variable with -5; 7 / 2 gives 4 and 1 / 2 gives 1.
	/// </summary>
	[Theory]
	[InlineData("Currency.Good += 20", 10, false)]
	[InlineData("Currency.Good -= 20", 0, false)]
	[InlineData("Currency.Premium -= 25", 0, true)]
	[InlineData("Currency.Good /= 2", 4, false)]
	[InlineData("Remember.Helped /= 2", 1, false)]
	public void InstructionsClampKarmaFloorCurrenciesAndRoundDivision(string _script, int _result, bool _negative_event)
	{
		G.ToBook();
		AJFlowPlayer fp = AJFlowPlayer.instance;
		fp.GlobalVariablesList["Currency.Good"] = 7;
		fp.GlobalVariablesList["Remember.Helped"] = 1;
		fp.GlobalVariablesList["Currency.Premium"] = 20;
		G.GC.BookC.GetBookUIC().KarmaInfo = new KarmaUIInfo { KarmaVariable = "Currency.Good", TopLimit = 10 };
		var i = new AInstruction(_script);
		fp.ApplyInstruction(i);
		Assert.Equal(_result, fp.GetVariableValueByName(i.Variable));
		Assert.Equal(_negative_event, G.Out.Contains("negative_variable {book_id=Paradise_1") && G.Out.Contains("value=-5"));
	}

	/// <summary>
	/// A play index of -1 only loads the start object; the same start reaches a different place for
	/// Helped 1 and Helped 0.
	/// </summary>
	[Theory]
	[InlineData("0x010100000000010C", 1, 1, "Ch1_C01b")]
	[InlineData("0x010100000000011A", 1, -1, "Ch1_F07")]
	[InlineData("0x010100000000011E", 1, -1, "Ch1_F09")]
	[InlineData("0x010100000000011E", 0, -1, "Ch1_F10")]
	[InlineData("0x0101000000000119", 1, 0, "Ch1_Sub2")]
	public void FlowPlayerMovesAlongBranchesJumpsAndConditionPins(string _from, int _helped, int _play, string _at)
	{
		G.ToBook();
		AJFlowPlayer fp = AJFlowPlayer.instance;
		fp.GlobalVariablesList["Remember.Helped"] = _helped;
		fp.Load(_from);
		if (_play >= 0)
			fp.Play(_play);
		Assert.Equal(_at, fp.GetCurrentObjectTechId());
	}
}
