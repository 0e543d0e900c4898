using System.Collections.Generic;
using UnityEngine;
using sanjuan;

/** @brief the board on the screen: the players' displays, the role table, the hand fans and where cards go */
public interface GraphicalPlayArea
{
    Player getMainPlayer();
    void switchMainPlayerTo(Player player);
    PlayerDisplay getPlayerDisplay(Player player);
    PhaseTable getPhaseTable();
    Vector3 getPosition(Player player, OutputCardPositions position);
    void addCardsToSideHandFan(IEnumerable<Card> cards);
    void removeCardsFromSideHandFan(IEnumerable<Card> cards);
    void addCardsToMainHandFan(IEnumerable<Card> cards);
    void removeCardsFromMainHandFan(IEnumerable<Card> cards);
}
