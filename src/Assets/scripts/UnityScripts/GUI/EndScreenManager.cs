/*
 * Runs the animated end-of-game score screen. Start reads the finished game's statistics from the
 * Registry, or builds three sample players when none are stored, then schedules StartEverything.
 * StartEverything creates one flag and one bar background per player, then runs the
 * StatisticsAnalysis coroutine. That coroutine slides the flags in, counts each of the six victory
 * point categories up in turn, and finally hands out rank ribbons. Every delay is scaled by
 * waitTimeFactor, and players are indexed by their position in GameStatistics.instance.players
 * throughout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;

using UnityEngine;

/* managed the animated gui of the endscreen.
 * according to the players victory point account, a rank award ribbon is handed over, the counter updated accordingly and displayed for each victory point category.
 */
public class EndScreenManager : MonoBehaviour
{
    /// <summary>
    /// Set only after the ribbons are placed; closeEndScreen uses it to choose between disabling
    /// the screen and destroying its root.
    /// </summary>
    private bool animationFinished;

    // the singleton instance is used in the SceneGame debug input
    public static GameObject rootObject = null;

    [SerializeField]
    private Texture testAvatar;

    // prefabs
    [SerializeField]
    private PlayerFlag m_prefPlayerFlag;

    // other themeable gui components
    [SerializeField]
    private EndScreenTieInfo m_prefTieInfos;
    [SerializeField]
    private Transform m_firstFlagPosition;
    [SerializeField]
    private float m_yFlagOffsetSize;
    [SerializeField]
    private Transform m_firstBarPosition;
    [SerializeField]
    private Transform m_barEndPosition;
    [SerializeField]
    private UILabel m_headline;
    [SerializeField]
    private List<GameObject> m_ribbons;

    [SerializeField]
    private List<SpringPosition> m_kategorienListe;
    [SerializeField]
    private GameObject m_punkteLeiste;
    [SerializeField]
    private List<Color> m_categoryColors = new List<Color>();
    [SerializeField]
    private GameObject m_punkteLeisteBackground;
    [SerializeField]
    private UIFont m_leisteFont;
    [SerializeField]
    private float m_leisteFontScale;
    [SerializeField]
    private float m_innerBarOffset;

    [SerializeField]
    private AudioSource snareAudioSource;

    // runtime variables
    private struct CurrentScoreCounter
    {
        public int PlayerID;
        public GameObject Counter;
        public UILabel Label;
        public int Amount;
        public int AmountPreviousCategories;
        public float nastyPixelPatch;
    }

    private List<GameObject> m_flagList = new List<GameObject>();
    private List<CurrentScoreCounter> m_activeCounterList = new List<CurrentScoreCounter>();

    [SerializeField]
    private float pointAddSpeed = 30.0f;

    [SerializeField]
    private float baseBarLength = 30.0f;
    [SerializeField]
    private float baseBarPositionDelta = -10.0f;

    [SerializeField]
    private float overallBarSpaceLengthMax = 1150.0f;

    [SerializeField]
    private float m_ribbonOffset = 100.0f;

    // game speed
    [SerializeField]
    private float waitTimeFactor = 1.0f;

    /// <summary>
    /// Input stays disabled while the screen is active; closeEndScreen turns it back on.
    /// </summary>
    private void OnEnable()
    {
        if( InputLayer.instance != null )
        {
            InputLayer.instance.disableInput();
        }
    }

