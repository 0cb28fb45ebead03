// The engine's part in the example and the tests: builds the results screen as its scene would, the
// public fields set while the objects are inactive, then activates them, and runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps every object it makes in m_objects so the constructor can activate them all at the end.
/// The public fields are the handles the example and the tests drive and check.
/// </summary>
public class ResultsScene
{
	private readonly List<GameObject> m_objects = new List<GameObject>();

	public RaceManager m_raceManager;
	public PipeGUI_ShareResult m_share;
	public UIButton m_shareButton;
	public GameObject m_label;
	public UIButton m_twitterButton;
	public UIButton m_facebookButton;
	public UIBistateInteractivePanel m_twitterPanel;
	public UIBistateInteractivePanel m_facebookPanel;
	public PipeGUI_SpriteVariationManager m_variations;

	// Sets the screen's image from a PNG file; false where it can't be read.
	public static bool LoadScreen(string _path)
	{
		try
		{
			var image = new Texture2D(0, 0);
			image.LoadImage(File.ReadAllBytes(_path));
			Screen.image = image;
			return true;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e.Message);
			return false;
		}
	}

	// _trustedDevices null: no TrustedDeviceList.
	public ResultsScene(bool _withSocialManager, string[] _trustedDevices)
	{
		// Destroying the previous scene sends OnDestroy to its awake scripts, which clears static
		// state such as TimeEx's instance and SocialManager's flags, and it stops that scene's
		// coroutines.
		Engine.UnloadScene();
		// Objects are activated in creation order, so TimeEx and SocialManager get Awake before
		// every object made after them.
		Make("TimeEx", null).AddComponent<TimeEx>();
		if (_withSocialManager)
		{
			Make("SocialManager", null).AddComponent<SocialManager>();
		}
		var raceControl = Make("RaceControl", null);
		// FindGameObjectWithTag only finds active objects, and RaceControl is activated ahead of
		// the share and variation objects made after it.
		raceControl.tag = "RaceControl";
		m_raceManager = raceControl.AddComponent<RaceManager>();
		var gameManager = raceControl.AddComponent<GameManager>();
		gameManager.CurrentTour = new Tour("Harbour Loop", "Canyon Run", "Sky Bridge");
		// Tour indices start at 0, so race 1 is "Canyon Run", the name the tests expect in the
		// post text.
		gameManager.CurrentRace = 1;

		m_twitterPanel = Make("TwitterPanel", null).AddComponent<UIBistateInteractivePanel>();
		m_twitterButton = Make("TwitterButton", m_twitterPanel.gameObject).AddComponent<UIButton>();
		m_facebookPanel = Make("FacebookPanel", null).AddComponent<UIBistateInteractivePanel>();
		m_facebookButton = Make("FacebookButton", m_facebookPanel.gameObject).AddComponent<UIButton>();
		var particles = Make("ResultsParticles", null);
		particles.AddComponent<ParticleSystem>();

		var share = Make("ShareButton", null);
		share.AddComponent<Renderer>();
		m_shareButton = share.AddComponent<UIButton>();
		m_label = Make("ShareLabel", share);
		m_label.AddComponent<Renderer>();
		m_share = share.AddComponent<PipeGUI_ShareResult>();
		m_share.m_text = m_label;
		m_share.m_twitterButton = m_twitterButton;
		m_share.m_facebookButton = m_facebookButton;
		m_share.m_twitterPanel = m_twitterPanel;
		m_share.m_facebookPanel = m_facebookPanel;
		m_share.m_particles = new[] { particles.AddComponent<PipeGUI_Results_ParticleTrigger>() };
		m_share.m_captureDelay = 0.25f;
		// Null leaves m_trustedDevices unset. An empty array adds a list with no ids, which trusts
		// no device.
		if (_trustedDevices != null)
		{
			m_share.m_trustedDevices = share.AddComponent<TrustedDeviceList>();
			m_share.m_trustedDevices.m_deviceIds.AddRange(_trustedDevices);
		}

		var variations = Make("Variations", null);
		m_variations = variations.AddComponent<PipeGUI_SpriteVariationManager>();
		// Children with 3 and 2 animations wrap around at different indices when the variant
		// advances.
		foreach (int count in new[] { 3, 2 })
		{
			var sprite = Make("Variation" + count, variations).AddComponent<PackedSprite>();
			sprite.animations = Enumerable.Range(0, count).Select(i => new SpriteAnimation { name = "Variant" + i }).ToArray();
			sprite.gameObject.AddComponent<PipeGUI_SpriteVariation>();
		}

		// Children are in m_objects themselves, so each gets its own active flag set. Each first
		// activation sends Awake and then OnEnable to every component already added.
		foreach (var gameObject in m_objects)
		{
			gameObject.active = true;
		}
	}

	private GameObject Make(string _name, GameObject _parent)
	{
		var gameObject = new GameObject(_name);
		// Made inactive before any AddComponent, so scripts are not woken while their fields are
		// still being set.
		gameObject.active = false;
		if (_parent != null)
		{
			gameObject.transform.parent = _parent.transform;
		}
		m_objects.Add(gameObject);
		return gameObject;
	}

	// Runs frames until _done holds, at most _maxFrames of them; says whether it held.
	public static bool RunUntil(Func<bool> _done, int _maxFrames)
	{
		// The condition is checked before each frame, so if it already holds no frame runs. With a
		// fixed 1/30 s step, 600 frames is 20 s of engine time.
		for (int frame = 0; frame < _maxFrames && !_done(); ++frame)
		{
			Engine.RunFrame();
		}
		return _done();
	}

	public static FileInfo LatestScreenshot()
	{
		// Files from earlier runs remain in the cache folder, so this gives the newest .jpg by
		// write time there. LastOrDefault gives null when there is none.
		return new DirectoryInfo(Application.temporaryCachePath).GetFiles("*.jpg").OrderBy(f => f.LastWriteTimeUtc).LastOrDefault();
	}
}
