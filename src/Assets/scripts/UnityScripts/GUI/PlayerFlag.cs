/*
 * Fills in and animates one player's flag. SetPlayerFlag picks the flag sprite from the color,
 * sets the icon sprite and the name, and resets the points to "0". If an avatar texture is given,
 * refreshAvatar then swaps the icon for a sprite made from that texture. setVictoryPoints and
 * markAsWinner change the points label and the glow later. BounceKranz starts the glow's scale
 * bounce and has BounceStop end it after twice the tween's duration.
 */
using System.Collections.Generic;
using UnityEngine;

using sanjuan;

public class PlayerFlag : MonoBehaviour
{
    [SerializeField]
    private UISprite		m_flagge;

    [SerializeField]
    private UISprite		m_playerIcon;

    [SerializeField]
    private UILabel			m_pointsLabel;

    [SerializeField]
    private UISprite		m_kranzGlow;

    [SerializeField]
    private UILabel			m_playerName;

    private Texture         m_avatarTexture;

    [SerializeField]
    private UIAtlas         m_avatarAtlas;

    [SerializeField]
    private Material        m_avatarAtlasMaterial;

    [SerializeField]
    private Animation		m_popupAnimation;

    // debug
    [SerializeField]
    private Player.Color			m_DebugColor;
    [SerializeField]
    private AIPlayerFactory.Strength m_DebugStrength;
    [SerializeField]
    private int				m_DebugAIImage;

    [SerializeField]
    private string flagSpriteNamePrefix = "gfe_sj_ipad_winscreen_player_flag_";

    public void SetPlayerFlag( string playerName, string avatarSpriteName, Player.Color color, float depth, Texture avatarTexture )
    {
        m_flagge.spriteName		= flagSpriteNamePrefix + GetPlayerColor( color );
        m_playerIcon.spriteName	= avatarSpriteName;
        m_pointsLabel.text		= "0";
        m_playerName.text		= playerName;
        m_avatarTexture         = avatarTexture;

        refreshAvatar();
    }

    private void refreshAvatar()
    {
        if( m_avatarTexture != null )
        {
            // Each call with a texture makes a new "avatar" object that copies the icon's parent,
            // position, rotation and scale, so it sits where the icon was.
            GameObject	avatar = new GameObject( "avatar" );
            avatar.transform.parent = m_playerIcon.transform.parent;
            avatar.transform.position = m_playerIcon.transform.position;
            avatar.transform.rotation = m_playerIcon.transform.rotation;
            avatar.transform.localScale = m_playerIcon.transform.localScale;

            UISprite	sprite = avatar.AddComponent<UISprite>();

            // The one atlas sprite covers the whole texture; for example, a 128x128 texture gives
            // the rect (0, 0, 128, 128) as both inner and outer bounds.
            Rect	texCoords = new Rect( 0, 0, m_avatarTexture.width, m_avatarTexture.height );
            m_avatarAtlasMaterial.mainTexture = m_avatarTexture;
            m_avatarAtlas.spriteList = new List<UIAtlas.Sprite>
            {
                new UIAtlas.Sprite
                {
                    name = "avatar",
                    inner = texCoords,
                    outer = texCoords,
                }
            };

            sprite.atlas = m_avatarAtlas;
            sprite.spriteName = "avatar";
            sprite.depth = m_playerIcon.depth;

            // Only the original icon is hidden. The new sprite takes over its depth, so the
            // layering stays the same.
            m_playerIcon.enabled = false;
        }
    }

    public void incrementDepth( int depthDelta )
    {
        // Adds depthDelta to each UIWidget that enumComponentsDeep returns for this object; for
        // example, depth 3 with a delta of 10 becomes 13.
        foreach( var w in gameObject.enumComponentsDeep<UIWidget>() )
        {
            w.depth += depthDelta;
        }
    }

    public void markAsWinner()
    {
        m_kranzGlow.GetComponent<TweenColor>().enabled = true;
    }

    public void setVictoryPoints( int vps )
    {
        m_pointsLabel.text = "" + vps;
    }

    void BounceStop()
    {
        TweenScaleBounce ts = m_kranzGlow.GetComponent<TweenScaleBounce>();

        if( ts != null )
        {
            ts.enabled = false;
            // Puts the scale back to the tween's from value, so the glow is not left partway
            // through a bounce.
            ts.gameObject.transform.localScale = ts.from;
        }
    }

    public void BounceKranz()
    {
        TweenScaleBounce ts = m_kranzGlow.GetComponent<TweenScaleBounce>();

        // A little bit fugly AF but we need it to avoid Enable being called inside Reset
        if( ts != null && ts.enabled == false )
        {
            ts.enabled = true;
            ts.Reset();

            // With a duration of 0.5 s, BounceStop runs 1 s later. Invoke finds the method by its
            // name string, so renaming BounceStop breaks this call.
            Invoke( "BounceStop", ts.duration * 2 );
        }
    }

    // debug
    public void SetPlayerFlag()
    {
        // The debug path uses the lowercased enum name instead of GetPlayerColor, and leaves the
        // name, points and avatar unchanged.
        m_flagge.spriteName = flagSpriteNamePrefix + ( m_DebugColor.ToString().ToLower() );

        m_playerIcon.spriteName = CommonPlayerDisplay.getAiAvatarSpriteName( m_DebugStrength, m_DebugAIImage );
    }
        
    private string GetPlayerColor( Player.Color color )
    {
        switch( color )
        {
            case Player.Color.Red:		return "red";
            case Player.Color.Green:	return "green";
            case Player.Color.Yellow:	return "yellow";
            case Player.Color.Blue:		return "blue";
            // Any color not listed falls back to the red flag.
            default:					return "red";
        }
    }

}
