/*
 * Turns a logical card position into a world-space point for moving cards. DECK and TRASH use
 * their own objects; HAND and SIDEHAND use the fan objects for the main player and otherwise that
 * player's display.
 */
using UnityEngine;
using sanjuan;

public static class CommonPlayArea {
    public static Vector3 getPosition(GameObject deck, 
                                      GameObject trash, 
                                      GameObject handFan, 
                                      GameObject sideHandFan, 
                                      GraphicalPlayArea playArea,
                                      Player player, 
                                      OutputCardPositions position) {
        switch (position) {
        case OutputCardPositions.DECK:
            return deck.transform.position;	
        case OutputCardPositions.TRASH:
            return trash.transform.position;
        case OutputCardPositions.HAND:
            // For any player other than the main one, HAND and SIDEHAND both resolve to the same
            // draw-card destination.
            if (playArea.getMainPlayer() == player) {
                return handFan.transform.position;
            } else {
                return playArea.getPlayerDisplay(player).getDrawCardDestination();
            }
        case OutputCardPositions.SIDEHAND:
            if (playArea.getMainPlayer() == player) {
                return sideHandFan.transform.position;
            } else {
                return playArea.getPlayerDisplay(player).getDrawCardDestination();
            }
        }
        
        // Reached for any enum value not handled above, giving the world origin.
        return Vector3.zero;
    }
}
