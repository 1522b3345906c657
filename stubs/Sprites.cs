// Stand-in for the sprite library the game uses: only the members SimpleSpriteMirror reads and overrides.
using UnityEngine;

public class SpriteRoot
{
	public bool uvsInitialized;
}

public class SimpleSprite : SpriteRoot
{
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
}

/// <summary>
/// Remembers what a sprite looked like so that a later change can be seen. SpriteRoot holds nothing
/// here that is mirrored, so the base sees no change; subclasses mirror their own fields.
/// </summary>
public class SpriteRootMirror
{
	public virtual void Mirror (SpriteRoot s)
	{
	}

	public virtual bool DidChange (SpriteRoot s)
	{
		return false;
	}
}
