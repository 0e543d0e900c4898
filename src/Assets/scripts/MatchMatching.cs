public static class MatchMatching
{
    public static uint getPlayerAttributesForDistinctSlots(int playerSlot, int totalNumberOfPlayers)
    {
        uint num = ((playerSlot == 0) ? 255u : 0u);
        int num2 = 24 / totalNumberOfPlayers;
        return num | (((1u << num2) - 1) << 8 + playerSlot * num2);
    }

    public static uint getPlayerGroup(int humanPlayers, int aiPlayers)
    {
        if (humanPlayers == 2 && aiPlayers == 0)
        {
            return 11u;
        }
        if (humanPlayers == 3 && aiPlayers == 0)
        {
            return 12u;
        }
        if (humanPlayers == 4 && aiPlayers == 0)
        {
            return 13u;
        }
        if (humanPlayers == 2 && aiPlayers == 1)
        {
            return 14u;
        }
        if (humanPlayers == 2 && aiPlayers == 2)
        {
            return 15u;
        }
        if (humanPlayers == 3 && aiPlayers == 1)
        {
            return 16u;
        }
        return 0u;
    }
}
