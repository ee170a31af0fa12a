// Rules of the game's data classes, formatting, A/B groups and the first commit's debug components.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks data rules directly on the game's classes, and runs the three debug components in a fresh
/// scene whose console output G captures. The data tests need no launch. The A/B tests set the
/// platform through the UNITY_PLATFORM variable and load group data into the static AB_Controller.
/// The harness turns off parallel runs for the assembly, so these shared statics and environment
/// variables see one test at a time.
/// </summary>
public class DataRulesTests
{
	/// <summary>
	/// 3725 s is 1 h, 2 min and 5 s, giving 01:02:05. 125 s has no whole hour, so the hour field
	/// drops and it reads 02:05. Exactly 3600 s keeps the hour field.
	/// </summary>
	[Theory]
	[InlineData(3725f, "01:02:05")]
	[InlineData(125f, "02:05")]
	[InlineData(3600f, "01:00:00")]
	public void LocalizTimeFormatsSeconds(float _seconds, string _text)
	{
		Assert.Equal(_text, Localiz.Time(_seconds));
	}

	/// <summary>
	/// Zero cents are cut whether the separator is a comma or a dot ("199,00" to "199"). A
	/// thousands comma survives ("$1,000.00" to "$1,000"), and non-zero cents stay.
	/// </summary>
	[Theory]
	[InlineData("199,00", "199")]
	[InlineData("$4.00", "$4")]
	[InlineData("$4.99", "$4.99")]
	[InlineData("$1,000.00", "$1,000")]
	public void LocalizPriceDropsZeroCents(string _price, string _text)
	{
		Assert.Equal(_text, Localiz.Price(_price));
	}

	/// <summary>
	/// The letter and what follows it are dropped ("1.2p3" and "1.4u2" to their first two parts).
	/// An empty version gives an empty string.
	/// </summary>
	[Theory]
	[InlineData("1.2p3", "1.2")]
	[InlineData("1.4u2", "1.4")]
	[InlineData("", "")]
	public void LocalizBinVersionForAnalytics(string _version, string _text)
	{
		Assert.Equal(_text, Localiz.OptimizeBinVersionToAnalytics(_version));
	}

	/// <summary>
	/// Identifier joins book id, chapter and "v" plus version. Good goes +3 then −2, and earned and
	/// spent are kept apart (3 and 2) rather than netted to 1. A 1.2 s timer is expected as 2 under
	/// Duration. After RestartChapter, Good spending is 0 while the Keys spending of 1 remains. The
	/// copy taken before keeps its 2, so it shares no counters, and a default-constructed instance
	/// copies to null.
	/// </summary>
	[Fact]
	public void ChapterAnalyticsCountsEarnedSpentAndRestart()
	{
		var a = new ChapterAnalyticsData("Paradise_1", "1", 2, new List<string> { "Currency.Keys", "Currency.Good" });
		Assert.Equal("Paradise_1-2-v1", a.Identifier);
		a.ChangeCurrency("Currency.Good", 3);
		a.ChangeCurrency("Currency.Good", -2);
		a.ChangeCurrency("Currency.Keys", -1);
		a.AddTimer(1.2f);
		Assert.Equal(3, a.GetEarnedResources()["Currency.Good"]);
		Assert.Equal(2, a.GetSpentResources()["Currency.Good"]);
		Assert.Equal(2, a.GetSpentResources()["Duration"]);
		ChapterAnalyticsData copy = a.Copy();
		a.RestartChapter();
		Assert.Equal(0, a.GetSpentResources()["Currency.Good"]);
		Assert.Equal(1, a.GetSpentResources()["Currency.Keys"]);
		Assert.Equal(2, copy.GetSpentResources()["Currency.Good"]);
		Assert.Null(new ChapterAnalyticsData().Copy());
	}

