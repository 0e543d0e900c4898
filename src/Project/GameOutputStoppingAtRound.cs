/*
 * A silent output that lets rounds numbered below stopAtRound continue and withholds finished from
 * that round on. With 3, rounds 1 and 2 continue and round 3 stalls.
 */
using UnityEngine;


namespace sanjuan
{
    public class GameOutputStoppingAtRound: GameOutputNull
    {
        public int stopAtRound;


        public GameOutputStoppingAtRound(int stopAtRound)
        {
            this.stopAtRound = stopAtRound;
        }

        public override void startRound(int roundCounter, System.Action finished, bool really)
        {
            if (roundCounter < stopAtRound)
            {
                finished();
            }
        }

    }
}
