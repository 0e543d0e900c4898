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

        public virtual void startRound(int roundCounter, System.Action finished)
        {
            if (roundCounter < stopAtRound)
            {
                finished();
            }
        }

    }
}
