/*
 * Maps a difficulty setting to a concrete AI. HARD and TUTORIAL share one class, and any value not
 * listed falls back to the MEDIUM AI.
 */
namespace sanjuan {

public class AIPlayerFactory {

    public enum Strength {
        EASY,
        MEDIUM,
        HARD,
        TUTORIAL
    }

    public static AIPlayerBase createAI(AIPlayerFactory.Strength strength) {
        switch (strength) {
            case AIPlayerFactory.Strength.EASY:
                return new AIPlayerStupid();

            default:
            case AIPlayerFactory.Strength.MEDIUM:
                return new AIPlayerMedium();

            case AIPlayerFactory.Strength.TUTORIAL:
            case AIPlayerFactory.Strength.HARD:
                return new AIPlayerHardWithState();

        }
    }
}

}
