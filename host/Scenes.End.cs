// The end screen ("End", loaded over the game screen): each player's flag, the points of each category
// counted up on bars, the ribbons of the ranking, and the buttons back to the board and to the main menu.
// NGUI widgets on their own layer, with NGUI's event camera, since the end screen switches the InputLayer off.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static void End()
    {
        int layer = ApplicationDefines.LAYER_2D_UI;
        var root = Make("End", null, 0, 0, layer);
        var camera = MakeCamera("EndCamera", layer, 20, root.transform);
        camera.gameObject.AddComponent<UICamera>();
        var manager = Make("EndScreenManager", root.transform, 0, 0, layer).AddComponent<EndScreenManager>();

        // the templates the manager copies lie off the screen; the copies are placed in view
        var templates = Make("templates", root.transform, 0, 0, layer);
        var flag = Make("PlayerFlag", templates.transform, -2000, 0, layer);
        flag.AddComponent<SpringPosition>().enabled = false;
        var playerFlag = flag.AddComponent<PlayerFlag>();
        SetField(playerFlag, "m_flagge", Sprite("flag", flag.transform, 0, 0, 40, 40, ""));
        SetField(playerFlag, "m_playerIcon", Sprite("avatar", flag.transform, 40, 0, 40, 40, ""));
        SetField(playerFlag, "m_pointsLabel", Label("points", flag.transform, 80, 0, 16));
        SetField(playerFlag, "m_playerName", Label("name", flag.transform, 0, -40, 16));
        var wreath = Sprite("kranz", flag.transform, 0, 0, 40, 40, "kranz_glow");
        wreath.gameObject.AddComponent<TweenColor>().enabled = false;
        wreath.gameObject.AddComponent<TweenScaleBounce>().enabled = false;
        SetField(playerFlag, "m_kranzGlow", wreath);
        SetField(manager, "m_prefPlayerFlag", playerFlag);

        var tie = Make("TieInfo", templates.transform, -2000, 0, layer).AddComponent<EndScreenTieInfo>();
        SetField(tie, "m_handCount", Label("handCount", tie.transform, 0, 0, 14));
        SetField(tie, "m_ressCount", Label("goodsCount", tie.transform, 30, 0, 14));
        SetField(manager, "m_prefTieInfos", tie);

        SetField(manager, "m_firstFlagPosition", Make("firstFlagPosition", root.transform, -380, 150, layer).transform);
        SetField(manager, "m_yFlagOffsetSize", 70f);
        SetField(manager, "m_firstBarPosition", Make("firstBarPosition", root.transform, -200, 150, layer).transform);
        SetField(manager, "m_barEndPosition", Make("barEndPosition", root.transform, 100, 150, layer).transform);
        SetField(manager, "m_headline", Label("headline", root.transform, -200, 220, 20));
        SetField(manager, "m_ribbons", Enumerable.Range(1, 4).Select(rank => Sprite("ribbon" + rank, templates.transform, -2000, 0, 30, 30, "ribbon_place_" + rank).gameObject).ToList());
        var bar = Make("bar", templates.transform, -2000, 0, layer);
        bar.AddComponent<TweenColor>();
        Label("score", bar.transform, 0, 0, 16);
        Sprite("frame", bar.transform, 0, 0, 1, 1, "");
        SetField(manager, "m_punkteLeiste", bar);
        var barBackground = Make("barBackground", templates.transform, -2000, 0, layer);
        barBackground.AddComponent<TweenColor>();
        SetField(manager, "m_punkteLeisteBackground", barBackground);
        SetField(manager, "m_categoryColors", new List<Color> { new Color(1, 1, 1, 1), new Color(1, 1, 0, 1), new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1), new Color(1, 0, 1, 1) });
        SetField(manager, "snareAudioSource", root.AddComponent<AudioSource>());
        SetField(manager, "overallBarSpaceLengthMax", 300f);

        NguiButton("closeEndScreen", root.transform, 250, -160, manager.gameObject);
        NguiButton("jumpToMainMenu", root.transform, 250, -210, manager.gameObject);
    }
}
