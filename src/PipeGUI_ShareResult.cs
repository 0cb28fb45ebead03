/*
 * Captures the results screen as a JPG and posts it with localized race text to Twitter or
 * Facebook. A Medals event from the race manager resets the share state. Pressing share runs
 * CaptureScreenShot, which fires particles, waits, pauses gameplay and hides the button, then
 * starts CaptureScreenShotFallback to capture the screen, shrink it to at most m_maxCaptureWidth
 * wide, encode it and save it under a random cache name. Every exit of that path calls
 * TidyUpCapture to unpause and restore input. A saved file brings in the post panels, and each
 * service logs in when needed, posts, and may retry once on a matching error.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;

/// <summary>
/// Awake fetches the UIButton with GetComponent and uses it without a null check, so this attribute
/// is what guarantees one is present.
/// </summary>
[RequireComponent(typeof(UIButton))]

public class PipeGUI_ShareResult : MonoBehaviour
{
	/// <summary>
	/// Relative name handed to Application.CaptureScreenshot; the fallback looks for the same name
	/// under Application.persistentDataPath, so the two must agree.
	/// </summary>
	const string    c_tempScreenshotPath        = "ShareScreenshot.png";
	/// <summary>
	/// Quality passed to every JPGEncoder in this class, so all saved images share it.
	/// </summary>
	const float     c_jpgQuality                = 95.0f;
	/// <summary>
	/// Blocks encoded per frame by doEncoding, spreading a large encode over many frames instead of
	/// stalling one.
	/// </summary>
	const int       c_encoderBlocksPerFrame     = 64;
	const float     c_startupDelay              = 1.0f;
	const float     c_captureDelay              = 0.25f;
	const float     c_postButtonsDelay          = 0.25f;
	/// <summary>
	/// While downscaling, a frame is yielded after each row whose index is a multiple of this, so 8
	/// yields on rows 0, 8, 16 and so on.
	/// </summary>
	const int       c_processLinesPerFrame      = 8;
	/// <summary>
	/// The tweet with its URL appended is kept only if it fits this many characters; otherwise the
	/// text without the URL is sent.
	/// </summary>
	const int       c_twitterCharacterLimit     = 140;

	private RaceManager         m_raceManager;
	private UIButton            m_button;
	private string              m_twitterText;
	private string              m_facebookText;
	/// <summary>
	/// Set as soon as a post request is sent, which blocks duplicate posts; cleared on failure, on
	/// OnEnable and on a Medals display.
	/// </summary>
	private bool                m_hasPostedTwitter;
	private bool                m_hasPostedFacebook;
	/// <summary>
	/// Grants one automatic retry per button press; set by OnTwitter/OnFacebook and cleared by the
	/// first success or failure, so a retry that fails again stops.
	/// </summary>
	private bool                m_canRetryTwitterPost;
	private bool                m_canRetryFacebookPost;
	/// <summary>
	/// Encoded image in the temporary cache, or null when there is none; both posting paths read
	/// the image bytes from here.
	/// </summary>
	private string              m_screenshotPath;
	/// <summary>
	/// Blocks overlapping captures; set once the fallback passes its guards and cleared by
	/// TidyUpCapture.
	/// </summary>
	private bool                m_captureInProgress;
	/// <summary>
	/// True once an image file has been written and found; keeps the share button disabled and lets
	/// the post panels show.
	/// </summary>
	private bool                m_hasCapturedScreenshot;
	/// <summary>
	/// Decided once in Awake; every public entry point returns early when it is false.
	/// </summary>
	private bool                m_enableShare;

	public  GameObject          m_text                      = null;
	public  UIButton            m_twitterButton             = null;
	public  UIButton            m_facebookButton            = null;
	public  UIBistateInteractivePanel m_twitterPanel        = null;
	public  UIBistateInteractivePanel m_facebookPanel       = null;
	public  TrustedDeviceList   m_trustedDevices            = null;
	public  PipeGUI_Results_ParticleTrigger[] m_particles   = null;

	/// <summary>
	/// Widest image saved; a wider screen is scaled down with its aspect ratio kept.
	/// </summary>
	public  int                 m_maxCaptureWidth           = 512;
	/// <summary>
	/// Wait after triggering particles, before the button is hidden and the screen is captured.
	/// </summary>
	public  float               m_captureDelay;

	[SerializeField] private bool m_includeTwitterURL       = false;
	[SerializeField] private bool m_includeFacebookURL      = false;
	[SerializeField] private string m_iosURL;
	[SerializeField] private string m_googleURL;
	[SerializeField] private string m_amazonURL;

	private string TwitterURL
	{
		get
		{
			if (m_includeTwitterURL)
			{
			}
			return null;
		}
	}

	private string FacebookURL
	{
		get
		{
			if (m_includeFacebookURL)
			{
			}
			return null;
		}
	}

	/// <summary>
	/// Sharing is enabled only when at least one social service is initialised and, if a
	/// trusted-device list is assigned, this device is on it; with no list any device qualifies.
	/// </summary>
	void Awake()
	{
		m_button = GetComponent<UIButton>();
		if (SocialManager.IsTwitterInitialised || SocialManager.IsFacebookInitialised)
		{
			if (m_trustedDevices == null)
			{
				m_enableShare = true;
			}
			else
			{
				m_enableShare = m_trustedDevices.IsThisDeviceTrusted();
			}
		}
		else
		{
			m_enableShare = false;
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Without a RaceControl object m_raceManager stays null, so results events are ignored,
		// posting returns early and end-race input is never suppressed.
		var raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			m_raceManager = raceControl.GetComponent<RaceManager>();
			m_raceManager.OnDisplayResults += OnDisplayResults;
		}

		// With sharing off the object and all its children are deactivated, and the button control
		// is disabled to match.
		gameObject.SetActiveRecursively(m_enableShare);
		m_button.controlIsEnabled = m_enableShare;

		// Post panels start dismissed and appear only after a screenshot is saved.
		HidePostButtons();
	}

	void OnDestroy()
	{
		// Unsubscribes so the race manager stops calling into this destroyed component.
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= OnDisplayResults;
		}
	}

	void OnEnable()
	{
		// Each enable forgets the previous screenshot and post state, so a reactivated results
		// screen needs a fresh capture.
		m_screenshotPath = null;
		m_hasCapturedScreenshot = false;
		m_hasPostedTwitter = false;
		m_hasPostedFacebook = false;
		HidePostButtons();
	}

	public void OnDisplayResults(RaceManager.DisplayResults _displayResults)
	{
		if (m_raceManager == null)
		{
			return;
		}
		// Only the Medals stage resets sharing; other display stages leave the current state as it
		// is.
		if (_displayResults == RaceManager.DisplayResults.Medals)
		{
			m_button.renderer.enabled = m_enableShare;
			m_text.renderer.enabled = m_enableShare;

			m_hasCapturedScreenshot = false;
			// Re-enables the button even after an earlier successful capture, starting a new
			// capture cycle.
			m_button.controlIsEnabled = true;
			m_hasPostedTwitter = false;
			m_hasPostedFacebook = false;
			HidePostButtons();
		}
	}

	public void OnShareResults()
	{
		if (!m_enableShare)
		{
			return;
		}

		// Once a screenshot exists, further presses do nothing until a Medals display or OnEnable
		// clears the flag.
		if (!m_hasCapturedScreenshot)
		{
			// The button stays disabled after a successful capture; only a Medals display
			// re-enables it. A failed capture re-enables it in TidyUpCapture.
			m_button.controlIsEnabled = false;

			if (m_raceManager != null)
			{
				// Keeps the race manager from acting on end-race input during the capture;
				// TidyUpCapture clears it on every exit.
				m_raceManager.SuppressEndRaceInput = true;
			}

			StartCoroutine(CaptureScreenShot());
		}
	}

	IEnumerator CaptureScreenShot()
	{
		// Particles fire before the delay so the effect is on screen when the image is taken.
		if (m_particles != null)
		{
			foreach (var particles in m_particles)
			{
				particles.TriggerForCapture();
			}
		}

		yield return StartCoroutine(WaitForRealSeconds(m_captureDelay));

		if (TimeEx.IsAvailable)
		{
			// Paired with the RequestUnPause in TidyUpCapture, which every exit of the capture
			// path reaches.
			TimeEx.RequestPause(PauseLevel.Gameplay);
		}
		m_button.renderer.enabled = false;
		m_text.renderer.enabled = false;
		// Need to allow a frame to pass to allow rendering changes to display
		yield return null;

		// Started without yielding on it, so this coroutine ends while the capture runs on its
		// own.
		StartCoroutine(CaptureScreenShotFallback());
	}

	/// <summary>
	/// Undoes what the capture path set up: the in-progress flag, input suppression and gameplay
	/// pause.
	/// </summary>
	private void TidyUpCapture()
	{
		m_captureInProgress = false;
		if (m_raceManager != null)
		{
			m_raceManager.SuppressEndRaceInput = false;
		}
		if (TimeEx.IsAvailable)
		{
			TimeEx.RequestUnPause(PauseLevel.Gameplay);
		}
		// A failed capture shows the share button again, so the user can retry.
		if (!m_hasCapturedScreenshot)
		{
			m_button.controlIsEnabled = m_enableShare;
			m_button.renderer.enabled = m_enableShare;
			m_text.renderer.enabled = m_enableShare;
		}
	}

	private void OnCaptured(Texture2D _capture)
	{
		StartCoroutine(CaptureScreenShotCoroutine(_capture));
	}

	/// <summary>
	/// A random file name in the temporary cache keeps each capture separate; any format other than
	/// JPG gets the .png extension.
	/// </summary>
	string GetScreenshotPath(ScreenshotFormat _format)
	{
		string extension;
		switch (_format)
		{
		case ScreenshotFormat.PNG:
		default:
			extension = ".png";
			break;
		case ScreenshotFormat.JPG:
			extension = ".jpg";
			break;
		}
		return Application.temporaryCachePath + "/" + Path.GetRandomFileName() + extension;
	}

	/// <summary>
	/// Confirms the write by checking that the file exists; only then is the capture marked done
	/// and the post panels shown, otherwise the path is cleared so posting finds no image.
	/// </summary>
	void PrepareToPostScreenshot(string _screenshotPath)
	{
		m_screenshotPath = _screenshotPath;
		if (File.Exists(m_screenshotPath))
		{
			m_hasCapturedScreenshot = true;
			DisplayPostButtons();
			Debug.Log(string.Format("Share: Screenshot taken: {0}", _screenshotPath));
		}
		else
		{
			m_screenshotPath = null;
			Debug.Log(string.Format("Share: Failed to take screenshot: {0}", _screenshotPath));
		}
	}

	IEnumerator CaptureScreenShotCoroutine(Texture2D _capture)
	{
		// Every path through this coroutine destroys the texture it is given, so the caller must
		// not use it afterwards.
		if (!m_enableShare)
		{
			TidyUpCapture();
			Destroy(_capture);
			yield break;
		}
		if (m_captureInProgress)
		{
			TidyUpCapture();
			Destroy(_capture);
			yield break;
		}

		if (!m_hasCapturedScreenshot)
		{
			// Yield a frame to let rendering changes apply.
			yield return null;

			var jpgEncoder = new JPGEncoder(_capture, c_jpgQuality);
			yield return StartCoroutine(jpgEncoder.doEncoding(c_encoderBlocksPerFrame));
			var bytes = jpgEncoder.GetBytes();
			Destroy(_capture);
			_capture = null;

			// Yield a frame to force release of temporary memory
			yield return null;

			string screenshotPath = GetScreenshotPath(ScreenshotFormat.JPG);
			try
			{
				File.WriteAllBytes(screenshotPath, bytes);
			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
				TidyUpCapture();
				yield break;
			}
			PrepareToPostScreenshot(screenshotPath);
		}
		else
		{
			Destroy(_capture);
			_capture = null;
		}

		TidyUpCapture();
	}

	/// <summary>
	/// Yields a frame between checks, summing TimeEx's Game-level delta when available, otherwise
	/// comparing Time.realtimeSinceStartup, which keeps advancing when timeScale is zero. A zero or
	/// negative duration returns at once.
	/// </summary>
	IEnumerator WaitForRealSeconds(float _seconds)
	{
		if (TimeEx.IsAvailable)
		{
			float elapsedTime = 0.0f;
			while (elapsedTime < _seconds)
			{
				yield return null;
				elapsedTime += TimeEx.DeltaTime(PauseLevel.Game);
			}
		}
		else
		{
			float currTime = Time.realtimeSinceStartup;
			float endTime = currTime + _seconds;
			while (currTime < endTime)
			{
				yield return null;
				currTime = Time.realtimeSinceStartup;
			}
		}
	}

	IEnumerator CaptureScreenShotFallback()
	{
		if (!m_enableShare)
		{
			TidyUpCapture();
			yield break;
		}
		if (m_captureInProgress)
		{
			TidyUpCapture();
			yield break;
		}

		// Set only after the guards, so a rejected call does not mark a capture as running.
		m_captureInProgress = true;

		if (!m_hasCapturedScreenshot)
		{
			string tempScreenshotPath = Application.persistentDataPath + "/" + c_tempScreenshotPath;

			// A leftover file from an earlier capture is removed first, otherwise the wait below
			// would find the old image at once.
			if (File.Exists(tempScreenshotPath))
			{
				try
				{
					File.Delete(tempScreenshotPath);
				}
				catch (Exception e)
				{
					Debug.Log(e.ToString());
					TidyUpCapture();
					yield break;
				}
			}
			Application.CaptureScreenshot(c_tempScreenshotPath);
			Debug.Log(string.Format("Share: Waiting for {0}", tempScreenshotPath));
			// Yield a frame to allow the image capture.
			yield return null;

			// Keep waiting for the file to exist
			int numWaits = 10;
			while (numWaits-- > 0 && !File.Exists(tempScreenshotPath))
			{
				yield return StartCoroutine(WaitForRealSeconds(0.5f));
			}

			if (!File.Exists(tempScreenshotPath))
			{
				Debug.Log("Share: Screenshot failed");
				TidyUpCapture();
				yield break;
			}

			byte[] srcBytes = null;
			// The read gets its own 10 attempts, however long the file took to appear.
			numWaits = 10;
			// A failed open or a short read is logged and retried after 0.5 s, since the file may
			// still be being written.
			while (numWaits-- > 0)
			{
				try
				{
					using (var srcStream = File.Open(tempScreenshotPath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						if (srcStream == null || !srcStream.CanRead)
						{
							throw new Exception("Waiting for file...");
						}

						// A length above Int32.MaxValue cannot be held in one byte array.
						long fileLen = srcStream.Length;
						if (fileLen > Int32.MaxValue)
						{
							throw new Exception("File too big");
						}
						int offset = 0;
						int remaining = (int)fileLen;
						byte[] fileBytes = new byte[remaining];
						// Read may return fewer bytes than asked, so this loops until the whole
						// length is copied; a zero read means the file ended early.
						while (remaining > 0)
						{
							int numRead = srcStream.Read(fileBytes, offset, remaining);
							if (numRead == 0)
							{
								throw new Exception("Unexpected EOF");
							}
							offset += numRead;
							remaining -= numRead;
						}
						srcBytes = fileBytes;
					}
					// Leaves the retry loop only after a full read; an exception falls through to
					// the wait.
					break;
				}
				catch (Exception e)
				{
					Debug.Log(e);
				}

				yield return StartCoroutine(WaitForRealSeconds(0.5f));
			}

			if (srcBytes == null)
			{
				Debug.Log("Share: Screenshot failed to load");
				TidyUpCapture();
				yield break;
			}

			// Example: a 1920x1080 screen with max width 512 gives aspect 1.777…, width 512,
			// height round(288.0) = 288; a 480x320 screen stays 480x320, so its PNG bytes pass
			// through unscaled.
			int screenWidth = Screen.width;
			int screenHeight = Screen.height;
			float aspect = (float)screenWidth / screenHeight;
			int captureWidth = Math.Min(m_maxCaptureWidth, screenWidth);
			int captureHeight = Mathf.RoundToInt(captureWidth / aspect);
			ScreenshotFormat format;
			byte[] bytes;
			if (captureWidth == screenWidth && captureHeight == screenHeight)
			{
				format = ScreenshotFormat.PNG;
				bytes = srcBytes;
			}
			else
			{
				// Yield a frame to allow the texture load.
				yield return null;
				Texture2D texture;
				if (!LoadPNG(srcBytes, out texture))
				{
					TidyUpCapture();
					yield break;
				}

				// Each destination pixel averages four bilinear samples at its quarter and
				// three-quarter points in UV space; with width 512, x = 0 samples u = 0.25/512 and
				// 0.75/512.
				float rcpCaptureWidth = 1.0f / captureWidth;
				float rcpCaptureHeight = 1.0f / captureHeight;
				Color32[] dstPixels = new Color32[captureWidth * captureHeight];

				for (int y = 0; y < captureHeight; ++y)
				{
					// Scale and average with 4 samples per pixel.
					float yWt0 = 0.25f;
					float yWt1 = 0.75f;
					float yLo = (y + yWt0) * rcpCaptureHeight;
					float yHi = (y + yWt1) * rcpCaptureHeight;
					int dstY = y * captureWidth;
					for (int x = 0; x < captureWidth; ++x)
					{
						float xWt0 = 0.25f;
						float xWt1 = 0.75f;
						float xLo = (x + xWt0) * rcpCaptureWidth;
						float xHi = (x + xWt1) * rcpCaptureWidth;
						Color c0 = texture.GetPixelBilinear(xLo, yLo);
						Color c1 = texture.GetPixelBilinear(xLo, yHi);
						Color c2 = texture.GetPixelBilinear(xHi, yLo);
						Color c3 = texture.GetPixelBilinear(xHi, yHi);
						dstPixels[x + dstY] = (c0 + c1 + c2 + c3) * 0.25f;
					}
					// Row 0 yields straight away; after that every eighth row does, spreading the
					// scaling over frames.
					if (y % c_processLinesPerFrame == 0)
					{
						yield return null;
					}
				}
				Destroy(texture);
				texture = null;

				format = ScreenshotFormat.JPG;
				var jpgEncoder = new JPGEncoder(dstPixels, captureWidth, captureHeight, c_jpgQuality);
				yield return StartCoroutine(jpgEncoder.doEncoding(c_encoderBlocksPerFrame));
				bytes = jpgEncoder.GetBytes();
			}

			// Yield a frame to force release of temporary memory
			yield return null;

			// The unscaled PNG is decoded to pixels and re-encoded, so the file written below is
			// always JPG.
			if (format == ScreenshotFormat.PNG)
			{
				Color32[] srcPixels;
				int srcWidth;
				int srcHeight;
				if (!LoadPNG(bytes, out srcPixels, out srcWidth, out srcHeight))
				{
					TidyUpCapture();
					yield break;
				}

				format = ScreenshotFormat.JPG;
				var jpgEncoder = new JPGEncoder(srcPixels, srcWidth, srcHeight, c_jpgQuality);
				yield return StartCoroutine(jpgEncoder.doEncoding(c_encoderBlocksPerFrame));
				bytes = jpgEncoder.GetBytes();
			}

			string screenshotPath = GetScreenshotPath(format);
			try
			{
				File.WriteAllBytes(screenshotPath, bytes);
			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
				TidyUpCapture();
				yield break;
			}

			PrepareToPostScreenshot(screenshotPath);
		}

		TidyUpCapture();
	}

	/// <summary>
	/// LoadImage resizes the 0x0 texture to the image; on an exception the texture is destroyed so
	/// it does not leak.
	/// </summary>
	static bool LoadPNG(byte[] _bytes, out Texture2D o_texture)
	{
		// Create an empty texture and load the PNG image onto it
		Texture2D texture = new Texture2D(0, 0);
		try
		{
			texture.LoadImage(_bytes);
		}
		catch(Exception e)
		{
			o_texture = null;
			Debug.Log(e.ToString());
			Destroy(texture);
			return false;
		}

		o_texture = texture;
		return true;
	}

	/// <summary>
	/// Copies the pixels out and destroys the texture; on failure the outputs are null and zero.
	/// </summary>
	static bool LoadPNG(byte[] _bytes, out Color32[] o_pixels, out int o_width, out int o_height)
	{
		Texture2D texture;
		if (!LoadPNG(_bytes, out texture))
		{
			o_pixels = null;
			o_width  = 0;
			o_height = 0;
			return false;
		}

		// Return the pixels directly - we don't care about the texture object
		o_pixels = texture.GetPixels32();
		o_width = texture.width;
		o_height = texture.height;
		Destroy(texture);
		return true;
	}

	/// <summary>
	/// Only services initialised at this moment get their panel and button.
	/// </summary>
	void DisplayPostButtons()
	{
		if (!m_enableShare)
		{
			return;
		}
		if (m_hasCapturedScreenshot)
		{
			if (SocialManager.IsTwitterInitialised)
			{
				m_twitterPanel.BringIn();
				m_twitterButton.controlIsEnabled = true;
			}
			if (SocialManager.IsFacebookInitialised)
			{
				m_facebookPanel.BringIn();
				m_facebookButton.controlIsEnabled = true;
			}
		}
	}

	/// <summary>
	/// Dismisses both panels whatever services are initialised.
	/// </summary>
	void HidePostButtons()
	{
		m_twitterPanel.Dismiss();
		m_twitterButton.controlIsEnabled = false;
		m_facebookPanel.Dismiss();
		m_facebookButton.controlIsEnabled = false;
	}

	public void OnTwitter()
	{
		if (!m_enableShare)
		{
			return;
		}

		m_canRetryTwitterPost = true;
		DoTwitter();
	}

	public void OnFacebook()
	{
		if (!m_enableShare)
		{
			return;
		}

		m_canRetryFacebookPost = true;
		DoFacebook();
	}

	/// <summary>
	/// Builds the tweet from the localized template and the current race name, then tweets if
	/// already logged in; otherwise it initialises the plugin and logs in through LoginAfterInit.
	/// </summary>
	void DoTwitter()
	{
		if (m_hasPostedTwitter)
		{
			return;
		}

		if (m_raceManager == null)
		{
			return;
		}

		var gameManager = m_raceManager.GetComponent<GameManager>();
		if (gameManager == null)
		{
			return;
		}

		var tour = gameManager.CurrentTour;
		if (tour != null)
		{
			var template = Language.Get("ID_ShareResultTwitter");
			m_twitterText = String.Format(template, tour.DisplayRaceName(gameManager.CurrentRace));
			var url = TwitterURL;
			if (!string.IsNullOrEmpty(url))
			{
				string text = m_twitterText + " " + String.Format(url, AppSettings.AppID);
				if (text.Length <= c_twitterCharacterLimit)
				{
					m_twitterText = text;
				}
			}
		}

		// With no current tour m_twitterText keeps its earlier value; when that is null nothing is
		// posted.
		if (m_twitterText != null)
		{
			if (TwitterAndroid.isLoggedIn())
			{
				Tweet();
			}
			else
			{
				// The handlers form a chain, init to login to Tweet, and each one removes itself
				// when it fires.
				TwitterAndroidManager.twitterInitializedEvent += LoginAfterInit;
				TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
			}
		}
	}

	void LoginAfterInit()
	{
		TwitterAndroidManager.twitterInitializedEvent -= LoginAfterInit;
		TwitterAndroidManager.loginDidSucceedEvent += TweetAfterLoginWithUserName;
		TwitterAndroidManager.loginDidFailEvent += TwitterLoginFailed;
		TwitterAndroid.showLoginDialog();
	}

	void TweetAfterLoginWithUserName(string _userName)
	{
		TweetAfterLogin();
	}

	void TweetAfterLogin()
	{
		TwitterAndroidManager.loginDidSucceedEvent -= TweetAfterLoginWithUserName;
		TwitterAndroidManager.loginDidFailEvent -= TwitterLoginFailed;
		Tweet();
	}

	void TwitterLoginFailed(string _error)
	{
		TwitterAndroidManager.loginDidSucceedEvent -= TweetAfterLoginWithUserName;
		TwitterAndroidManager.loginDidFailEvent -= TwitterLoginFailed;

		m_twitterText = null;
		m_canRetryTwitterPost = false;
		Debug.Log(string.Format("Twitter: Failed to log in. {0}", _error));
	}

	void Tweet()
	{
		// Whichever of the success or failure handlers fires removes both.
		TwitterAndroidManager.requestSucceededEvent += TwitterPostSuccessWithObject;
		TwitterAndroidManager.requestFailedEvent += TwitterPostFailed;

		// The text is consumed after one attempt, so a later press rebuilds it through DoTwitter.
		if (m_twitterText != null && !m_hasPostedTwitter)
		{
			if (File.Exists(m_screenshotPath))
			{
				var imageBytes = File.ReadAllBytes(m_screenshotPath);
				TwitterAndroid.postUpdateWithImage(m_twitterText, imageBytes);

				m_hasPostedTwitter = true;
				Debug.Log(string.Format("Twitter: Posting tweet. {0}", m_twitterText));
			}
			else
			{
				Debug.Log("Twitter: Missing image!");
			}

			m_twitterText = null;
		}
		else
		{
			Debug.Log("Twitter: Nothing to tweet!");
		}
	}

	void TwitterPostSuccessWithObject(object _result)
	{
		// The plugin may report a failure through the success callback with an error entry.
		var dict = _result as Hashtable;
		if (dict != null && dict.ContainsKey("error"))
		{
			TwitterPostFailed(dict["error"].ToString());
		}
		else
		{
			TwitterPostSuccess();
		}
	}

	void TwitterPostSuccess()
	{
		TwitterAndroidManager.requestSucceededEvent -= TwitterPostSuccessWithObject;
		TwitterAndroidManager.requestFailedEvent -= TwitterPostFailed;

		if (m_twitterButton != null)
		{
			m_twitterPanel.Dismiss();
			m_twitterButton.controlIsEnabled = false;
		}
		m_canRetryTwitterPost = false;

		Debug.Log("Twitter: Tweet successful");
	}

	void TwitterPostFailed(string _error)
	{
		TwitterAndroidManager.requestSucceededEvent -= TwitterPostSuccessWithObject;
		TwitterAndroidManager.requestFailedEvent -= TwitterPostFailed;

		// Retries only when the error mentions OAuth: logging out forces a fresh login on the
		// repeated DoTwitter, and since m_canRetryTwitterPost is now false, a second failure stops
		// there.
		bool retry = m_canRetryTwitterPost && !string.IsNullOrEmpty(_error) && _error.Contains("OAuth");

		m_hasPostedTwitter = false;
		m_canRetryTwitterPost = false;
		Debug.Log(string.Format("Twitter: Tweet failed. {0}", _error));
		if (retry)
		{
			TwitterAndroid.logout();
			DoTwitter();
		}
	}

	/// <summary>
	/// Same shape as DoTwitter, but the URL is appended after a blank line with no length limit.
	/// </summary>
	void DoFacebook()
	{
		if (m_hasPostedFacebook)
		{
			return;
		}

		if (m_raceManager == null)
		{
			return;
		}

		var gameManager = m_raceManager.GetComponent<GameManager>();
		if (gameManager == null)
			return;

		var tour = gameManager.CurrentTour;
		if (tour != null)
		{
			var template = Language.Get("ID_ShareResultFacebook");
			m_facebookText = String.Format(template, tour.DisplayRaceName(gameManager.CurrentRace));

			var url = FacebookURL;
			if (!string.IsNullOrEmpty(url))
			{
				m_facebookText += "\n\n" + String.Format(url, AppSettings.AppID);
			}
		}

		if (m_facebookText != null)
		{
			if (FacebookAndroid.isSessionValid())
			{
				PostToFacebook();
			}
			else
			{
				FacebookManager.loginSucceededEvent += PostToFacebookAfterLogin;
				FacebookManager.loginFailedEvent += FacebookLoginFailed;

				// Login asks for publish permission; PostToFacebookAfterLogin then posts.
				var permissions = new string[] { "publish_actions" };
				FacebookAndroid.loginWithRequestedPermissions(permissions);
			}
		}
	}

	void PostToFacebookAfterLogin()
	{
		FacebookManager.loginSucceededEvent -= PostToFacebookAfterLogin;
		FacebookManager.loginFailedEvent -= FacebookLoginFailed;

		PostToFacebook();
	}

	void FacebookLoginFailed(string _error)
	{
		FacebookManager.loginSucceededEvent -= PostToFacebookAfterLogin;
		FacebookManager.loginFailedEvent -= FacebookLoginFailed;

		m_facebookText = null;
		m_canRetryFacebookPost = false;
		Debug.Log(string.Format("Facebook: Failed to log in. {0}", _error));
	}

	void PostToFacebook()
	{
		if (m_facebookText != null && !m_hasPostedFacebook)
		{
			if (File.Exists(m_screenshotPath))
			{
				var imageBytes = File.ReadAllBytes(m_screenshotPath);
				Facebook.instance.postImage(imageBytes, m_facebookText, FacebookCompletionHandler);

				m_hasPostedFacebook = true;
				Debug.Log(string.Format("Facebook: Posting. {0}", m_facebookText));
			}
			else
			{
				Debug.Log("Facebook: Missing image!");
			}

			m_facebookText = null;
		}
		else
		{
			Debug.Log("Facebook: Nothing to post!");
		}
	}

	/// <summary>
	/// An explicit error string wins; otherwise a result table with an error entry counts as
	/// failure, using its nested message when there is one.
	/// </summary>
	bool GetFacebookError(string _error, object _result, out string o_errorString)
	{
		if (!string.IsNullOrEmpty(_error))
		{
			o_errorString = _error;
			return true;
		}

		var dict = _result as Hashtable;
		if (dict != null && dict.ContainsKey("error"))
		{
			var errorDict = dict["error"] as Hashtable;
			if (errorDict != null && errorDict.ContainsKey("message"))
			{
				o_errorString = errorDict["message"].ToString();
			}
			else
			{
				o_errorString = "Unknown facebook error";
			}
			return true;
		}
		o_errorString = null;
		return false;
	}

	void FacebookCompletionHandler(string _error, object _result)
	{
		string errorString;
		if (GetFacebookError(_error, _result, out errorString))
		{
			// Retries only when the error mentions FileNotFoundException: the session is logged
			// out and FacebookLogoutRepost calls DoFacebook once the logout event fires.
			bool retry = m_canRetryFacebookPost && !string.IsNullOrEmpty(errorString) && errorString.Contains("FileNotFoundException");
			m_hasPostedFacebook = false;
			m_canRetryFacebookPost = false;
			Debug.Log(_error);
			if (retry)
			{
				FacebookManager.loggedOutEvent += FacebookLogoutRepost;
				FacebookAndroid.logout();
			}
		}
		else
		{
			if (m_facebookButton != null)
			{
				m_facebookPanel.Dismiss();
				m_facebookButton.controlIsEnabled = false;
			}

			m_canRetryFacebookPost = false;
			Debug.Log("Facebook: Post successful");
		}
	}

	void FacebookLogoutRepost()
	{
		// Removes itself before reposting, so only one logout leads to a repost.
		FacebookManager.loggedOutEvent -= FacebookLogoutRepost;
		DoFacebook();
	}

	/// <summary>
	/// PNG marks bytes still in the screen capture's form; every file this class writes is JPG.
	/// </summary>
	private enum ScreenshotFormat
	{
		PNG,
		JPG
	}
}
