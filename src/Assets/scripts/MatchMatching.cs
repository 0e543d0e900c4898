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
            return ApplicationDefines.NETWORK_GROUP_2H_0A;
        }
        if (humanPlayers == 3 && aiPlayers == 0)
        {
            return ApplicationDefines.NETWORK_GROUP_3H_0A;
        }
        if (humanPlayers == 4 && aiPlayers == 0)
        {
            return ApplicationDefines.NETWORK_GROUP_4H_0A;
        }
        if (humanPlayers == 2 && aiPlayers == 1)
        {
            return ApplicationDefines.NETWORK_GROUP_2H_1A;
        }
        if (humanPlayers == 2 && aiPlayers == 2)
        {
            return ApplicationDefines.NETWORK_GROUP_2H_2A;
        }
        if (humanPlayers == 3 && aiPlayers == 1)
        {
            return ApplicationDefines.NETWORK_GROUP_3H_1A;
        }
        return 0u;
    }
}
