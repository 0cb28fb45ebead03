/*
 * Increments one shared index and hands it to every child sprite variation, so all children switch
 * animation together.
 */
using UnityEngine;

public class PipeGUI_SpriteVariationManager : MonoBehaviour
{
	private PipeGUI_SpriteVariation[]	m_sprites;
	private int							m_animIndex;

	void Start()
	{
		m_sprites = GetComponentsInChildren<PipeGUI_SpriteVariation>();
	}

	public void SelectNewVariant()
	{
		m_animIndex++;
		if (m_sprites != null)
		{
			foreach (var sprite in m_sprites)
			{
				sprite.SetAnimIndex(m_animIndex);
			}
		}
	}
}
