/*
 * Maps card types from the sanjuan namespace to sprite path strings: one set for the playfield
 * icon and one for the detail texture. A card passes through getSprite(SpriteType, Card), which
 * handles a null card. It then goes to getSprite(SpriteType, Type), which picks an icon set by
 * sprite type, and on to the private per-type switch. getPathToDetailTexture stands apart and
 * ignores sprite type. No state is kept, every path is a literal, and an enum value missing from a
 * switch ends in an exception rather than a fallback.
 */
using System;

public static class CardSpriteDefines
{
	/// <summary>
	/// Selects which icon set getSprite returns. Only IPHONE_NORMAL and IPAD_NORMAL have a case
	/// below; IPHONE_SMALL reaches the default branch and throws.
	/// </summary>
	public enum SpriteType
	{
		IPHONE_SMALL,
		IPHONE_NORMAL,
		IPAD_NORMAL
	}
	
	/// <summary>
	/// A null card gets the placeholder path instead of reaching the type switch, so callers may
	/// pass an unfilled card reference without checking it first.
	/// </summary>
	public static String getSprite ( SpriteType spriteType, sanjuan.Card card )
	{
		if ( card == null )
		{
			// Placeholder returned for a null card; it lies outside card_icons/, so it is the only
			// getSprite result not tied to a card type.
			return "common_assets/empty";
		}
		else
		{
			return getSprite( spriteType, card.type );
		}
	}
	
	/// <summary>
	/// IPHONE_NORMAL and IPAD_NORMAL share one case, so an iPad request yields exactly the strings
	/// an iPhone request does.
	/// </summary>
	public static String getSprite ( SpriteType spriteType, sanjuan.CardDefinition.Type cardType )
	{
		switch ( spriteType )
		{
		case SpriteType.IPHONE_NORMAL:
		case SpriteType.IPAD_NORMAL:
			return getIPhoneNormalSpriteNameFromCardType ( cardType);
			
		default:
			// The message carries the enum value, e.g. "unknown card sprite type IPHONE_SMALL".
			throw new Exception( "unknown card sprite type "+ spriteType);
		}
	}
	
