using UnityEngine;

/// <summary>
/// Plays the results particles, so they show in the shared screenshot.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class PipeGUI_Results_ParticleTrigger : MonoBehaviour
{
	public void TriggerForCapture()
	{
		GetComponent<ParticleSystem>().Play();
	}
}
