// Starts the results screen on a screen image, shares the result and switches the sprite variations as
// the engine and a player would, and prints what came of each.
using System;
using StbImageSharp;
using UnityEngine;

public static class Program
{
	public static int Main(string[] _args)
	{
		if (_args.Length != 1 || !ResultsScene.LoadScreen(_args[0]))
		{
			Console.Error.WriteLine("usage: dotnet run --project example -- SCREEN.png");
			return 1;
		}
		var scene = new ResultsScene(true, null);
		Engine.RunFrame();
		foreach (RaceManager.DisplayResults results in Enum.GetValues(typeof(RaceManager.DisplayResults)))
		{
			Console.WriteLine("Results screen: " + results);
			scene.m_raceManager.ShowResults(results);
			Engine.RunFrame();
		}
		scene.m_variations.SelectNewVariant();

		scene.m_share.OnShareResults();
		ResultsScene.RunUntil(() => scene.m_twitterButton.controlIsEnabled, 600);
		var screenshot = ResultsScene.LatestScreenshot();
		var info = ImageInfo.FromStream(screenshot.OpenRead()).Value;
		Console.WriteLine("Screenshot: {0} ({1}x{2}, {3} bytes)", screenshot.FullName, info.Width, info.Height, screenshot.Length);

		scene.m_share.OnTwitter();
		ResultsScene.RunUntil(() => !scene.m_twitterPanel.IsShown, 60);
		scene.m_share.OnFacebook();
		ResultsScene.RunUntil(() => !scene.m_facebookPanel.IsShown, 60);

		foreach (var sprite in scene.m_variations.GetComponentsInChildren<PackedSprite>())
		{
			Console.WriteLine("{0} plays {1}", sprite.gameObject.name, sprite.playing.name);
		}
		return scene.m_twitterPanel.IsShown || scene.m_facebookPanel.IsShown ? 1 : 0;
	}
}
