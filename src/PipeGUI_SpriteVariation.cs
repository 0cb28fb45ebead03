/*
 * Plays one of a sprite's animations, picking it by index modulo the animation count (index 5 with
 * 3 animations plays 2), and replays it on re-enable.
 */
using UnityEngine;

public class PipeGUI_SpriteVariation : MonoBehaviour
{
	private PackedSprite	m_sprite;
	private int				m_lastIndex;

	void Start()
	{
		m_sprite = GetComponent<PackedSprite>();
	}

	public void SetAnimIndex(int _index)
	{
		m_lastIndex = _index;
		if (m_sprite != null)
		{
			int maxAnims = m_sprite.animations.Length;
			int newIndex = _index % maxAnims;
			m_sprite.PlayAnim(newIndex);
			m_sprite.defaultAnim = newIndex;
		}
	}

	void OnEnable()
	{
		SetAnimIndex(m_lastIndex);
	}
}
