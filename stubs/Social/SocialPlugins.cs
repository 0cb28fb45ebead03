// Stand-in for the Twitter and Facebook Android plugins and the services behind them, not the plugins:
// each keeps this device's account and answers on the next frame, as the plugins' native side does.
// A post made while signed in is recorded in SocialAccount.Posts; one made while signed out fails
// with the error that the service gives.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public record SocialPost(string network, string text, byte[] image);

public class SocialAccount
{
	public static readonly List<SocialPost> Posts = new List<SocialPost>();

	private readonly string m_network;
	private readonly string m_signedOutError;
	private bool m_initialised;
	internal bool m_signedIn;

	internal SocialAccount(string _network, string _signedOutError)
	{
		m_network = _network;
		m_signedOutError = _signedOutError;
	}

	internal void Init(Action _onInitialised)
	{
		Engine.Queue(() =>
		{
			m_initialised = true;
			_onInitialised?.Invoke();
		});
	}

	internal void Login(Action _onSucceeded, Action<string> _onFailed)
	{
		Engine.Queue(() =>
		{
			// Login here succeeds on the next frame whenever Init has answered, with no sign-in
			// step by the user, unlike the real plugins' login dialog.
			m_signedIn = m_initialised;
			if (m_signedIn)
			{
				_onSucceeded();
			}
			else
			{
				_onFailed(m_network + ": the plugin is not initialised");
			}
		});
	}

	internal void Logout(Action _onLoggedOut)
	{
		m_signedIn = false;
		Engine.Queue(() => _onLoggedOut?.Invoke());
	}

	internal void Post(string _text, byte[] _image, Action<object> _onSucceeded, Action<string> _onFailed)
	{
		Engine.Queue(() =>
		{
			if (!m_signedIn)
			{
				_onFailed(m_signedOutError);
				return;
			}
			Posts.Add(new SocialPost(m_network, _text, _image));
			Debug.Log(string.Format("{0} post: \"{1}\" with {2} image bytes", m_network, _text, _image.Length));
			_onSucceeded(new Hashtable { { "id", Posts.Count.ToString() } });
		});
	}
}

public static class TwitterAndroid
{
	internal static readonly SocialAccount m_account = new SocialAccount("Twitter", "OAuth: invalid or expired token");

	public static bool isLoggedIn()
	{
		return m_account.m_signedIn;
	}

	public static void init(string _consumerKey, string _consumerSecret)
	{
		m_account.Init(() => TwitterAndroidManager.twitterInitializedEvent?.Invoke());
	}

	public static void showLoginDialog()
	{
		m_account.Login(() => TwitterAndroidManager.loginDidSucceedEvent?.Invoke(Environment.UserName), _error => TwitterAndroidManager.loginDidFailEvent?.Invoke(_error));
	}

	public static void postUpdateWithImage(string _status, byte[] _image)
	{
		m_account.Post(_status, _image, _result => TwitterAndroidManager.requestSucceededEvent?.Invoke(_result), _error => TwitterAndroidManager.requestFailedEvent?.Invoke(_error));
	}

	public static void logout()
	{
		m_account.Logout(null);
	}
}

// The plugin's events, as delegates that the scripts add their handlers to.
public static class TwitterAndroidManager
{
	public static Action twitterInitializedEvent;
	public static Action<string> loginDidSucceedEvent;
	public static Action<string> loginDidFailEvent;
	public static Action<object> requestSucceededEvent;
	public static Action<string> requestFailedEvent;
}

public static class FacebookAndroid
{
	internal static readonly SocialAccount m_account = new SocialAccount("Facebook", "java.io.FileNotFoundException: the session is closed");

	public static void init()
	{
		m_account.Init(null);
	}

	public static bool isSessionValid()
	{
		return m_account.m_signedIn;
	}

	public static void loginWithRequestedPermissions(string[] _permissions)
	{
		m_account.Login(() => FacebookManager.loginSucceededEvent?.Invoke(), _error => FacebookManager.loginFailedEvent?.Invoke(_error));
	}

	public static void logout()
	{
		m_account.Logout(() => FacebookManager.loggedOutEvent?.Invoke());
	}
}

public static class FacebookManager
{
	public static Action loginSucceededEvent;
	public static Action<string> loginFailedEvent;
	public static Action loggedOutEvent;
}

public class Facebook
{
	public static readonly Facebook instance = new Facebook();

	public void postImage(byte[] _image, string _message, Action<string, object> _completionHandler)
	{
		FacebookAndroid.m_account.Post(_message, _image, _result => _completionHandler(null, _result), _error => _completionHandler(_error, null));
	}
}
