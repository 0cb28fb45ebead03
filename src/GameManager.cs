using UnityEngine;

/// <summary>
/// Holds the tour being played and the index of the current race in it.
/// </summary>
public class GameManager : MonoBehaviour
{
	public Tour CurrentTour { get; set; }
	public int CurrentRace { get; set; }
}
