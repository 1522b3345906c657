/*
 * Stores a SimpleSprite's pixel rectangle alongside the base mirror state so DidChange can detect
 * edits made since the last Mirror call.
 */
using UnityEngine;

public class SimpleSpriteMirror : SpriteRootMirror
{
    public Vector2 lowerLeftPixel;
    public Vector2 pixelDimensions;

    public override void Mirror(SpriteRoot s)
    {
        base.Mirror(s);

        lowerLeftPixel = ((SimpleSprite)s).lowerLeftPixel;
        pixelDimensions = ((SimpleSprite)s).pixelDimensions;
    }

    public override bool DidChange(SpriteRoot s)
    {
        if (base.DidChange(s))
            return true;

        // A changed pixel rectangle also clears uvsInitialized on the sprite; the casts require s
        // to be a SimpleSprite.
        if (((SimpleSprite)s).lowerLeftPixel != lowerLeftPixel)
        {
            s.uvsInitialized = false;
            return true;
        }
        if (((SimpleSprite)s).pixelDimensions != pixelDimensions)
        {
            s.uvsInitialized = false;
            return true;
        }

        return false;
    }
}
