using UnityEngine;

/// <summary>
/// Pause levels, outermost first: pausing a level also pauses every level inside it.
/// </summary>
public enum PauseLevel
{
	Game,
	Gameplay
}

/// <summary>
/// Game time that can be paused per level; pause requests are counted, so each needs its own unpause.
/// </summary>
public class TimeEx : MonoBehaviour
{
	private static TimeEx m_instance;
	private readonly int[] m_pauseCounts = new int[2];

	public static bool IsAvailable
	{
		get { return m_instance != null; }
	}

	void Awake()
	{
		m_instance = this;
	}

	void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	public static void RequestPause(PauseLevel _level)
	{
		m_instance.m_pauseCounts[(int)_level]++;
	}

	public static void RequestUnPause(PauseLevel _level)
	{
		m_instance.m_pauseCounts[(int)_level]--;
	}

	// Zero while this level or an outer one is paused.
	public static float DeltaTime(PauseLevel _level)
	{
		for (int level = 0; level <= (int)_level; ++level)
		{
			if (m_instance.m_pauseCounts[level] > 0)
			{
				return 0.0f;
			}
		}
		return Time.deltaTime;
	}
}
