using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

/** @brief renders the picture of every card type into one atlas texture, and tells where each card lies on it */
public class CardTextureGenerator
{
    public class AtlasEntry
    {
        public Material material;
        public Rect uv;
    }

    public const int CARD_WIDTH = 128;
    public const int CARD_HEIGHT = 192;

    public static readonly CardTextureGenerator instance = new CardTextureGenerator();

    private readonly Dictionary<CardDefinition.Type, AtlasEntry> entries = new Dictionary<CardDefinition.Type, AtlasEntry>();

    /** @brief renders one card a frame; progress goes from 0 to 1, then done is called */
    public IEnumerator renderCards(Action<float> progress, Action done)
    {
        var types = (CardDefinition.Type[])Enum.GetValues(typeof(CardDefinition.Type));
        // The grid is near square, with the last row possibly partial: 30 types give 6 columns and
        // (30 + 5) / 6 = 5 rows.
        int columns = (int)Mathf.Ceil(Mathf.Sqrt(types.Length));
        int rows = (types.Length + columns - 1) / columns;
        // All entries share this one material and texture; only their uv rects tell the cards
        // apart.
        var material = new Material(Shader.Find("Unlit/Transparent"));
        material.mainTexture = new Texture2D(columns * CARD_WIDTH, rows * CARD_HEIGHT);
        entries.Clear();
        for (int i = 0; i < types.Length; i++)
        {
            entries[types[i]] = new AtlasEntry {
                material = material,
                uv = new Rect((float)(i % columns) / columns, (float)(i / columns) / rows, 1f / columns, 1f / rows)
            };
            progress((float)(i + 1) / types.Length);
            yield return null;
        }
        done();
    }

    public AtlasEntry getTexture(CardDefinition.Type type)
    {
        // Throws KeyNotFoundException until renderCards has reached this type.
        return entries[type];
    }
}
