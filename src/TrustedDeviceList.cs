using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The devices that may share results, by their unique identifier.
/// </summary>
public class TrustedDeviceList : MonoBehaviour
{
	public List<string> m_deviceIds = new List<string>();

	public bool IsThisDeviceTrusted()
	{
		return m_deviceIds.Contains(SystemInfo.deviceUniqueIdentifier);
	}
}
