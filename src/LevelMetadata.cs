/*
 * Plain data classes describing playable levels and the packages that group them. They cover
 * display text, icons and colours, hints, media slots, game modes, team setups and start
 * locations, map size, forbidden units and unit overrides. Each class has a public parameterless
 * constructor and one that assigns every property; property setters are private, so other code
 * sets values only through those constructors. Origin and AuthorName are the exceptions: they are
 * publicly settable and marked JsonIgnore for both reading and writing. LevelMetadataInfo
 * instances compare and hash by ID alone.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using LitJson;

namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// Every property starts null, and the parameterless constructor leaves them all null, so
    /// consumers must cope with a missing name, description, icon, video or colour.
    /// </summary>
    public class DisplayInfo
    {
        public string Name { get; private set; } = null;
        public string Description { get; private set; } = null;
        public string SecondaryDescription { get; private set; } = null;
        public StreamableAssetDescriptor IconPrimary { get; private set; } = null;
        public StreamableAssetDescriptor IconSecondary { get; private set; } = null;
        public StreamableAssetDescriptor IconTertiary { get; private set; } = null;
        public StreamableAssetDescriptor PreviewVideo { get; private set; } = null;
        public Colour ColorPrimary { get; private set; } = null;
        public Colour ColorSecondary { get; private set; } = null;
        public Colour ColorTertiary { get; private set; } = null;

        public DisplayInfo()
        {

        }

        /// <summary>
        /// Each argument is stored as given; descriptor and colour objects are kept by reference,
        /// not copied.
        /// </summary>
        public DisplayInfo(string name, string description, string secondaryDescription,
            StreamableAssetDescriptor iconPrimary, StreamableAssetDescriptor iconSecondary, StreamableAssetDescriptor iconTertiary,
            StreamableAssetDescriptor previewVideo, Colour colorPrimary, Colour colorSecondary, Colour colorTertiary)
        {
            Name = name;
            Description = description;
            SecondaryDescription = secondaryDescription;
            IconPrimary = iconPrimary;
            IconSecondary = iconSecondary;
            IconTertiary = iconTertiary;
            PreviewVideo = previewVideo;
            ColorPrimary = colorPrimary;
            ColorSecondary = colorSecondary;
            ColorTertiary = colorTertiary;

        }
    }

    /// <summary>
    /// With the parameterless constructor, Hints is null, AllowMerging is false and Weight is 0.
    /// </summary>
    public class HintCollectionInfo
    {
        public DisplayInfo[] Hints { get; private set; } = null;
        public bool AllowMerging { get; private set; } = false;
        [JsonNumericalPrecision(3)]
        public float Weight { get; private set; } = 0.0f;

        public HintCollectionInfo()
        {

        }
        public HintCollectionInfo(DisplayInfo[] hints, bool allowMerging, float weight)
        {
            Hints = hints;
            AllowMerging = allowMerging;
            Weight = weight;
        }
    }

    /// <summary>
    /// GameModeSuid has no initializer, so the parameterless constructor leaves it at its type's
    /// default value while SortOrder is 0.
    /// </summary>
    public class LevelGameModeInfo
    {
        public Suid GameModeSuid { get; private set; }
        public int SortOrder { get; private set; } = 0;

        public LevelGameModeInfo()
        {

        }

        public LevelGameModeInfo(Suid gameModeSuid, int sortOrder)
        {
            GameModeSuid = gameModeSuid;
            SortOrder = sortOrder;
        }
    }

    public class LevelGameModeSearchInfo
    {
        public Suid GameModeSearchSuid { get; private set; }
        public int SortOrder { get; private set; }

        public LevelGameModeSearchInfo()
        {

        }

        /// <summary>
        /// The gameModeSuid argument is stored in GameModeSearchSuid.
        /// </summary>
        public LevelGameModeSearchInfo(Suid gameModeSuid, int sortOrder)
        {
            GameModeSearchSuid = gameModeSuid;
            SortOrder = sortOrder;
        }
    }

    /// <summary>
    /// Offers a layout type and thumbnail plus five numbered slots each for strings, textures and
    /// videos. Slots that are not supplied stay null, and NarrativeAudioLocID stays 0.
    /// </summary>
    public class LevelMediaContentInfo
    {
        public string LayoutType { get; private set; } = null;
        public StreamableAssetDescriptor Thumbnail { get; private set; } = null;

        public string String1 { get; private set; } = null;
        public string String2 { get; private set; } = null;
        public string String3 { get; private set; } = null;
        public string String4 { get; private set; } = null;
        public string String5 { get; private set; } = null;

        public StreamableAssetDescriptor Texture1 { get; private set; } = null;
        public StreamableAssetDescriptor Texture2 { get; private set; } = null;
        public StreamableAssetDescriptor Texture3 { get; private set; } = null;
        public StreamableAssetDescriptor Texture4 { get; private set; } = null;
        public StreamableAssetDescriptor Texture5 { get; private set; } = null;

        public StreamableAssetDescriptor Video1 { get; private set; } = null;
        public StreamableAssetDescriptor Video2 { get; private set; } = null;
        public StreamableAssetDescriptor Video3 { get; private set; } = null;
        public StreamableAssetDescriptor Video4 { get; private set; } = null;
        public StreamableAssetDescriptor Video5 { get; private set; } = null;
        
        public uint NarrativeAudioLocID { get; private set; } = 0;

        public LevelMediaContentInfo()
        {

        }

        /// <summary>
        /// Arguments follow the property order: layout, thumbnail, strings 1-5, textures 1-5,
        /// videos 1-5, then the audio ID. Arguments within a group share a type, so swapping two of
        /// them still compiles.
        /// </summary>
        public LevelMediaContentInfo(string layoutType, StreamableAssetDescriptor thumbnail,
            string string1, string string2, string string3, string string4, string string5,
            StreamableAssetDescriptor texture1, StreamableAssetDescriptor texture2, StreamableAssetDescriptor texture3, StreamableAssetDescriptor texture4, StreamableAssetDescriptor texture5,
            StreamableAssetDescriptor video1, StreamableAssetDescriptor video2, StreamableAssetDescriptor video3, StreamableAssetDescriptor video4, StreamableAssetDescriptor video5,
            uint narrativeAudioLocID)
        {
            LayoutType = layoutType;
            Thumbnail = thumbnail;
            String1 = string1;
            String2 = string2;
            String3 = string3;
            String4 = string4;
            String5 = string5;
            Texture1 = texture1;
            Texture2 = texture2;
            Texture3 = texture3;
            Texture4 = texture4;
            Texture5 = texture5;
            Video1 = video1;
            Video2 = video2;
            Video3 = video3;
            Video4 = video4;
            Video5 = video5;
            NarrativeAudioLocID = narrativeAudioLocID;
        }
    }

    public class LevelMetadataInfo
    {
        /// <summary>
        /// The sole input to equality and hashing for this class.
        /// </summary>
        public Suid ID { get; private set; }
        public bool IsTemplate { get; private set; } = false;
        public bool IsUserCreated { get; private set; } = false;
        public string InternalName { get; private set; }
        public DisplayInfo DisplayInfo { get; private set; } = null;
        public Suid FeatureFlag { get; private set; }
        public HintCollectionInfo LevelSpecificHints { get; private set; } = null;
        public LevelMediaContentInfo[] LevelMediaContent { get; private set; } = null;
        public LevelGameModeInfo[] GameModes { get; private set; } = null;
        public LevelGameModeSearchInfo[] GameModeSearches { get; private set; } = null;
        public int MissionAct { get; private set; }
        public Suid NextLevelId { get; private set; }
        public int PlayerCount { get; private set; } = 0;
        public int TeamCount { get; private set; } = 0;
        public bool HasMultipleTeams { get; private set; } = false;
        public StartLocationInfo[] StartLocations { get; private set; } = null;
        public TeamsConfigurationInfo[] TeamConfigurations { get; private set; } = null;

        /// <summary>
        /// Returns the first team configuration or null. Worked cases: for a null array, ?.Length
        /// gives null and null &gt; 0 is false, so the result is null; for an empty array, 0 &gt; 0
        /// is false, so the result is also null.
        /// </summary>
        public TeamsConfigurationInfo DefaultTeamConfig => TeamConfigurations?.Length > 0 ? TeamConfigurations?[0] : null;

        public Suid[] CommanderSlots { get; private set; } = null;

        public int Width { get; private set; } = 0;
        public int Height { get; private set; } = 0;

        public Suid[] ForbiddenUnits { get; private set; } = null;
        
        public UnitOverrideDescriptorInfo[] UnitOverrides { get; private set; } = null;

        public string[] PreloadAssetBundles { get; private set; } = null;

        /// <summary>
        /// Excluded from JSON in both directions, so a value set in code is lost on a
        /// serialize-and-read round trip.
        /// </summary>
        [JsonIgnore(JsonIgnore.Write | JsonIgnore.Read)]
        public ContentOrigin Origin { get; set; }

        /// <summary>
        /// Also excluded from JSON both ways, and null unless code assigns it.
        /// </summary>
        [JsonIgnore(JsonIgnore.Write | JsonIgnore.Read)]
        public string AuthorName { get; set; } = null;

        public LevelMetadataInfo()
        {

        }

        /// <summary>
        /// Several arguments share a type (the Suid arguments id, featureFlag and nextLevelId, and
        /// the ints missionAct, playerCount, teamCount, width and height), so misordering them
        /// compiles silently. Width and height come last here, unlike their position among the
        /// properties.
        /// </summary>
        public LevelMetadataInfo(Suid id, bool isTemplate, bool isUserCreated, string internalName, DisplayInfo displayInfo, Suid featureFlag,
            HintCollectionInfo levelSpecificHints, LevelMediaContentInfo[] levelMediaContent, LevelGameModeInfo[] gameModes, LevelGameModeSearchInfo[] gameModeSearches, int missionAct,
            Suid nextLevelId, int playerCount, int teamCount, bool hasMultipleTeams, 
            StartLocationInfo[] startLocations, TeamsConfigurationInfo[] teamConfigurations, Suid[] commanderSlots, Suid[] forbiddenUnits,
            UnitOverrideDescriptorInfo[] unitOverrides, string[] preloadAssetBundles, int width, int height)
        {
            ID = id;
            IsTemplate = isTemplate;
            IsUserCreated = isUserCreated;
            InternalName = internalName;
            DisplayInfo = displayInfo;
            FeatureFlag = featureFlag;
            LevelSpecificHints = levelSpecificHints;
            LevelMediaContent = levelMediaContent;
            GameModes = gameModes;
            GameModeSearches = gameModeSearches;
            MissionAct = missionAct;
            NextLevelId = nextLevelId;
            PlayerCount = playerCount;
            TeamCount = teamCount;
            HasMultipleTeams = hasMultipleTeams;
            StartLocations = startLocations;
            TeamConfigurations = teamConfigurations;
            CommanderSlots = commanderSlots;
            ForbiddenUnits = forbiddenUnits;
            UnitOverrides = unitOverrides;
            PreloadAssetBundles = preloadAssetBundles;
            Width = width;
            Height = height;
        }

        private bool Equals(LevelMetadataInfo other)
        {
            // Compares IDs only; every other field may differ. The caller has already ruled out
            // null.
            return ID.Equals(other.ID);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a subclass never equals a
            // LevelMetadataInfo even when the IDs match.
            if (obj.GetType() != GetType()) return false;
            return Equals((LevelMetadataInfo)obj);
        }

        public override int GetHashCode()
        {
            // Built from ID alone, matching Equals, so two objects with the same ID land in the
            // same hash bucket.
            return ID.GetHashCode();
        }

        public static bool operator ==(LevelMetadataInfo left, LevelMetadataInfo right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is; otherwise it calls the ID-based override.
            return Equals(left, right);
        }

        public static bool operator !=(LevelMetadataInfo left, LevelMetadataInfo right)
        {
            return !Equals(left, right);
        }
    }

    public class StartLocationInfo
    {
        /// <summary>
        /// The parameterless constructor leaves TeamID at 0, TeamName null and TeamSuid at its
        /// type's default value.
        /// </summary>
        public int TeamID { get; private set; } = 0;
        public Suid TeamSuid { get; private set; }
        public string TeamName { get; private set; } = null;

        public StartLocationInfo()
        {

        }
        public StartLocationInfo(int teamID, Suid teamSuid, string teamName)
        {
            TeamID = teamID;
            TeamSuid = teamSuid;
            TeamName = teamName;
        }
    }

    public class TeamsConfigurationInfo
    {
        /// <summary>
        /// One team configuration, whose Teams array is null until the constructor receives one;
        /// LevelMetadataInfo treats the first configuration as its default.
        /// </summary>
        public TeamsConfigurationTeamInfo[] Teams { get; private set; } = null;

        public TeamsConfigurationInfo()
        {

        }
        public TeamsConfigurationInfo(TeamsConfigurationTeamInfo[] teams)
        {
            Teams = teams;
        }
    }
    public class TeamsConfigurationTeamInfo
    {
        /// <summary>
        /// Commander slots as plain ints, unlike the Suid array of the same name on
        /// LevelMetadataInfo; null by default.
        /// </summary>
        public int[] CommanderSlots { get; private set; } = null;

        public TeamsConfigurationTeamInfo()
        {

        }

        public TeamsConfigurationTeamInfo(int[] commanderSlots)
        {
            CommanderSlots = commanderSlots;
        }
    }

    public class UnitOverrideDescriptorInfo
    {
        public Suid UnitBlueprintId { get; private set; }
        public string OverrideDescription { get; private set; } = null;

        public UnitOverrideDescriptorInfo()
        {
            // Unlike the other parameterless constructors, this one sets its Suid explicitly to
            // Suid.Empty.
            UnitBlueprintId = Suid.Empty;
        }

        public UnitOverrideDescriptorInfo(Suid unitBlueprintId, string overrideDescription)
        {
            UnitBlueprintId = unitBlueprintId;
            OverrideDescription = overrideDescription;
        }
    }

    public class PackageMetadataInfoV1
    {
        public Suid ID { get; private set; }
        /// <summary>
        /// Holds the given list by reference, so later changes to that list show here. The
        /// parameterless constructor leaves it null.
        /// </summary>
        public List<LevelMetadataInfo> Levels { get; private set; }
        
        /// <summary>
        /// Like the fields of the same name on LevelMetadataInfo, excluded from JSON in both
        /// directions.
        /// </summary>
        [JsonIgnore(JsonIgnore.Write | JsonIgnore.Read)]
        public ContentOrigin Origin { get; set; }

        public PackageMetadataInfoV1()
        {
        }

        public PackageMetadataInfoV1(Suid id, List<LevelMetadataInfo> levels)
        {
            ID = id;
            Levels = levels;
        }
    }
}
