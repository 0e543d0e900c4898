/*
 * Card effects are objects tied to one game phase, with one virtual hook per phase that does
 * nothing by default. A subclass overrides only its own phase's hook, changes that phase's Data
 * object and flags the card as influencing. The two subclasses here allow discarding from hand in
 * the Ratsherr phase and replace the hand maximum at round start.
 */
using UnityEngine;

namespace sanjuan
{
    public class Effect
    {
        public string name;
        /// <summary>
        /// Stored for callers to read; none of the hooks here checks it.
        /// </summary>
        public Phase activeIn;

        public Effect(string name, Phase activeIn)
        {
            this.name = name;
            this.activeIn = activeIn;
        }

        public virtual void executePhaseAufseher(Player player, Card card, PhaseAufseher.Data data)
        {
        }

        public virtual void executePhaseRatsherr(Player player, Card card, PhaseRatsherr.Data data)
        {
        }

        public virtual void executePhaseBaumeister(Player player, Card card, PhaseBaumeister.Data data, Card overbuildThis)
        {
        }

        public virtual void executePhaseGoldsucher(Player player, Card card, PhaseGoldsucher.Data data)
        {
        }

        public virtual void executePhaseHaendler(Player player, Card card, PhaseHaendler.Data data)
        {
        }

        public virtual void executePhaseRundenanfang(Player player, Card card, PhaseRundenanfang.Data data)
        {
        }

        // card selection helper
        public virtual int calculateExtraVictoryPoints(Player player, Card card)
        {
            // The default adds no points, so effects without scoring cost nothing.
            return 0;
        }

        public enum Phase
        {
            Aufseher,
            Haendler,
            Ratsherr,
            Goldsucher,
            Baumeister,
            Rundenanfang,
            /// <summary>
            /// Spielende and Nie have no execute hook in this class.
            /// </summary>
            Spielende,
            Nie
        }
    }

    public class EffectChangeDiscardSourceToHand : Effect
    {

        public EffectChangeDiscardSourceToHand(string name) : base(name, Effect.Phase.Ratsherr)
        {
        }

        public override void executePhaseRatsherr(Player player, Card card, PhaseRatsherr.Data data)
        {
            data.isAllowedToDiscardFromHand = true;
            // Marks the card as active in the current situation.
            card.isInfluencingCurrentSituation = true;
        }
    }

    public class EffectChangeHandMaximum : Effect
    {

        private int newHandMaximum;
        public EffectChangeHandMaximum(string name, int newHandMaximum) : base(name, Effect.Phase.Rundenanfang)
        {
            this.newHandMaximum = newHandMaximum;
        }

        public override void executePhaseRundenanfang(Player player, Card card, PhaseRundenanfang.Data data)
        {
            // Assigns rather than adds: with newHandMaximum 12, the old limit becomes 12 whatever
            // it was, and the last effect called wins.
            data.handCardMaximum = newHandMaximum;
            card.isInfluencingCurrentSituation = true;
        }
    }

}
