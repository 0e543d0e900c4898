/*
 * Records which player must answer a request and its details, with cards kept as ids. A request is
 * a card choice, a phase choice or a CHOOSE_USE_BIBLIOTHEK_NOW request. Each constructor fills
 * only the fields of its own kind, but toJson writes all fields every time and fromJson reads them
 * all back, turning enums into ints and back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sanjuan;

/** @brief the question the game waits for a player to answer, as plain data that can be stored and sent */
public class CurrentRequestedInput
{
    public enum Type
    {
        CHOOSE_CARDS,
        CHOOSE_PHASE,
        CHOOSE_USE_BIBLIOTHEK_NOW,
    }

    public Type type;
    public int playerId;
    public Player.ChoseCardType chooseCard_type;
    public int chooseCard_minAmountToChoose;
    public int chooseCard_maxAmountToChoose;
    /// <summary>
    /// The defaults are empty rather than null, so kinds that don't use these fields still
    /// serialize them and read them back as empty lists.
    /// </summary>
    public List<int> chooseCard_fromCards = new List<int>();
    public SpecialAction[] chooseCard_possibleSpecialActions = new SpecialAction[0];
    public List<Effect.Phase> choosePhase_possiblePhases = new List<Effect.Phase>();

    public CurrentRequestedInput()
    {
    }

    public CurrentRequestedInput(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose,
                                 IList<Card> fromCards, SpecialAction[] possibleSpecialActions)
    {
        this.type = Type.CHOOSE_CARDS;
        playerId = player.id;
        chooseCard_type = type;
        chooseCard_minAmountToChoose = minAmountToChoose;
        chooseCard_maxAmountToChoose = maxAmountToChoose;
        chooseCard_fromCards = fromCards.Select(c => c.id).ToList();
        // A null argument is stored as an empty array, so toJson never meets a null here.
        chooseCard_possibleSpecialActions = possibleSpecialActions ?? new SpecialAction[0];
    }

    public CurrentRequestedInput(Player player)
    {
        type = Type.CHOOSE_USE_BIBLIOTHEK_NOW;
        playerId = player.id;
    }

    public CurrentRequestedInput(Player player, List<Effect.Phase> possiblePhases)
    {
        type = Type.CHOOSE_PHASE;
        playerId = player.id;
        choosePhase_possiblePhases = new List<Effect.Phase>(possiblePhases);
    }

    public string toJson()
    {
        var t = new Hashtable();
        t["type"] = (int)type;
        t["playerId"] = playerId;
        // These are written for every kind; for phase and CHOOSE_USE_BIBLIOTHEK_NOW requests they
        // hold the defaults, 0 and empty lists.
        t["cardType"] = (int)chooseCard_type;
        t["min"] = chooseCard_minAmountToChoose;
        t["max"] = chooseCard_maxAmountToChoose;
        // Card ids are plain ints, so the JSON holds only numbers and fromJson needs no Game to
        // read them.
        t["fromCards"] = chooseCard_fromCards;
        t["specialActions"] = JsonUtils.castListToJsonData<int>(chooseCard_possibleSpecialActions);
        t["phases"] = JsonUtils.castListToJsonData<int>(choosePhase_possiblePhases);
        return SerializeHelper.Encode(t);
    }

    public void fromJson(string json)
    {
        var t = SerializeHelper.Decode(json);
        // A missing key reads as null from the Hashtable, and Convert.ToInt32 turns that into 0.
        type = (Type)JsonUtils.intFromJsonData(t["type"]);
        playerId = JsonUtils.intFromJsonData(t["playerId"]);
        chooseCard_type = (Player.ChoseCardType)JsonUtils.intFromJsonData(t["cardType"]);
        chooseCard_minAmountToChoose = JsonUtils.intFromJsonData(t["min"]);
        chooseCard_maxAmountToChoose = JsonUtils.intFromJsonData(t["max"]);
        // Arrays come back as ArrayLists of longs, which toIntEnumerable turns into ints; a null
        // entry becomes an empty list.
        chooseCard_fromCards = JsonUtils.toIntEnumerable(t["fromCards"]).ToList();
        chooseCard_possibleSpecialActions = JsonUtils.toIntEnumerable(t["specialActions"]).Select(x => (SpecialAction)x).ToArray();
        choosePhase_possiblePhases = JsonUtils.toIntEnumerable(t["phases"]).Select(x => (Effect.Phase)x).ToList();
    }
}
