/*
 * Defines the first schema of the SQLite database behind DataContext as Entity Framework Core
 * migration steps. Up creates 26 tables, 18 foreign keys and 14 indexes, and Down drops every one
 * of those tables again. Up first creates the 14 tables that point at no other table. It then
 * creates the tables that hold foreign keys, each one after the table it references, and adds the
 * indexes last, once all their columns exist. Down runs in reverse dependency order, so tables
 * that reference others are removed before the tables they point to.
 */
using System;
using ControlService.DataBaseContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <summary>
    /// Up and Down of the first migration, written from its designer (20230314104428_Init.cs beside this file).
    /// </summary>
    [DbContext(typeof(DataContext))]
    [Migration("20230314104428_Init")]
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table keyed by one integer column carries the Sqlite:Autoincrement annotation,
            // which makes that key an INTEGER PRIMARY KEY AUTOINCREMENT column. SQLite then
            // assigns increasing values and does not give the id of a deleted row to a new one.
            // Booleans are stored throughout as INTEGER 0 or 1, because SQLite has no separate
            // boolean type.
            migrationBuilder.CreateTable(
                name: "AgentBhapticsSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    Endpoint = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Endpoint may be null while Enabled and Port are required, so a row may hold
                    // a port and no endpoint. Agents.BhapticsId points here without a delete
                    // action, so a row still linked to an agent cannot be deleted.
                    table.PrimaryKey("PK_AgentBhapticsSettings", x => x.Id);
                });

            // The Description_ columns share one prefix and hold one nested group of values inside
            // the Builds row. Every one of them is nullable, even the int and bool ones, so a
            // build may carry no description at all, and readers must accept null in each of these
            // columns.
            migrationBuilder.CreateTable(
                name: "Builds",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description_Aid = table.Column<int>(type: "INTEGER", nullable: true),
                    Description_CanStream = table.Column<bool>(type: "INTEGER", nullable: true),
                    Description_Gid = table.Column<int>(type: "INTEGER", nullable: true),
                    Description_InstalledOnAllAgents = table.Column<bool>(type: "INTEGER", nullable: true),
                    Description_IsDefault = table.Column<bool>(type: "INTEGER", nullable: true),
                    Description_IsDownloaded = table.Column<bool>(type: "INTEGER", nullable: true),
                    Description_IsGlobal = table.Column<bool>(type: "INTEGER", nullable: true),
                    Description_LaunchType = table.Column<string>(type: "TEXT", nullable: true),
                    Description_Manufacturer = table.Column<string>(type: "TEXT", nullable: true),
                    Description_Mid = table.Column<int>(type: "INTEGER", nullable: true),
                    Description_ParralelClientsLaunching = table.Column<bool>(type: "INTEGER", nullable: true),
                    Description_Title = table.Column<string>(type: "TEXT", nullable: true),
                    Description_Version = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Builds is the principal for ArtifactDescription and ManifestRule, whose
                    // ArtifactManifestId points here with cascade delete. Removing a build
                    // therefore removes its artifacts and rules in the same delete.
                    table.PrimaryKey("PK_Builds", x => x.Id);
                });

            // HMDBindList has no foreign keys and no index besides its key, so nothing ties its
            // HMD, IP or Name values to other tables. The schema also lets two rows share the same
            // IP or HMD value.
            migrationBuilder.CreateTable(
                name: "HMDBindList",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    HMD = table.Column<string>(type: "TEXT", nullable: true),
                    IP = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HMDBindList", x => x.Id);
                });

            // LocalPlaygroundSettings is keyed by Gid rather than Id, and Gid autoincrements.
            // SQLite still accepts an explicit Gid on insert, as long as it is not already taken,
            // so a row can carry an identifier supplied from elsewhere; only when none is given
            // does SQLite pick the next value.
            migrationBuilder.CreateTable(
                name: "LocalPlaygroundSettings",
                columns: table => new
                {
                    Gid = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomName = table.Column<string>(type: "TEXT", nullable: true),
                    IsChild = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseCustomIcon = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseCustomName = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // LocalPlaygroundSettings_Childs cascades from this key, so deleting a
                    // settings row also deletes its list of child ids.
                    table.PrimaryKey("PK_LocalPlaygroundSettings", x => x.Gid);
                });

            // Gid here is a required integer with no index and no unique constraint, so two
            // Locations rows may share a Gid. Joins from Playgrounds go through Id, which
            // LocationItemId references.
            migrationBuilder.CreateTable(
                name: "Locations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Gid = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Because Playgrounds.LocationItemId has no delete action, a location that
                    // still has playgrounds stays undeletable while SQLite foreign-key enforcement
                    // is on.
                    table.PrimaryKey("PK_Locations", x => x.Id);
                });

            // OculusHelmet rows are shared targets: AgentOculusSettings points at them twice,
            // through Helmet1Id and Helmet2Id, and neither link cascades. The port is a required
            // integer, while the address and serial may be null.
            migrationBuilder.CreateTable(
                name: "OculusHelmet",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OculusQuestIp = table.Column<string>(type: "TEXT", nullable: true),
                    OculusQuestPort = table.Column<int>(type: "INTEGER", nullable: false),
                    OculusQuestSerial = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A helmet still referenced by either Helmet1Id or Helmet2Id cannot be deleted
                    // while foreign-key enforcement is on. The referencing settings row must be
                    // cleared or removed first.
                    table.PrimaryKey("PK_OculusHelmet", x => x.Id);
                });

            // OrderGame holds only a nullable Name keyed by Id. Order.GameId points here without
            // cascade, so a game still used by an order cannot be removed.
            migrationBuilder.CreateTable(
                name: "OrderGame",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // No index besides the key is needed here, because lookups from Order go by
                    // Id.
                    table.PrimaryKey("PK_OrderGame", x => x.Id);
                });

            // QRSSList is keyed by a Guid that the application must supply, because a TEXT key
            // gets no autoincrement; the Guid is stored in text form. IPAddress, Name and Port are
            // NOT NULL, so an insert with any of them null fails. Port is stored as text, not as a
            // number, so numeric comparisons on it in SQL do not behave like integer ones.
            migrationBuilder.CreateTable(
                name: "QRSSList",
                columns: table => new
                {
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    CurrentSettingsID = table.Column<int>(type: "INTEGER", nullable: false),
                    IPAddress = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Port = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // CurrentSettingsID is a plain required column with no foreign key to
                    // SettingsItems. The database neither checks that the id exists nor stops that
                    // settings row from being deleted.
                    table.PrimaryKey("PK_QRSSList", x => x.Guid);
                });

            // QRSStoPlaygroundBindList links a QRSSGuid to a PlaygroundGid by value only: neither
            // column has a foreign key or an index. Deleting a QRSSList row or a playground leaves
            // these binding rows in place, and the schema lets the same pair be stored more than
            // once.
            migrationBuilder.CreateTable(
                name: "QRSStoPlaygroundBindList",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    PlaygroundGid = table.Column<int>(type: "INTEGER", nullable: false),
                    QRSSGuid = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_QRSStoPlaygroundBindList", x => x.Id);
                });

            // SavedSessions stores the required ids and flags of a session, plus two nullable
            // groups, Language_ and ScheduleItem_, kept in the same row; when a group is absent,
            // all of its columns are null. ScheduleItem_BookingSessionDate is a DateTime stored as
            // TEXT, so ordering or comparing it in raw SQL works on the stored string. The long
            // and ulong columns use SQLite's signed 64-bit INTEGER storage.
            migrationBuilder.CreateTable(
                name: "SavedSessions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AppId = table.Column<int>(type: "INTEGER", nullable: false),
                    BuildId = table.Column<int>(type: "INTEGER", nullable: false),
                    InitialLaunch = table.Column<bool>(type: "INTEGER", nullable: false),
                    PlaygroundId = table.Column<int>(type: "INTEGER", nullable: false),
                    TType = table.Column<int>(type: "INTEGER", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Language_Id = table.Column<int>(type: "INTEGER", nullable: true),
                    Language_Name = table.Column<string>(type: "TEXT", nullable: true),
                    Language_Title = table.Column<string>(type: "TEXT", nullable: true),
                    ScheduleItem_AvailablePersons = table.Column<long>(type: "INTEGER", nullable: true),
                    ScheduleItem_BookingSessionDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ScheduleItem_BookingSessionId = table.Column<ulong>(type: "INTEGER", nullable: true),
                    ScheduleItem_BookingSessionTime = table.Column<string>(type: "TEXT", nullable: true),
                    ScheduleItem_IsPartialPaymentAvailable = table.Column<bool>(type: "INTEGER", nullable: true),
                    ScheduleItem_PlaygroundId = table.Column<long>(type: "INTEGER", nullable: true),
                    ScheduleItem_PrepaidAmountPercentage = table.Column<string>(type: "TEXT", nullable: true),
                    ScheduleItem_Price = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Two tables reference this key with different rules. Order cascades, so an
                    // order's rows go with its session. Agents.SessionConfigurationId has no
                    // delete action, so a session still assigned to an agent cannot be deleted
                    // until that link is cleared.
                    table.PrimaryKey("PK_SavedSessions", x => x.Id);
                });

            // SettingsItems holds one wide row per settings record. The unprefixed columns are
            // single values. Each prefixed group (Agents_, AmsSettings_, DownloadsSettings_,
            // GameStatisticsSettings_, MaMaSettings_, RalreLio_, SessionSettings_, ZeroPose_,
            // buildsSettings_) is a nested set of values stored inline, with every column
            // nullable. Some groups nest one level deeper with a second prefix, as in
            // Agents_FtpSettings_Port. The unprefixed int and bool columns are NOT NULL, so each
            // insert must carry a value for them; ServicePort is a uint kept as INTEGER.
            migrationBuilder.CreateTable(
                name: "SettingsItems",
                columns: table => new
                {
                    SettingsID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AgentClientRequestRetryCount = table.Column<int>(type: "INTEGER", nullable: false),
                    AgentClientRequestTimeoutInSeconds = table.Column<int>(type: "INTEGER", nullable: false),
                    AgentClientSecondsBtwRequestRetry = table.Column<int>(type: "INTEGER", nullable: false),
                    BuildsToDownloadPath = table.Column<string>(type: "TEXT", nullable: true),
                    CheckBuildOnTalmetiaComMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    CheckNewBuildsTimerMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    CheckNewTorrentTimerMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrentlocationGid = table.Column<int>(type: "INTEGER", nullable: false),
                    DefaultHubServerIp = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultLanguage = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultServerIp = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultTrackingType = table.Column<string>(type: "TEXT", nullable: true),
                    EnableBuildSync = table.Column<bool>(type: "INTEGER", nullable: false),
                    EnableTorrentLoading = table.Column<bool>(type: "INTEGER", nullable: false),
                    LocationType = table.Column<int>(type: "INTEGER", nullable: false),
                    LoginDate = table.Column<string>(type: "TEXT", nullable: true),
                    PlagroundsIcons = table.Column<string>(type: "TEXT", nullable: true),
                    ServicePort = table.Column<uint>(type: "INTEGER", nullable: false),
                    SteamGridTaskDelay = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeBetweenLoadOnAgentsInSeconds = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeBetweenSteamVDALVRLaunch = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeBtwAppListUpdate = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeBtwScheduleUpdate = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeBtwTechAccessUpdate = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeRangeToCheckBookingInMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    TrackingIniDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    UseTwoHelmetSets = table.Column<bool>(type: "INTEGER", nullable: false),
                    UserString = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_AmsCallbackUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_EnableFtpLogs = table.Column<bool>(type: "INTEGER", nullable: true),
                    Agents_PlayAudio = table.Column<bool>(type: "INTEGER", nullable: true),
                    Agents_ServiceIp = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_FtpSettings_Host = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_FtpSettings_IncludeCrashes = table.Column<bool>(type: "INTEGER", nullable: true),
                    Agents_FtpSettings_Login = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_FtpSettings_OnlyLatestLogs = table.Column<bool>(type: "INTEGER", nullable: true),
                    Agents_FtpSettings_Password = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_FtpSettings_Path = table.Column<string>(type: "TEXT", nullable: true),
                    Agents_FtpSettings_Port = table.Column<int>(type: "INTEGER", nullable: true),
                    AmsSettings_Location = table.Column<string>(type: "TEXT", nullable: true),
                    AmsSettings_Login = table.Column<string>(type: "TEXT", nullable: true),
                    AmsSettings_MaxCount = table.Column<int>(type: "INTEGER", nullable: true),
                    AmsSettings_Password = table.Column<string>(type: "TEXT", nullable: true),
                    AmsSettings_ProlongateAfterSession = table.Column<bool>(type: "INTEGER", nullable: true),
                    AmsSettings_ProlongateAfterSessionMin = table.Column<int>(type: "INTEGER", nullable: true),
                    AmsSettings_Region = table.Column<string>(type: "TEXT", nullable: true),
                    AmsSettings_Token = table.Column<string>(type: "TEXT", nullable: true),
                    AmsSettings_Url = table.Column<string>(type: "TEXT", nullable: true),
                    AmsSettings_UseAms = table.Column<bool>(type: "INTEGER", nullable: true),
                    DownloadsSettings_BuildServerLogin = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadsSettings_BuildServerPassword = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadsSettings_BuildsServerDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadsSettings_BuildsServerHost = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadsSettings_EnableDownloads = table.Column<bool>(type: "INTEGER", nullable: true),
                    DownloadsSettings_SecondsBtwCheckLoadings = table.Column<int>(type: "INTEGER", nullable: true),
                    GameStatisticsSettings_Token = table.Column<string>(type: "TEXT", nullable: true),
                    GameStatisticsSettings_UseToken = table.Column<bool>(type: "INTEGER", nullable: true),
                    MaMaSettings_Domain = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_HubServerIp = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_RabbitMQEnabled = table.Column<bool>(type: "INTEGER", nullable: true),
                    MaMaSettings_Secret = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_RabbitMQSettings_Durable = table.Column<bool>(type: "INTEGER", nullable: true),
                    MaMaSettings_RabbitMQSettings_Host = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_RabbitMQSettings_Login = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_RabbitMQSettings_Password = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_RabbitMQSettings_Port = table.Column<int>(type: "INTEGER", nullable: true),
                    MaMaSettings_RabbitMQSettings_VirtualHost = table.Column<string>(type: "TEXT", nullable: true),
                    MaMaSettings_ServerLcsSettings_ServerIp = table.Column<string>(type: "TEXT", nullable: true),
                    RalreLio_Login = table.Column<string>(type: "TEXT", nullable: true),
                    RalreLio_Password = table.Column<string>(type: "TEXT", nullable: true),
                    RalreLio_Tvscreenpath = table.Column<string>(type: "TEXT", nullable: true),
                    RalreLio_Url = table.Column<string>(type: "TEXT", nullable: true),
                    SessionSettings_AutoCloseSession = table.Column<bool>(type: "INTEGER", nullable: true),
                    SessionSettings_DefaultDuration = table.Column<int>(type: "INTEGER", nullable: true),
                    SessionSettings_EndNotificationCount = table.Column<int>(type: "INTEGER", nullable: true),
                    SessionSettings_ProlongationTime = table.Column<int>(type: "INTEGER", nullable: true),
                    SessionSettings_TimeBeforeSessionEnd = table.Column<int>(type: "INTEGER", nullable: true),
                    ZeroPose_m0 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m1 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m10 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m11 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m2 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m3 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m4 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m5 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m6 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m7 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m8 = table.Column<float>(type: "REAL", nullable: true),
                    ZeroPose_m9 = table.Column<float>(type: "REAL", nullable: true),
                    buildsSettings_BuildsFolder = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The ZeroPose_ columns are listed m0, m1, m10, m11, m2 and so on, because
                    // column names are sorted as text. Any code reading them must go by name, not
                    // by position. GameStatisticsCallback depends on this key with cascade delete.
                    table.PrimaryKey("PK_SettingsItems", x => x.SettingsID);
                });

            // Trackers holds eight nullable TEXT columns and is referenced only from
            // Agents.TrackersId, without a delete action.
            migrationBuilder.CreateTable(
                name: "Trackers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    HD = table.Column<string>(type: "TEXT", nullable: true),
                    LF = table.Column<string>(type: "TEXT", nullable: true),
                    LH = table.Column<string>(type: "TEXT", nullable: true),
                    LL = table.Column<string>(type: "TEXT", nullable: true),
                    RF = table.Column<string>(type: "TEXT", nullable: true),
                    RH = table.Column<string>(type: "TEXT", nullable: true),
                    RL = table.Column<string>(type: "TEXT", nullable: true),
                    RT = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A Trackers row still linked from an agent cannot be deleted while
                    // enforcement is on; unlinking the agent comes first.
                    table.PrimaryKey("PK_Trackers", x => x.Id);
                });

            // VideoSurfaceSettingsList carries only a required flag. MplayerSettings rows attach
            // to it through a nullable foreign key that cascades.
            migrationBuilder.CreateTable(
                name: "VideoSurfaceSettingsList",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EnableVideoSurfaceStreaming = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting one of these rows deletes each MplayerSettings row whose
                    // VideoSurfaceSettingsId matches it. Rows with a null VideoSurfaceSettingsId
                    // belong to no surface and are left alone.
                    table.PrimaryKey("PK_VideoSurfaceSettingsList", x => x.Id);
                });

            // VNCSettings uses VNCId as its autoincrement key, and the referencing column in
            // Agents is named VNCSettingsVNCId after it. The three port columns are NOT NULL
            // integers with no check constraint, so any 32-bit value is stored as given.
            migrationBuilder.CreateTable(
                name: "VNCSettings",
                columns: table => new
                {
                    VNCId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EnableVNC = table.Column<bool>(type: "INTEGER", nullable: false),
                    VNCPassword = table.Column<string>(type: "TEXT", nullable: true),
                    VNCPort = table.Column<int>(type: "INTEGER", nullable: false),
                    VNCWebSocketPortPermanent = table.Column<int>(type: "INTEGER", nullable: false),
                    VNCWebSocketPortTemporary = table.Column<int>(type: "INTEGER", nullable: false),
                    WebsockifyPath = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Agents.VNCSettingsVNCId points here with no delete action, so a VNC settings
                    // row stays while any agent references it.
                    table.PrimaryKey("PK_VNCSettings", x => x.VNCId);
                });

            // ArtifactDescription is the first table with a foreign key, so it is created only
            // after Builds exists. ArtifactManifestId is NOT NULL, so each artifact must belong to
            // exactly one build. Delay is a required integer, while Args, Name and Path may be
            // null.
            migrationBuilder.CreateTable(
                name: "ArtifactDescription",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Args = table.Column<string>(type: "TEXT", nullable: true),
                    ArtifactManifestId = table.Column<int>(type: "INTEGER", nullable: false),
                    Delay = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ArtifactDescription", x => x.Id);
                    // With cascade, removing a Builds row also removes every artifact pointing to
                    // it, leaving no orphaned rows.
                    table.ForeignKey(
                        name: "FK_ArtifactDescription_Builds_ArtifactManifestId",
                        column: x => x.ArtifactManifestId,
                        principalTable: "Builds",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ManifestRule follows the same pattern as ArtifactDescription: a required
            // ArtifactManifestId pointing at Builds with cascade delete, required Type and Value
            // integers, and a nullable Artifact text.
            migrationBuilder.CreateTable(
                name: "ManifestRule",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Artifact = table.Column<string>(type: "TEXT", nullable: true),
                    ArtifactManifestId = table.Column<int>(type: "INTEGER", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Value = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ManifestRule", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ManifestRule_Builds_ArtifactManifestId",
                        column: x => x.ArtifactManifestId,
                        principalTable: "Builds",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LocalPlaygroundSettings_Childs stores a list of long ids for each settings row. Its
            // key is the pair (LocalPlaygroundSettingsGid, Id), with no autoincrement, so an Id
            // may repeat under different owners but only once per owner. For example, (5, 12) and
            // (6, 12) may coexist, while a second (5, 12) is rejected.
            migrationBuilder.CreateTable(
                name: "LocalPlaygroundSettings_Childs",
                columns: table => new
                {
                    LocalPlaygroundSettingsGid = table.Column<int>(type: "INTEGER", nullable: false),
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Because LocalPlaygroundSettingsGid leads the composite key, the key's own
                    // index already serves lookups by owner, and no separate index is created for
                    // this foreign key.
                    table.PrimaryKey("PK_LocalPlaygroundSettings_Childs", x => new { x.LocalPlaygroundSettingsGid, x.Id });
                    table.ForeignKey(
                        name: "FK_LocalPlaygroundSettings_Childs_LocalPlaygroundSettings_LocalPlaygroundSettingsGid",
                        column: x => x.LocalPlaygroundSettingsGid,
                        principalTable: "LocalPlaygroundSettings",
                        principalColumn: "Gid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Playgrounds depends on Locations through the nullable LocationItemId, so a
            // playground may exist with no location. Gid, Type and the flags are required; Gid has
            // no unique constraint, so two playgrounds may carry the same Gid.
            migrationBuilder.CreateTable(
                name: "Playgrounds",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LocationItemId = table.Column<int>(type: "INTEGER", nullable: true),
                    CustomName = table.Column<string>(type: "TEXT", nullable: true),
                    Gid = table.Column<int>(type: "INTEGER", nullable: false),
                    IsChild = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    TechSessionControl = table.Column<bool>(type: "INTEGER", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    UseCustomIcon = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseCustomName = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Playgrounds", x => x.Id);
                    // No delete action is set here. A location that still has playgrounds cannot
                    // be deleted while enforcement is on, so LocationItemId must be cleared or
                    // changed first.
                    table.ForeignKey(
                        name: "FK_Playgrounds_Locations_LocationItemId",
                        column: x => x.LocationItemId,
                        principalTable: "Locations",
                        principalColumn: "Id");
                });

            // AgentOculusSettings holds two optional links to OculusHelmet plus required flags.
            // Neither link column is unique, so both may point at the same helmet, and one helmet
            // may serve many settings rows.
            migrationBuilder.CreateTable(
                name: "AgentOculusSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Helmet1Id = table.Column<int>(type: "INTEGER", nullable: true),
                    Helmet2Id = table.Column<int>(type: "INTEGER", nullable: true),
                    UseALVR = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseOculusQuest = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseSecondOculus = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseTwoHelmets = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseVirtualDesktop = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AgentOculusSettings", x => x.Id);
                    // Helmet1Id has no delete action, so the helmet it names stays protected for
                    // as long as the link is set; Helmet2Id below behaves the same way.
                    table.ForeignKey(
                        name: "FK_AgentOculusSettings_OculusHelmet_Helmet1Id",
                        column: x => x.Helmet1Id,
                        principalTable: "OculusHelmet",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_AgentOculusSettings_OculusHelmet_Helmet2Id",
                        column: x => x.Helmet2Id,
                        principalTable: "OculusHelmet",
                        principalColumn: "Id");
                });

            // Order rows belong to one SavedSessions row through
            // ScheduleItemSessionConfigurationId, which forms the key together with Id. Id is not
            // autoincremented, so the caller supplies it, and it must be unique only within its
            // session. The table name is an SQL keyword; it works because EF Core quotes
            // identifiers in the SQL it generates.
            migrationBuilder.CreateTable(
                name: "Order",
                columns: table => new
                {
                    ScheduleItemSessionConfigurationId = table.Column<int>(type: "INTEGER", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    GameId = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OrderType = table.Column<int>(type: "INTEGER", nullable: false),
                    Persons = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Order", x => new { x.ScheduleItemSessionConfigurationId, x.Id });
                    // GameId is nullable and has no delete action: an order may have no game, and
                    // a game that an order still references cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Order_OrderGame_GameId",
                        column: x => x.GameId,
                        principalTable: "OrderGame",
                        principalColumn: "Id");
                    // Cascade from SavedSessions: deleting a session removes all of its orders in
                    // the same delete.
                    table.ForeignKey(
                        name: "FK_Order_SavedSessions_ScheduleItemSessionConfigurationId",
                        column: x => x.ScheduleItemSessionConfigurationId,
                        principalTable: "SavedSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GameStatisticsCallback is keyed by a Guid the caller supplies and is tied to one
            // SettingsItems row. Its column name is GameStatisticsSettings followed by the
            // principal's key name, SettingsID. Token and Url may be null.
            migrationBuilder.CreateTable(
                name: "GameStatisticsCallback",
                columns: table => new
                {
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    GameStatisticsSettingsSettingsID = table.Column<int>(type: "INTEGER", nullable: false),
                    Token = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GameStatisticsCallback", x => x.Guid);
                    // Cascade: deleting the settings row deletes all callbacks attached to it.
                    table.ForeignKey(
                        name: "FK_GameStatisticsCallback_SettingsItems_GameStatisticsSettingsSettingsID",
                        column: x => x.GameStatisticsSettingsSettingsID,
                        principalTable: "SettingsItems",
                        principalColumn: "SettingsID",
                        onDelete: ReferentialAction.Cascade);
                });

            // MplayerSettings has both an autoincrement Id and a required Guid. Only Id is the
            // key, so the Guid is not checked for uniqueness. Port is a required integer, while Ip
            // and Name may be null.
            migrationBuilder.CreateTable(
                name: "MplayerSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    Ip = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false),
                    VideoSurfaceSettingsId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MplayerSettings", x => x.Id);
                    // Unlike every other nullable foreign key in this schema, this one cascades.
                    // The null option only lets a player exist without a surface; it does not keep
                    // a linked player alive when its surface is deleted.
                    table.ForeignKey(
                        name: "FK_MplayerSettings_VideoSurfaceSettingsList_VideoSurfaceSettingsId",
                        column: x => x.VideoSurfaceSettingsId,
                        principalTable: "VideoSurfaceSettingsList",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AgentsGuid stores Guid values for each playground, keyed by (PlaygroundId, Id) with
            // an Id the caller supplies. The Guid column has no foreign key, so nothing checks it
            // against Agents.Guid.
            migrationBuilder.CreateTable(
                name: "AgentsGuid",
                columns: table => new
                {
                    PlaygroundId = table.Column<int>(type: "INTEGER", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AgentsGuid", x => new { x.PlaygroundId, x.Id });
                    // Cascade from Playgrounds: deleting a playground drops its guid list with it.
                    table.ForeignKey(
                        name: "FK_AgentsGuid_Playgrounds_PlaygroundId",
                        column: x => x.PlaygroundId,
                        principalTable: "Playgrounds",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Playgrounds_Childs has the same shape as LocalPlaygroundSettings_Childs but belongs
            // to Playgrounds.Id. It holds a list of long ids per playground, one entry per
            // (PlaygroundId, Id) pair, and is deleted together with its playground.
            migrationBuilder.CreateTable(
                name: "Playgrounds_Childs",
                columns: table => new
                {
                    PlaygroundId = table.Column<int>(type: "INTEGER", nullable: false),
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Playgrounds_Childs", x => new { x.PlaygroundId, x.Id });
                    table.ForeignKey(
                        name: "FK_Playgrounds_Childs_Playgrounds_PlaygroundId",
                        column: x => x.PlaygroundId,
                        principalTable: "Playgrounds",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Agents is created after all five tables it points to: AgentBhapticsSettings,
            // AgentOculusSettings, SavedSessions, Trackers and VNCSettings. Guid is required but
            // not unique. The BuildSyncSettings_ and LocalSurfaceSettings_ groups are nested
            // values stored inline with nullable columns, including their inner Id and ID columns,
            // which are plain values here rather than keys.
            migrationBuilder.CreateTable(
                name: "Agents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BhapticsId = table.Column<int>(type: "INTEGER", nullable: true),
                    OculusId = table.Column<int>(type: "INTEGER", nullable: true),
                    TrackersId = table.Column<int>(type: "INTEGER", nullable: true),
                    VNCSettingsVNCId = table.Column<int>(type: "INTEGER", nullable: true),
                    Addr = table.Column<string>(type: "TEXT", nullable: true),
                    AmsId = table.Column<int>(type: "INTEGER", nullable: false),
                    BuildsPath = table.Column<string>(type: "TEXT", nullable: true),
                    CurrentPlaygroundGid = table.Column<int>(type: "INTEGER", nullable: false),
                    DelayBeforeCloseMplayer = table.Column<int>(type: "INTEGER", nullable: false),
                    EnableLocalVideoSurface = table.Column<bool>(type: "INTEGER", nullable: false),
                    EnableVideoStream = table.Column<bool>(type: "INTEGER", nullable: false),
                    EnableWakeOnLan = table.Column<bool>(type: "INTEGER", nullable: false),
                    FirewallDisable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    IsAmsAgent = table.Column<bool>(type: "INTEGER", nullable: false),
                    MacAddr = table.Column<string>(type: "TEXT", nullable: true),
                    MplayerPort = table.Column<int>(type: "INTEGER", nullable: false),
                    MplayerScreen = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    ObsArgs = table.Column<string>(type: "TEXT", nullable: true),
                    ObsPath = table.Column<string>(type: "TEXT", nullable: true),
                    PlaygroundGid = table.Column<int>(type: "INTEGER", nullable: false),
                    PlaygroundGids = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false),
                    Roles = table.Column<string>(type: "TEXT", nullable: true),
                    SecondName = table.Column<string>(type: "TEXT", nullable: true),
                    SecondOculusTrackersByTrackingType = table.Column<string>(type: "TEXT", nullable: true),
                    SessionConfigurationId = table.Column<int>(type: "INTEGER", nullable: true),
                    ShowNameOnStream = table.Column<bool>(type: "INTEGER", nullable: false),
                    SurfaceId = table.Column<int>(type: "INTEGER", nullable: false),
                    TrackersByTrackingType = table.Column<string>(type: "TEXT", nullable: true),
                    UseHtc = table.Column<bool>(type: "INTEGER", nullable: false),
                    WithNameSceneName = table.Column<string>(type: "TEXT", nullable: true),
                    WithoutNameSceneName = table.Column<string>(type: "TEXT", nullable: true),
                    BuildSyncSettings_DownPath = table.Column<string>(type: "TEXT", nullable: true),
                    BuildSyncSettings_Id = table.Column<int>(type: "INTEGER", nullable: true),
                    BuildSyncSettings_TimeBtwStatusMessages = table.Column<int>(type: "INTEGER", nullable: true),
                    LocalSurfaceSettings_ID = table.Column<int>(type: "INTEGER", nullable: true),
                    LocalSurfaceSettings_MPVPath = table.Column<string>(type: "TEXT", nullable: true),
                    LocalSurfaceSettings_MPVPlaylistPath = table.Column<string>(type: "TEXT", nullable: true),
                    LocalSurfaceSettings_MPVstandartArguments = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The five foreign keys that follow all omit onDelete, which in EF Core
                    // migrations means no referential action. An agent may lack any of these
                    // links, and none of the linked rows can be deleted while an agent still
                    // points at it.
                    table.PrimaryKey("PK_Agents", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Agents_AgentBhapticsSettings_BhapticsId",
                        column: x => x.BhapticsId,
                        principalTable: "AgentBhapticsSettings",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Agents_AgentOculusSettings_OculusId",
                        column: x => x.OculusId,
                        principalTable: "AgentOculusSettings",
                        principalColumn: "Id");
                    // SessionConfigurationId ties an agent to a SavedSessions row. Several agents
                    // may share one session row, because nothing makes this column unique.
                    table.ForeignKey(
                        name: "FK_Agents_SavedSessions_SessionConfigurationId",
                        column: x => x.SessionConfigurationId,
                        principalTable: "SavedSessions",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Agents_Trackers_TrackersId",
                        column: x => x.TrackersId,
                        principalTable: "Trackers",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Agents_VNCSettings_VNCSettingsVNCId",
                        column: x => x.VNCSettingsVNCId,
                        principalTable: "VNCSettings",
                        principalColumn: "VNCId");
                });

            // Applications is created last because it references Agents. AgentId is nullable with
            // no delete action, so an application can exist with no agent, and an agent that still
            // owns applications cannot be deleted until those rows are removed or unlinked.
            // Duration, Gid and MaxPlayers are required integers; the rest are nullable text.
            migrationBuilder.CreateTable(
                name: "Applications",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AgentId = table.Column<int>(type: "INTEGER", nullable: true),
                    Duration = table.Column<int>(type: "INTEGER", nullable: false),
                    GameFormat = table.Column<string>(type: "TEXT", nullable: true),
                    Gid = table.Column<int>(type: "INTEGER", nullable: false),
                    Image = table.Column<string>(type: "TEXT", nullable: true),
                    Logo = table.Column<string>(type: "TEXT", nullable: true),
                    MaxPlayers = table.Column<int>(type: "INTEGER", nullable: false),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Applications", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Applications_Agents_AgentId",
                        column: x => x.AgentId,
                        principalTable: "Agents",
                        principalColumn: "Id");
                });

            // The indexes come after all the tables, so every column they name already exists.
            // There are 14 of them, one for each foreign key column that does not lead a primary
            // key. None is unique, so they speed up joins and the child lookups SQLite runs when a
            // parent row is deleted, without limiting duplicates.
            migrationBuilder.CreateIndex(
                name: "IX_AgentOculusSettings_Helmet1Id",
                table: "AgentOculusSettings",
                column: "Helmet1Id");

            // Helmet2Id gets its own index, because a lookup by one column cannot use an index
            // built on the other.
            migrationBuilder.CreateIndex(
                name: "IX_AgentOculusSettings_Helmet2Id",
                table: "AgentOculusSettings",
                column: "Helmet2Id");

            // The five Agents indexes match its five optional links, so checking or deleting one
            // of the referenced settings rows does not scan every agent.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_BhapticsId",
                table: "Agents",
                column: "BhapticsId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_OculusId",
                table: "Agents",
                column: "OculusId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_SessionConfigurationId",
                table: "Agents",
                column: "SessionConfigurationId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_TrackersId",
                table: "Agents",
                column: "TrackersId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_VNCSettingsVNCId",
                table: "Agents",
                column: "VNCSettingsVNCId");

            // The index on Applications.AgentId serves the check SQLite makes before an agent row
            // can be deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Applications_AgentId",
                table: "Applications",
                column: "AgentId");

            // ArtifactDescription and ManifestRule each index ArtifactManifestId, so the cascade
            // from Builds finds their rows through an index.
            migrationBuilder.CreateIndex(
                name: "IX_ArtifactDescription_ArtifactManifestId",
                table: "ArtifactDescription",
                column: "ArtifactManifestId");

            migrationBuilder.CreateIndex(
                name: "IX_GameStatisticsCallback_GameStatisticsSettingsSettingsID",
                table: "GameStatisticsCallback",
                column: "GameStatisticsSettingsSettingsID");

            migrationBuilder.CreateIndex(
                name: "IX_ManifestRule_ArtifactManifestId",
                table: "ManifestRule",
                column: "ArtifactManifestId");

            // The cascade from VideoSurfaceSettingsList finds matching players through this index.
            migrationBuilder.CreateIndex(
                name: "IX_MplayerSettings_VideoSurfaceSettingsId",
                table: "MplayerSettings",
                column: "VideoSurfaceSettingsId");

            // Only GameId is indexed on Order. Its other foreign key,
            // ScheduleItemSessionConfigurationId, leads the primary key and is covered by it.
            migrationBuilder.CreateIndex(
                name: "IX_Order_GameId",
                table: "Order",
                column: "GameId");

            // This is the last step of Up. Down needs no DropIndex calls, because dropping a table
            // in SQLite also removes its indexes.
            migrationBuilder.CreateIndex(
                name: "IX_Playgrounds_LocationItemId",
                table: "Playgrounds",
                column: "LocationItemId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes Up by dropping all 26 tables, starting with the ones no other table
            // references, so no drop removes a table that a remaining table still points to. For
            // example, AgentsGuid and Playgrounds_Childs go before Playgrounds, which in turn goes
            // before Locations. All rows in these tables are lost.
            migrationBuilder.DropTable(
                name: "AgentsGuid");

            // Applications is dropped here so that Agents, which it references, can be dropped
            // further down.
            migrationBuilder.DropTable(
                name: "Applications");

            migrationBuilder.DropTable(
                name: "ArtifactDescription");

            migrationBuilder.DropTable(
                name: "GameStatisticsCallback");

            // HMDBindList, QRSSList and QRSStoPlaygroundBindList have no foreign keys in either
            // direction, so their place in this order has no effect.
            migrationBuilder.DropTable(
                name: "HMDBindList");

            migrationBuilder.DropTable(
                name: "LocalPlaygroundSettings_Childs");

            migrationBuilder.DropTable(
                name: "ManifestRule");

            migrationBuilder.DropTable(
                name: "MplayerSettings");

            // Order goes before both of its principals, SavedSessions and OrderGame.
            migrationBuilder.DropTable(
                name: "Order");

            migrationBuilder.DropTable(
                name: "Playgrounds_Childs");

            migrationBuilder.DropTable(
                name: "QRSSList");

            migrationBuilder.DropTable(
                name: "QRSStoPlaygroundBindList");

            // Agents is dropped only after Applications, and before the five settings tables it
            // references.
            migrationBuilder.DropTable(
                name: "Agents");

            // SettingsItems follows GameStatisticsCallback, the only table that references it.
            migrationBuilder.DropTable(
                name: "SettingsItems");

            migrationBuilder.DropTable(
                name: "LocalPlaygroundSettings");

            // Builds can go now that ArtifactDescription and ManifestRule, which point to it, are
            // gone.
            migrationBuilder.DropTable(
                name: "Builds");

            migrationBuilder.DropTable(
                name: "VideoSurfaceSettingsList");

            migrationBuilder.DropTable(
                name: "OrderGame");

            // Playgrounds is dropped after AgentsGuid and Playgrounds_Childs, and before
            // Locations.
            migrationBuilder.DropTable(
                name: "Playgrounds");

            migrationBuilder.DropTable(
                name: "AgentBhapticsSettings");

            migrationBuilder.DropTable(
                name: "AgentOculusSettings");

            // SavedSessions has two dependents, Order and Agents, and both have already been
            // dropped by this point.
            migrationBuilder.DropTable(
                name: "SavedSessions");

            migrationBuilder.DropTable(
                name: "Trackers");

            migrationBuilder.DropTable(
                name: "VNCSettings");

            migrationBuilder.DropTable(
                name: "Locations");

            // OculusHelmet comes last; its only dependent, AgentOculusSettings, was dropped above.
            migrationBuilder.DropTable(
                name: "OculusHelmet");
        }
    }
}
