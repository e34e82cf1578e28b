/// <summary>
/// The HUD: the page stack on Futile's stage, the dialogs, and every page the client opens. Each page is
/// created once, on first use.
/// </summary>
public partial class FHUD
{
	/// <summary>
	/// Each field stays null until its property below is first read. The property then stores the
	/// page it creates and returns that same object on later reads.
	/// </summary>
	FPageBlade mPageBlade;
	FPageStore mPageStore;
	FPageMultiplayer mPageMultiplayer;
	FPageSolo mPageSolo;
	FPageDeckBuilder mPageDeckBuilder;
	FPageQuest mPageQuest;
	FPageRewards mPageRewards;
	/// <summary>
	/// One error page is shared by everyone who reports through it, for example the create-deck
	/// page's refusal message.
	/// </summary>
	FPageGenericError mPageGenericError;
	FPageCollection mPageCollection;
	FPageDeckEditorPicker mPageDeckEditorPicker;
	FPageCollectionSelector mPageCollectionSelector;
	FPageSocial mPageSocial;
	FPagePregameOptions mPagePregameOptions;
	FPageEmail mPageEmail;
	FPageWelcome mPageWelcome;
	FPageQuickRewards mPageQuickRewards;
	FPagePunchCardChest mPagePunchCardChest;
	FPageGemPass mPageGemPass;
	/// <summary>
	/// The recipe flow and the home panel both reach this one page, so the OnStage check in
	/// HandleRecipeButtonPress sees the same object the panel pushes.
	/// </summary>
	FPageCrafting mPageCrafting;
	FPageRegisterPicker mPageRegisterPicker;
	FPageNick mPageNick;
	FPageDebug mPageDebug;
	FPageBackground mPageBackground;
	FPageSocialReward mPageSocialReward;
	/// <summary>
	/// The create-deck page keeps its picker and controls between openings. Its stage-add handler
	/// resets the faction and name each time.
	/// </summary>
	FPageCreateDeck mPageCreateDeck;
	/// <summary>
	/// The vanity picker keeps the card from the last SetData until the next one.
	/// </summary>
	FPageVanityPicker mPageVanityPicker;
	FPageSupport mPageSupport;
	FPageSeasonRollOver mPageSeasonRollOver;
	FPageReportUser mPageReportUser;
	FPageRegister mPageRegister;
	FPageRating mPageRating;
	FPageNews mPageNews;
	FPageIronSourceVideoBackground mPageIronSourceVideoBackground;
	FPageGuildSettings mPageGuildSettings;
	FPageGuildSearch mPageGuildSearch;
	FPageGuildLeaderboard mPageGuildLeaderboard;
	FPageGuildCreate mPageGuildCreate;
	FPageGameModePicker mPageGameModePicker;
	FPageGameCode mPageGameCode;
	/// <summary>
	/// Stored under an add-friend name, but its type is the friend-request page.
	/// </summary>
	FPageFriendRequestCreate mPageAddFriend;
	FPageConnectionAlert mPageConnectionAlert;
	FPageVSIntro mPageVSIntro;

