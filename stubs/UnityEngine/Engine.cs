// Stand-in for the Unity engine's frame loop, not the engine: the host runs each frame with
// Engine.RunFrame, which starts new scripts, advances Time, delivers the plugins' queued callbacks
// and resumes coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		private static readonly List<Action> m_callbacks = new List<Action>();

		public static void RunFrame()
		{
			foreach (var gameObject in GameObject.m_scene.ToArray())
			{
				gameObject.RunStarts();
			}
			Time.realtimeSinceStartup += Time.deltaTime;
			var callbacks = m_callbacks.ToArray();
			m_callbacks.Clear();
			foreach (var callback in callbacks)
			{
				callback();
			}
			foreach (var coroutine in m_coroutines.ToArray())
			{
				if (coroutine.m_waitFor == null || coroutine.m_waitFor.m_done)
				{
					coroutine.Step();
					if (coroutine.m_done)
					{
						m_coroutines.Remove(coroutine);
					}
				}
			}
		}

		// Destroys every object of the running scene and stops its coroutines, so that a scene built later
		// starts clean. The plugins' callbacks still come, as their native side outlives a scene.
		public static void UnloadScene()
		{
			foreach (var gameObject in GameObject.m_scene.ToArray())
			{
				Object.Destroy(gameObject);
			}
			m_coroutines.Clear();
		}

		// A plugin's native side answers on the next frame, never inside the call.
		internal static void Queue(Action _callback)
		{
			m_callbacks.Add(_callback);
		}

		internal static Coroutine StartCoroutine(IEnumerator _routine)
		{
			var coroutine = new Coroutine(_routine);
			coroutine.Step();
			if (!coroutine.m_done)
			{
				m_coroutines.Add(coroutine);
			}
			return coroutine;
		}
	}

	// Runs to its first yield when started; then `yield return null` resumes it on the next frame and
	// `yield return` a Coroutine when that one has ended.
	public class Coroutine
	{
		private readonly IEnumerator m_routine;
		internal Coroutine m_waitFor;
		internal bool m_done;

		internal Coroutine(IEnumerator _routine)
		{
			m_routine = _routine;
		}

		internal void Step()
		{
			m_done = !m_routine.MoveNext();
			m_waitFor = m_done ? null : m_routine.Current as Coroutine;
		}
	}

	public static class Time
	{
		public static float deltaTime
		{
			get { return 1.0f / 30.0f; }
		}

		public static float realtimeSinceStartup { get; internal set; }
	}
}
