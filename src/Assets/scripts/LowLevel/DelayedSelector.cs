/*
 * Stands between a player and its earlier card and phase selectors. Requests go straight through,
 * and each answer is held back by a coroutine on this component before it is passed on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using sanjuan;

/**
 * @brief lets an AI player think visibly: its answers reach the game only after a pause that follows
 * GameManager.timeFactor, and not while the game is paused
 */
public class DelayedSelector : MonoBehaviour, SelectCards, SelectPhase
{
    public float thinkingTime = 1f;

    private SelectCards wrappedSelectCards;
    private SelectPhase wrappedSelectPhase;

    /// <summary>
    /// This must run before any request, because the choose methods call the stored selectors; it
    /// puts this component in place of both of the player's selectors.
    /// </summary>
    public void wrapPlayer(Player player)
    {
        wrappedSelectCards = player.selectCards;
        wrappedSelectPhase = player.selectPhase;
        player.selectCards = this;
        player.selectPhase = this;
    }

    private IEnumerator coDeliver(System.Action deliver)
    {
        // With thinkingTime 1 and timeFactor 2 the answer waits 2 seconds; the pause state is
        // checked only after that wait, and then every frame.
        yield return new WaitForSeconds(thinkingTime * GameManager.timeFactor);
        while (GameManager.isPaused())
        {
            yield return null;
        }
        deliver();
    }

    public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards,
                            SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
    {
        wrappedSelectCards.chooseCards(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions,
            (IList<Card> chosenCards, SpecialAction specialAction) =>
                StartCoroutine(coDeliver(() => resultCallback(chosenCards, specialAction))));
    }

    public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
    {
        wrappedSelectPhase.choosePhase(possiblePhases,
            chosenPhase => StartCoroutine(coDeliver(() => resultCallback(chosenPhase))));
    }
}