	/// <summary>
	/// Every property follows the same pattern: ?? returns the stored page, or else creates it,
	/// stores it through the assignment and returns it, all in one expression. A page's children
	/// are built on first read, not when the HUD is constructed.
	/// </summary>
	public FPageBlade PageBlade { get { return mPageBlade ?? (mPageBlade = new FPageBlade("PageBlade")); } }
	public FPageStore PageStore { get { return mPageStore ?? (mPageStore = new FPageStore("PageStore")); } }
	public FPageMultiplayer PageMultiplayer { get { return mPageMultiplayer ?? (mPageMultiplayer = new FPageMultiplayer("PageMultiplayer")); } }
	public FPageSolo PageSolo { get { return mPageSolo ?? (mPageSolo = new FPageSolo("PageSolo")); } }
	public FPageDeckBuilder PageDeckBuilder { get { return mPageDeckBuilder ?? (mPageDeckBuilder = new FPageDeckBuilder("PageDeckBuilder")); } }
	public FPageQuest PageQuest { get { return mPageQuest ?? (mPageQuest = new FPageQuest("PageQuest")); } }
	public FPageRewards PageRewards { get { return mPageRewards ?? (mPageRewards = new FPageRewards("PageRewards")); } }
	/// <summary>
	/// Reading this only to show an error builds the page the first time.
	/// </summary>
	public FPageGenericError PageGenericError { get { return mPageGenericError ?? (mPageGenericError = new FPageGenericError("PageGenericError")); } }
	public FPageCollection PageCollection { get { return mPageCollection ?? (mPageCollection = new FPageCollection("PageCollection")); } }
	public FPageDeckEditorPicker PageDeckEditorPicker { get { return mPageDeckEditorPicker ?? (mPageDeckEditorPicker = new FPageDeckEditorPicker("PageDeckEditorPicker")); } }
	public FPageCollectionSelector PageCollectionSelector { get { return mPageCollectionSelector ?? (mPageCollectionSelector = new FPageCollectionSelector("PageCollectionSelector")); } }
	/// <summary>
	/// The social, welcome and add-friend pages use parameterless constructors; every other page
	/// gets its property name.
	/// </summary>
	public FPageSocial PageSocial { get { return mPageSocial ?? (mPageSocial = new FPageSocial()); } }
	public FPagePregameOptions PagePregameOptions { get { return mPagePregameOptions ?? (mPagePregameOptions = new FPagePregameOptions("PagePregameOptions")); } }
	public FPageEmail PageEmail { get { return mPageEmail ?? (mPageEmail = new FPageEmail("PageEmail")); } }
	public FPageWelcome PageWelcome { get { return mPageWelcome ?? (mPageWelcome = new FPageWelcome()); } }
	public FPageQuickRewards PageQuickRewards { get { return mPageQuickRewards ?? (mPageQuickRewards = new FPageQuickRewards("PageQuickRewards")); } }
	public FPagePunchCardChest PagePunchCardChest { get { return mPagePunchCardChest ?? (mPagePunchCardChest = new FPagePunchCardChest("PagePunchCardChest")); } }
	public FPageGemPass PageGemPass { get { return mPageGemPass ?? (mPageGemPass = new FPageGemPass("PageGemPass")); } }
	/// <summary>
	/// Read from crafting button callbacks before pushing, so the first such tap builds the page.
	/// </summary>
	public FPageCrafting PageCrafting { get { return mPageCrafting ?? (mPageCrafting = new FPageCrafting("PageCrafting")); } }
	public FPageRegisterPicker PageRegisterPicker { get { return mPageRegisterPicker ?? (mPageRegisterPicker = new FPageRegisterPicker("PageRegisterPicker")); } }
	public FPageNick PageNick { get { return mPageNick ?? (mPageNick = new FPageNick("PageNick")); } }
	public FPageDebug PageDebug { get { return mPageDebug ?? (mPageDebug = new FPageDebug("PageDebug")); } }
	public FPageBackground PageBackground { get { return mPageBackground ?? (mPageBackground = new FPageBackground("PageBackground")); } }
	public FPageSocialReward PageSocialReward { get { return mPageSocialReward ?? (mPageSocialReward = new FPageSocialReward("PageSocialReward")); } }
	/// <summary>
	/// Its constructor also builds a faction picker, so the first read creates both.
	/// </summary>
	public FPageCreateDeck PageCreateDeck { get { return mPageCreateDeck ?? (mPageCreateDeck = new FPageCreateDeck("PageCreateDeck")); } }
	/// <summary>
	/// Must be given SetData before being pushed, since the page's stored card is read on pick.
	/// </summary>
	public FPageVanityPicker PageVanityPicker { get { return mPageVanityPicker ?? (mPageVanityPicker = new FPageVanityPicker("PageVanityPicker")); } }
	public FPageSupport PageSupport { get { return mPageSupport ?? (mPageSupport = new FPageSupport("PageSupport")); } }
	public FPageSeasonRollOver PageSeasonRollOver { get { return mPageSeasonRollOver ?? (mPageSeasonRollOver = new FPageSeasonRollOver("PageSeasonRollOver")); } }
	public FPageReportUser PageReportUser { get { return mPageReportUser ?? (mPageReportUser = new FPageReportUser("PageReportUser")); } }
	public FPageRegister PageRegister { get { return mPageRegister ?? (mPageRegister = new FPageRegister("PageRegister")); } }
	public FPageRating PageRating { get { return mPageRating ?? (mPageRating = new FPageRating("PageRating")); } }
	public FPageNews PageNews { get { return mPageNews ?? (mPageNews = new FPageNews("PageNews")); } }
	public FPageIronSourceVideoBackground PageIronSourceVideoBackground { get { return mPageIronSourceVideoBackground ?? (mPageIronSourceVideoBackground = new FPageIronSourceVideoBackground("PageIronSourceVideoBackground")); } }
	public FPageGuildSettings PageGuildSettings { get { return mPageGuildSettings ?? (mPageGuildSettings = new FPageGuildSettings("PageGuildSettings")); } }
	public FPageGuildSearch PageGuildSearch { get { return mPageGuildSearch ?? (mPageGuildSearch = new FPageGuildSearch("PageGuildSearch")); } }
	public FPageGuildLeaderboard PageGuildLeaderboard { get { return mPageGuildLeaderboard ?? (mPageGuildLeaderboard = new FPageGuildLeaderboard("PageGuildLeaderboard")); } }
	public FPageGuildCreate PageGuildCreate { get { return mPageGuildCreate ?? (mPageGuildCreate = new FPageGuildCreate("PageGuildCreate")); } }
	public FPageGameModePicker PageGameModePicker { get { return mPageGameModePicker ?? (mPageGameModePicker = new FPageGameModePicker("PageGameModePicker")); } }
	public FPageGameCode PageGameCode { get { return mPageGameCode ?? (mPageGameCode = new FPageGameCode("PageGameCode")); } }
	/// <summary>
	/// The name differs from the page type it returns.
	/// </summary>
	public FPageFriendRequestCreate PageAddFriend { get { return mPageAddFriend ?? (mPageAddFriend = new FPageFriendRequestCreate()); } }
	/// <summary>The connection alert: an icon over the pages that lets touches through to them (the hub's reconnect button).</summary>
	public FPageConnectionAlert PageConnectionAlert { get { return mPageConnectionAlert ?? (mPageConnectionAlert = new FPageConnectionAlert("PageConnectionAlert") { Blocking = false }); } }
	/// <summary>
	/// The last of the on-demand pages; like the others it is created once and reused.
	/// </summary>
	public FPageVSIntro PageVSIntro { get { return mPageVSIntro ?? (mPageVSIntro = new FPageVSIntro("PageVSIntro")); } }

	/// <summary>Set by the page that shows a guild's details.</summary>
	public FPageGuildDetails PageGuildDetails { get; set; }
}
