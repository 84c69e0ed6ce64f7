/// <summary>
/// Serves master data tables stored as assets under the Resources folder named by
/// Const.RESOURCE_MST_DIR, from a singleton that survives scene loads. When a property is first
/// read, it loads its asset into the matching field and keeps it there. Every read then returns a
/// new copy made by Instantiate. For tables with translated text, the copy's display fields are
/// filled from the columns for LocalizationManager.LocaleCurrent before it is returned, so the
/// locale is checked again on every access. The properties depend on Init having set
/// LocalizationManager.
/// </summary>
public class MasterDataManager : SingletonMonoBehaviour<MasterDataManager>
{
    /// <summary>
    /// Cached source assets for the table properties below. A field stays null until its property
    /// is read and the asset is found. After that it holds the asset for the life of this object,
    /// and the locale assignments are made on the Instantiate copies rather than on these fields.
    /// </summary>
    private UnityEngine.Object _mstUnit;
    private UnityEngine.Object _mstExp;
    private UnityEngine.Object _mstFloor;
    private UnityEngine.Object _mstStage;
    private UnityEngine.Object _mstStageEnemy;
    private UnityEngine.Object _mstSupportCard;
    private UnityEngine.Object _mstMotivation;
    private UnityEngine.Object _mstPowUpCost;
    private UnityEngine.Object _mstInstrument;
    private UnityEngine.Object _mstBgm;
    private UnityEngine.Object _mstMail;
    private UnityEngine.Object _mstAbility;
    private UnityEngine.Object _mstScenarioScene;
    private UnityEngine.Object _mstTutorialText;
    private UnityEngine.Object _mstHint;
    private UnityEngine.Object _mstUnitLevel;
    private UnityEngine.Object _mstPromDirection;
    private UnityEngine.Object _mstPromEvent;
    private UnityEngine.Object _mstPromTweet;
    private UnityEngine.Object _mstPromTweetName;
    private UnityEngine.Object _mstPromRoomLevel;
    private UnityEngine.Object _mstPromScoreEvalComment;
    private UnityEngine.Object _mstScout;
    private UnityEngine.Object _mstScoutUnit;
    private UnityEngine.Object _mstTurorialText;
    private UnityEngine.Object _mstTrophyBonus;
    private UnityEngine.Object _mstLocalization;
    private UnityEngine.Object _mstRunMikoScoreBonus;

    /// <summary>
    /// Source of LocaleCurrent for every localizing property below. It is assigned in Init, so
    /// those properties depend on Init having run before they are read.
    /// </summary>
    private LocalizationManager LocalizationManager;

    /// <summary>
    /// Runs once through InitIfNeeded. The base singleton's Instance getter calls it when the
    /// lookup first finds this object, which happens no later than the surviving object's Awake.
    /// </summary>
    protected override void Init()
    {
        // Keeps this object alive across scene loads. Once an asset has loaded, later reads in any
        // scene reuse the cached field instead of calling Resources.Load again.
        UnityEngine.Object.DontDestroyOnLoad(gameObject);

        // Resolved through LocalizationManager's own singleton getter, which also runs that
        // manager's one-time Init if this is its first lookup.
        LocalizationManager = SingletonMonoBehaviour<LocalizationManager>.Instance;
    }