	/// <summary>
	/// Has one case per card type, each returning a path under card_icons/ with no file extension.
	/// Each asset name is typed out per case rather than built from the enum name, and the two need
	/// not agree: Aquaedukt maps to a name ending in aquedukt. A new card type must be added here
	/// and in getPathToDetailTexture, or calls for it throw.
	/// </summary>
	private static String getIPhoneNormalSpriteNameFromCardType ( sanjuan.CardDefinition.Type type )
	{
		switch ( type )
		{
			case sanjuan.CardDefinition.Type.Aquaedukt:
				return "card_icons/gfe_sj_playfield_card_icon_aquedukt";
			
			case sanjuan.CardDefinition.Type.Archiv:
			
				return "card_icons/gfe_sj_playfield_card_icon_archiv";
			
			case sanjuan.CardDefinition.Type.Armenhaus:
			
				return "card_icons/gfe_sj_playfield_card_icon_armenhaus";
			
			case sanjuan.CardDefinition.Type.Bibliothek:
			
				return "card_icons/gfe_sj_playfield_card_icon_bibliothek";
			
			case sanjuan.CardDefinition.Type.Brunnen:
			
				return "card_icons/gfe_sj_playfield_card_icon_brunnen";
			
			case sanjuan.CardDefinition.Type.Goldgrube:
			
				return "card_icons/gfe_sj_playfield_card_icon_goldgrube";
			
			case sanjuan.CardDefinition.Type.Handelsstation:
			
				return "card_icons/gfe_sj_playfield_card_icon_handelsstation";
			
			case sanjuan.CardDefinition.Type.Indigokueperei:
			
				return "card_icons/gfe_sj_playfield_card_icon_indigokueperei";
			
			case sanjuan.CardDefinition.Type.Kapelle:
			
				return "card_icons/gfe_sj_playfield_card_icon_kapelle";
			
			case sanjuan.CardDefinition.Type.Kaffeeroesterei:
			
				return "card_icons/gfe_sj_playfield_card_icon_kaffeeroesterei";
			
			case sanjuan.CardDefinition.Type.Kran:
			
				return "card_icons/gfe_sj_playfield_card_icon_kran";
			
			case sanjuan.CardDefinition.Type.Markthalle:
			
				return "card_icons/gfe_sj_playfield_card_icon_markthalle";
			
			case sanjuan.CardDefinition.Type.Marktstand:
			
				return "card_icons/gfe_sj_playfield_card_icon_marktstand";
			
			case sanjuan.CardDefinition.Type.Palast:
			
				return "card_icons/gfe_sj_playfield_card_icon_palast";
			
			case sanjuan.CardDefinition.Type.Praefektur:
			
				return "card_icons/gfe_sj_playfield_card_icon_praefektur";
			
			case sanjuan.CardDefinition.Type.Rathaus:
			
				return "card_icons/gfe_sj_playfield_card_icon_rathaus";
			
			case sanjuan.CardDefinition.Type.Reiter:
			
				return "card_icons/gfe_sj_playfield_card_icon_reiter";
			
			case sanjuan.CardDefinition.Type.Schwarzmarkt:
			
				return "card_icons/gfe_sj_playfield_card_icon_schwarzmarkt";
			
			case sanjuan.CardDefinition.Type.Schmiede:
			
				return "card_icons/gfe_sj_playfield_card_icon_schmiede";
			
			case sanjuan.CardDefinition.Type.Schreinerei:
			
				return "card_icons/gfe_sj_playfield_card_icon_schreinerei";
			
			case sanjuan.CardDefinition.Type.Silberschmelze:
			
				return "card_icons/gfe_sj_playfield_card_icon_silberschmelze";
			
			case sanjuan.CardDefinition.Type.Siegessaeule:
			
				return "card_icons/gfe_sj_playfield_card_icon_siegessaeule";
			
			case sanjuan.CardDefinition.Type.Statue:
			
				return "card_icons/gfe_sj_playfield_card_icon_statue";
			
			case sanjuan.CardDefinition.Type.Steinbruch:
			
				return "card_icons/gfe_sj_playfield_card_icon_steinbruch";
			
			case sanjuan.CardDefinition.Type.Tabakspeicher:
			
				return "card_icons/gfe_sj_playfield_card_icon_tabakspeicher";
			
			case sanjuan.CardDefinition.Type.Turm:
			
				return "card_icons/gfe_sj_playfield_card_icon_turm";
			
			case sanjuan.CardDefinition.Type.Triumphbogen:
			
				return "card_icons/gfe_sj_playfield_card_icon_triumphbogen";
			
			case sanjuan.CardDefinition.Type.Zuckermuehle:
			
				return "card_icons/gfe_sj_playfield_card_icon_zuckermuehle";
			
			case sanjuan.CardDefinition.Type.Zunfthalle:
			
				return "card_icons/gfe_sj_playfield_card_icon_zunfthalle";
			
			// Reached for any Type value without a case, including integers cast to the enum that
			// name no member.
			default:
				throw new Exception( "unknown card type "+ type );
		}
	}
	
