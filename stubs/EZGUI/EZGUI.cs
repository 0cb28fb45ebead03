// Stand-in for the EZ GUI asset's controls, not the asset: a button that can be disabled, a panel
// brought in and dismissed, and a sprite that plays one of its animations.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool controlIsEnabled = true;
}

public class UIBistateInteractivePanel : MonoBehaviour
{
	public bool IsShown { get; private set; }

	public void BringIn()
	{
		IsShown = true;
	}

	public void Dismiss()
	{
		IsShown = false;
	}
}

public class SpriteAnimation
{
	public string name;
}

public class PackedSprite : MonoBehaviour
{
	public SpriteAnimation[] animations;
	public int defaultAnim;

	public SpriteAnimation playing { get; private set; }

	public void PlayAnim(int _index)
	{
		playing = animations[_index];
	}
}