	/// <summary>
	/// A second LastDialogPhrase snapshot replaces the first, so one entry remains. The chapter 1
	/// snapshot becomes the one GetSnapshot returns after SetChapterSnapshotAsLast(1). A chapter
	/// with no version reads as an empty string, not null.
	/// </summary>
	[Fact]
	public void BookLoadDataKeepsOneSnapshotPerTypeAndPerChapter()
	{
		var b = new BookLoadData("Paradise_1");
		b.SetSnapshot(ESnapshotType.LastDialogPhrase, new StorySnapshot { Type = ESnapshotType.LastDialogPhrase, EntryObjectID = "a" });
		b.SetSnapshot(ESnapshotType.LastDialogPhrase, new StorySnapshot { Type = ESnapshotType.LastDialogPhrase, EntryObjectID = "b" });
		Assert.Single(b.Snapshots);
		Assert.Null(b.GetSnapshot(ESnapshotType.LastChapterStart));
		b.SaveChapterSnapshot(1, new StorySnapshot { Type = ESnapshotType.LastDialogPhrase, EntryObjectID = "c" });
		Assert.True(b.IsChapterScreenshotExist(1));
		b.SetChapterSnapshotAsLast(1);
		Assert.Equal("c", b.GetSnapshot(ESnapshotType.LastDialogPhrase).EntryObjectID);
		// A new book reports not downloaded before InitFirstDownload is called.
		Assert.False(b.isBookWasDownloaded());
		b.InitFirstDownload("2");
		b.SetChapterVersion(1, "2");
		Assert.Equal("2", b.GetChapterVersion(1));
		Assert.Equal("", b.GetChapterVersion(2));
	}

	/// <summary>
	/// Builds a chapter grid holding one character id and one location id.
	/// </summary>
	static AJGridAssetChapterJSON Grid(string _ch, string _loc)
	{
		var g = new AJGridAssetChapterJSON();
		g.CharactersIDs.Add(_ch);
		g.LocationsIDs.Add(_loc);
		return g;
	}

	/// <summary>
	/// The grid is stored as a copy: renaming a character in the caller's object afterwards still
	/// leaves chapter 1 equal to ("c1", "l1"). Chapter numbers are 1-based, with chapter 1 being
	/// Chapters[0]. CheckAssetsGridV2Size takes on the second chapter from the longer grid.
	/// UpdateChapterVersionWithGrid replaces chapter 2's ids, and clearing leaves no grid set.
	/// </summary>
	[Fact]
	public void BookLoadDataGridsGrowAndCompare()
	{
		var b = new BookLoadData("Paradise_1");
		b.InitFirstDownload("1");
		var grid = new AJGridAssetJSON();
		grid.Chapters.Add(Grid("c1", "l1"));
		b.SetAssetsGridV2(grid);
		grid.Chapters[0].CharactersIDs[0] = "changed";
		Assert.True(b.isChapterGridsEqual(1, Grid("c1", "l1")));
		Assert.False(b.isChapterGridsEqual(1, Grid("c1", "l2")));
		grid.Chapters.Add(Grid("c2", "l2"));
		b.CheckAssetsGridV2Size(grid);
		Assert.Equal(2, b.GetAssetGridV2().Chapters.Count);
		b.UpdateChapterVersionWithGrid(2, "3", Grid("c9", "l9"));
		Assert.False(b.isChapterGridsEqual(2, Grid("c2", "l2")));
		b.ClearAssetsGridAndDonloadedChapterInfo();
		Assert.False(b.IsAssetsGridV2Set());
	}

	/// <summary>
	/// Changing the copy's nested list must leave the source untouched; a null source throws
	/// ArgumentNullException.
	/// </summary>
	[Fact]
	public void ClonerDeepCopiesNestedObjects()
	{
		var grid = new AJGridAssetJSON();
		grid.Chapters.Add(Grid("c1", "l1"));
		AJGridAssetJSON copy = UnityQuickSheet.Cloner.DeepCopy(grid);
		copy.Chapters[0].CharactersIDs[0] = "other";
		Assert.Equal("c1", grid.Chapters[0].CharactersIDs[0]);
		Assert.Equal("l1", copy.Chapters[0].LocationsIDs[0]);
		Assert.Throws<ArgumentNullException>(() => UnityQuickSheet.Cloner.DeepCopy<AJGridAssetJSON>(null));
	}

	/// <summary>
	/// seed is private to the base class, so reflection over the derived type alone does not list
	/// it; the test checks it arrives as 7.
	/// </summary>
	class ClonedBase { int seed; public int Seed { get { return seed; } set { seed = value; } } }
	class ClonedNode : ClonedBase { public ClonedNode Parent; public List<ClonedNode> Children = new List<ClonedNode>(); }

