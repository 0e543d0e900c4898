// The game screen's views for looking at the board: an opponent's buildings in front of the board, the buttons
// that turn the board to another player and open the choice in the card flow, and the looks of taken roles, of
// the minimised info bar and of the hand-over button.
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;

public static partial class Scenes
{
    static void BoardViews(Transform ui, InfoBarNew bar, PhaseTable phaseTable)
    {
        OpponentPlayArea(ui);
        LabelButton("uiSwitchPlayerButtonClick", ui, 340, -100, "uiSwitchPlayerButtonClick", "Players");
        LabelButton("uiSelectionButtonClick", ui, 340, -145, "uiSelectionButtonClick", "Choice");

        // a role taken this round looks used; a token lying on an opponent's display comes forward with it
        foreach (var button in phaseTable.phaseButtons.Concat(bar.phasenAuswahl.GetComponentInChildren<PhaseTableInfoBar>().phaseButtons))
        {
            button.GetComponent<SimpleButton>().spriteDisabled = button.name + "_taken";
        }
        foreach (var button in phaseTable.phaseButtons)
        {
            button.gameObject.AddComponent<AdjustPhaseButtonZ>();
        }

        // the info bar stands in front of the overlay that an open card flow lays over the board, so that its
        // buttons answer while the flow is open; for a choice from the flow it stands above the band of cards and
        // clear of the flow's Close button; minimised, only its restore button is left on the screen
        bar.transform.localPosition = bar.lowerPosition = new Vector3(300, 0, -250);
        bar.upperPosition = new Vector3(120, 110, -250);
        bar.minimizedPosition = new Vector3(320, -300, -250);
        var glow = bar.minimizeButtonGlow.AddComponent<BatchedSprite>();
        glow.spriteName = "common_assets/gfe_sj_common_playscreen_popup_minimize_button_glow";
        glow.shouldCreateCollider = false;
        glow.transform.localPosition = bar.minimizeButton.transform.localPosition;
        // the hand-over text is set while its node is hidden, so it sits on the button itself
        bar.nextPlayer.transform.Find("button").gameObject.AddComponent<TextMesh>();
    }

    /// An opponent's buildings, two rows of six, in front of the board's overlay; a tap beside them closes it.
    static void OpponentPlayArea(Transform ui)
    {
        var area = Make("PrefIPhoneOpponentPlayArea", ui).AddComponent<IPhoneOpponentPlayArea>();
        area.transform.localPosition = new Vector3(0, -20, -280);
        area.GetComponent<CardPool>().context = AbstractCard.Context.PLAYAREA;
        area.cardScale = 1f;
        area.overlay = Make("overlay", area.transform);
        area.overlay.transform.localPosition = new Vector3(0, 20, 20);
        area.overlay.AddComponent<BoxCollider>().size = new Vector3(800, 480, 1);
        area.background = Sprite("background", area.transform, 0, 0, "iphone/gfe_sj_iphone_playscreen_opponent_playfield", 640, 260, true);
        area.background.transform.localPosition = new Vector3(0, 0, 10);
        area.flag = Sprite("flag", area.transform, -300, 110, "", 40, 60, true);
        area.flag.transform.localPosition = new Vector3(-300, 110, 5);
        area.cardOrientationMarkers = new List<GameObject>
        {
            Make("marker0", area.transform, -250, 60), Make("marker1", area.transform, 250, 60),
            Make("marker2", area.transform, -250, -60), Make("marker3", area.transform, 250, -60),
        };
    }
}
