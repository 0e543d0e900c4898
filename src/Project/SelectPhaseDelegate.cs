/*
 * Turns a plain function into a phase selector by forwarding the offered phases and the result
 * callback to it. The function controls whether and when a phase is chosen.
 */
using System.Collections.Generic;


namespace sanjuan
{
    public class SelectPhaseDelegate: SelectPhase
    {
        public delegate void ChoosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback);

        private ChoosePhase fun;

        public SelectPhaseDelegate(ChoosePhase fun)
        {
            this.fun = fun;
        }

        public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
        {
            fun(possiblePhases, resultCallback);
        }
    }
}
