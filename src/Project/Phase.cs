/*
 * Abstract phase contract: execute runs for an initiating player, the other players and the game,
 * and isFinished is then polled for completion.
 */
using System.Collections.Generic;

namespace sanjuan
{
    public abstract class Phase
    {
        public abstract void execute(Player initiatingPlayer, List<Player> otherPlayers, Game game);
        public abstract bool isFinished();
    }
}
