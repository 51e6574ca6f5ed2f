/*
 * Moves the SQLite schema for DataContext forward one step and back again. Up drops the
 * GpuLoadWatcherLogs table and removes the Sqlite:Autoincrement annotation from the key columns of
 * SettingsItems, SessionHistory and SavedSessions. Down recreates that table empty and puts the
 * annotation back on those keys. BuildTargetModel describes, by string entity names, the whole
 * model the schema should match once Up has run, including the owned types folded into their
 * owners' tables. Neither Up nor Down reads or copies data, so rows removed by Up do not come back
 * through Down.
 */
using ControlService.DataBaseContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <summary>
    /// Ties the migration to DataContext. The id in the Migration attribute is the key EF Core
    /// records in its migrations history table once Up has run, and pending migrations are applied
    /// in the ordinal order of these ids.
    /// </summary>
    [DbContext(typeof(DataContext))]
    [Migration("20230522145853_1353")]
    public class _1353 : Migration
    {
        /// <summary>
        /// Runs the forward step: one table drop, then three key column changes. Each of the three
        /// altered tables also stores owned types declared in BuildTargetModel, and those owned
        /// types share the key column changed here.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Removes the table together with every row it holds. The model below has no entity
            // mapped to it, and Down can bring back only its shape, not its rows.
            migrationBuilder.DropTable(
                name: "GpuLoadWatcherLogs");

            // SettingsID stays a non-null INTEGER; only the Sqlite:Autoincrement annotation goes,
            // and OldAnnotation states that prior setting. Without AUTOINCREMENT, SQLite still
            // fills an INTEGER PRIMARY KEY on insert, but it uses the current maximum plus one, so
            // ids can be reused. Example: with rows 1, 2 and 3, deleting 3 and then inserting
            // gives 3 again, where AUTOINCREMENT would give 4. The SQLite provider cannot change a
            // column in place, so it carries this out by rebuilding the table.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Same change for the Id key of SessionHistory, the table of SessionLog rows. That
            // table also holds the BookingSession columns, which use this Id as their own key, so
            // they are rebuilt along with it.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Same change for SavedSessions, which holds SessionConfiguration rows together with
            // their ScheduleItem and Language columns. The Order rows and
            // Agents.SessionConfigurationId refer to these Id values, and existing ids keep their
            // values through the rebuild.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);
        }

        /// <summary>
        /// Undoes both parts of Up. The dropped table is created again, and each key column regains
        /// Sqlite:Autoincrement through Annotation, which here names the target state rather than
        /// the old one.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Recreates GpuLoadWatcherLogs with its former columns only, and it starts empty. Guid
            // and DateTime columns are TEXT and int columns are INTEGER, the same storage types
            // the SQLite provider uses for these CLR types throughout the model.
            migrationBuilder.CreateTable(
                name: "GpuLoadWatcherLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    path = table.Column<string>(type: "TEXT", nullable: true),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    AgentGUID = table.Column<Guid>(type: "TEXT", nullable: false),
                    ProcessId = table.Column<int>(type: "INTEGER", nullable: false),
                    AgentIP = table.Column<string>(type: "TEXT", nullable: true),
                    AgentName = table.Column<string>(type: "TEXT", nullable: true),
                    firstTimeDetected = table.Column<DateTime>(type: "TEXT", nullable: false),
                    lastTimeDetected = table.Column<DateTime>(type: "TEXT", nullable: false),
                    gpuUsage = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The recreated Id is both the primary key and an Autoincrement column, so
                    // SQLite will not reuse ids for new rows in this table.
                    table.PrimaryKey("PK_GpuLoadWatcherLogs", x => x.Id);
                });

            // Puts AUTOINCREMENT back on SettingsID, which again requires a table rebuild on
            // SQLite. Existing ids are kept, so later inserts continue above the highest id
            // already present.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Restores AUTOINCREMENT on the SessionHistory key, which is shared with the owned
            // BookingSession columns.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Restores AUTOINCREMENT on the SavedSessions key, the last of the three reversed
            // column changes.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);
        }

        /// <summary>
        /// Describes the model as it stands after Up. Entities are named by string rather than by
        /// CLR type, so nothing here binds to the current classes. EF Core takes this as the
        /// migration's target model. The same entity can appear in more than one block: the first
        /// block declares its columns and key, and later blocks add its relationships, owned types
        /// and navigations.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core version that built this model. It is model metadata only and
            // does not change the schema.
            modelBuilder.HasAnnotation("ProductVersion", "7.0.2");

            // OrderGame is a regular entity with its own table. The Order rows owned deep inside
            // SessionConfiguration refer to it through an optional GameId.
            modelBuilder.Entity("Talmetia.Model.OrderGame", b =>
                {
                    // ValueGeneratedOnAdd on an int key tells EF Core that the database supplies
                    // the value on insert. If the key is 0, SQLite assigns it; if it is non-zero,
                    // EF Core inserts the value as given. Every int key of a top-level entity
                    // below uses the same setting.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("OrderGame");
                });

            // Agent maps to the Agents table, and its scalar columns are declared here. Its link
            // to SessionConfiguration, and the five owned settings groups stored in this same
            // table, are added in the later Agent block.
            modelBuilder.Entity("ControlService.Models.Agent", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Addr")
                        .HasColumnType("TEXT");

                    b.Property<int>("AmsId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("BuildsPath")
                        .HasColumnType("TEXT");

                    b.Property<int>("CurrentPlaygroundGid")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DelayBeforeCloseMplayer")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so bool properties are stored as INTEGER, with
                    // false as 0 and true as 1.
                    b.Property<bool>("EnableLocalVideoSurface")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EnableVideoStream")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EnableWakeOnLan")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("FirewallDisable")
                        .HasColumnType("INTEGER");

                    // Guid values are stored as TEXT on SQLite. This Guid is an ordinary column,
                    // separate from the int Id key.
                    b.Property<Guid>("Guid")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsAmsAgent")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MacAddr")
                        .HasColumnType("TEXT");

                    b.Property<int>("MplayerPort")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MplayerScreen")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("ObsArgs")
                        .HasColumnType("TEXT");

                    b.Property<string>("ObsPath")
                        .HasColumnType("TEXT");

                    b.Property<int>("PlaygroundGid")
                        .HasColumnType("INTEGER");

                    // HasColumnName separates the column name from the property name. The
                    // PlaygroundGidsString property reads and writes the PlaygroundGids column,
                    // and raw SQL sees only the column name.
                    b.Property<string>("PlaygroundGidsString")
                        .HasColumnType("TEXT")
                        .HasColumnName("PlaygroundGids");

                    b.Property<int>("Port")
                        .HasColumnType("INTEGER");

                    // Same split here: the RolesString property is stored in the Roles column.
                    b.Property<string>("RolesString")
                        .HasColumnType("TEXT")
                        .HasColumnName("Roles");

                    b.Property<string>("SecondName")
                        .HasColumnType("TEXT");

                    // The plural property SecondOculusTrackersByTrackingTypes is stored in a
                    // column with the singular name SecondOculusTrackersByTrackingType.
                    b.Property<string>("SecondOculusTrackersByTrackingTypes")
                        .HasColumnType("TEXT")
                        .HasColumnName("SecondOculusTrackersByTrackingType");

                    // Nullable foreign key for the SessionConfiguration relationship declared
                    // further down. An agent with NULL here belongs to no saved session.
                    b.Property<int?>("SessionConfigurationId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ShowNameOnStream")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SurfaceId")
                        .HasColumnType("INTEGER");

                    // This singular property has no column name set here. Inside ToTable its
                    // column is renamed to TrackersByTrackingType1, because the plural property
                    // below already claims the column name TrackersByTrackingType.
                    b.Property<string>("TrackersByTrackingType")
                        .HasColumnType("TEXT");

                    // The plural property takes the TrackersByTrackingType column. The two similar
                    // names therefore hold separate values: TrackersByTrackingTypes is in
                    // TrackersByTrackingType, and TrackersByTrackingType is in
                    // TrackersByTrackingType1.
                    b.Property<string>("TrackersByTrackingTypes")
                        .HasColumnType("TEXT")
                        .HasColumnName("TrackersByTrackingType");

                    b.Property<bool>("UseHtc")
                        .HasColumnType("INTEGER");

                    b.Property<string>("WithNameSceneName")
                        .HasColumnType("TEXT");

                    b.Property<string>("WithoutNameSceneName")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Index on the foreign key, so loading the agents of one SessionConfiguration
                    // does not have to scan the whole Agents table.
                    b.HasIndex("SessionConfigurationId");

                    // The lambda passed to ToTable holds column settings specific to this table.
                    // Here it renames the column of just one property.
                    b.ToTable("Agents", t =>
                        {
                            // Gives the singular property a column name with a suffix, so it does
                            // not clash with the column used by TrackersByTrackingTypes.
                            t.Property("TrackersByTrackingType")
                                .HasColumnName("TrackersByTrackingType1");
                        });
                });

            // Application is stored in Applications. SessionLog refers to it through the optional
            // AppId foreign key, and nothing in the model points back from Application.
            modelBuilder.Entity("ControlService.Models.Application", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Duration")
                        .HasColumnType("INTEGER");

                    b.Property<string>("GameFormat")
                        .HasColumnType("TEXT");

                    b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Image")
                        .HasColumnType("TEXT");

                    b.Property<string>("Logo")
                        .HasColumnType("TEXT");

                    b.Property<int>("MaxPlayers")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Path")
                        .HasColumnType("TEXT");

                    b.Property<string>("Title")
                        .HasColumnType("TEXT");

                    b.Property<string>("Type")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Applications");
                });

            // ArtifactManifest declares only its key as a column of its own. Its Description is
            // folded into the same Builds table, while Artifacts and Rules get separate tables;
            // all three are declared in the later ArtifactManifest block.
            modelBuilder.Entity("ControlService.Models.Builds.ArtifactManifest", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("Builds");
                });

            // HMDtoAgentBind rows are stored in HMDBindList, and the model relates them to no
            // other entity.
            modelBuilder.Entity("ControlService.Models.HMDtoAgentBind", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("HMD")
                        .HasColumnType("TEXT");

                    b.Property<string>("IP")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("HMDBindList");
                });

            // LocalPlaygroundSettings is keyed by Gid rather than Id. Its Childs collection is
            // declared in a later block and stored in LocalPlaygroundSettings_Childs.
            modelBuilder.Entity("ControlService.Models.LocalPlaygroundSettings", b =>
                {
                    // The Gid key is generated on add. A Gid of 0 is left for SQLite to assign,
                    // while a non-zero Gid set by the caller is inserted as given.
                    b.Property<int>("Gid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CustomName")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsChild")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("UseCustomIcon")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("UseCustomName")
                        .HasColumnType("INTEGER");

                    b.HasKey("Gid");

                    b.ToTable("LocalPlaygroundSettings");
                });

            // Location is stored in Locations and is the principal end of Playground.LocationItem.
            // Its Playgrounds collection is wired up at the end of the method.
            modelBuilder.Entity("ControlService.Models.Location", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Locations");
                });

            // Besides its Id key, Playground has Gid as an ordinary int column. Its Location link
            // and its owned Agents and Childs collections are declared in a later block.
            modelBuilder.Entity("ControlService.Models.Playground", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CustomName")
                        .HasColumnType("TEXT");

                    b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsChild")
                        .HasColumnType("INTEGER");

                    // Nullable foreign key to Locations.Id. A playground without a location holds
                    // NULL here.
                    b.Property<int?>("LocationItemId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<bool>("TechSessionControl")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("UseCustomIcon")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("UseCustomName")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Index that supports looking up a Location's playgrounds through
                    // LocationItemId.
                    b.HasIndex("LocationItemId");

                    b.ToTable("Playgrounds");
                });

            // QRSStoPlaygroundBind stores QRSSGuid and PlaygroundGid as plain columns. No
            // relationship is declared, so the database enforces no link to QRSSList or
            // Playgrounds.
            modelBuilder.Entity("ControlService.Models.QRSS.QRSStoPlaygroundBind", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<int>("PlaygroundGid")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("QRSSGuid")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("QRSStoPlaygroundBindList");
                });

            // SessionConfiguration rows go to SavedSessions, one of the tables whose key Up
            // changed. AppId, BuildId and PlaygroundId are plain INTEGER columns with no foreign
            // keys declared.
            modelBuilder.Entity("ControlService.Models.SessionConfiguration", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AppId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BuildId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("InitialLaunch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PlaygroundId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // SavedSessions also receives the ScheduleItem and Language columns added in a
                    // later block, and both use this Id as their key.
                    b.ToTable("SavedSessions");
                });

            // SessionLog rows go to SessionHistory, another table whose key Up changed. Its Guid
            // column is separate from the int Id key.
            modelBuilder.Entity("ControlService.Models.SessionLog", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Nullable foreign key to Applications, indexed below. A log entry can exist
                    // without an application.
                    b.Property<int?>("AppId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("BuildVersion")
                        .HasColumnType("TEXT");

                    b.Property<int>("DurationMinutes")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("Guid")
                        .HasColumnType("TEXT");

                    b.Property<string>("Language")
                        .HasColumnType("TEXT");

                    b.Property<bool>("LaunchedByHub")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Launches")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PlaygroundGid")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SessionType")
                        .HasColumnType("TEXT");

                    // Started and Stopped are nullable DateTime values stored as TEXT, so either
                    // one can be NULL in a row.
                    b.Property<DateTime?>("Started")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("Stopped")
                        .HasColumnType("TEXT");

                    b.Property<string>("TrackingType")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("AppId");

                    b.ToTable("SessionHistory");
                });

            // Settings rows go to SettingsItems, keyed by SettingsID. Besides these scalar
            // columns, a later block folds nine owned settings groups into the same table; one of
            // them keeps a collection in a separate table.
            modelBuilder.Entity("ControlService.Models.Settings.Settings", b =>
                {
                    b.Property<int>("SettingsID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AgentClientRequestRetryCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("AgentClientRequestTimeoutInSeconds")
                        .HasColumnType("INTEGER");

                    b.Property<int>("AgentClientSecondsBtwRequestRetry")
                        .HasColumnType("INTEGER");

                    b.Property<string>("BuildsToDownloadPath")
                        .HasColumnType("TEXT");

                    b.Property<int>("CheckBuildOnTalmetiaComMinutes")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CheckNewBuildsTimerMinutes")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CheckNewTorrentTimerMinutes")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CurrentlocationGid")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DaysBeforeDeleteBackup")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DaysToCreateBackup")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DefaultHubServerIp")
                        .HasColumnType("TEXT");

                    b.Property<string>("DefaultLanguage")
                        .HasColumnType("TEXT");

                    b.Property<string>("DefaultServerIp")
                        .HasColumnType("TEXT");

                    b.Property<string>("DefaultTrackingType")
                        .HasColumnType("TEXT");

                    b.Property<bool>("EnableBuildSync")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EnableTorrentLoading")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LocationType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("LoginDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PlagroundsIcons")
                        .HasColumnType("TEXT");

                    // ServicePort is a uint but is stored as INTEGER like the int ports. SQLite's
                    // INTEGER is a signed 64-bit value, so it can hold every uint.
                    b.Property<uint>("ServicePort")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ServiceWSPort")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SteamGridTaskDelay")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBetweenGpuCheck")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBetweenLoadOnAgentsInSeconds")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBetweenSteamVDALVRLaunch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBtwAppListUpdate")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBtwScheduleUpdate")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBtwTechAccessUpdate")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeBtwUpdateAgents")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TimeRangeToCheckBookingInMinutes")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TrackingIniDirectory")
                        .HasColumnType("TEXT");

                    b.Property<bool>("UseTwoHelmetSets")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserString")
                        .HasColumnType("TEXT");

                    b.HasKey("SettingsID");

                    b.ToTable("SettingsItems");
                });

            // VideoSurfaceSettings has one flag of its own. Its Surfaces collection, declared
            // later, is stored in the MplayerSettings table.
            modelBuilder.Entity("ControlService.Models.Settings.VideoSurfaceSettings", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EnableVideoSurfaceStreaming")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("VideoSurfaceSettingsList");
                });

            // QRSSSettings is keyed by a Guid rather than an int and is stored in QRSSList.
            modelBuilder.Entity("QRSS.API.QRSSSettings", b =>
                {
                    // A Guid key marked ValueGeneratedOnAdd gets its value from EF Core on the
                    // client when the entity is added, not from SQLite.
                    b.Property<Guid>("Guid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // CurrentSettingsID is a plain column; no relationship ties it to
                    // SettingsItems.
                    b.Property<int>("CurrentSettingsID")
                        .HasColumnType("INTEGER");

                    // IsRequired makes IPAddress, Name and Port NOT NULL. These three are the only
                    // required strings in the model; every other string column stays nullable.
                    // Port is text here, unlike the int ports elsewhere.
                    b.Property<string>("IPAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Port")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Guid");

                    b.ToTable("QRSSList");
                });

            // MultiverseData is stored in Multiverses and keeps each of its two collections in a
            // single TEXT column, so the schema does not see the structure of their elements.
            modelBuilder.Entity("Valve.VR.Model.MultiverseData", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("BaseStationCollection")
                        .HasColumnType("TEXT");

                    b.Property<string>("UniverseCollection")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Multiverses");
                });

            // Second Agent block. It adds the relationship to SessionConfiguration and the owned
            // settings types, all of which live in the Agents table next to the columns declared
            // earlier.
            modelBuilder.Entity("ControlService.Models.Agent", b =>
                {
                    // Passing null as the navigation means Agent has no property pointing to its
                    // SessionConfiguration. Only the SessionConfigurationId column and the inverse
                    // Agents collection carry the link, and the nullable key makes the
                    // relationship optional.
                    b.HasOne("ControlService.Models.SessionConfiguration", null)
                        .WithMany("Agents")
                        .HasForeignKey("SessionConfigurationId");

                    // The Bhaptics settings are an owned type stored in the Agents table itself.
                    // Under EF Core's default naming its columns are prefixed with the navigation
                    // name, so its Id and Port do not collide with the agent's own Id and Port
                    // columns.
                    b.OwnsOne("ControlService.Models.AgentBhapticsSettings", "Bhaptics", b1 =>
                        {
                            b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("Enabled")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Endpoint")
                                .HasColumnType("TEXT");

                            // Within the owned type, Id is an ordinary column and not the key;
                            // AgentId is the key.
                            b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Port")
                                .HasColumnType("INTEGER");

                            // AgentId is both the key and the foreign key to the owning agent, so
                            // each agent has at most one Bhaptics set, and it lives in the agent's
                            // own row.
                            b1.HasKey("AgentId");

                            // ToTable names the owner's table, which is what puts these columns
                            // into Agents rather than into a separate table.
                            b1.ToTable("Agents");

                            b1.WithOwner()
                                .HasForeignKey("AgentId");
                        });

                    // The Oculus settings are owned the same way and in turn own two helmets, so
                    // three levels of data end up in one Agents row.
                    b.OwnsOne("ControlService.Models.AgentOculusSettings", "Oculus", b1 =>
                        {
                            b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("UseALVR")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("UseOculusQuest")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("UseSecondOculus")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("UseTwoHelmets")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("UseVirtualDesktop")
                                .HasColumnType("INTEGER");

                            b1.HasKey("AgentId");

                            b1.ToTable("Agents");

                            b1.WithOwner()
                                .HasForeignKey("AgentId");

                            // Helmet1 and Helmet2 use the same OculusHelmet type. Their different
                            // navigation names give their columns different prefixes, so each
                            // agent row holds two independent sets of OculusQuestIp,
                            // OculusQuestPort and OculusQuestSerial.
                            b1.OwnsOne("ControlService.Models.OculusHelmet", "Helmet1", b2 =>
                                {
                                    b2.Property<int>("AgentOculusSettingsAgentId")
                                        .HasColumnType("INTEGER");

                                    b2.Property<int>("Id")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("OculusQuestIp")
                                        .HasColumnType("TEXT");

                                    b2.Property<int>("OculusQuestPort")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("OculusQuestSerial")
                                        .HasColumnType("TEXT");

                                    // The key AgentOculusSettingsAgentId is the key of the owning
                                    // Oculus settings, which is itself the agent's Id, so all
                                    // three levels point at the same row.
                                    b2.HasKey("AgentOculusSettingsAgentId");

                                    b2.ToTable("Agents");

                                    b2.WithOwner()
                                        .HasForeignKey("AgentOculusSettingsAgentId");
                                });

                            // Second helmet, configured the same way as Helmet1.
                            b1.OwnsOne("ControlService.Models.OculusHelmet", "Helmet2", b2 =>
                                {
                                    b2.Property<int>("AgentOculusSettingsAgentId")
                                        .HasColumnType("INTEGER");

                                    b2.Property<int>("Id")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("OculusQuestIp")
                                        .HasColumnType("TEXT");

                                    b2.Property<int>("OculusQuestPort")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("OculusQuestSerial")
                                        .HasColumnType("TEXT");

                                    b2.HasKey("AgentOculusSettingsAgentId");

                                    b2.ToTable("Agents");

                                    b2.WithOwner()
                                        .HasForeignKey("AgentOculusSettingsAgentId");
                                });

                            // Names Helmet1 and Helmet2 as navigations of the Oculus settings.
                            // These calls do not change the schema.
                            b1.Navigation("Helmet1");

                            b1.Navigation("Helmet2");
                        });

                    // BuildSyncSettings follows the same pattern: one per agent, keyed by AgentId,
                    // stored in the Agents table.
                    b.OwnsOne("HTTPProtocol.Models.Settings.BuildSyncSettings", "BuildSyncSettings", b1 =>
                        {
                            b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("DownPath")
                                .HasColumnType("TEXT");

                            b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("TimeBtwStatusMessages")
                                .HasColumnType("INTEGER");

                            b1.HasKey("AgentId");

                            b1.ToTable("Agents");

                            b1.WithOwner()
                                .HasForeignKey("AgentId");
                        });

                    // LocalSurfaceSettings also lives in Agents. Its own identifier is spelled ID,
                    // and it is a plain column separate from the AgentId key.
                    b.OwnsOne("HTTPProtocol.Models.Settings.LocalSurfaceSettings", "LocalSurfaceSettings", b1 =>
                        {
                            b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("ID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("MPVPath")
                                .HasColumnType("TEXT");

                            b1.Property<string>("MPVPlaylistPath")
                                .HasColumnType("TEXT");

                            b1.Property<string>("MPVstandartArguments")
                                .HasColumnType("TEXT");

                            b1.HasKey("AgentId");

                            b1.ToTable("Agents");

                            b1.WithOwner()
                                .HasForeignKey("AgentId");
                        });

                    // VNCSettings is keyed by VNCId rather than AgentId. Despite the different
                    // name, WithOwner makes VNCId the foreign key to the agent's Id, so these
                    // settings still share the agent's row.
                    b.OwnsOne("ControlService.Models.Settings.Agents.VNCSettings", "VNCSettings", b1 =>
                        {
                            b1.Property<int>("VNCId")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("EnableVNC")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("VNCPassword")
                                .HasColumnType("TEXT");

                            b1.Property<int>("VNCPort")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("VNCWebSocketPortPermanent")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("VNCWebSocketPortTemporary")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("WebsockifyPath")
                                .HasColumnType("TEXT");

                            b1.HasKey("VNCId");

                            b1.ToTable("Agents");

                            b1.WithOwner()
                                .HasForeignKey("VNCId");
                        });

                    // Each owned group declared above is reached from Agent through the property
                    // named in one of these calls.
                    b.Navigation("Bhaptics");

                    b.Navigation("BuildSyncSettings");

                    b.Navigation("LocalSurfaceSettings");

                    b.Navigation("Oculus");

                    b.Navigation("VNCSettings");
                });

            // Second ArtifactManifest block, which adds its owned parts.
            modelBuilder.Entity("ControlService.Models.Builds.ArtifactManifest", b =>
                {
                    // Artifacts is an owned collection. Unlike the one-to-one owned types above,
                    // it needs its own table, ArtifactDescription, with a database-generated Id
                    // for each row.
                    b.OwnsMany("ControlService.Models.Builds.ArtifactDescription", "Artifacts", b1 =>
                        {
                            b1.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Args")
                                .HasColumnType("TEXT");

                            b1.Property<int>("ArtifactManifestId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Delay")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Name")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Path")
                                .HasColumnType("TEXT");

                            b1.HasKey("Id");

                            // Index on the owner's foreign key, used when loading the artifacts of
                            // one manifest.
                            b1.HasIndex("ArtifactManifestId");

                            b1.ToTable("ArtifactDescription");

                            // ArtifactManifestId points at Builds.Id. Owned rows cannot exist
                            // without their owner, so when EF Core removes a manifest it removes
                            // its artifacts as well.
                            b1.WithOwner()
                                .HasForeignKey("ArtifactManifestId");
                        });

                    // Rules has the same shape as Artifacts and is stored in the ManifestRule
                    // table; Type and Value are INTEGER columns.
                    b.OwnsMany("ControlService.Models.Builds.ManifestRule", "Rules", b1 =>
                        {
                            b1.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Artifact")
                                .HasColumnType("TEXT");

                            b1.Property<int>("ArtifactManifestId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Value")
                                .HasColumnType("INTEGER");

                            b1.HasKey("Id");

                            b1.HasIndex("ArtifactManifestId");

                            b1.ToTable("ManifestRule");

                            b1.WithOwner()
                                .HasForeignKey("ArtifactManifestId");
                        });

                    // Description is a one-to-one owned type that shares the Builds table with its
                    // manifest. This is how Builds gains all these columns even though
                    // ArtifactManifest declares only Id.
                    b.OwnsOne("ControlService.Models.Builds.ManifestDescription", "Description", b1 =>
                        {
                            b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Aid")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("CanStream")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Gid")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("InstalledOnAllAgents")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("IsDownloaded")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("IsGlobal")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("LaunchType")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Manufacturer")
                                .HasColumnType("TEXT");

                            b1.Property<int>("Mid")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("ParralelClientsLaunching")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Title")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Version")
                                .HasColumnType("TEXT");

                            // The owned key is named Id, like the owner's key, and it also serves
                            // as the foreign key below, so a description's Id always equals its
                            // manifest's Id.
                            b1.HasKey("Id");

                            b1.ToTable("Builds");

                            b1.WithOwner()
                                .HasForeignKey("Id");
                        });

                    b.Navigation("Artifacts");

                    b.Navigation("Description");

                    b.Navigation("Rules");
                });

            // Attaches the Childs collection to LocalPlaygroundSettings.
            modelBuilder.Entity("ControlService.Models.LocalPlaygroundSettings", b =>
                {
                    // Child is owned by two different owners in this model, here and under
                    // Playground. Each ownership has its own table, LocalPlaygroundSettings_Childs
                    // and Playgrounds_Childs, so the type is stored in two places.
                    b.OwnsMany("ControlService.Models.Child", "Childs", b1 =>
                        {
                            b1.Property<int>("LocalPlaygroundSettingsGid")
                                .HasColumnType("INTEGER");

                            b1.Property<long>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            // Composite key of the owner's Gid and Id. A row is identified by the
                            // pair, so the key allows Id 1 under Gid 5 and Id 1 under Gid 6 as
                            // separate rows.
                            b1.HasKey("LocalPlaygroundSettingsGid", "Id");

                            b1.ToTable("LocalPlaygroundSettings_Childs");

                            // The first part of the key also serves as the foreign key to
                            // LocalPlaygroundSettings.Gid.
                            b1.WithOwner()
                                .HasForeignKey("LocalPlaygroundSettingsGid");
                        });

                    b.Navigation("Childs");
                });

            // Second Playground block: its optional link to Location and its two owned
            // collections.
            modelBuilder.Entity("ControlService.Models.Playground", b =>
                {
                    // LocationItem is the navigation on Playground and Playgrounds is its inverse
                    // on Location, joined through LocationItemId. The inverse collection is named
                    // again at the end of the method.
                    b.HasOne("ControlService.Models.Location", "LocationItem")
                        .WithMany("Playgrounds")
                        .HasForeignKey("LocationItemId");

                    // Agents here is a collection of AgentsGuid values stored in the AgentsGuid
                    // table, each holding an agent Guid. It is not the Agent entity, and no
                    // foreign key links it to the Agents table.
                    b.OwnsMany("ControlService.Models.AgentsGuid", "Agents", b1 =>
                        {
                            b1.Property<int>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            b1.Property<Guid>("Guid")
                                .HasColumnType("TEXT");

                            // Keyed by PlaygroundId plus Id, the same composite pattern used for
                            // Childs.
                            b1.HasKey("PlaygroundId", "Id");

                            b1.ToTable("AgentsGuid");

                            b1.WithOwner()
                                .HasForeignKey("PlaygroundId");
                        });

                    // Playground's own copy of Child, stored in Playgrounds_Childs and keyed by
                    // PlaygroundId plus Id.
                    b.OwnsMany("ControlService.Models.Child", "Childs", b1 =>
                        {
                            b1.Property<int>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            b1.Property<long>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            b1.HasKey("PlaygroundId", "Id");

                            b1.ToTable("Playgrounds_Childs");

                            b1.WithOwner()
                                .HasForeignKey("PlaygroundId");
                        });

                    b.Navigation("Agents");

                    b.Navigation("Childs");

                    b.Navigation("LocationItem");
                });

            // Second SessionConfiguration block. ScheduleItem and Language are both folded into
            // SavedSessions.
            modelBuilder.Entity("ControlService.Models.SessionConfiguration", b =>
                {
                    // ScheduleItem is one-to-one and keyed by SessionConfigurationId, which equals
                    // the session's Id, so each saved session row holds at most one schedule item.
                    b.OwnsOne("Talmetia.Model.ScheduleItem", "ScheduleItem", b1 =>
                        {
                            b1.Property<int>("SessionConfigurationId")
                                .HasColumnType("INTEGER");

                            b1.Property<long>("AvailablePersons")
                                .HasColumnType("INTEGER");

                            b1.Property<DateTime>("BookingSessionDate")
                                .HasColumnType("TEXT");

                            // BookingSessionId is a nullable ulong stored in an INTEGER column, so
                            // it can be NULL.
                            b1.Property<ulong?>("BookingSessionId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("BookingSessionTime")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("IsPartialPaymentAvailable")
                                .HasColumnType("INTEGER");

                            b1.Property<long>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("PrepaidAmountPercentage")
                                .HasColumnType("TEXT");

                            b1.Property<long>("Price")
                                .HasColumnType("INTEGER");

                            b1.HasKey("SessionConfigurationId");

                            b1.ToTable("SavedSessions");

                            b1.WithOwner()
                                .HasForeignKey("SessionConfigurationId");

                            // Orders is a collection owned by the owned ScheduleItem, so it needs
                            // its own table, Order. Its key and foreign key column is named from
                            // the ScheduleItem navigation followed by the owner's key name.
                            b1.OwnsMany("Talmetia.Model.Order", "Orders", b2 =>
                                {
                                    b2.Property<int>("ScheduleItemSessionConfigurationId")
                                        .HasColumnType("INTEGER");

                                    b2.Property<int>("Id")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("INTEGER");

                                    b2.Property<int?>("GameId")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("Name")
                                        .HasColumnType("TEXT");

                                    b2.Property<int>("OrderType")
                                        .HasColumnType("INTEGER");

                                    b2.Property<int>("Persons")
                                        .HasColumnType("INTEGER");

                                    b2.Property<int>("Status")
                                        .HasColumnType("INTEGER");

                                    // Composite key of the owning session's Id and the order's Id.
                                    // For example, session 7 with orders 1 and 2 gives the keys
                                    // (7, 1) and (7, 2).
                                    b2.HasKey("ScheduleItemSessionConfigurationId", "Id");

                                    // Index that supports the GameId lookup used by the Game link
                                    // below.
                                    b2.HasIndex("GameId");

                                    b2.ToTable("Order");

                                    // An owned Order can still refer to a regular entity. Game
                                    // points to OrderGame through the nullable GameId, and
                                    // OrderGame has no collection pointing back.
                                    b2.HasOne("Talmetia.Model.OrderGame", "Game")
                                        .WithMany()
                                        .HasForeignKey("GameId");

                                    b2.WithOwner()
                                        .HasForeignKey("ScheduleItemSessionConfigurationId");

                                    b2.Navigation("Game");
                                });

                            b1.Navigation("Orders");
                        });

                    // Language is another one-to-one owned type in SavedSessions. Its Id, Name and
                    // Title are plain columns, not a link to a table of languages.
                    b.OwnsOne("ControlService.Models.Language", "Language", b1 =>
                        {
                            b1.Property<int>("SessionConfigurationId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Name")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Title")
                                .HasColumnType("TEXT");

                            b1.HasKey("SessionConfigurationId");

                            b1.ToTable("SavedSessions");

                            b1.WithOwner()
                                .HasForeignKey("SessionConfigurationId");
                        });

                    b.Navigation("Language");

                    b.Navigation("ScheduleItem");
                });

            // Second SessionLog block: the optional App link and the owned BookingSession.
            modelBuilder.Entity("ControlService.Models.SessionLog", b =>
                {
                    // Optional relationship to Application through AppId. WithMany() with no
                    // argument means Application has no collection of logs.
                    b.HasOne("ControlService.Models.Application", "App")
                        .WithMany()
                        .HasForeignKey("AppId");

                    // BookingSession is stored in SessionHistory itself and keyed by SessionLogId,
                    // which is the log's Id.
                    b.OwnsOne("Talmetia.Model.Session", "BookingSession", b1 =>
                        {
                            b1.Property<int>("SessionLogId")
                                .HasColumnType("INTEGER");

                            // This AppId is a long belonging to the owned session and is separate
                            // from SessionLog's own nullable int AppId foreign key. The owned
                            // type's column prefix keeps the two columns apart.
                            b1.Property<long>("AppId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("BookingSessionDate")
                                .HasColumnType("TEXT");

                            b1.Property<ulong?>("BookingSessionId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("BookingSessionTime")
                                .HasColumnType("TEXT");

                            b1.Property<DateTime?>("Ended")
                                .HasColumnType("TEXT");

                            // The owned session's Id is a Guid column, not its key; SessionLogId
                            // is the key.
                            b1.Property<Guid>("Id")
                                .HasColumnType("TEXT");

                            b1.Property<int>("PlayersCount")
                                .HasColumnType("INTEGER");

                            b1.Property<long?>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("SessionType")
                                .HasColumnType("INTEGER");

                            b1.Property<DateTime>("Started")
                                .HasColumnType("TEXT");

                            b1.HasKey("SessionLogId");

                            b1.ToTable("SessionHistory");

                            b1.WithOwner()
                                .HasForeignKey("SessionLogId");
                        });

                    b.Navigation("App");

                    b.Navigation("BookingSession");
                });

            // Second Settings block: the owned settings groups that extend each SettingsItems row.
            modelBuilder.Entity("ControlService.Models.Settings.Settings", b =>
                {
                    // Agents here is AgentsSettings, owned by Settings and stored in
                    // SettingsItems. It has no relation to the Agents table.
                    b.OwnsOne("ControlService.Models.Settings.Agents.AgentsSettings", "Agents", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("AmsCallbackUrl")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("PlayAudio")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("ServiceIp")
                                .HasColumnType("TEXT");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // AmsSettings is keyed by SettingsID like the other groups, so its columns sit
                    // in the same settings row.
                    b.OwnsOne("ControlService.Models.Settings.AmsSettings", "AmsSettings", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Location")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Login")
                                .HasColumnType("TEXT");

                            b1.Property<int>("MaxCount")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Password")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("ProlongateAfterSession")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("ProlongateAfterSessionMin")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Region")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Token")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Url")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("UseAms")
                                .HasColumnType("INTEGER");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // The navigation is spelled buildsSettings, in lower camel case, and that
                    // spelling is used as written wherever the navigation name appears, including
                    // as its column prefix.
                    b.OwnsOne("ControlService.Models.Settings.BuildsSettings", "buildsSettings", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("BuildsFolder")
                                .HasColumnType("TEXT");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // DownloadsSettings adds build server columns and two interval columns to
                    // SettingsItems.
                    b.OwnsOne("ControlService.Models.Settings.DownloadsSettings", "DownloadsSettings", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("BuildServerLogin")
                                .HasColumnType("TEXT");

                            b1.Property<string>("BuildServerPassword")
                                .HasColumnType("TEXT");

                            b1.Property<string>("BuildsServerDirectory")
                                .HasColumnType("TEXT");

                            b1.Property<string>("BuildsServerHost")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("EnableDownloads")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("SecondsBtwCheckAgentsStatus")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("SecondsBtwCheckLoadings")
                                .HasColumnType("INTEGER");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // GameStatisticsSettings lives in SettingsItems but owns a collection,
                    // Callbacks, which needs its own table.
                    b.OwnsOne("ControlService.Models.Settings.GameStatisticsSettings", "GameStatisticsSettings", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Token")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("UseToken")
                                .HasColumnType("INTEGER");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");

                            // Callbacks are keyed by their own Guid rather than by a composite
                            // key. They point back through GameStatisticsSettingsSettingsID, a
                            // name built from the owner navigation and the owner's key.
                            b1.OwnsMany("ControlService.Models.Settings.GameStatisticsCallback", "Callbacks", b2 =>
                                {
                                    b2.Property<Guid>("Guid")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("TEXT");

                                    b2.Property<int>("GameStatisticsSettingsSettingsID")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("Token")
                                        .HasColumnType("TEXT");

                                    b2.Property<string>("Url")
                                        .HasColumnType("TEXT");

                                    b2.HasKey("Guid");

                                    // Index on the owner's foreign key, used when loading one
                                    // settings row's callbacks.
                                    b2.HasIndex("GameStatisticsSettingsSettingsID");

                                    b2.ToTable("GameStatisticsCallback");

                                    b2.WithOwner()
                                        .HasForeignKey("GameStatisticsSettingsSettingsID");
                                });

                            b1.Navigation("Callbacks");
                        });

                    // MaMaSettings owns two nested groups, ServerLcsSettings and RabbitMQSettings,
                    // and all three stay in SettingsItems.
                    b.OwnsOne("ControlService.Models.Settings.MaMaSettings", "MaMaSettings", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Domain")
                                .HasColumnType("TEXT");

                            b1.Property<string>("HubServerIp")
                                .HasColumnType("TEXT");

                            b1.Property<bool>("RabbitMQEnabled")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Secret")
                                .HasColumnType("TEXT");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");

                            // Keyed by MaMaSettingsSettingsID, which resolves to the same
                            // SettingsID value, so this nested group shares the settings row.
                            b1.OwnsOne("ControlService.Models.Settings.MaMaServerLcsSettings", "ServerLcsSettings", b2 =>
                                {
                                    b2.Property<int>("MaMaSettingsSettingsID")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("ServerIp")
                                        .HasColumnType("TEXT");

                                    b2.HasKey("MaMaSettingsSettingsID");

                                    b2.ToTable("SettingsItems");

                                    b2.WithOwner()
                                        .HasForeignKey("MaMaSettingsSettingsID");
                                });

                            // RabbitMQSettings is nested the same way, and its Host, Port, Login,
                            // Password, VirtualHost and Durable values become columns of
                            // SettingsItems.
                            b1.OwnsOne("ControlService.Models.Settings.RabbitMQSettings", "RabbitMQSettings", b2 =>
                                {
                                    b2.Property<int>("MaMaSettingsSettingsID")
                                        .HasColumnType("INTEGER");

                                    b2.Property<bool>("Durable")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("Host")
                                        .HasColumnType("TEXT");

                                    b2.Property<string>("Login")
                                        .HasColumnType("TEXT");

                                    b2.Property<string>("Password")
                                        .HasColumnType("TEXT");

                                    b2.Property<int>("Port")
                                        .HasColumnType("INTEGER");

                                    b2.Property<string>("VirtualHost")
                                        .HasColumnType("TEXT");

                                    b2.HasKey("MaMaSettingsSettingsID");

                                    b2.ToTable("SettingsItems");

                                    b2.WithOwner()
                                        .HasForeignKey("MaMaSettingsSettingsID");
                                });

                            b1.Navigation("RabbitMQSettings");

                            b1.Navigation("ServerLcsSettings");
                        });

                    // SessionSettings adds five session-related columns, one set per settings row.
                    b.OwnsOne("ControlService.Models.Settings.SessionSettings", "SessionSettings", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<bool>("AutoCloseSession")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("DefaultDuration")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("EndNotificationCount")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("ProlongationTime")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("TimeBeforeSessionEnd")
                                .HasColumnType("INTEGER");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // RalreLio is the navigation name for RalreLioSettings, which is also stored
                    // in SettingsItems.
                    b.OwnsOne("ControlService.Models.Settings.RalreLioSettings", "RalreLio", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Login")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Password")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Tvscreenpath")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Url")
                                .HasColumnType("TEXT");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // ZeroPose is an HmdMatrix34 flattened into twelve REAL columns, m0 to m11, on
                    // the settings row.
                    b.OwnsOne("HTTPProtocol.Models.SteamVR.HmdMatrix34", "ZeroPose", b1 =>
                        {
                            b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            // Properties are listed with the key first and the rest in ordinal
                            // string order. That is why m10 and m11 appear between m1 and m2; the
                            // listing order says nothing about the matrix layout.
                            b1.Property<float>("m0")
                                .HasColumnType("REAL");

                            b1.Property<float>("m1")
                                .HasColumnType("REAL");

                            b1.Property<float>("m10")
                                .HasColumnType("REAL");

                            b1.Property<float>("m11")
                                .HasColumnType("REAL");

                            b1.Property<float>("m2")
                                .HasColumnType("REAL");

                            b1.Property<float>("m3")
                                .HasColumnType("REAL");

                            b1.Property<float>("m4")
                                .HasColumnType("REAL");

                            b1.Property<float>("m5")
                                .HasColumnType("REAL");

                            b1.Property<float>("m6")
                                .HasColumnType("REAL");

                            b1.Property<float>("m7")
                                .HasColumnType("REAL");

                            b1.Property<float>("m8")
                                .HasColumnType("REAL");

                            b1.Property<float>("m9")
                                .HasColumnType("REAL");

                            b1.HasKey("SettingsID");

                            b1.ToTable("SettingsItems");

                            b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // Navigation registrations for all nine owned groups, with buildsSettings
                    // listed under its lower-case name.
                    b.Navigation("Agents");

                    b.Navigation("AmsSettings");

                    b.Navigation("DownloadsSettings");

                    b.Navigation("GameStatisticsSettings");

                    b.Navigation("MaMaSettings");

                    b.Navigation("SessionSettings");

                    b.Navigation("RalreLio");

                    b.Navigation("ZeroPose");

                    b.Navigation("buildsSettings");
                });

            // Second VideoSurfaceSettings block: its Surfaces collection.
            modelBuilder.Entity("ControlService.Models.Settings.VideoSurfaceSettings", b =>
                {
                    // Surfaces is owned, and each MplayerSettings row has its own generated Id key
                    // in the MplayerSettings table.
                    b.OwnsMany("VideoSurface.API.MplayerSettings", "Surfaces", b1 =>
                        {
                            b1.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            b1.Property<Guid>("Guid")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Ip")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Name")
                                .HasColumnType("TEXT");

                            b1.Property<int>("Port")
                                .HasColumnType("INTEGER");

                            // Unlike the other owned collections, this foreign key is typed as a
                            // nullable int, so the column is nullable in this model.
                            b1.Property<int?>("VideoSurfaceSettingsId")
                                .HasColumnType("INTEGER");

                            b1.HasKey("Id");

                            b1.HasIndex("VideoSurfaceSettingsId");

                            b1.ToTable("MplayerSettings");

                            b1.WithOwner()
                                .HasForeignKey("VideoSurfaceSettingsId");
                        });

                    b.Navigation("Surfaces");
                });

            // Names Location.Playgrounds as the inverse of Playground.LocationItem. It only
            // repeats the other end of an existing relationship, so the schema does not change.
            modelBuilder.Entity("ControlService.Models.Location", b =>
                {
                    b.Navigation("Playgrounds");
                });

            // Names SessionConfiguration.Agents, the collection side of the Agent relationship
            // whose Agent end has no navigation.
            modelBuilder.Entity("ControlService.Models.SessionConfiguration", b =>
                {
                    b.Navigation("Agents");
                });
#pragma warning restore 612, 618
        }
    }
}
