using System.Linq;
using sanjuan;

/** @brief who sits in the four seats of a game to start, and who begins */
public class GameStartupConfig
{
    public ApplicationDefines.PlayerType[] playerTypes = new ApplicationDefines.PlayerType[4];
    public string[] playerNames = new string[4];
    public Player.Color[] playerColors = { Player.Color.Blue, Player.Color.Red, Player.Color.Yellow, Player.Color.Green };
    public AIPlayerFactory.Strength[] aiStrengths = new AIPlayerFactory.Strength[4];
    public int[] aiImages = new int[4];
    public string[] gamecenterPlayerIds = new string[4];
    /** @brief the seat that begins */
    public int startingPlayer;
    public bool network;
    public bool hosting;

    public int playerCount()
    {
        return playerTypes.Count(t => t != ApplicationDefines.PlayerType.NONE);
    }
}

/** @brief a stored game to go on with, and the question it was waiting for */
public class GameResumeConfig
{
    public FSMGameLoop fsm;
    public CurrentRequestedInput currentRequestedInput;
}
