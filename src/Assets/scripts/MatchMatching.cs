/// <summary>
/// Builds a 32-bit attribute mask that gives each player slot its own bits, and maps a mix of human
/// and AI player counts to a network group constant, returning 0 for any mix not listed.
/// </summary>
public static class MatchMatching
{
    public static uint getPlayerAttributesForDistinctSlots(int playerSlot, int totalNumberOfPlayers)
    {
        uint firstSlotBits = ((playerSlot == 0) ? 255u : 0u);
        int bitsPerSlot = 24 / totalNumberOfPlayers;
        // The top 24 bits are split evenly, and + binds tighter than <<, so the shift is 8 + slot
        // * width. With 4 players and slot 1, the width is 6 and the result is 63 << 14; slot 0
        // also sets the low 8 bits.
        return firstSlotBits | (((1u << bitsPerSlot) - 1) << 8 + playerSlot * bitsPerSlot);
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
