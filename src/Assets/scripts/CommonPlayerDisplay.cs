/*
 * Static helpers that map game state to sprite and message names for the player display and set
 * the visibility of role sprites. getAvatarImage picks a human avatar by color, then replaces it
 * through getAiAvatarSpriteName for AI players; updateRoleIcon reads the current phase from
 * GameLoop.instance and asks getRoleIconSpriteName for the sprite.
 */
using UnityEngine;
using sanjuan;

public static class CommonPlayerDisplay {
    public static string getUiOpenRoleDetailsMessage(Effect.Phase phase) {
        // The message name is built from the enum member name, so renaming a phase changes the
        // message string.
        return "uiShowRoleDetails_" + phase.ToString();
    }

    public static void updateRoleIcon(PlayerDisplay display, bool isActive, BatchedSprite roleIcon) {
        // Without a GameLoop instance there is no phase to look up, so the icon is only hidden; a
        // null icon is skipped in both branches.
        if (roleIcon != null && GameLoop.instance != null) {
            roleIcon.setVisible(isActive);
            roleIcon.setSpriteAndKeepScaling(getRoleIconSpriteName(GameLoop.instance.getCurrentPhase()));
        } else if (roleIcon != null) {
            roleIcon.setVisible(false);
        }
    }

    public static void updateRoleDisplay(PlayerDisplay display, 
                                         BatchedSprite role0,
                                         BatchedSprite role1,
                                         Player player) {

        // Both role sprites are hidden whatever player is passed in.
        role0.setVisible(false);
        role1.setVisible(false);
    }
        
    public static string getColorForSpriteName(Player.Color color) {
        switch (color) {
        case Player.Color.Blue:
            return "blue";
        case Player.Color.Green:
            return "green";
        case Player.Color.Red:
            return "red";
        case Player.Color.Yellow:
            return "yellow";
        }
        
        return string.Empty;
    }
        
    public static string getAiAvatarSpriteName(AIPlayerFactory.Strength aiStrength, int aiImage) {
        // Valid indices run from 0 to NUMBER_OF_AI_IMAGES_PER_STRENGTH minus one; anything at or
        // above falls back to the empty sprite.
        if (aiImage >= ApplicationDefines.NUMBER_OF_AI_IMAGES_PER_STRENGTH) {
            return "common_assets/empty";
        }
        switch (aiStrength) {
        case sanjuan.AIPlayerFactory.Strength.EASY:
            return "common_assets/avatars/ai_easy_" + aiImage;
        case sanjuan.AIPlayerFactory.Strength.MEDIUM:
            return "common_assets/avatars/ai_medium_" + aiImage;
        case sanjuan.AIPlayerFactory.Strength.HARD:
            return "common_assets/avatars/ai_hard_" + aiImage;
        // Tutorial opponents reuse the easy avatar set.
        case sanjuan.AIPlayerFactory.Strength.TUTORIAL:
            return "common_assets/avatars/ai_easy_" + aiImage;
        }
        return "common_assets/empty";
    }
    
    public static string getRoleIconSpriteName(Effect.Phase phase) {
        // Returns the empty sprite for every phase.
        return "common_assets/empty";
    }

    public static string getAvatarImage(Player player) {
        if (player == null) {
            return "common_assets/empty";
        }

        string avatarImage;		
        switch (player.color) {
        case Player.Color.Blue:
            avatarImage = "common_assets/avatars/human";
            break;
        case Player.Color.Green:
            avatarImage = "common_assets/avatars/human";
            break;				
        case Player.Color.Red:
            avatarImage = "common_assets/avatars/human";
            break;				
        case Player.Color.Yellow:
            avatarImage = "common_assets/avatars/human";
            break;
        default:
            avatarImage = "common_assets/empty";
            break;
        }

        // AI players, local or remote, replace the color-based human avatar with one chosen by
        // their strength and image index.
        if (player.type == Player.Type.LocalAI || player.type == Player.Type.RemoteAI) {
            avatarImage = getAiAvatarSpriteName(player.aiStrength, player.aiImage);
        }
        return avatarImage;
    }
}
