/*
 * Rebuilds an NGUI atlas's sprite list in pixel coordinates from a text asset, using
 * MultiSpriteManager to list the sprite names and find each one's rectangle.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AtlasImporterNGUI {
    public static void LoadSpriteData( UIAtlas atlas, TextAsset asset ) {
        // If either argument is null the atlas is left untouched.
        if ( asset == null || atlas == null )
            return;
        
        string buffer = asset.text;

        atlas.coordinates = UIAtlas.Coordinates.Pixels;
        atlas.spriteList = new List<UIAtlas.Sprite>();

        List<string> spriteNames = MultiSpriteManager.listAllAvailableSpriteNamesInText(buffer);

        atlas.spriteList.Clear();

        foreach(string name in spriteNames) {
            Rect textureRect = MultiSpriteManager.searchSpriteRectFromSpriteName( buffer, name );

            UIAtlas.Sprite s = new UIAtlas.Sprite();
            s.name = name;
            s.outer = textureRect;
            // Inner equals outer, so each sprite gets no border region.
            s.inner = textureRect;

            atlas.spriteList.Add( s );
        }

        // Clears only the local parameter; the caller's reference stays.
        asset = null;
        Resources.UnloadUnusedAssets ();
    }
}
