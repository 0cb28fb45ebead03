using UnityEngine;

/// <summary>
/// Initialises the social network plugins for the running scene and tells the share UI which are ready.
/// </summary>
public class SocialManager : MonoBehaviour
{
	const string c_twitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
	const string c_twitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

	public static bool IsTwitterInitialised { get; private set; }
	public static bool IsFacebookInitialised { get; private set; }

	void Awake()
	{
		TwitterAndroid.init(c_twitterConsumerKey, c_twitterConsumerSecret);
		IsTwitterInitialised = true;
		FacebookAndroid.init();
		IsFacebookInitialised = true;
	}

	void OnDestroy()
	{
		// The flags belong to the running scene.
		IsTwitterInitialised = false;
		IsFacebookInitialised = false;
	}
}