    // Use this for initialization
    private void Start()
    {
        // Cleared again in OnDestroy, so it is non-null only while this screen exists.
        rootObject = gameObject.transform.root.gameObject;

        Loading.hideLoading();

        // set the animation speed
        waitTimeFactor = 1.0f;
        // Setting 3 quarters every delay and setting 4 divides it by eight, so the initial 1.5 s
        // wait becomes 0.375 s or about 0.19 s. Any other value keeps full speed.
        int animationOption = StorageManager.getInstance().getIntValueWithDefault( "animation_speed_setting", ApplicationDefines.SPEED_BUTTON_DEFAULT_VALUE );

        if( animationOption == 3 )
        {
            waitTimeFactor *= 0.25f;
        }
        if( animationOption == 4 )
        {
            waitTimeFactor *= 0.125f;
        }

        // Without stored statistics, three fixed players are used instead. The last two share rank
        // 1 and are flagged as tied, so the tie info display is exercised too.
        if( Registry.getInstance().hasValue( "lastFinishedGameStatistics" ) )
        {
            GameStatistics stats = Registry.getInstance().getValue( "lastFinishedGameStatistics" ) as GameStatistics;
            GameStatistics.instance = stats;
        }
        else
        {
            GameStatistics.instance.players = new List<GameStatistics.PlayerStatistics>();

            GameStatistics.PlayerStatistics player = new GameStatistics.PlayerStatistics();
            player.color                         = sanjuan.Player.Color.Blue;
            player.avatarSpriteName              = "common_assets/avatars/human";
            player.victoryPointsBuildings        = 20;
            player.victoryPointsRathaus          = 7;
            player.victoryPointsZunfthalle       = 10;
            player.victoryPointsPalast           = 9;
            player.rank                          = 0;
            player.victoryPointTie               = false;
            player.cardCount                     = 10;
            player.name                          = "Player 1";
            player.avatarTexture                 = testAvatar;
            GameStatistics.instance.players.Add( player );

            GameStatistics.PlayerStatistics player2 = new GameStatistics.PlayerStatistics();
            player2.color                           = sanjuan.Player.Color.Green;
            player2.avatarSpriteName                = "common_assets/avatars/human";
            player2.victoryPointsBuildings          = 21;
            player2.rank                            = 1;
            player2.cardCount                       = 10;
            player2.victoryPointTie                 = true;    // just to test it
            GameStatistics.instance.players.Add( player2 );

            GameStatistics.PlayerStatistics player3 = new GameStatistics.PlayerStatistics();
            player3.color                           = sanjuan.Player.Color.Red;
            player3.avatarSpriteName                = "common_assets/avatars/human";
            player3.victoryPointsBuildings          = 21;
            player3.cardCount                       = 10;
            player3.rank                            = 1;
            player3.victoryPointTie                 = true;    // just to test it
            GameStatistics.instance.players.Add( player3 );
        }

        // Replaces the serialized default with the distance between the two marker transforms. Bar
        // widths and ribbon positions depend on this value, so it must be set before
        // StartEverything runs.
        overallBarSpaceLengthMax = m_barEndPosition.localPosition.x - m_firstBarPosition.localPosition.x;

        // basically, what is left over from the button GUI in scene game
        Invoke( "StartEverything", 1.5f * waitTimeFactor ); // go through menu transition time
    }

    private void OnDestroy()
    {
        rootObject = null;
    }

    /// <summary>
    /// Flags must exist before MoveFlagsIn and SetRibbons run, because both index m_flagList by
    /// player position.
    /// </summary>
    private void StartEverything()
    {
        GeneratePlayerFlags();

        GenerateBarBackgrounds();

        StartCoroutine( StatisticsAnalysis() );
    }

    /// <summary>
    /// The categories run one after another, because each nested coroutine is awaited before the
    /// next starts. Index 6 has no category points and only selects the total headline.
    /// </summary>
    private IEnumerator StatisticsAnalysis()
    {
        m_headline.text = getCategoryTitle( 0 );
        yield return StartCoroutine( MoveFlagsIn( 0.25f ) );

        yield return StartCoroutine( CountCategoryScore( 0 ) );

        yield return StartCoroutine( CountCategoryScore( 1 ) );

        yield return StartCoroutine( CountCategoryScore( 2 ) );

        yield return StartCoroutine( CountCategoryScore( 3 ) );

        yield return StartCoroutine( CountCategoryScore( 4 ) );

        yield return StartCoroutine( CountCategoryScore( 5 ) );

        m_headline.text = getCategoryTitle( 6 );
        yield return StartCoroutine( SetRibbons() );

        animationFinished = true;
    }

