/*
 * Drives a sectioned game list with a feature banner, the player's turn matches, a native ad slot,
 * a social row, opponents' turns and completed matches. A fixed dictionary maps each section type
 * to its heights, header prefab and default row count. The base table calls the overrides for
 * counts, heights, reuse ids and cell contents, and each override casts the section index to
 * GameSectionType. Refresh rebuilds the my-turn list from LocalUser, inserting a null placeholder
 * where the native ad goes, and requests ads. Ad service events and the feature image callback
 * update cached state and call ReloadData, while Update watches the ad view's height and reloads
 * whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ads.NativeAds;

public class GameListTableController : TableController
{
    /// <summary>
    /// Reuse ids are handed to the base table as ints by CellReuseIdForIndex and turned back into
    /// prefabs by CellPrefabForReuseId. Game is the default on both sides.
    /// </summary>
    private enum ReuseID
    {
        Game,
        Social,
        Feature,
        NativeAd,
        StartGame,
        InlineStartGame
    }
    /// <summary>
    /// Row of MyTurnMatches where LoadTurns inserts the null ad placeholder and where
    /// CellReuseIdForIndex and HeightForCell expect the native ad. With matches [a, b, c] the list
    /// becomes [a, null, b, c], and row 1 is the ad.
    /// </summary>
    private int _nativeAdMatchesPosition = 1;

    #region Cells
    [SerializeField] private GameObject _headerPrefab;
    [SerializeField] private GameObject _gameOverHeaderPrefab;
    [SerializeField] private GameListTableCell _cellPrefab;
    [SerializeField] private FeatureTableCell _featureCellPrefab;
    [SerializeField] private NativeAdFullTableCell _nativeAdCellFullPrefab;
    [SerializeField] private NativeAdThumbnailTableCell _nativeAdThumbnailCellPrefab;
    [SerializeField] private TableCell _socialCellPrefab;
    [SerializeField] private TableCell _webSocialCellPrefab;
    [SerializeField] private TableCell _startGameCellPrefab;
    [SerializeField] private TableCell _inlineStartGameCellPrefab; // For WebPlayer. Has a web share button on it and an inline start game button under it.
    #endregion

    private GameListViewController _viewController;
    private FeatureTableCell _featureCellInstance;
    private NativeAdThumbnailView _nativeAdThumbnailInstance;
    private NativeAdFullView _nativeAdFullInstance;
    /// <summary>
    /// Last state chosen for the ad slot. It is kept even while no thumbnail view exists, so
    /// ConfigureCell can apply it once one is created.
    /// </summary>
    private NativeAdDisplayMode _nativeAdState;
    /// <summary>
    /// Set once the feature image has loaded. It stops ConfigureCell and OnEnable from subscribing
    /// or reloading for the image again.
    /// </summary>
    private bool _hasReloadedForFeatureImage;
    /// <summary>
    /// Null until FeatureImageDidLoad stores the loaded cell's height; until then the feature row
    /// uses the section's height of 60.
    /// </summary>
    private float? _featureHeight;
    /// <summary>
    /// Height last read from the ad thumbnail view. Update compares it every frame, and
    /// ResetNativeAdCellHeight nulls it so the next comparison differs and forces a reload.
    /// </summary>
    private float? _nativeAdCellHeight;
    private NativeAdService _nativeAdService;
    private RemoteConfigService _remoteConfigService;
    private AdsManager _adsManager;

    public List<Match> MyTurnMatches { get; set; }

    /// <summary>
    /// Section layout read by every override; FooterHeight is what HeightForTableFooter returns.
    /// </summary>
    GameTableSource _gameTableSource =
        new GameTableSource
        {
            FooterHeight = 10.0f,
            Sections = new Dictionary<GameSectionType, GameTableSection>()
        };

    /// <summary>
    /// Services are cached and sections filled before base.Awake, so both exist before the base
    /// table's own setup runs. The view controller comes from the same GameObject and is used by
    /// every tap handler below.
    /// </summary>
    public override void Awake()
    {
        _nativeAdService = NativeAdService.Instance;
        _remoteConfigService = RemoteConfigService.Instance;
        _adsManager = AdsManager.Instance;
        SetUpSections();
        base.Awake();
        _viewController = GetComponent<GameListViewController>();
    }

    /// <summary>
    /// Sections are keyed by GameSectionType and looked up by casting the base table's section
    /// index, so every index below NumberOfSections must cast to a key added here or GetSection
    /// throws. MyTurn's NumberRows of 1 is the single start-game row shown when there are no
    /// matches, and Social's WebSectionHeight is used off mobile.
    /// </summary>
    private void SetUpSections()
    {
        _gameTableSource.Sections.Clear();

        _gameTableSource.Sections.Add(GameSectionType.Feature, new GameTableSection {HeaderHeight = 10f, SectionHeight = 60f});
        _gameTableSource.Sections.Add(GameSectionType.MyTurn, new GameTableSection{Header = "My Turns", NumberRows = 1, HeaderHeight = 40, SectionHeight = 64, HeaderPrefab = _headerPrefab}); 
        _gameTableSource.Sections.Add(GameSectionType.NativeAdThumbnail, new GameTableSection {HeaderHeight = 10f, SectionHeight = 60f } );
        _gameTableSource.Sections.Add(GameSectionType.NativeAd, new GameTableSection { SectionHeight = 60f } );
        _gameTableSource.Sections.Add(GameSectionType.Social, new GameTableSection{NumberRows=1, HeaderHeight = 10, SectionHeight = 198f, WebSectionHeight = 168f});
        _gameTableSource.Sections.Add(GameSectionType.TheirTurn, new GameTableSection{Header = "Their Turns", HeaderHeight = 40, HeaderPrefab = _headerPrefab});
        _gameTableSource.Sections.Add(GameSectionType.Completed, new GameTableSection{HeaderHeight = 40, HeaderPrefab = _gameOverHeaderPrefab});
    }

    public override void Start()
    {
        base.Start();
    }

    public void OnEnable()
    {
        // Ad failure and ads being disabled share one handler; both switch the slot to the house
        // ad and reload.
        _nativeAdService.AdLoadingSuccessful += NativeAdsDidLoad;
        _nativeAdService.AdLoadingFailed += NativeAdsDidFail;
        _nativeAdService.AdLoadingDisabled += NativeAdsDidFail;
        // OnDisable unsubscribed the feature image callback. Reloading re-runs ConfigureCell for
        // the feature row, which subscribes again while the image is still pending.
        if (_featureCellInstance != null && !_hasReloadedForFeatureImage) {
            ReloadData();
        }
    }

    public void OnDisable()
    {
        UnsubscribeEvents();
    }

    /// <summary>
    /// When native ads are enabled, the slot is first shown as loading and a new cache is requested
    /// for the game list. The service is reset only when no thumbnail view has been created yet.
    /// The turn list is rebuilt before ReloadData so row counts match.
    /// </summary>
    public void Refresh()
    {
        if(_adsManager.AreNativeAdsEnabled)
        {
            ResetNativeAdCellHeight();
            ShowNativeAdLoading();
            if( _nativeAdThumbnailInstance == null ) 
            { 
                _nativeAdService.Reset();
            }

            _nativeAdService.RequestAdsCache(AdLocation.GameList);
        }

        LoadTurns();
        ReloadData();
    }

    #region TableViewController Overrides
    /// <summary>
    /// The count comes from the seven dictionary entries, so each index from 0 up to it must be a
    /// valid GameSectionType key.
    /// </summary>
    protected override int NumberOfSections()
    {
        return _gameTableSource.Sections.Count;
    }

    /// <summary>
    /// Match sections return their match count when the list is non-empty; otherwise they fall
    /// through to the section's NumberRows, which is 1 for MyTurn and gives the start-game row. For
    /// example, two AI matches plus one multiplayer match on mobile with ads enabled give 4 MyTurn
    /// rows once LoadTurns inserts the placeholder.
    /// </summary>
    protected override int NumberOfRowsInSection(int sectionIndex)
    {
        var sectionType = (GameSectionType) sectionIndex;
        var section = GetSection(sectionType);
        if (sectionType == GameSectionType.MyTurn || sectionType == GameSectionType.TheirTurn ||
            sectionType == GameSectionType.Completed)
        {
            var matches = MatchesForSection(sectionType);
            if (matches != null && matches.Any())
                return matches.Count;
        }
        // The thumbnail section has a row only when ads are enabled and MyTurn is empty; when
        // there are matches, the ad sits inside MyTurn instead. With ads disabled it falls through
        // to NumberRows, which SetUpSections does not set for this section.
        if (sectionType == GameSectionType.NativeAdThumbnail && _adsManager.AreNativeAdsEnabled)
        {
            var matches = MatchesForSection(GameSectionType.MyTurn);
            return (matches == null || !matches.Any()) ? 1 : 0;
        }
        else if (sectionType == GameSectionType.Feature)
        {
            return Feature.IsFeatureAvailable ? 1 : 0;
        }

        return section.NumberRows;
    }

    protected override float HeightForTableFooter()
    {
        return _gameTableSource.FooterHeight;
    }

    protected override float HeightForHeader(int sectionIndex)
    {
        var section = GetSectionTypeByIndex(sectionIndex);
        return section.HeaderHeight;
    }

    protected override GameObject Header(int sectionIndex)
    {
        var sectionType = (GameSectionType)sectionIndex;
        var section = GetSection(sectionType);
        return section.HeaderPrefab;
    }

    /// <summary>
    /// The Completed header gets the delete-all handler, and any other header with a title has the
    /// title written to its label. Sections that have no Header text and are not Completed are left
    /// as the prefab was.
    /// </summary>
    protected override void ConfigureHeader(GameObject header, int sectionIndex)
    {
        var sectionType = (GameSectionType) sectionIndex;
        var section = GetSection(sectionType);
        if (sectionType == GameSectionType.Completed)
        {
            GameOverHeader gameOverHeader = header.GetComponent<GameOverHeader>();
            if(gameOverHeader != null)
            {
                gameOverHeader.OnDeleteButtonPressed = DeleteAllCompleteMatches;
            }
        }
        else if(!string.IsNullOrEmpty(section.Header))
        {
            var listHeader = header.GetComponent<GameListHeader>();
            if (listHeader != null)
            {
                listHeader.titleLabel.text = section.Header;
            }
        }
    }

    protected override float HeightForCell(TableIndex index)
    {
        var sectionType = (GameSectionType) index.Section;
        var section = GetSection(sectionType);
        // The mode depends on the row's position within the section's row count and picks the
        // fallback height at the end.
        var mode = SkinnedTableCell.ModeForRow(index.Row, NumberOfRowsInSection(index.Section));
        if (sectionType == GameSectionType.Feature)
        {
            if (_featureHeight.HasValue)
            {
                return _featureHeight.Value;
            }
            return section.SectionHeight;
        }
        else if (sectionType == GameSectionType.Social)
        {
            // Height is 198 on mobile and 168 elsewhere.
            return Global.Platform == Platform.Mobile ? section.SectionHeight : section.WebSectionHeight;
        }
        else if (sectionType == GameSectionType.MyTurn)
        {
            var matches = MatchesForSection(sectionType);
            bool isMyTurnMatches = matches != null && matches.Any();

            bool hasNativeAdEnabled = _adsManager.AreNativeAdsEnabled;
            // With no matches, or on web, row 0 is a start-game row at the section's height of 64,
            // and other rows take the mode-based height. The ad row check below applies only on
            // mobile with matches.
            if (!isMyTurnMatches || Global.Platform != Platform.Mobile)
            {
                // Its the "Start New Game" row
                if (index.Row == 0)
                {
                    return section.SectionHeight;
                }
            }
            else if (hasNativeAdEnabled && index.Row == _nativeAdMatchesPosition)
            {
                // The ad row uses the height last measured from the thumbnail view, or the
                // section's 64 before any measurement.
                if (_nativeAdCellHeight.HasValue)
                {
                    return _nativeAdCellHeight.Value;
                }
                return section.SectionHeight;
            }
            
        }
        return LargeSkinnedTableCell.HeightForMode(mode);
    }

    /// <summary>
    /// The NativeAd id maps to the thumbnail prefab, and Social picks the web prefab off mobile.
    /// Game and any other id get the match cell prefab.
    /// </summary>
    protected override TableCell CellPrefabForReuseId(int reuseId)
    {
        var id = (ReuseID) reuseId;
        if (id == ReuseID.Feature)
        {
            return _featureCellPrefab;
        }
        
        if (id == ReuseID.StartGame)
        {
            return _startGameCellPrefab;
        }

        if (id == ReuseID.NativeAd)
        {
            return _nativeAdThumbnailCellPrefab;
        }
        if (id == ReuseID.InlineStartGame)
        {
            return _inlineStartGameCellPrefab;
        }

        else if (id == ReuseID.Social)
        {
            return Global.Platform == Platform.Mobile ? _socialCellPrefab : _webSocialCellPrefab;
        }
        return _cellPrefab;
    }

    /// <summary>
    /// MyTurn checks run in order. An empty list's row 0 is StartGame. With matches and ads on, row
    /// 1 is NativeAd. Off mobile, row 0 is InlineStartGame, and every other row is Game. Example:
    /// on web with ads on and matches present, row 0 is InlineStartGame, row 1 NativeAd and row 2
    /// Game.
    /// </summary>
    protected override int CellReuseIdForIndex(TableIndex index)
    {
        var sectionType = (GameSectionType) index.Section;
        var result = ReuseID.Game;
        if (sectionType == GameSectionType.Feature)
        {
            result = ReuseID.Feature;
        }
        else if (sectionType == GameSectionType.Social)
        {
            result = ReuseID.Social;
        }
        else if (sectionType == GameSectionType.NativeAdThumbnail)
        {
            result = ReuseID.NativeAd;
        }
        else if (sectionType == GameSectionType.MyTurn)
        {
            var matches = MatchesForSection(sectionType);
            bool isMyTurnMatches = matches != null && matches.Any();
            bool hasNativeAdEnabled = _adsManager.AreNativeAdsEnabled;
            if (!isMyTurnMatches && index.Row == 0)
            {
                result = ReuseID.StartGame;
            }
            else if (hasNativeAdEnabled && isMyTurnMatches && index.Row == _nativeAdMatchesPosition)
            {
                result = ReuseID.NativeAd;
            }
            else if (Global.Platform != Platform.Mobile && index.Row == 0)
            {
                result = ReuseID.InlineStartGame;
            }
        }
        return (int) result;
    }

    protected override void ConfigureCell(TableCell cell, TableIndex index)
    {
        var sectionType = (GameSectionType) index.Section;   
        if (sectionType == GameSectionType.Feature)
        {
            // With no top feature the cell is left unconfigured.
            var feature = Feature.GetTopFeature();
			if(feature == null)
			{
				return;
			}

            _featureCellInstance = (FeatureTableCell)cell;
            _featureCellInstance.SetFeature(feature);
            // Subscribes only while the image has not loaded; FeatureImageDidLoad removes the
            // handler after its first call.
            if(!_hasReloadedForFeatureImage)
            {
                _featureCellInstance.FeatureImageDidLoad += FeatureImageDidLoad;
            }
        }else if(sectionType == GameSectionType.NativeAdThumbnail)
        {
            var thumbnailTableCell = cell as NativeAdThumbnailTableCell;
            if(thumbnailTableCell != null)
            {
                // The view is kept so Update, NativeAdsDidLoad and the state methods can reach it.
                // If the ad has already finished loading, its resources are applied directly;
                // otherwise the stored state, loading or house ad, is shown.
                _nativeAdThumbnailInstance = thumbnailTableCell.GetComponent<NativeAdThumbnailView>();
                var rowMode = SkinnedTableCell.ModeForRow(index.Row, NumberOfRowsInSection(index.Section));
                thumbnailTableCell.Mode = rowMode;
                if (_nativeAdService.AdResources.LoadingFinished) 
                { 
                    _nativeAdThumbnailInstance.SetNativeAdResource(_nativeAdService.AdResources); 
                    ChangeNativeAdThumbnailCellState( NativeAdDisplayMode.NativeAd );
                }
                else
                {
                    DisplayNativeAdThumbnailCellState();
                }
            }
        }
        else if (sectionType == GameSectionType.MyTurn || sectionType == GameSectionType.TheirTurn || sectionType == GameSectionType.Completed)
        {
            // The null placeholder at _nativeAdMatchesPosition and rows past the list both give a
            // null match, which sends the cell to the else branch.
            Match match = MatchForIndex(index);
            GameListTableCell gameListTableCell = cell as GameListTableCell;
            if(gameListTableCell != null && match != null)
            {
                if(sectionType == GameSectionType.MyTurn && match == null || (Global.Platform != Platform.Mobile && index.Row == 0))
                {
                    cell.CellPressed = ShowNewGame;
                }
                // Mode is set from the row's position before the match details are filled in.
                gameListTableCell.SetModeForRow(index.Row, NumberOfRowsInSection(index.Section));
                ConfigureMatchCell(gameListTableCell,match,index.Section);
            }
            else
            {
                // Handles the ad row inside MyTurn the same way as the thumbnail section. If the
                // cell is not a thumbnail cell, it is treated as the start-game row, whose tap
                // opens a new game.
                var thumbnailTableCell = cell as NativeAdThumbnailTableCell;
                if(thumbnailTableCell != null)
                {
                    _nativeAdThumbnailInstance = thumbnailTableCell.GetComponent<NativeAdThumbnailView>();
                    var rowMode = SkinnedTableCell.ModeForRow(index.Row, NumberOfRowsInSection(index.Section));
                    thumbnailTableCell.Mode = rowMode;

                    if (_nativeAdService.AdResources.LoadingFinished) 
                    { 
                        _nativeAdThumbnailInstance.SetNativeAdResource(_nativeAdService.AdResources); 
                        ChangeNativeAdThumbnailCellState( NativeAdDisplayMode.NativeAd );
                    }
                    else
                    {
                        DisplayNativeAdThumbnailCellState();
                    }
                }
                else
                {
                    TableCell tableCell = cell;
                    if(tableCell != null)
                    {
                        tableCell.CellPressed = ShowNewGame;
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// A change in the ad view's height is cached and triggers a reload so the row resizes. This
    /// includes the first frame after the cache is nulled, since a null float? never equals a
    /// float.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if(_nativeAdThumbnailInstance != null)
        {
            if(_nativeAdCellHeight != _nativeAdThumbnailInstance.CellHeight)
            {
                UpdateNativeAdCellHeight();
                ReloadData();
            }
        }
    }

    /// <summary>
    /// Rebuilds from LocalUser's AI matches and my-turn multiplayer matches, either of which may be
    /// null.
    /// </summary>
    private void LoadTurns()
    {
        MyTurnMatches = new List<Match>();
        if(LocalUser.Instance.AIMatches != null)
        {
            MyTurnMatches.AddRange(LocalUser.Instance.AIMatches);
        }
        if(LocalUser.Instance.MyTurnMultiplayerMatches != null)
        {
            MyTurnMatches.AddRange(LocalUser.Instance.MyTurnMultiplayerMatches);
        }
        //Must add a padding item to pad the top row on web
        if (Global.Platform != Platform.Mobile && MyTurnMatches.Any())
        {
            // The padding entry is a bare Match dated one day ahead, so it takes part in the sort
            // like the real matches.
            Match paddingMatch = new Match() { updatedDate = DateTime.Now.AddDays(1)};
            MyTurnMatches.Add(paddingMatch);
        }
        // Sorting happens before the ad placeholder is inserted, so the null entry is never passed
        // to the comparator and keeps its fixed row.
        MyTurnMatches.Sort((x, y) => Comparators.CompareByNullableDateTime(x.updatedDate, y.updatedDate));

        //Add Native ads item in the list of turns.
        if (_adsManager.AreNativeAdsEnabled && MyTurnMatches.Any())
        {
            MyTurnMatches.Insert(_nativeAdMatchesPosition, null); 
        }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself, sets the flag, and stores the cell's loaded height
    /// for HeightForCell before reloading.
    /// </summary>
    private void FeatureImageDidLoad(FeatureTableCell cell)
    {
        cell.FeatureImageDidLoad -= FeatureImageDidLoad;
        _hasReloadedForFeatureImage = true;
        _featureHeight = cell.height;
        ReloadData();
    }

    /// <summary>
    /// Resources go to the current thumbnail view if there is one. The state is set either way, so
    /// a view created later picks it up. An impression is sent only for a new ad.
    /// </summary>
    void NativeAdsDidLoad( NativeAdResources nativeAdResources, bool isNew )
    {
        if(_nativeAdThumbnailInstance != null)
        {
            _nativeAdThumbnailInstance.SetNativeAdResource(nativeAdResources);
        }
        ChangeNativeAdThumbnailCellState( NativeAdDisplayMode.NativeAd );
        
        if(isNew)
        {
            _nativeAdService.SendAdImpression();
        }
    }

    void NativeAdsDidFail()
    {
        ShowInlineHouseAd();
        ReloadData();
    }

    void ShowNativeAdLoading()
    {
        ChangeNativeAdThumbnailCellState(NativeAdDisplayMode.Loading);
    }

    void ShowInlineHouseAd()
    {
        ChangeNativeAdThumbnailCellState(NativeAdDisplayMode.HouseAd);
    }

    /// <summary>
    /// Stores the state before displaying it, so a view that does not exist yet still gets it when
    /// ConfigureCell runs.
    /// </summary>
    void ChangeNativeAdThumbnailCellState( NativeAdDisplayMode newState )
    {
        _nativeAdState = newState;
        DisplayNativeAdThumbnailCellState();
    }

    void DisplayNativeAdThumbnailCellState()
    {
        if( _nativeAdThumbnailInstance != null ) 
        { 
            _nativeAdThumbnailInstance.Display( _nativeAdState ); 
        }
    }

    void UpdateNativeAdCellHeight()
    {
        if(_nativeAdThumbnailInstance != null) 
        { 
            _nativeAdCellHeight = _nativeAdThumbnailInstance.CellHeight; 
        } 
    }

    /// <summary>
    /// Keeps the measured height when a loaded, unexpired ad will be reused; otherwise it nulls the
    /// height so the next Update remeasures and reloads.
    /// </summary>
    void ResetNativeAdCellHeight()
    {
        if (!_nativeAdService.AdResources.LoadingFinished || _nativeAdService.AdResources.IsExpired)
        {
            _nativeAdCellHeight = null;
        }
    }

    /// <summary>
    /// Common fields are set first, including nudge off, because cells are reused between rows;
    /// then the AI or multiplayer details are applied. A MatchType of Words would read "Words vs.".
    /// </summary>
    public void ConfigureMatchCell(GameListTableCell cell, Match match, int section)
    {
        cell.MatchType = string.Format("{0} vs.", match.MatchType);
        cell.UpdatedDate = match.updatedDate;
        cell.EnableNudge(false);

        var aiMatch = match as AIMatch;
        if(aiMatch != null)
        {
            ConfigureAIMatchCell(cell, aiMatch);
        }

        var multiplayerMatch = match as MultiplayerMatch;
        if(multiplayerMatch != null)
        {
            ConfigureMultiplayerMatchCell(cell, multiplayerMatch, section);
        }
    }

    /// <summary>
    /// Online status is shown only when there is an opponent, the match is not muted, and the
    /// opponent's status is anything but Offline.
    /// </summary>
    void SetOnlineStatus(GameListTableCell cell, MultiplayerMatch match)
    {
        var showOnlineStatus = false;
        if(match.Opponent != null && !match.isMuted)
        {
            showOnlineStatus = match.Opponent.onlineStatus != User.OnlineStatus.Offline;
        }
        cell.EnableOnlineStatus(showOnlineStatus);
    }

    void ConfigureMultiplayerMatchCell(GameListTableCell cell, MultiplayerMatch match, int sectionIndex)
    {
        var sectionType = (GameSectionType) sectionIndex;
        SetOnlineStatus(cell, match);

        cell.YourScore = match.localParticipant.score;
        cell.OpponentsScore = match.opponentParticipant.score;
        var opponent = match.Opponent;
        // Tracks whether a Facebook avatar was requested. If not, the placeholder replaces
        // whatever image the reused cell last had.
        bool hasSetFacebookImage = false;
        if(opponent != null)
        {
            cell.Name = opponent.LongDisplayName;
            var fbUser = opponent.FacebookUser;
            if (fbUser != null && !string.IsNullOrEmpty(fbUser.ImageURL))
            {
                cell.avatarSprite.SetImageURL(fbUser.ID, fbUser.ImageURL);
                hasSetFacebookImage = true;
            }
        }
        else if(MultiplayerMatch.IsActiveStatus(match.status))
        {
            cell.Name = "Finding Opponent...";
        }
        else
        {
            cell.Name = "No Opponent Found";
        }

        if (!hasSetFacebookImage)
        {
            cell.avatarSprite.SetToPlaceholder();
        }

        // Nudge is offered only in TheirTurn for a nudgable opponent. On success the button is
        // disabled and the flag cleared, so reconfiguring the cell will not offer it again.
        // Timeout and other failures each show their own result for 2 seconds.
        if(sectionType == GameSectionType.TheirTurn && match.opponentParticipant.isNudgable)
        {
            cell.EnableNudge(true);
            cell.NudgeButtonPressed = () =>
            {
                Successometer.Instance.Show(Successometer.State.Chillin);
                match.NudgeOpponent((response) =>
                    {
                        if(response.IsSuccess)
                        {
                            cell.EnableNudge(false);
                            match.opponentParticipant.isNudgable = false;
                            Successometer.Instance.Hide(Successometer.State.Success,"Nudged",2f);
                        }
                        else if (response.IsTimeout)
                        {
                            Successometer.Instance.Hide(Successometer.State.TimedOut,2f);
                        }
                        else
                        {
                            Successometer.Instance.Hide(Successometer.State.Failure,2f);
                        }
                    });
            };
        }

        // Status branches are checked in order. A challenge awaiting local acceptance wins over
        // quit acknowledgement, which wins over ended, expired and quit. Challenge rows show the
        // opponent's last-played time in place of the match's updated date.
        if(match.status == MultiplayerMatch.Status.Challenged && match.isLocalParticipantsTurn)
        {
            cell.CellPressed = () =>
                {
                    _viewController.PromptToAcceptMatch(match);
                };
            cell.Type = GameListTableCell.CellType.Challenge;
            cell.UpdatedDate = match.opponentParticipant.lastPlayed;
        }
        else if(match.needsQuitAcknowledgement)
        {
            cell.CellPressed = () =>
                {
                    _viewController.AcknowledgeMatchQuit(match);
                };
            cell.Type = GameListTableCell.CellType.Match;
        }
        else if (match.status == MultiplayerMatch.Status.Ended)
        {
            cell.CellPressed = () =>
            {
                _viewController.ShowGame(match);
            };
            // Ended matches show as plain match rows in MyTurn and as results with the win flag
            // elsewhere.
            if (sectionType != GameSectionType.MyTurn)
            {
                cell.didWin = match.localParticipant.DidIWin();
                cell.Type = GameListTableCell.CellType.Result;
            }
            else
            {
                cell.Type = GameListTableCell.CellType.Match;
            }
        }
        else if (match.status == MultiplayerMatch.Status.TimeExpired)
        {
            cell.CellPressed = () =>
            {
                _viewController.ShowGame(match);
            };
            cell.didWin = match.localParticipant.DidIWin();
            cell.Type = GameListTableCell.CellType.Expired;
        }
        else if (match.status == MultiplayerMatch.Status.Quit)
        {
            cell.CellPressed = () =>
            {
                _viewController.ShowGame(match);
            };
            cell.didWin = match.localParticipant.DidIWin();
            cell.Type = GameListTableCell.CellType.Resigned;
        }
        else
        {
            cell.CellPressed = () =>
                {
                    _viewController.ShowGame(match);
                };
            cell.Type = GameListTableCell.CellType.Match;
        }
    }

    /// <summary>
    /// AI rows have no online status, and their avatar is chosen by difficulty. A difficulty
    /// outside the three listed leaves the sprite name as the reused cell had it. Tapping opens the
    /// game.
    /// </summary>
    private void ConfigureAIMatchCell(GameListTableCell cell, AIMatch match)
    {
        cell.EnableOnlineStatus(false);
        cell.YourScore = match.PlayerScore;
        cell.OpponentsScore = match.AIScore;
        switch(match.Difficulty)
        {
            case AIMatch.DifficultyType.Easy:
                cell.avatarSprite.spriteName = "cell-avatar-ai-easy";
                break;
            case AIMatch.DifficultyType.Normal:
                cell.avatarSprite.spriteName = "cell-avatar-ai-normal";
                break;
            case AIMatch.DifficultyType.Hard:
                cell.avatarSprite.spriteName = "cell-avatar-ai-hard";
                break;
        }
        cell.Name = match.ComputerName();
        cell.SetIsChallenge(false);
        cell.CellPressed = () =>
        {
            _viewController.ShowGame(match);
        };
    }

    /// <summary>
    /// Other section types return null, which every caller treats as having no matches.
    /// </summary>
    private List<Match> MatchesForSection(GameSectionType section)
    {
        switch (section)
        {
            case GameSectionType.MyTurn:
                return MyTurnMatches;
            case GameSectionType.TheirTurn:
                return LocalUser.Instance.TheirTurnMultiplayerMatches;
            case GameSectionType.Completed:
                return LocalUser.Instance.CompletedMultiplayerMatches;
            default:
                return null;
        }
    }

    void ShowNewGame()
    {
        _viewController.ShowNewGame();
    }

    void DeleteAllCompleteMatches()
    {
        _viewController.DeleteAllCompletedMatches();
    }

    /// <summary>
    /// Removes the handlers added in OnEnable, plus the feature image handler if the image is still
    /// pending. It also clears tap handlers on the start-game, social and inline start-game prefabs
    /// and the delete handler on the game-over header prefab's component.
    /// </summary>
    void UnsubscribeEvents()
    {
        if (_featureCellInstance != null && !_hasReloadedForFeatureImage) {
            _featureCellInstance.FeatureImageDidLoad -= FeatureImageDidLoad;
        }
        _nativeAdService.AdLoadingSuccessful -= NativeAdsDidLoad;
        _nativeAdService.AdLoadingFailed -= NativeAdsDidFail;
        _nativeAdService.AdLoadingDisabled -= NativeAdsDidFail;
        _startGameCellPrefab.CellPressed = null;
        _socialCellPrefab.CellPressed = null;
        _webSocialCellPrefab.CellPressed = null;
        _startGameCellPrefab.CellPressed = null;
        _inlineStartGameCellPrefab.CellPressed = null;

        if(_gameOverHeaderPrefab != null)
        {
            GameOverHeader gameOverHeader = _gameOverHeaderPrefab.GetComponent<GameOverHeader>();
            if(gameOverHeader != null)
            {
                gameOverHeader.OnDeleteButtonPressed = null;
            }
        }
    }

    /// <summary>
    /// Returns null for the ad placeholder, for sections without a list, and for rows at or past
    /// the list's count.
    /// </summary>
    private Match MatchForIndex(TableIndex index)
    {
        var sectionType = (GameSectionType) index.Section;
        var matches = MatchesForSection(sectionType);
        if(matches != null && index.Row < matches.Count)
        {
            return matches[index.Row];
        }
        return null;
    }

    private GameTableSection GetSectionTypeByIndex(int index)
    {
        var sectionType = (GameSectionType) index;
        return GetSection(sectionType);
    }
    
    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException for a section type not added in
    /// SetUpSections.
    /// </summary>
    private GameTableSection GetSection(GameSectionType sectionType)
    {
        return _gameTableSource.Sections[sectionType];
    }
}