    /// <summary>
    /// Unit table with Name and Description localized. In the Locale.ja branch the source columns
    /// are Name_jp and Description_jp, not the _ja names used by the other tables.
    /// </summary>
    public MstUnit MstUnit
    {
        get
        {
            // Lazy load: Resources.Load is called only while the cache is null. After a successful
            // load, later reads skip straight to the copy step.
            if (this._mstUnit == null)
            {
                this._mstUnit = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + @"MstUnit");
            }
            // Resources.Load gives null when no asset exists at the path. The error is only
            // logged, and because the field stays null, the next read tries the load again.
            if (this._mstUnit == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            // Every read repeats this Instantiate and the full pass over Entities, so two reads
            // return two separate objects. Code that needs many lookups can read the property once
            // and keep the result. The cast requires the stored asset to be an MstUnit.
            var ret = (MstUnit)UnityEngine.Object.Instantiate(this._mstUnit);

            // The switch looks at LocaleCurrent each time the property is read, so a locale change
            // shows up on the next read.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    // Name and Description are overwritten in place on every row of the copy. The
                    // _id, _jp and _en columns are not cleared, so callers can still read any
                    // language directly.
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Description = entity.Description_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_jp;
                        entity.Description = entity.Description_jp;
                    }
                    break;
                case Enums.Locale.en:
                // Locale.en and any value not matched above share this branch. Example: a locale
                // that is neither id nor ja gives each row the Name_en and Description_en text,
                // replacing whatever Name and Description held in the asset.
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Description = entity.Description_en;
                    }
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Experience table. It is returned as a plain copy, with no locale step.
    /// </summary>
    public MstExp MstExp
    {
        get
        {
            if (this._mstExp == null)
            {
                this._mstExp = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + @"MstExp");
            }
            if (this._mstExp == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstExp)UnityEngine.Object.Instantiate(this._mstExp);
        }
    }
    /// <summary>
    /// Floor table. FloorName is the only field reassigned.
    /// </summary>
    public MstFloor MstFloor
    {
        get
        {
            if (this._mstFloor == null)
            {
                this._mstFloor = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstFloor");
            }
            if (this._mstFloor == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstFloor)UnityEngine.Object.Instantiate(this._mstFloor);
            // Example: with LocaleCurrent set to Locale.ja, each row's FloorName becomes its
            // FloorName_ja. Locale.id picks FloorName_id, and every other value picks
            // FloorName_en.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.FloorName = entity.FloorName_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.FloorName = entity.FloorName_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.FloorName = entity.FloorName_en;
                    }
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Stage table. StageName is chosen from StageName_id, StageName_ja or StageName_en, in the
    /// same way as FloorName above.
    /// </summary>
    public MstStage MstStage
    {
        get
        {
            if (this._mstStage == null)
            {
                this._mstStage = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstStage");
            }
            if (this._mstStage == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstStage)UnityEngine.Object.Instantiate(this._mstStage);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.StageName = entity.StageName_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.StageName = entity.StageName_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.StageName = entity.StageName_en;
                    }
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Instrument table. Name and Description are set as a pair from the _id, _ja or _en columns
    /// that match the locale.
    /// </summary>
    public MstInstrument MstInstrument
    {
        get
        {
            if (this._mstInstrument == null)
            {
                this._mstInstrument = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstInstrument");
            }
            if (this._mstInstrument == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstInstrument)UnityEngine.Object.Instantiate(this._mstInstrument);
            // A row's Name and Description always come from the same column set, so the two never
            // mix languages on one copy.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Description = entity.Description_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                        entity.Description = entity.Description_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Description = entity.Description_en;
                    }
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Stage enemy table, returned as a copy with no text reassigned.
    /// </summary>
    public MstStageEnemy MstStageEnemy
    {
        get
        {
            if (this._mstStageEnemy == null)
            {
                this._mstStageEnemy = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstStageEnemy");
            }
            if (this._mstStageEnemy == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstStageEnemy)UnityEngine.Object.Instantiate(this._mstStageEnemy);
        }
    }

    /// <summary>
    /// Support card table, localized like MstInstrument: Name and Description come from the _id,
    /// _ja or _en pair.
    /// </summary>
    public MstSupportCard MstSupportCard
    {
        get
        {
            if (this._mstSupportCard == null)
            {
                this._mstSupportCard = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstSupportCard");
            }
            if (this._mstSupportCard == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstSupportCard)UnityEngine.Object.Instantiate(this._mstSupportCard);
            // For an unrecognized locale the default branch fills both fields from the _en
            // columns, as in the other localizing tables.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Description = entity.Description_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                        entity.Description = entity.Description_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Description = entity.Description_en;
                    }
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Motivation table, returned as a copy without any locale step.
    /// </summary>
    public MstMotivation MstMotivation
    {
        get
        {
            if (this._mstMotivation == null)
            {
                this._mstMotivation = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstMotivation");
            }
            if (this._mstMotivation == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstMotivation)UnityEngine.Object.Instantiate(this._mstMotivation);
        }
    }


    /// <summary>
    /// Bgm table, returned as a copy without any locale step.
    /// </summary>
    public MstBgm MstBgm
    {
        get
        {
            if (this._mstBgm == null)
            {
                this._mstBgm = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstBgm");
            }
            if (this._mstBgm == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstBgm)UnityEngine.Object.Instantiate(this._mstBgm);
        }
    }



    /// <summary>
    /// Mail table. The localized pair here is Title and Message rather than Name and Description.
    /// </summary>
    public MstMail MstMail
    {
        get
        {
            if (this._mstMail == null)
            {
                this._mstMail = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstMail");
            }
            if (this._mstMail == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstMail)UnityEngine.Object.Instantiate(this._mstMail);

            // Example: with Locale.id, a row gets Title from Title_id and Message from Message_id.
            // Its _ja and _en columns remain on the copy unchanged.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Title = entity.Title_id;
                        entity.Message = entity.Message_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Title = entity.Title_ja;
                        entity.Message = entity.Message_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Title = entity.Title_en;
                        entity.Message = entity.Message_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Ability table. Name is the only field reassigned from the locale columns.
    /// </summary>
    public MstAbility MstAbility
    {
        get
        {
            if (this._mstAbility == null)
            {
                this._mstAbility = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstAbility");
            }
            if (this._mstAbility == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstAbility)UnityEngine.Object.Instantiate(this._mstAbility);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Hint table. The Hint field itself is replaced by Hint_id, Hint_ja or Hint_en, so its value
    /// as loaded is not kept on the copy.
    /// </summary>
    public MstHint MstHint
    {
        get
        {
            if (this._mstHint == null)
            {
                this._mstHint = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstHint");
            }
            if (this._mstHint == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstHint)UnityEngine.Object.Instantiate(this._mstHint);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Hint = entity.Hint_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Hint = entity.Hint_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Hint = entity.Hint_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Unit level table, returned as a copy with no locale handling.
    /// </summary>
    public MstUnitLevel MstUnitLevel
    {
        get
        {
            if (this._mstUnitLevel == null)
            {
                this._mstUnitLevel = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstUnitLevel");
            }
            if (this._mstUnitLevel == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstUnitLevel)UnityEngine.Object.Instantiate(this._mstUnitLevel);
        }
    }

    /// <summary>
    /// Only Name is localized on this table, from Name_id, Name_ja or Name_en.
    /// </summary>
    public MstPromDirection MstPromDirection
    {
        get
        {
            if (this._mstPromDirection == null)
            {
                this._mstPromDirection = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstPromDirection");
            }
            if (this._mstPromDirection == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstPromDirection)UnityEngine.Object.Instantiate(this._mstPromDirection);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Only News is localized, from News_id, News_ja or News_en.
    /// </summary>
    public MstPromEvent MstPromEvent
    {
        get
        {
            if (this._mstPromEvent == null)
            {
                this._mstPromEvent = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstPromEvent");
            }
            if (this._mstPromEvent == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstPromEvent)UnityEngine.Object.Instantiate(this._mstPromEvent);
            // Each read copies the whole table again and rewrites News on every row of the new
            // copy.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.News = entity.News_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.News = entity.News_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.News = entity.News_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Name and Body are both localized from the same locale's columns.
    /// </summary>
    public MstPromTweet MstPromTweet
    {
        get
        {
            if (this._mstPromTweet == null)
            {
                this._mstPromTweet = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstPromTweet");
            }
            if (this._mstPromTweet == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstPromTweet)UnityEngine.Object.Instantiate(this._mstPromTweet);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Body = entity.Body_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                        entity.Body = entity.Body_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Body = entity.Body_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Only Name is localized, using the same three-way choice as MstPromDirection.
    /// </summary>
    public MstPromTweetName MstPromTweetName
    {
        get
        {
            if (this._mstPromTweetName == null)
            {
                this._mstPromTweetName = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstPromTweetName");
            }
            if (this._mstPromTweetName == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstPromTweetName)UnityEngine.Object.Instantiate(this._mstPromTweetName);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                    }
                    break;
            }
            return ret;
        }
    }
    /// <summary>
    /// Room level table, returned as a copy without locale handling.
    /// </summary>
    public MstPromRoomLevel MstPromRoomLevel
    {
        get
        {
            if (this._mstPromRoomLevel == null)
            {
                this._mstPromRoomLevel = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstPromRoomLevel");
            }
            if (this._mstPromRoomLevel == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstPromRoomLevel)UnityEngine.Object.Instantiate(this._mstPromRoomLevel);
        }
    }
    /// <summary>
    /// Name and Text are both localized from the columns for the current locale.
    /// </summary>
    public MstPromScoreEvalComment MstPromScoreEvalComment
    {
        get
        {
            if (this._mstPromScoreEvalComment == null)
            {
                this._mstPromScoreEvalComment = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstPromScoreEvalComment");
            }
            if (this._mstPromScoreEvalComment == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstPromScoreEvalComment)UnityEngine.Object.Instantiate(this._mstPromScoreEvalComment);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Text = entity.Text_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                        entity.Text = entity.Text_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Text = entity.Text_en;
                    }
                    break;
            }
            return ret;
        }
    }


    /// <summary>
    /// Scout table with Name and Description localized. Unlike MstUnit, its Locale.ja branch reads
    /// the _ja columns.
    /// </summary>
    public MstScout MstScout
    {
        get
        {
            if (this._mstScout == null)
            {
                this._mstScout = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstScout");
            }
            if (this._mstScout == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstScout)UnityEngine.Object.Instantiate(this._mstScout);

            // As in the other tables, the default branch covers Locale.en and any value other than
            // id or ja.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Description = entity.Description_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                        entity.Description = entity.Description_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Description = entity.Description_en;
                    }
                    break;
            }

            return ret;
        }
    }

    /// <summary>
    /// Scout unit table, returned as a copy with no locale step.
    /// </summary>
    public MstScoutUnit MstScoutUnit
    {
        get
        {
            if (this._mstScoutUnit == null)
            {
                this._mstScoutUnit = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstScoutUnit");
            }
            if (this._mstScoutUnit == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstScoutUnit)UnityEngine.Object.Instantiate(this._mstScoutUnit);
        }
    }

    /// <summary>
    /// Tutorial text table. Name and Text are localized the same way as in MstPromScoreEvalComment.
    /// </summary>
    public MstTutorialText MstTutorialText
    {
        get
        {
            if (this._mstTutorialText == null)
            {
                this._mstTutorialText = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstTutorialText");
            }
            if (this._mstTutorialText == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstTutorialText)UnityEngine.Object.Instantiate(this._mstTutorialText);
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_id;
                        entity.Text = entity.Text_id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_ja;
                        entity.Text = entity.Text_ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Name = entity.Name_en;
                        entity.Text = entity.Text_en;
                    }
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Trophy bonus table, returned as a copy with no locale step.
    /// </summary>
    public MstTrophyBonus MstTrophyBonus
    {
        get
        {
            if (this._mstTrophyBonus == null)
            {
                this._mstTrophyBonus = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstTrophyBonus");
            }
            if (this._mstTrophyBonus == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstTrophyBonus)UnityEngine.Object.Instantiate(this._mstTrophyBonus);
        }
    }

    /// <summary>
    /// Text table. Each row's Text is taken from its id, ja or en member, depending on the locale.
    /// </summary>
    public MstLocalization MstLocalization
    {
        get
        {
            if (this._mstLocalization == null)
            {
                this._mstLocalization = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstLocalization");
            }
            if (this._mstLocalization == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            var ret = (MstLocalization)UnityEngine.Object.Instantiate(this._mstLocalization);
            // After this switch, Text holds the string for the current locale, while the id, ja
            // and en members are still present on the returned copy.
            switch (LocalizationManager.LocaleCurrent)
            {
                case Enums.Locale.id:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Text = entity.id;
                    }
                    break;
                case Enums.Locale.ja:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Text = entity.ja;
                    }
                    break;
                case Enums.Locale.en:
                default:
                    foreach (var entity in ret.Entities)
                    {
                        entity.Text = entity.en;
                    }
                    break;
            }

            return ret;
        }
    }
    /// <summary>
    /// MstRunMikoScoreBonus table, returned as a plain copy like MstExp, with no locale step.
    /// </summary>
    public  MstRunMikoScoreBonus MstRunMikoScoreBonus 
    {
        get 
        {
            if (this._mstRunMikoScoreBonus == null)
            {
                this._mstRunMikoScoreBonus = UnityEngine.Resources.Load(Const.RESOURCE_MST_DIR + "MstRunMikoScoreBonus");
            }
            if (this._mstRunMikoScoreBonus == null)
            {
                UnityEngine.Debug.LogError("Could not find master data.");
            }
            return (MstRunMikoScoreBonus)UnityEngine.Object.Instantiate(this._mstRunMikoScoreBonus);
        }
    }
}