    /// <summary>
    /// Ranks are visited from the highest number down to 0, and rank 0 is the one that receives the
    /// winner wreath. Rank numbers with no players are skipped without a pause. Each rank that is
    /// present waits 2.5 s times waitTimeFactor. m_ribbons is indexed by rank, so it needs an entry
    /// for every rank that occurs.
    /// </summary>
    private IEnumerator SetRibbons()
    {
        GameStatistics stats = GameStatistics.instance;

        // from best to worst
        for( int rank = stats.players.Count - 1; rank >= 0; rank-- )
        {
            IEnumerable<GameStatistics.PlayerStatistics> playersWithRank = from p in stats.players where p.rank == rank select p;

            if( playersWithRank.Count() == 0 )
            {
                continue;
            }

            // considering ties
            foreach( GameStatistics.PlayerStatistics player in playersWithRank )
            {
                // The player's list position selects both the row for the ribbon and the flag.
                int			playerId = stats.players.IndexOf( player );
                GameObject ribbon = Instantiate( m_ribbons[rank] ) as GameObject;
                ribbon.transform.parent			   = m_ribbons[rank].transform.parent;
                ribbon.transform.localPosition     = getRibbonPosition( playerId );
                ribbon.transform.localScale        = m_ribbons[rank].transform.localScale;
                ribbon.GetComponent<UISprite>().MarkAsChanged();
                Messenger.Broadcast<int>( "sfxEndscreenShowRibbon", rank );

                // Tied players also get a tie info box showing their card and resource counts, 120
                // units to the right of their ribbon.
                if( player.victoryPointTie )
                {
                    GameObject go = Instantiate( m_prefTieInfos.gameObject ) as GameObject;
                    go.transform.parent			 = m_prefTieInfos.transform.parent;
                    go.transform.localPosition	 = getTieInfoPosition( playerId );
                    go.transform.localScale      = Vector3.one;
                    go.GetComponent<EndScreenTieInfo>().setTieInfo( player.cardCount, player.resourceCount );
                }


                // Give the winner a wreath
                if( rank == 0 )
                {
                    m_flagList[playerId].GetComponent<PlayerFlag>().markAsWinner();
                }
            }

            yield return new WaitForSeconds( 2.5f * waitTimeFactor );
        }
    }

    Vector3 getTieInfoPosition( int playerId )
    {
        return getRibbonPosition( playerId ) + new Vector3( 120, 0, 0 );
    }

    /// <summary>
    /// The ribbon goes past the right end of the full bar space on the player's row. For example, a
    /// bar start at x 0, a bar space of 1150 and an offset of 100 place it at x 1250.
    /// </summary>
    private Vector3 getRibbonPosition( int playerId )
    {
        return getBarBasePosition( playerId ) + new Vector3( overallBarSpaceLengthMax, 0, 0 ) + new Vector3( m_ribbonOffset, 0, 0 );
    }

    /// <summary>
    /// Rows go downward by m_yFlagOffsetSize per player; with an offset of 80, player 2 sits 160
    /// units below the first bar.
    /// </summary>
    private Vector3 getBarBasePosition( int playerId )
    {
        return m_firstBarPosition.localPosition - playerId * new Vector3( 0, m_yFlagOffsetSize, 0 );
    }