	/// <summary>
	/// Returns the path under card_detail/ for the same 29 card types the icon switch covers,
	/// listed in a slightly different order. Unlike getSprite it takes only a type and no
	/// SpriteType, so there is no null-card placeholder here and callers must resolve the card
	/// first.
	/// </summary>
	public static String getPathToDetailTexture ( sanjuan.CardDefinition.Type t )
	{
		switch( t )
		{
		    case sanjuan.CardDefinition.Type.Aquaedukt:
				
				return "card_detail/gfe_sj_playfield_card_detail_aquedukt";
				
			case sanjuan.CardDefinition.Type.Archiv:
			
				return "card_detail/gfe_sj_playfield_card_detail_archiv";
			
			case sanjuan.CardDefinition.Type.Armenhaus:
			
				return "card_detail/gfe_sj_playfield_card_detail_armenhaus";
			
			case sanjuan.CardDefinition.Type.Bibliothek:
			
				return "card_detail/gfe_sj_playfield_card_detail_bibliothek";
			
			case sanjuan.CardDefinition.Type.Brunnen:
			
				return "card_detail/gfe_sj_playfield_card_detail_brunnen";
			
			case sanjuan.CardDefinition.Type.Goldgrube:
			
				return "card_detail/gfe_sj_playfield_card_detail_goldgrube";
			
			case sanjuan.CardDefinition.Type.Handelsstation:
			
				return "card_detail/gfe_sj_playfield_card_detail_handelsstation";
			
			case sanjuan.CardDefinition.Type.Indigokueperei:
				
				return "card_detail/gfe_sj_playfield_card_detail_indigokueperei";
			
			case sanjuan.CardDefinition.Type.Kaffeeroesterei:
			
				return "card_detail/gfe_sj_playfield_card_detail_kaffeeroesterei";
				
			case sanjuan.CardDefinition.Type.Kapelle:
			
				return "card_detail/gfe_sj_playfield_card_detail_kapelle";
			
			case sanjuan.CardDefinition.Type.Kran:
			
				return "card_detail/gfe_sj_playfield_card_detail_kran";
			
			case sanjuan.CardDefinition.Type.Markthalle:
			
				return "card_detail/gfe_sj_playfield_card_detail_markthalle";
			
			case sanjuan.CardDefinition.Type.Marktstand:
			
				return "card_detail/gfe_sj_playfield_card_detail_marktstand";
			
			case sanjuan.CardDefinition.Type.Palast:
				
				return "card_detail/gfe_sj_playfield_card_detail_palast";
			
			case sanjuan.CardDefinition.Type.Praefektur:
			
				return "card_detail/gfe_sj_playfield_card_detail_praefektur";
			
			case sanjuan.CardDefinition.Type.Rathaus:
			
				return "card_detail/gfe_sj_playfield_card_detail_rathaus";
			
			case sanjuan.CardDefinition.Type.Reiter:
			
				return "card_detail/gfe_sj_playfield_card_detail_reiter";
			
			case sanjuan.CardDefinition.Type.Schmiede:
			
				return "card_detail/gfe_sj_playfield_card_detail_schmiede";
			
			case sanjuan.CardDefinition.Type.Schreinerei:
			
				return "card_detail/gfe_sj_playfield_card_detail_schreinerei";
			
			case sanjuan.CardDefinition.Type.Schwarzmarkt:
			
				return "card_detail/gfe_sj_playfield_card_detail_schwarzmarkt";
			
			case sanjuan.CardDefinition.Type.Siegessaeule:
			
				return "card_detail/gfe_sj_playfield_card_detail_siegessaeule";
				
			case sanjuan.CardDefinition.Type.Silberschmelze:
			
				return "card_detail/gfe_sj_playfield_card_detail_silberschmelze";
			
			case sanjuan.CardDefinition.Type.Statue:
			
				return "card_detail/gfe_sj_playfield_card_detail_statue";
			
			case sanjuan.CardDefinition.Type.Steinbruch:
			
				return "card_detail/gfe_sj_playfield_card_detail_steinbruch";
			
			case sanjuan.CardDefinition.Type.Tabakspeicher:
			
				return "card_detail/gfe_sj_playfield_card_detail_tabakspeicher";
			
			case sanjuan.CardDefinition.Type.Triumphbogen:
				
				return "card_detail/gfe_sj_playfield_card_detail_triumphbogen";
			
			case sanjuan.CardDefinition.Type.Turm:
			
				return "card_detail/gfe_sj_playfield_card_detail_turm";
			
			case sanjuan.CardDefinition.Type.Zuckermuehle:
			
				return "card_detail/gfe_sj_playfield_card_detail_zuckermuehle";
			
			case sanjuan.CardDefinition.Type.Zunfthalle:
			
				return "card_detail/gfe_sj_playfield_card_detail_zunfthalle";
				
		    default:
				// Follows the same failure rule as the icon switch: an unlisted type throws
				// instead of returning a default path.
				throw new Exception( "unknown card type "+ t );
		}
	}
}
