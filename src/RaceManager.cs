using System;
using UnityEngine;

/// <summary>
/// Runs the end of a race: shows the results screens in turn and tells listeners which one is shown.
/// </summary>
public class RaceManager : MonoBehaviour
{
	public enum DisplayResults
	{
		Positions,
		Times,
		Medals
	}

	public event Action<DisplayResults> OnDisplayResults;

	// While set, input that would leave the race end is ignored.
	public bool SuppressEndRaceInput { get; set; }

	public void ShowResults(DisplayResults _displayResults)
	{
		if (OnDisplayResults != null)
		{
			OnDisplayResults(_displayResults);
		}
	}
}