    /// <summary>
    /// One new bar is created per player for this category. The bars then grow one point at a time,
    /// and the leading player's flag wreath bounces when they finish.
    /// </summary>
    private IEnumerator CountCategoryScore( int category )
    {
        yield return new WaitForSeconds( 0.5f * waitTimeFactor );

        GameStatistics stats = GameStatistics.instance;

        // The comparison is strict, so in a tie the later player wins. For example, with 21 and 21
        // points the second player is picked.
        GameStatistics.PlayerStatistics winningPlayer = stats.players.Aggregate( ( maxp, p ) => GetCategoryPoints( category, maxp ) > GetCategoryPoints( category, p ) ? maxp : p );
        float barLengthMax = (float)GetCategoryPoints( category, winningPlayer ) * baseBarLength;

        List<string> categoryColorTags = new List<string>();
        foreach( Color c in m_categoryColors )
        {
            categoryColorTags.Add( "[" + ColorUtility.ToHtmlStringRGB( c ) + "]" );
        }

        // needed for calculating bar base length
        foreach( GameStatistics.PlayerStatistics playerStats in stats.players )
        {
            CurrentScoreCounter counter = new CurrentScoreCounter();
            counter.PlayerID                        = stats.players.IndexOf( playerStats );
            counter.Counter                         = Instantiate( m_punkteLeiste ) as GameObject;
            counter.Counter.transform.parent        = m_punkteLeiste.transform.parent;

            // New bars start at the full bar space width and then grow by baseBarLength for each
            // counted point.
            counter.Counter.transform.localScale    = new Vector3( overallBarSpaceLengthMax, m_punkteLeiste.transform.localScale.y, m_punkteLeiste.transform.localScale.z);
            counter.Counter.transform.localPosition = getBarBasePosition( counter.PlayerID );

            // Fade-in durations are staggered by row: 0.5 s, 1.0 s and 1.5 s for players 0, 1 and
            // 2 at full speed.
            counter.Counter.GetComponent<TweenColor>().duration = 0.5f * (counter.PlayerID + 1) * waitTimeFactor;

            counter.Label        = counter.Counter.GetComponentInChildren<UILabel>();
            counter.Label.text   = "0";

            counter.Amount                  = GetCategoryPoints( category, playerStats );
            // nastyPixelPatch is never assigned, so it adds 0 here.
            counter.AmountPreviousCategories = playerStats.sumVictoryPoints - counter.Amount + (int)counter.nastyPixelPatch;

            // The list is never cleared, so counters from earlier categories stay in it. Once
            // their labels have reached the player's total they fail the check below and add
            // nothing.
            m_activeCounterList.Add( counter );
        }

        int playersNotfinished = stats.players.Count;

        GameStatistics.PlayerStatistics roundWinner = winningPlayer;
        // For buildings, the player whose wreath bounces is the first one in list order with any
        // building points, not the aggregate maximum. The bar scale also uses a fixed 95/7 factor.
        if( category == 0 )
        {
            // in buildings we dont know who is the winner, in this case is the one with those master cards. easier would be..okay..but there is the chance for a tie...
            roundWinner = (from player in stats.players where player.victoryPointsBuildings > 0 select player).First();

            // the first category gets a 95 with length 7
            // 7 * x = 95, x is the factor for every other category: so 95/7
            barLengthMax = (float)roundWinner.victoryPointsBuildings * (95.0f / 7.0f);
        }

        // just in case...
        roundWinner.victoryPointTie |= category != 0 && (from player in stats.players where player.sumVictoryPoints == roundWinner.sumVictoryPoints && player != roundWinner select player).Any();

        // Each pass raises every unfinished counter by one, and each counter step waits on its
        // own. Players therefore count in turns, interleaved. The loop ends when a full pass
        // advances nothing.
        while( playersNotfinished > 0 )
        {
            playersNotfinished = 0;
            foreach( CurrentScoreCounter counter in m_activeCounterList )
            {
                GameStatistics.PlayerStatistics playerStats = stats.players[counter.PlayerID];

                // The label counts toward the player's overall sumVictoryPoints, not toward this
                // category's amount. A player whose category amount is 0 is never advanced.
                int		differenceToTotal = playerStats.sumVictoryPoints - parseCounterText( counter.Label.text );

                if( ( differenceToTotal > 0 && counter.Amount > 0 ) && ( !( counter.Label.text.Length == 0 && GetCategoryPoints( category, playerStats ) == 0 ) ) )
                {
                    playersNotfinished++;

                    Messenger.Broadcast( "sfxEndscreenCount" );

                    // The label may already carry colour tags; parseCounterText strips them before
                    // the number is incremented.
                    counter.Label.text		= ( parseCounterText( counter.Label.text ) + 1 ).ToString();
                    counter.Counter.transform.localScale = new Vector3( counter.Counter.transform.localScale.x + baseBarLength, counter.Counter.transform.localScale.y, counter.Counter.transform.localScale.z );

                    string CategoryText = "";
                    for( int j = 0; j <= category; j++ )
                    {
                        CategoryText += categoryColorTags[category];
                    }

                    counter.Label.text = CategoryText + counter.Label.text;

                    /* SETTING THE FRAME GLOW*/
                    UISprite sprite = counter.Counter.GetComponentInChildren<UISprite>();
                    sprite.spriteName = "PunkteleisteFRAME-";

                    // At the default pointAddSpeed of 30, each counter step waits about 0.033 s
                    // times waitTimeFactor.
                    yield return new WaitForSeconds( (1.0f / pointAddSpeed) * waitTimeFactor );
                }
            }
        }

        getPlayerFlag( stats.players.IndexOf( roundWinner ) ).BounceKranz();
    }

    /// <summary>
    /// Parses only what follows the last ']', so "[AABBCC]12" yields 12 and a plain "0" yields 0.
    /// </summary>
    private static int parseCounterText( string text )
    {
        return Int32.Parse( text.Substring( text.LastIndexOf( ']' ) + 1 ) );
    }

    private PlayerFlag getPlayerFlag( int playerId )
    {
        return m_flagList[playerId].GetComponent<PlayerFlag>();
    }

    /// <summary>
    /// Maps category indexes 0 to 5 to a player's point fields. Any other index counts as 0 points.
    /// </summary>
    private int GetCategoryPoints( int category, GameStatistics.PlayerStatistics playerStats )
    {
        switch( category )
        {
            case 0:
                return playerStats.victoryPointsBuildings;
            case 1:
                return playerStats.victoryPointsKapelle;
            case 2:
                return playerStats.victoryPointsTriumphbogen;
            case 3:
                return playerStats.victoryPointsRathaus;
            case 4:
                return playerStats.victoryPointsZunfthalle;
            case 5:
                return playerStats.victoryPointsPalast;
        }
        return 0;
    }

