/*
 * Builds a new finite-state-machine phase object for one round, chosen by the Type value. It hands
 * each phase the round number, game, first player, remaining players and Bibliothek flag, and
 * returns it as an FSMPhase.
 */
using System;
using System.Collections.Generic;

namespace sanjuan
{
    public static class FSMFactory
    {
        public enum Type
        {
            AUFSEHER, BAUMEISTER, GOLDSUCHER, HAENDLER, RATSHERR, RUNDENANFANG
        }

        /// <summary>
        /// Each call constructs a fresh phase object, and nothing is cached between calls.
        /// </summary>
        public static FSMPhase create(int numberOfThisRound, Type fsmType, Game game, Player firstPlayer, List<Player> otherPlayers, bool isBibliothekActive)
        {
            switch (fsmType)
            {
                case Type.AUFSEHER:
                    return new FSMAufseher(numberOfThisRound, game, firstPlayer, otherPlayers, isBibliothekActive);
                case Type.BAUMEISTER:
                    return new FSMBaumeister(numberOfThisRound, game, firstPlayer, otherPlayers, isBibliothekActive);
                case Type.GOLDSUCHER:
                    return new FSMGoldsucher(numberOfThisRound, game, firstPlayer, otherPlayers, isBibliothekActive);
                case Type.HAENDLER:
                    return new FSMHaendler(numberOfThisRound, game, firstPlayer, otherPlayers, isBibliothekActive);
                case Type.RATSHERR:
                    return new FSMRatsherr(numberOfThisRound, game, firstPlayer, otherPlayers, isBibliothekActive);
                // This phase is built without isBibliothekActive, so that argument is ignored for
                // RUNDENANFANG.
                case Type.RUNDENANFANG:
                    return new FSMRundenanfang(numberOfThisRound, game, firstPlayer, otherPlayers);
                // Reached only for values outside the six declared members, such as (Type)6, which
                // throws.
                default:
                    throw new Exception("unknown type");
            }
        }
    }
}
