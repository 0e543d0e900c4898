/*
 * Base for card views: each holds a card and the context it is shown in. It works out the victory
 * points to display, which for some building types depend on the owner's current game state.
 */
using System;
using UnityEngine;
using sanjuan;

public abstract class AbstractCard : MonoBehaviour
{
    public AbstractCard.Context context = Context.UNKNOWN;
    public Card card;

    public abstract void refresh();

    /// <summary>
    /// Lists the same five types that effectiveVictoryPoints treats specially.
    /// </summary>
    protected bool hasSpecialDynamicVictoryPoints()
    {
        return card.type == CardDefinition.Type.Kapelle
               || card.type == CardDefinition.Type.Zunfthalle
               || card.type == CardDefinition.Type.Triumphbogen
               || card.type == CardDefinition.Type.Rathaus
               || card.type == CardDefinition.Type.Palast;
    }

    /// <summary>
    /// Any other type returns the card's base victoryPoints unchanged.
    /// </summary>
    protected int effectiveVictoryPoints()
    {
        int effectiveVictoryPointValue = card.victoryPoints;
        if (card.type == CardDefinition.Type.Kapelle)
        {
            // Example: a Kapelle worth 2 with 3 cards below it shows 5.
            effectiveVictoryPointValue = card.victoryPoints + card.cardCountBelow;
        }
        else if (card.type == CardDefinition.Type.Zunfthalle
                 || card.type == CardDefinition.Type.Triumphbogen
                 || card.type == CardDefinition.Type.Rathaus)
        {
            try
            {
                // The owner lookup and the effect's bonus both depend on the running game. If
                // either throws, the result is 0 rather than the base value.
                Player owner = GameLoop.instance.getGame().findPlayerOwnerByCardId(card.id);
                int vp = card.effect.calculateExtraVictoryPoints(owner, card);
                effectiveVictoryPointValue = card.victoryPoints + vp;
            }
            catch (Exception e)
            {
                effectiveVictoryPointValue = 0;
            }
        }
        else if (card.type == CardDefinition.Type.Palast)
        {
            try
            {
                Player owner = GameLoop.instance.getGame().findPlayerOwnerByCardId(card.id);
                // Only the Palast share of the owner's full victory-point breakdown is added to
                // the base value.
                VictoryPointCalculator.VictoryPointDetails details = VictoryPointCalculator.calculateDetails(owner);
                effectiveVictoryPointValue = card.victoryPoints + details.step3Palast;
            }
            catch (Exception e)
            {
                effectiveVictoryPointValue = 0;
            }
        }

        return effectiveVictoryPointValue;
    }

    public enum Context
    {
        UNKNOWN = 0,
        HAND = 1,
        SIDEHAND = 2,
        PLAYAREA = 3
    }
}