    /// <summary>
    /// Draws one full-width background per player on the same rows as the bars, with the same
    /// staggered fade-in timing.
    /// </summary>
    private void GenerateBarBackgrounds()
    {
        int i = 0;

        foreach( GameStatistics.PlayerStatistics playerStat in GameStatistics.instance.players )
        {
            GameObject barBackground = Instantiate( m_punkteLeisteBackground ) as GameObject;
            barBackground.transform.parent = m_punkteLeisteBackground.transform.parent;

            Vector3	barScale = m_punkteLeisteBackground.transform.localScale;
            barBackground.transform.localScale = new Vector3( overallBarSpaceLengthMax, barScale.y, barScale.z );
            barBackground.transform.localPosition = getBarBasePosition( i );

            barBackground.GetComponent<TweenColor>().duration    = 0.5f * (i+1) * waitTimeFactor;

            i++;
        }
    }

    /// <summary>
    /// Each flag starts 500 units to the left of its final x, so MoveFlagsIn can slide it in. Rows
    /// step down by m_yFlagOffsetSize. The depth increment drops by 10 per player (40, 30, 20 and
    /// so on), so later flags get less added depth.
    /// </summary>
    private void GeneratePlayerFlags()
    {
        int z = 40; // quick hack for the depth ( we need a lot of depth decreased to be able to show all relevant gui elements behind it (the right way..))

        float flagYOffset = 0;

        // Build up a list of persons (sorted by their flag)
        foreach( GameStatistics.PlayerStatistics playerStat in GameStatistics.instance.players )
        {
            // Instantiate a new flag, nice
            GameObject flagObject = Instantiate( m_prefPlayerFlag.gameObject ) as GameObject;
            flagObject.transform.parent = m_prefPlayerFlag.transform.parent;
            flagObject.transform.localPosition = m_firstFlagPosition.localPosition + new Vector3( -500, flagYOffset, 0 );
            flagObject.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

            // Update the flag with selected playername, -icon and the color
            PlayerFlag flag = flagObject.GetComponent<PlayerFlag>();
            flag.SetPlayerFlag( playerStat.name, playerStat.avatarSpriteName, playerStat.color, 0.0f, playerStat.avatarTexture );

            // Add it to the internal (not sorted) list
            m_flagList.Add( flagObject );

            flagYOffset -= m_yFlagOffsetSize;

            flag.incrementDepth( z );
            z -= 10;
        }
    }

    /// <summary>
    /// Each flag springs to the first flag's x while keeping its own y. The flags start timeOffset
    /// seconds apart, and this delay is not scaled by waitTimeFactor.
    /// </summary>
    private IEnumerator MoveFlagsIn( float timeOffset )
    {
        foreach( GameObject flag in m_flagList )
        {
            SpringPosition sp = flag.GetComponent<SpringPosition>();
            sp.target = new Vector3( m_firstFlagPosition.localPosition.x, flag.transform.localPosition.y );
            sp.enabled = true;

            Messenger.Broadcast( "sfxEndscreenSwooshPlayersLeft" );

            yield return new WaitForSeconds( timeOffset );
        }
    }

    /// <summary>
    /// After the full animation, the camera and this manager are only disabled and the root stays
    /// alive. If the screen is closed earlier, the whole root is destroyed instead. The game is
    /// unpaused in both cases.
    /// </summary>
    private void closeEndScreen()
    {
        if( InputLayer.instance != null )
        {
            InputLayer.instance.enableInput();
        }

        if( animationFinished )
        {
            gameObject.transform.root.gameObject.findComponentDeep<Camera>().enabled = false;
            gameObject.transform.root.gameObject.findComponentDeep<EndScreenManager>().enabled = false;
        }
        else
        {
            Destroy( gameObject.transform.root.gameObject );
        }

        GameManager.unpause();
    }

    private void jumpToMainMenu()
    {
        Messenger.Broadcast( "sfxLeaveEndScreen" );
        GameManager.leaveGame( false, true );
    }

    /// <summary>
    /// Index 6, or any value outside 0 to 5, gives the total headline.
    /// </summary>
    private string getCategoryTitle( int category )
    {
        switch( category )
        {
            case 0:
                return Tr._( "end_screen_buildings" );
            case 1:
                return Tr._( "Kapelle_name" );
            case 2:
                return Tr._( "Triumphbogen_name" );
            case 3:
                return Tr._( "Rathaus_name" );
            case 4:
                return Tr._( "Zunfthalle_name" );
            case 5:
                return Tr._( "Palast_name" );
            default:
                return Tr._( "end_screen_total" );
        }
    }
}
