/*
 * Picks one offered phase at random with a seeded generator: a Next() of 17 with 4 phases gives
 * index 1, and an empty list throws DivideByZeroException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace sanjuan
{
    public class SelectPhaseRandom: SelectPhase
    {
        private System.Random random;


        public SelectPhaseRandom(int seed)
        {
            this.random = new System.Random(seed);
        }

        public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
        {
            int random_index = random.Next() % possiblePhases.Count;
            resultCallback(possiblePhases[random_index]);
        }

    }
}
