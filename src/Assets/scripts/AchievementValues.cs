/*
 * Turns game events into achievement progress for the local human player while GSP reports its
 * status as available. A lazily created singleton on a persistent GameObject receives calls such
 * as gameEnd, cardsInPlay or chosenPhase and checks whether the player is eligible. For cumulative
 * goals, it increments a named counter in the authenticated player's StorageManager and converts
 * that counter into a percentage. Each award then goes through notifyAchievement, which posts
 * progress only when AchievementLoadedData says it beats the stored value, shows a UI message at
 * 100 percent and records the new value. adjustLocalCounterToRemoteValues runs the percentage
 * formulas backwards so local counters can catch up with remote progress.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;


public class AchievementValues : MonoBehaviour
{
    /// <summary>
    /// Shared instance, null until instance() creates it and again after reset().
    /// </summary>
    private static AchievementValues _instance;

    /// <summary>
    /// Returns the current instance, or null when none exists, without creating the GameObject.
    /// </summary>
    public static AchievementValues instanceWithoutInstantiate()
    {
        return _instance;
    }

    /// <summary>
    /// Builds the instance on first use on a new GameObject marked DontDestroyOnLoad, so it
    /// survives scene changes until reset() runs.
    /// </summary>
    public static AchievementValues instance()
    {
        if (_instance == null)
        {
            var go = new GameObject();
            DontDestroyOnLoad(go);
            go.name = "AchievementValues";
            _instance = go.AddComponent<AchievementValues>();
        }
        return _instance;
    }

    /// <summary>
    /// Clears the reference at once so the next instance() call builds a fresh object, even though
    /// Unity destroys the old GameObject only at the end of the frame; does nothing when no
    /// instance exists.
    /// </summary>
    public static void reset()
    {
        if (_instance != null)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    /// <summary>
    /// Only a local human counts, and only while GSP status is available.
    /// </summary>
    private bool canPlayerGetAchievements(Player player)
    {
        return player.type == Player.Type.LocalHuman && GSP.IsStatusAvailable;
    }


    public void gameEnd(Game game)
    {
        // All end-of-game achievements depend on the winner being eligible; otherwise nothing
        // below runs.
        var winner = game.calculateWinner();
        if (this.canPlayerGetAchievements(winner))
        {
            // Each AI other than the winner triggers a check for its strength, so beating two easy
            // AIs notifies the easy achievement twice, and the repeat is filtered only by
            // notifyAchievement's comparison with stored progress.
            var aiLosers = 
                from p in game.players
                where p != winner && p.isAi()
                select p;

            foreach(var aiLoser in aiLosers)
            {
                this.winAgainstAi(aiLoser.aiStrength);
            }

            // One counter per game type is incremented; a tutorial win marks the tutorial
            // finished, and any other type adds no type-specific progress.
            if (game.type == Game.Type.LOCAL)
            {
                this.winInSoloGame();
            }
            else if (game.type == Game.Type.NETWORK_NORMAL)
            {
                this.winInNetworkNormal();
            }
            else if (game.type == Game.Type.NETWORK_QUICK)
            {
                this.winInNetworkQuick();
            }
            else if (game.type == Game.Type.TUTORIAL)
            {
                this.finishedTutorial();
            }

            // VP checks cover every eligible player, not just the winner, though the winner is
            // always among them here.
            var activePlayers =
                from p in game.players
                where this.canPlayerGetAchievements(p)
                select p;

            foreach(var player in activePlayers)
            {
                this.victoryPointsInOneGame(game.calculateVps(player));
            }

            // No eligibility check inside winInRounds, so it relies on sitting inside the
            // eligible-winner branch.
            this.winInRounds(game.roundCounter);
        }
    }

    #region

    /// <summary>
    /// The three checks are independent; a strength other than EASY, MEDIUM or HARD notifies
    /// nothing.
    /// </summary>
    public void winAgainstAi(AIPlayerFactory.Strength strength)
    {
        if(strength == AIPlayerFactory.Strength.EASY)
        {
            notifyAchievement("ACHIEVEMENT_ID_WIN_AI_EASY", 100); 
        }

        if(strength == AIPlayerFactory.Strength.MEDIUM)
        {
            notifyAchievement("ACHIEVEMENT_ID_WIN_AI_MEDIUM", 100); 
        }

        if(strength == AIPlayerFactory.Strength.HARD)
        {
            notifyAchievement("ACHIEVEMENT_ID_WIN_AI_HARD", 100); 
        }
    }

    #endregion

    #region

    /// <summary>
    /// Thresholds are strict and cumulative: 45 VP notifies VPS_30 and VPS_40 but not VPS_50, and
    /// exactly 30 notifies none.
    /// </summary>
    public void victoryPointsInOneGame(int vps)
    {
        if (vps > 30)
        {
            notifyAchievement("ACHIEVEMENT_ID_VPS_30", 100);
        }

        if (vps > 40)
        {
            notifyAchievement("ACHIEVEMENT_ID_VPS_40", 100);
        }

        if (vps > 50)
        {
            notifyAchievement("ACHIEVEMENT_ID_VPS_50", 100);
        }

        try
        {
            StorageManager sm = PlayerStorage.getCurrentlyAuthenticated();

            // The running total in "vps" includes this game's points; the goal is 1000, so a total
            // of 250 posts 25 percent, and totals above 1000 post more than 100.
            int vpCount = sm.incrementIntValue("vps", vps);


            notifyAchievement("ACHIEVEMENT_ID_VPS_TOTAL", (float)vpCount / 1000f * 100f);
        }
        catch
        {
            // Storage errors are logged and swallowed so the game flow continues; the threshold
            // notifications above have already been sent.
            Log.instance().writeError(
                "ACHIEV",
                "error reading/writing vps count");
        }        
    }

    #endregion

    #region

    public void watchedCredits()
    {
        notifyAchievement("ACHIEVEMENT_ID_CREDITS", 100);
    }

    #endregion

    #region 

    /// <summary>
    /// Each quick network win adds one to "quick_network_wins"; with a goal of 100 wins the count
    /// maps one-to-one onto percent, so 37 wins posts 37 percent.
    /// </summary>
    public void winInNetworkQuick()
    {
        try
        {
            StorageManager sm = PlayerStorage.getCurrentlyAuthenticated();

            int winCount = sm.incrementIntValue("quick_network_wins", 1);

            notifyAchievement("ACHIEVEMENT_ID_NETWORK_QUICK_WINS", (float)winCount / 100f * 100f);
        }
        catch
        {
            Log.instance().writeError(
                "ACHIEV",
                "error reading/writing quick_network_wins count");
        }        
    }

    #endregion
    #region 

    /// <summary>
    /// Same 100-win scheme as the quick variant, with its own counter "normal_network_wins".
    /// </summary>
    public void winInNetworkNormal()
    {
        try
        {
            StorageManager sm = PlayerStorage.getCurrentlyAuthenticated();

            int winCount = sm.incrementIntValue("normal_network_wins", 1);

            notifyAchievement("ACHIEVEMENT_ID_NETWORK_NORMAL_WINS", (float)winCount / 100f * 100f);
        }
        catch
        {
            Log.instance().writeError(
                "ACHIEV",
                "error reading/writing normal_network_wins count");
        }        
    }

    #endregion
    #region

    /// <summary>
    /// Same 100-win scheme, counted under "solo_wins".
    /// </summary>
    public void winInSoloGame()
    {
        try
        {
            StorageManager sm = PlayerStorage.getCurrentlyAuthenticated();

            int winCount = sm.incrementIntValue("solo_wins", 1);

            notifyAchievement("ACHIEVEMENT_ID_SOLO_WINS", (float)winCount / 100f * 100f);
        }
        catch
        {
            Log.instance().writeError(
                "ACHIEV",
                "error reading/writing solo_wins count");
        }        
    }

    #endregion
    #region

    public void finishedTutorial()
    {
        notifyAchievement("ACHIEVEMENT_ID_TUTORIAL", 100);
    }

    #endregion

    #region

    /// <summary>
    /// Checks query the player's current play area through hasInPlayAll and hasInPlay, so a set
    /// achievement is notified again on each call while the set stays complete.
    /// </summary>
    public void cardsInPlay(Player player, IEnumerable<Card> cardsInPlay)
    {
        if (this.canPlayerGetAchievements(player))
        {
            // Each group requires all of its listed building types to be in play at the same time.
            if (player.hasInPlayAll(new CardDefinition.Type[] { 
                CardDefinition.Type.Statue,
                CardDefinition.Type.Siegessaeule,
                CardDefinition.Type.Reiter,
                CardDefinition.Type.Triumphbogen }))
            {
                notifyAchievement("ACHIEVEMENT_ID_CARDS_MONUMENTS", 100);
            }

            if (player.hasInPlayAll(new CardDefinition.Type[] { 
                CardDefinition.Type.Handelsstation,
                CardDefinition.Type.Markthalle,
                CardDefinition.Type.Marktstand }))
            {
                notifyAchievement("ACHIEVEMENT_ID_CARDS_TRADE", 100);
            }

            if (player.hasInPlayAll(new CardDefinition.Type[] { 
                CardDefinition.Type.Aquaedukt,
                CardDefinition.Type.Brunnen }))
            {
                notifyAchievement("ACHIEVEMENT_ID_CARDS_WATER", 100);
            }

            if (player.hasInPlayAll(new CardDefinition.Type[] { 
                CardDefinition.Type.Schmiede,
                CardDefinition.Type.Steinbruch,
                CardDefinition.Type.Armenhaus}))
            {
                notifyAchievement("ACHIEVEMENT_ID_CARDS_BUILD_HELPERS", 100);
            }

            if (player.hasInPlayAll(new CardDefinition.Type[] { 
                CardDefinition.Type.Archiv,
                CardDefinition.Type.Praefektur}))
            {
                notifyAchievement("ACHIEVEMENT_ID_CARDS_ARCHIV_PRAEFEKTUR", 100);
            }

            if (player.hasInPlay(CardDefinition.Type.Rathaus))
            {
                // The violet count covers the whole play area and must reach 12 or more while a
                // Rathaus is in play.
                int violetCount = player.playArea.cards
                    .Where(c => c.color == CardDefinition.Color.Violet)
                    .Count();

                if (violetCount >= 12)
                {
                    notifyAchievement("ACHIEVEMENT_ID_RATHAUS_VIOLET", 100);
                }
            }

            if (player.hasInPlay(CardDefinition.Type.Zunfthalle))
            {
                // At least 11 production cards must be in play together with a Zunfthalle.
                int production = player.playArea.cards
                    .Where(c => c.isProductionCard())
                    .Count();

                if (production >= 11)
                {
                    notifyAchievement("ACHIEVEMENT_ID_ZUNFTHALLE_PRODUCTION", 100);
                }

            }


        }
    }

    #endregion

    #region

    /// <summary>
    /// count comes from the caller; 8 or more cards complete the chapel achievement.
    /// </summary>
    public void cardsBelowChapel(Player player, int count)
    {
        if (this.canPlayerGetAchievements(player))
        {
            if (count >= 8)
            {
                notifyAchievement("ACHIEVEMENT_ID_CHAPEL_CARDS", 100);
            }
        }
    }

    #endregion

    #region 

    public void chosenPhase(Player player, Effect.Phase phase)
    {
        if (this.canPlayerGetAchievements(player))
        {
            try
            {
                // The key uses the enum's numeric value, and adjustLocalCounterToRemoteValues
                // hardcodes phase_count_0 to phase_count_4 for Aufseher, Haendler, Ratsherr,
                // Goldsucher and Baumeister, so renumbering Effect.Phase would separate the two
                // sides.
                var phaseStr = "phase_count_" + (int)phase;

                StorageManager sm = PlayerStorage.getCurrentlyAuthenticated();

                // The increment happens before the switch, so a phase without a case still
                // accumulates picks but never notifies.
                int phaseCount = sm.incrementIntValue(phaseStr, 1);

                switch (phase)
                {
                    case Effect.Phase.Baumeister:
                        // Each phase goal is 500 picks, so 125 picks posts 25 percent.
                        notifyAchievement("ACHIEVEMENT_ID_PHASE_BAUMEISTER", (float)phaseCount / 500f * 100f);
                        break;

                    case Effect.Phase.Aufseher:
                        notifyAchievement("ACHIEVEMENT_ID_PHASE_AUFSEHER", (float)phaseCount / 500f * 100f);
                        break;

                    case Effect.Phase.Haendler:
                        notifyAchievement("ACHIEVEMENT_ID_PHASE_HAENDLER", (float)phaseCount / 500f * 100f);
                        break;

                    case Effect.Phase.Ratsherr:
                        notifyAchievement("ACHIEVEMENT_ID_PHASE_RATSHERR", (float)phaseCount / 500f * 100f);
                        break;

                    case Effect.Phase.Goldsucher:
                        notifyAchievement("ACHIEVEMENT_ID_PHASE_GOLDSUCHER", (float)phaseCount / 500f * 100f);
                        break;
                }
            }
            catch
            {
                Log.instance().writeError(
                    "ACHIEV",
                    "error reading/writing phase count");
            }
        }
    }

    #endregion

    #region

    /// <summary>
    /// No eligibility check here; a value of 11 rounds or fewer completes the achievement.
    /// </summary>
    public void winInRounds(int rounds)
    {
        if (rounds <= 11)
        {
            notifyAchievement("ACHIEVEMENT_ID_WIN_IN_ROUNDS", 100);
        }
    }

    #endregion

    #region 

    public void cardsProducedInOneTurn(Player player, int count)
    {
        if (this.canPlayerGetAchievements(player))
        {
            // Four or more produced cards in one turn, as counted by the caller, complete it.
            if (count >= 4)
            {
                notifyAchievement("ACHIEVEMENT_ID_PRODUCED_ONE_TURN", 100);
            }
        }
    }

    #endregion

    #region

    public void cardsSoldInOneTurn(Player player, int count)
    {
        if (this.canPlayerGetAchievements(player))
        {
            // Uses the same four-card threshold, applied to sold cards.
            if (count >= 4)
            {
                notifyAchievement("ACHIEVEMENT_ID_SOLD_ONE_TURN", 100);
            }
        }
    }

    #endregion

    #region

    public void buildCard(Player player, Card card, int effectiveCost)
    {
        if (this.canPlayerGetAchievements(player))
        {
            // Only a card costing 6 that is built for an effective cost of 0 qualifies.
            if (card.cost == 6 && effectiveCost == 0)
            {
                notifyAchievement("ACHIEVEMENT_ID_BUILD_FREE", 100);
            }
        }
    }

    #endregion

    #region

    public void cardCountInHand(Player player, int count)
    {
        if (this.canPlayerGetAchievements(player))
        {
            // Fifteen or more cards in hand complete it.
            if (count >= 15)
            {
                notifyAchievement("ACHIEVEMENT_ID_HAND_CARDS", 100);
            }
        }
    }

    #endregion

    #region

    public void craneUsed(Player player)
    {
        if (this.canPlayerGetAchievements(player))
        {
            // Any crane use by an eligible player completes it at once.
            notifyAchievement("ACHIEVEMENT_ID_CRANE", 100);            
        }
    }

    #endregion

    #region 

    public void jackpotInGoldgrube(Player player)
    {
        if (this.canPlayerGetAchievements(player))
        {
            notifyAchievement("ACHIEVEMENT_ID_GOLDGRUBE_JACKPOT", 100);            
        }
    }

    #endregion

    /// <summary>
    /// Without GSP status there is no player ID to compare against, so nothing counts as progress
    /// and notifyAchievement only logs.
    /// </summary>
    private bool isAchievementBetterOrNew(string identifier, float percentage)
    {
        if (GSP.IsStatusAvailable)
        {
            return AchievementLoadedData.isBiggerThanStored(
                GSP.Status.PlayerID, identifier, percentage);
        }
        return false;
    }

    private void notifyAchievement(string identifier, float percentage)
    {
        // Logged for every call, including calls that the comparison below filters out.
        Log.instance().write("ACHIEV", string.Format(
            "notify id={0} percent={1}", identifier, percentage));

        if (this.isAchievementBetterOrNew(identifier, percentage))
        {
            // The localisation key is "achievement_" plus the part AchievementDefines takes from
            // the identifier; Tr._ receives the floored percentage, so 37.9 becomes 37.
            var name = "achievement_" + AchievementDefines.GetLocaPart(identifier);

            string msg = Tr._(name, Mathf.FloorToInt(percentage));

            // Partial progress is posted too; only 100 percent or more also broadcasts
            // uiShowAchievement with the localised message.
            AchievementManager.instance().postAchievement(identifier, percentage);

            if (percentage >= 100f)
            {
                Messenger.Broadcast<string>("uiShowAchievement", msg);
            }
            
            if( GSP.IsStatusAvailable )
            {
                // Storing the value posted here makes it the reference for later
                // isBiggerThanStored comparisons.
                AchievementLoadedData.store(GSP.Status.PlayerID, identifier, percentage);
            }
        }
    }

    /// <summary>
    /// Reverses the percentage formulas: remote percent times the goal over 100 gives a count, so
    /// 25 percent of VPS_TOTAL becomes 250, and the int cast truncates 37.5 percent of 100 wins to
    /// 37. extendIntValue receives that count for the matching local counter, and identifiers
    /// without a counter fall through to default and change nothing.
    /// </summary>
    public void adjustLocalCounterToRemoteValues(AchievementWrapper remoteAchievementData)
    {
        try
        {
            StorageManager sm = PlayerStorage.getCurrentlyAuthenticated();

            float percentage = remoteAchievementData.PercentComplete;

            switch(remoteAchievementData.Identifier)
            {
                case "ACHIEVEMENT_ID_VPS_TOTAL":
                    sm.extendIntValue("vps", (int)(percentage * 1000f / 100f));
                    break;
                case "ACHIEVEMENT_ID_NETWORK_QUICK_WINS":
                    sm.extendIntValue("quick_network_wins", (int)(percentage * 100f / 100f));
                    break;
                
                case "ACHIEVEMENT_ID_NETWORK_NORMAL_WINS":
                    sm.extendIntValue("normal_network_wins", (int)(percentage * 100f / 100f));
                    break;

                case "ACHIEVEMENT_ID_SOLO_WINS":
                    sm.extendIntValue("solo_wins", (int)(percentage * 100f / 100f));
                    break;

                case "ACHIEVEMENT_ID_PHASE_AUFSEHER":
                    sm.extendIntValue("phase_count_0", (int)(percentage * 500f / 100f));
                    break;

                case "ACHIEVEMENT_ID_PHASE_HAENDLER":
                    sm.extendIntValue("phase_count_1", (int)(percentage * 500f / 100f));
                    break;

                case "ACHIEVEMENT_ID_PHASE_RATSHERR":
                    sm.extendIntValue("phase_count_2", (int)(percentage * 500f / 100f));
                    break;

                case "ACHIEVEMENT_ID_PHASE_GOLDSUCHER":
                    sm.extendIntValue("phase_count_3", (int)(percentage * 500f / 100f));
                    break;

                case "ACHIEVEMENT_ID_PHASE_BAUMEISTER":
                    sm.extendIntValue("phase_count_4", (int)(percentage * 500f / 100f));
                    break;

                default:
                    break;
            }
        }
        catch(System.Exception ex)
        {
            // Errors are logged with the exception message and not rethrown.
            Log.instance().writeError("ACHIEV", 
                string.Format("error adjusting local values to live: {0}", ex.Message));
        }

    }
}
