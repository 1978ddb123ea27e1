// Rules of what the screen shows: number, date and interval formats, view switching.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesFormatTests
{
	/// <summary>
	/// xUnit builds one instance per test, so every test starts from a fresh page.
	/// </summary>
	public RulesFormatTests() { RulesPage.Fresh(); }

	[Fact]
	public void NumbersAreFlooredGroupedAndShortenedBeyondTheGroupLimit()
	{
		Assert.Equal("999", Helper.FormatNumber(999.9));
		// Flooring goes toward negative infinity, so -1.5 shows as -2 rather than -1.
		Assert.Equal("-2", Helper.FormatNumber(-1.5));
		Assert.Equal("1.234.567", Helper.FormatNumber(1234567));
		// 1234567890 is 1234.56789 million, floored to 1234 and grouped with a dot.
		Assert.Equal("1.234 Mio", Helper.FormatNumber(1234567890));
	}

	[Fact]
	public void DatesShowTheTimeTodayAndTheWholeDateOtherwise()
	{
		// DateTimeOffset takes the local offset, so the seconds match the local clock.
		static int Unix(DateTime local) => (int)new DateTimeOffset(local).ToUnixTimeSeconds();
		Assert.Equal("today 09:05", Helper.FormatDate(Unix(DateTime.Today.AddHours(9).AddMinutes(5))));
		Assert.Equal("03.02.2021 04:05", Helper.FormatDate(Unix(new DateTime(2021, 2, 3, 4, 5, 0))));
	}

	[Fact]
	public void IntervalsShowTheTwoLargestUnits()
	{
		// 90061 is 86400 + 3600 + 61, so the trailing minute and second are dropped.
		Assert.Equal("1d 01h", Helper.FormatInterval(90061));
		Assert.Equal("2h 03m", Helper.FormatInterval(7384));
		Assert.Equal("1m 05s", Helper.FormatInterval(65.9));
		Assert.Equal("5s", Helper.FormatInterval(5));
	}
}

/// <summary>A view that logs its show and hide hooks.</summary>
class RulesView : View
{
	public readonly List<string> Log = new List<string>();
	protected override void OnShow() { Log.Add("show"); }
	protected override void OnHide() { Log.Add("hide"); }
}

public class RulesViewTests
{
	readonly ViewManager views = new ViewManager();
	readonly View home, game;
	readonly RulesView shop;

	public RulesViewTests()
	{
		Host.Reset();
		home = RulesPage.Add<View>("Home");
		game = RulesPage.Add<View>("Game");
		shop = RulesPage.Add<RulesView>("Shop");
		views.Load(new[] { home, game, shop });
	}

	bool[] Shown => new[] { home, game, shop }.Select(v => v.gameObject.activeSelf).ToArray();

	[Fact]
	public void SwitchShowsOnlyTheNamedView()
	{
		views.Switch("Game");
		Assert.Equal(new[] { false, true, false }, Shown);
		Assert.True(views.IsViewActive("Game"));
		Assert.False(views.IsViewActive("Home"));
		// An unknown name still hides every view.
		views.Switch("Nothing");
		Assert.Equal(new[] { false, false, false }, Shown);
		Assert.False(views.IsViewActive("Nothing"));
	}

	[Fact]
	public void ShowHideAndToggleActOnlyWhenTheStateChanges()
	{
		views.Switch("Home");
		// Clearing drops hooks logged by Switch, so only Show, Hide and Toggle are counted.
		shop.Log.Clear();
		views.Show("Shop");
		views.Show("Shop");
		Assert.Equal(new[] { true, false, true }, Shown);
		views.Toggle("Shop");
		Assert.False(views.IsViewActive("Shop"));
		views.Toggle("Shop");
		Assert.True(views.IsViewActive("Shop"));
		views.Hide("Shop");
		views.Hide("Shop");
		Assert.Equal(new[] { "show", "hide", "show", "hide" }, shop.Log);
		Assert.Equal(new[] { true, false, false }, Shown);
		Assert.Same(shop, views.Get<RulesView>());
	}
}
