/*
 * Wraps a phase selector. When it answers, the chosen phase goes first to the callback stored at
 * construction and then to the caller's callback.
 */
using System.Collections.Generic;


namespace sanjuan
{
    public class SelectPhaseTee: SelectPhase
    {
        private SelectPhase wrappedSelect;
        private ChoosePhaseResult resultCallback;


        public SelectPhaseTee(SelectPhase wrappedSelect, ChoosePhaseResult resultCallback)
        {
            this.wrappedSelect = wrappedSelect;
            this.resultCallback = resultCallback;
        }


        public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
        {
            // If the wrapped selector never answers, neither callback receives anything, and an
            // exception in the stored callback keeps the caller's from running.
            wrappedSelect.choosePhase(possiblePhases, delegate(Effect.Phase chosenPhase)
            {
                this.resultCallback(chosenPhase);
                resultCallback(chosenPhase);
            });
        }

    }
}
