/*
 * A phase selector that ignores the offered phases and never calls back, so no phase is ever
 * chosen through it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace sanjuan
{
    public class SelectPhaseDeadend: SelectPhase
    {
        public SelectPhaseDeadend()
        {

        }

        public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
        {
            // does nothing
        }
    }
}