	/// <summary>
	/// The child points back at the root. The copy's child must point at the copy itself, not at
	/// the old root, and the copy must be a new object.
	/// </summary>
	[Fact]
	public void ClonerKeepsCyclesAndBaseClassFields()
	{
		var root = new ClonedNode { Seed = 7 };
		root.Children.Add(new ClonedNode { Parent = root });
		ClonedNode copy = UnityQuickSheet.Cloner.DeepCopy(root);
		Assert.Same(copy, copy.Children[0].Parent);
		Assert.NotSame(root, copy);
		Assert.Equal(7, copy.Seed);
	}

	/// <summary>
	/// Android reads AndroidRecoveringKeysDuration, other platforms RecoveringKeysDuration.
	/// Expected hours: Android Constant gives 2 with value 1 and 3 with value 0; iPhone Enabled
	/// gives 3 and Disabled gives 4.
	/// </summary>
	[Theory]
	[InlineData("Android", ABTestsState.Constant, 1, 2)]
	[InlineData("Android", ABTestsState.Constant, 0, 3)]
	[InlineData("IPhonePlayer", ABTestsState.Enabled, 1, 3)]
	[InlineData("IPhonePlayer", ABTestsState.Disabled, 1, 4)]
	public void KeyRecoveringHoursFollowPlatformAndGroup(string _platform, ABTestsState _state, int _value, int _hours)
	{
		Environment.SetEnvironmentVariable("UNITY_PLATFORM", _platform);
		var id = _platform == "Android" ? ABTestsIDE.AndroidRecoveringKeysDuration : ABTestsIDE.RecoveringKeysDuration;
		AB_Controller.LoadUserData(new List<ABTestUserData> { new ABTestUserData { ID = id, State = _state, Value = _value } });
		Assert.Equal(_hours, AB_Controller.GetABKeyRecoveringTimeInHours());
		// Cleared so later launches that pass no platform find none set.
		Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
	}

	/// <summary>
	/// The game is launched and its "user cheater" line awaited before generating. For an old user
	/// (true), all five tests come back Disabled, and once they are loaded the notification window
	/// sits after chapter 2.
	/// </summary>
	[Fact]
	public void OldUsersGetEveryABTestDisabled()
	{
		G.Launch();
		G.Prints("user cheater");
		List<ABTestUserData> old = AB_Controller.GenerateABUserDataOnFirstLaunch(true);
		Assert.Equal(5, old.Count);
		Assert.All(old, d => Assert.Equal(ABTestsState.Disabled, d.State));
		AB_Controller.LoadUserData(old);
		Assert.Equal(AB_NotifWindowLocationValues.After2Chapter, AB_Controller.GetABNotifyWindowLocation());
	}

	/// <summary>
	/// After one frame, the component's output must list models and a speaker name, with no error
	/// logged.
	/// </summary>
	[Fact]
	public void TestArticyJSONIndexesTheFantasyFile()
	{
		G.Scene(() => new GameObject("TestArticyJSON").AddComponent<TestArticyJSON>());
		Player.Frame();
		Assert.Contains("[Log] Models ", G.Out);
		Assert.Contains("first dialogue frag speaker name ", G.Out);
		Assert.DoesNotContain("[Error]", G.Out);
	}

	/// <summary>
	/// One frame starts the component; after the gui command, a second frame is needed before the
	/// popup line is checked.
	/// </summary>
	[Fact]
	public void TestComponentButtonOpensTheRatingPopup()
	{
		G.Scene(() => new GameObject("Test").AddComponent<Test>());
		Player.Frame();
		G.Do("gui ShowPopup");
		Player.Frame();
		Assert.Contains("[Apprater] rating popup opens for app YOUR_APP_ID", G.Out);
	}

	/// <summary>
	/// At 1.5 s the scene load must not have printed yet. Prints then allows up to 5 s more, so the
	/// two-second delay falls between the checks.
	/// </summary>
	[Fact]
	public void Test2LoadsTheSceneAfterTwoSeconds()
	{
		G.Scene(() => new GameObject("Test2").AddComponent<Test2>());
		G.Do("wait 1.5");
		Assert.DoesNotContain("LoadLevel TestScene", G.Out);
		G.Prints("LoadLevel TestScene", 5f);
	}
}
