/*
 * Drives the results screen through the ResultsScene host with a screen image whose left half is
 * red and right half blue, then checks when sharing is offered, how the results screens reset it,
 * the saved screenshot's size and colours, pausing, the posts sent, a post retried after a lost
 * session, and the sprite variants. Each test builds a fresh scene, which unloads the one before
 * it. Frames are stepped with Engine.RunFrame or RunUntil, because queued plugin answers and
 * coroutines only move there. Capture is the shared first step before posting: it taps share and
 * waits until the Twitter button is enabled.
 */
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

// The engine stand-in and the plugins keep static state, as the engine does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ResultsTests
{
	// The results scene on a screen whose left half is red and right half blue.
	static ResultsScene Scene(int _width, int _height, bool _withSocialManager = true, string[] _trustedDevices = null)
	{
		// The array starts zeroed, so green is 0 in every pixel and only red, blue and alpha are
		// set below.
		var pixels = new byte[_width * _height * 4];
		for (int i = 0; i < _width * _height; ++i)
		{
			// i % _width is the column: at width 64, columns 0 to 31 are red and 32 to 63 blue.
			bool left = i % _width < _width / 2;
			pixels[i * 4] = (byte)(left ? 255 : 0);
			pixels[i * 4 + 2] = (byte)(left ? 0 : 255);
			pixels[i * 4 + 3] = 255;
		}
		// Every call writes to the same path, overwriting the previous image.
		string path = Path.Combine(Path.GetTempPath(), "screen.png");
		using (var stream = File.Create(path))
		{
			new ImageWriter().WritePng(pixels, _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
		}
		Assert.True(ResultsScene.LoadScreen(path));
		var scene = new ResultsScene(_withSocialManager, _trustedDevices);
		// One frame sends Start to the components that the constructor has just woken.
		Engine.RunFrame();
		return scene;
	}

	static void Capture(ResultsScene _scene)
	{
		_scene.m_share.OnShareResults();
		// OnShareResults sets the suppression at once, before any frame has run.
		Assert.True(_scene.m_raceManager.SuppressEndRaceInput);
		Assert.True(ResultsScene.RunUntil(() => _scene.m_twitterButton.controlIsEnabled, 600));
	}

	static (UIBistateInteractivePanel, UIButton) Post(ResultsScene _scene, string _network)
	{
		if (_network == "Twitter")
		{
			_scene.m_share.OnTwitter();
			return (_scene.m_twitterPanel, _scene.m_twitterButton);
		}
		_scene.m_share.OnFacebook();
		return (_scene.m_facebookPanel, _scene.m_facebookButton);
	}

	[Fact]
	public void ShareIsOnlyAvailableWithAnInitialisedNetworkOnATrustedDevice()
	{
		// Each case is (SocialManager present, trusted ids, share expected). A null id list means
		// the scene has no TrustedDeviceList, and that case still shares. Without SocialManager
		// both network flags are false, because UnloadScene sent OnDestroy to the previous scene's
		// manager.
		var cases = new (bool, string[], bool)[]
		{
			(false, null, false),
			(true, new[] { "another device" }, false),
			(true, new[] { SystemInfo.deviceUniqueIdentifier }, true),
			(true, null, true),
		};
		foreach (var (withSocialManager, trustedDevices, available) in cases)
		{
			var scene = Scene(64, 36, withSocialManager, trustedDevices);
			Assert.Equal(available, scene.m_share.gameObject.active);
			Assert.Equal(available, scene.m_label.active);
			Assert.Equal(available, scene.m_shareButton.controlIsEnabled);
		}
	}

	[Fact]
	public void OnlyTheMedalsResultsResetTheShareState()
	{
		var scene = Scene(64, 36);
		Capture(scene);
		// Times leaves the capture's state as it was: the share button is still disabled and the
		// Twitter panel is still shown.
		scene.m_raceManager.ShowResults(RaceManager.DisplayResults.Times);
		Assert.False(scene.m_shareButton.controlIsEnabled);
		Assert.True(scene.m_twitterPanel.IsShown);

		scene.m_raceManager.ShowResults(RaceManager.DisplayResults.Medals);
		Assert.True(scene.m_shareButton.controlIsEnabled && scene.m_shareButton.renderer.enabled && scene.m_label.renderer.enabled);
		Assert.False(scene.m_twitterPanel.IsShown || scene.m_facebookPanel.IsShown || scene.m_twitterButton.controlIsEnabled);
		Capture(scene);
	}

	[Fact]
	public void ShareTapSavesAScaledJpegAndShowsThePostButtons()
	{
		// A 1280x720 screen is saved at 512x288, a scale of 0.4. Row 144 is the middle row. Column
		// 64 falls in the red half and column 448 in the blue half, which splits at 256. Each
		// index is (row * 512 + column) * 4.
		var scene = Scene(1280, 720);
		Capture(scene);
		var image = ImageResult.FromMemory(File.ReadAllBytes(ResultsScene.LatestScreenshot().FullName), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
		Assert.Equal((512, 288), (image.Width, image.Height));
		int left = (144 * 512 + 64) * 4;
		int right = (144 * 512 + 448) * 4;
		Assert.True(image.Data[left] > 200 && image.Data[left + 2] < 50 && image.Data[right] < 50 && image.Data[right + 2] > 200);
		Assert.True(scene.m_share.m_particles[0].GetComponent<ParticleSystem>().isPlaying);
		Assert.True(scene.m_facebookButton.controlIsEnabled && scene.m_facebookPanel.IsShown);
		// After the capture, end-of-race input is accepted again and gameplay time runs again.
		Assert.False(scene.m_raceManager.SuppressEndRaceInput);
		Assert.True(TimeEx.DeltaTime(PauseLevel.Gameplay) > 0.0f);
	}

	[Fact]
	public void ANarrowScreenIsSavedAtItsOwnSize()
	{
		// Unlike 1280x720, a 320x180 screen keeps its own size.
		Capture(Scene(320, 180));
		var info = ImageInfo.FromStream(ResultsScene.LatestScreenshot().OpenRead()).Value;
		Assert.Equal((320, 180), (info.Width, info.Height));
	}

	[Fact]
	public void APauseStopsItsLevelAndTheLevelsInsideItOnly()
	{
		Scene(64, 36);
		// Pauses are counted: two requests and one release leave the Gameplay count at 1. Game
		// time still runs, because DeltaTime(Game) only checks level 0.
		TimeEx.RequestPause(PauseLevel.Gameplay);
		TimeEx.RequestPause(PauseLevel.Gameplay);
		TimeEx.RequestUnPause(PauseLevel.Gameplay);
		Assert.Equal(0.0f, TimeEx.DeltaTime(PauseLevel.Gameplay));
		Assert.Equal(Time.deltaTime, TimeEx.DeltaTime(PauseLevel.Game));
		TimeEx.RequestUnPause(PauseLevel.Gameplay);
		// Game is level 0, so pausing it also stops Gameplay, whose loop checks levels 0 and 1.
		TimeEx.RequestPause(PauseLevel.Game);
		Assert.Equal(0.0f, TimeEx.DeltaTime(PauseLevel.Gameplay));
	}

	[Theory]
	[InlineData("Twitter", "I just raced Canyon Run and won a medal! #racing")]
	[InlineData("Facebook", "I just raced Canyon Run and won a medal. Can you beat my time?")]
	public void APostSendsTheResultTextWithTheSavedJpeg(string _network, string _text)
	{
		var scene = Scene(64, 36);
		Capture(scene);
		// Posts is static and outlives scenes, so it is cleared here so that only the post under
		// test is counted.
		SocialAccount.Posts.Clear();
		var (panel, button) = Post(scene, _network);
		Assert.True(ResultsScene.RunUntil(() => !panel.IsShown, 60));
		Assert.False(button.controlIsEnabled);
		var post = Assert.Single(SocialAccount.Posts);
		Assert.Equal((_network, _text), (post.network, post.text));
		Assert.Equal(File.ReadAllBytes(ResultsScene.LatestScreenshot().FullName), post.image);
	}

	[Theory]
	[InlineData("Twitter")]
	[InlineData("Facebook")]
	public void APostWhoseSessionIsLostIsRetriedOnce(string _network)
	{
		var scene = Scene(64, 36);
		Capture(scene);
		// Both networks are signed in first. The one frame delivers the two queued login answers.
		TwitterAndroid.showLoginDialog();
		FacebookAndroid.loginWithRequestedPermissions(new[] { "publish_actions" });
		Engine.RunFrame();
		Assert.True(TwitterAndroid.isLoggedIn() && FacebookAndroid.isSessionValid());
		SocialAccount.Posts.Clear();

		var (panel, _) = Post(scene, _network);
		// In the stub, Logout clears the signed-in flag at once, before the queued post runs, so
		// the first attempt fails with the signed-out error.
		TwitterAndroid.logout();
		FacebookAndroid.logout();
		Assert.True(ResultsScene.RunUntil(() => !panel.IsShown, 60));
		// The extra frames give room for any further retry to show up. Assert.Single then proves
		// exactly one post arrived, on the network that was tapped.
		for (int frame = 0; frame < 10; ++frame)
		{
			Engine.RunFrame();
		}
		Assert.Equal(_network, Assert.Single(SocialAccount.Posts).network);
	}

	[Fact]
	public void SelectNewVariantMovesEveryChildToTheNextIndex()
	{
		var scene = Scene(64, 36);
		var sprites = scene.m_variations.GetComponentsInChildren<PackedSprite>();
		// A sprite with 3 animations moves through indices 1, 2, 0, 1 and one with 2 through 1, 0,
		// 1, 0.
		for (int n = 1; n <= 4; ++n)
		{
			scene.m_variations.SelectNewVariant();
			foreach (var sprite in sprites)
			{
				Assert.Same(sprite.animations[n % sprite.animations.Length], sprite.playing);
				Assert.Equal(n % sprite.animations.Length, sprite.defaultAnim);
			}
		}
		// sprites[0] is Variation3, since children are collected in creation order. After n = 4
		// its defaultAnim is 4 % 3 = 1. Playing 0 by hand and then deactivating and reactivating
		// brings back animations[1].
		sprites[0].PlayAnim(0);
		sprites[0].gameObject.active = false;
		sprites[0].gameObject.active = true;
		Assert.Same(sprites[0].animations[1], sprites[0].playing);
	}
}
