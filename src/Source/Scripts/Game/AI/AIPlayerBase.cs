/*
 * Abstract base for computer opponents. controlPlayer installs the instance as the player's card
 * and phase choice handler, and keeps the player, game and loop for subclasses. Subclasses
 * implement the two choice callbacks and can use pickWeighted for a greedy best-N pick.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using sanjuan;

namespace sanjuan {

public abstract class AIPlayerBase : SelectCards, SelectPhase {
    protected System.Random random;

    public AIPlayerBase() {
        random = new System.Random();
    }

    public Player player;
    public FSMGameLoop gameLoop;
    public Game game;

    /// <summary>
    /// Call this before the game asks this player for a choice, because until then the player's
    /// selectors do not point here.
    /// </summary>
    public void controlPlayer(Player player, Game game, FSMGameLoop gameLoop) {
        player.selectCards = this;
        player.selectPhase = this;
        this.player = player;
        this.gameLoop = gameLoop;
        this.game = game;
    }

    public abstract void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, System.Collections.ObjectModel.ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback);
    public abstract void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback);

    /// <summary>
    /// If min is greater than max, the result is min, because Math.Min(val, max) can never exceed
    /// min.
    /// </summary>
    public static int clamp(int min, int val, int max)
    {
        return Math.Max(min,Math.Min(val,max));
    }
    /// <summary>
    /// Each weight is computed once and cached, and items are sorted by descending weight. With
    /// weights a=1, b=3, c=2 and amount 2, the result is [b, c]. Array.Sort is not stable, so equal
    /// weights come out in no fixed order. An amount larger than the count returns every item.
    /// </summary>
    public static List<T> pickWeighted<T>(IEnumerable<T> items, int amount, Func<T,float> weightFun)
    {
        T[] array = items.ToArray();
        Dictionary<T, float> weightMap = new Dictionary<T, float>();
        foreach (T item in items) {
            weightMap[item] = weightFun(item);
        }
        Array.Sort(array, delegate(T x, T y) {
            float vx = weightMap[x];
            float vy = weightMap[y];
            if (vx < vy) {
                return 1;
            } else if (vx > vy) {
                return -1;
            } else {
                return 0;
            }
        });

        return array.Take(amount).ToList();
    }
}

}
