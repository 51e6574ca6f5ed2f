/*
 * Moves the SQLite schema of DataContext forward by one step and back. Up drops the
 * Sqlite:Autoincrement annotation from the integer keys of SettingsItems, SessionHistory,
 * SessionAgentsDescriptors and Agents, and adds a nullable ProcessDescriptor_UseShellExecute
 * column. Down drops that column and puts the annotation back on the same four keys.
 * BuildTargetModel describes the whole entity model as it stands after Up. It first declares each
 * entity's columns, key and table, then a second pass adds relationships and owned types, many of
 * which are stored inside their owner's table.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ControlService.DataBaseContext;

#nullable disable

namespace ControlService.Migrations
{
    /// <summary>
    /// Binds the migration to DataContext, so the tools apply it only when migrating that context.
    /// The Migration id string fixes its place in the sequence: EF Core sorts migrations by this id
    /// and writes it to the migrations history table once Up has finished, which is how it later
    /// knows whether Up or Down is due.
    /// </summary>
    [DbContext(typeof(DataContext))]
    [Migration("20240117093708_1221-useShellExecute")]
    public class _1221useShellExecute : Migration
    {
        /// <summary>
        /// Each AlterColumn here keeps the name, the INTEGER type and NOT NULL as they were; only
        /// the annotation changes. OldAnnotation records that the key carried Sqlite:Autoincrement
        /// before, and the new definition carries none. SQLite cannot change a column definition in
        /// place, so EF Core's SQLite provider carries out these steps by rebuilding each affected
        /// table and copying its rows into the new one.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key stays an INTEGER PRIMARY KEY, so SQLite still assigns a value on insert, but
            // without AUTOINCREMENT it picks one more than the largest key present instead of
            // tracking the highest key ever used. Example: with rows 1, 2 and 3, deleting 3 and
            // inserting yields 3 again, where the autoincrement version yields 4.
            _ = migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The same annotation removal applies to the SessionHistory key. The owned
            // BookingSession data declared further down lives in this same table and is keyed by
            // this same value through SessionLogId, so it follows whatever key a row gets.
            _ = migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The same change applies to SessionAgentsDescriptors, the table that the next step
            // widens. The owned ProcessDescriptor columns share each row, keyed by this Id through
            // SessionSaveAgentsModelId.
            _ = migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Adds storage for ProcessDescriptor.UseShellExecute. The name follows the owned-type
            // convention of navigation name, underscore, property name, because ProcessDescriptor
            // is stored in its owner's table. SQLite has no boolean type, so EF Core keeps the
            // bool as 0 or 1 in an INTEGER column. The column is nullable and has no default, so
            // every row that exists before the upgrade holds NULL here until it is written again.
            _ = migrationBuilder.AddColumn<bool>(
                name: "ProcessDescriptor_UseShellExecute",
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: true);

            // Agents gets the same annotation removal. Every owned settings block of an agent is
            // stored in this table and keyed by the agent's Id, under names such as AgentId and
            // VNCId. Those keys therefore resolve to this column as well.
            _ = migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);
        }

        /// <summary>
        /// Undoes Up: the added column goes first, then each of the four keys gets
        /// Sqlite:Autoincrement back. Here Annotation names the state being restored, and the old
        /// definition had none, the mirror image of Up. Like Up, these key changes run as table
        /// rebuilds on SQLite.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the column that Up added. Any true or false values stored in it by then are
            // lost and cannot be recovered by running Up again, which only re-creates the column
            // with NULL in every row.
            _ = migrationBuilder.DropColumn(
                name: "ProcessDescriptor_UseShellExecute",
                table: "SessionAgentsDescriptors");

            // Restores AUTOINCREMENT on SettingsItems.SettingsID. From then on SQLite records the
            // largest key ever handed out for the table in sqlite_sequence, so keys freed by
            // deleting the top rows are not given out again.
            _ = migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Restores AUTOINCREMENT on the SessionHistory key, which the BookingSession owned
            // columns share through SessionLogId.
            _ = migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Restores AUTOINCREMENT on the SessionAgentsDescriptors key. It runs after the
            // DropColumn above, so the rebuilt table no longer has the UseShellExecute column.
            _ = migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Restores AUTOINCREMENT on the Agents key, the last of the four keys whose annotation
            // Up removed.
            _ = migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);
        }

        /// <summary>
        /// Each type is named by a string such as "ControlService.Models.Agent" rather than by
        /// typeof, so later renaming or removing a CLR class does not stop this description from
        /// building. Inside each block the key properties come first and the rest follow in ordinal
        /// name order, not in declaration order. The `_ =` prefix only discards the builder each
        /// call returns.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // ProductVersion records the EF Core version the model was described with, here 7.0.2.
            // It is an annotation only and adds no table or column.
            _ = modelBuilder
                .HasAnnotation("ProductVersion", "7.0.2");

            // ADBHMDInfo is stored in ADBHMDsInfo, a table name that differs from the type name,
            // with an integer key and one nullable TEXT column. No relationship and no owned type
            // refer to it.
            _ = modelBuilder.Entity("ControlService.Models.ADB.ADBHMDInfo", b =>
                {
                    // ValueGeneratedOnAdd on an int key tells EF Core to leave the value to the
                    // database on insert and to read back the value it picked. An entity whose Id
                    // is still 0 is therefore inserted without an Id.
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("HMDSerial")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("ADBHMDsInfo");
                });

            // These are Agent's own scalar columns. The owned types added in the second pass below
            // also write their columns into the same Agents table, each with its navigation name
            // as a prefix, so one Agents row carries the agent and all its settings groups.
            _ = modelBuilder.Entity("ControlService.Models.Agent", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Addr")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("AmsId")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("BuildsPath")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("CurrentPlaygroundGid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("DelayBeforeCloseMplayer")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("EnableLocalVideoSurface")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("EnableVideoStream")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("EnableWakeOnLan")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("FirewallDisable")
                        .HasColumnType("INTEGER");

                    // SQLite has no Guid or DateTime types, so EF Core stores Guid and DateTime
                    // values as TEXT throughout this model. Bools go to INTEGER and floats to
                    // REAL.
                    _ = b.Property<Guid>("Guid")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("IsAmsAgent")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("MacAddr")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("MplayerPort")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("MplayerScreen")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("ObsArgs")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("ObsPath")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("PlaygroundGid")
                        .HasColumnType("INTEGER");

                    // PlaygroundGidsString is stored under the column name PlaygroundGids. It
                    // holds a single TEXT value per agent, not a separate table of ids.
                    _ = b.Property<string>("PlaygroundGidsString")
                        .HasColumnType("TEXT")
                        .HasColumnName("PlaygroundGids");

                    _ = b.Property<int>("Port")
                        .HasColumnType("INTEGER");

                    // RolesString likewise reads and writes the column Roles.
                    _ = b.Property<string>("RolesString")
                        .HasColumnType("TEXT")
                        .HasColumnName("Roles");

                    _ = b.Property<string>("SecondName")
                        .HasColumnType("TEXT");

                    // The column name drops the trailing s of the property name, the same pattern
                    // TrackersByTrackingTypes uses below, which is what causes the clash handled
                    // at the end of this block.
                    _ = b.Property<string>("SecondOculusTrackersByTrackingTypes")
                        .HasColumnType("TEXT")
                        .HasColumnName("SecondOculusTrackersByTrackingType");

                    _ = b.Property<bool>("ShowNameOnStream")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("SurfaceId")
                        .HasColumnType("INTEGER");

                    // This property and TrackersByTrackingTypes below would both want the column
                    // TrackersByTrackingType. The latter claims that name through HasColumnName,
                    // and the ToTable override at the end of the block moves this one to
                    // TrackersByTrackingType1.
                    _ = b.Property<string>("TrackersByTrackingType")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("TrackersByTrackingTypes")
                        .HasColumnType("TEXT")
                        .HasColumnName("TrackersByTrackingType");

                    _ = b.Property<bool>("UseHtc")
                        .HasColumnType("INTEGER");

                    // UseShellExecute on Agent is a separate setting with its own Agents column.
                    // It is not the ProcessDescriptor column that Up adds to
                    // SessionAgentsDescriptors.
                    _ = b.Property<bool>("UseShellExecute")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("WithNameSceneName")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("WithoutNameSceneName")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    // This table-specific override renames the column of the
                    // TrackersByTrackingType property, in Agents only, to TrackersByTrackingType1.
                    // Without it, that property and TrackersByTrackingTypes would both map to the
                    // column TrackersByTrackingType.
                    _ = b.ToTable("Agents", t =>
                        {
                            t.Property("TrackersByTrackingType")
                                .HasColumnName("TrackersByTrackingType1");
                        });
                });

            // Applications holds one row per application. None of its string columns is marked
            // IsRequired, so all of them are nullable TEXT, unlike the required strings of
            // QRSSSettings further down.
            _ = modelBuilder.Entity("ControlService.Models.Application", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("Duration")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("GameFormat")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Image")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Logo")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("MaxPlayers")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Path")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Title")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Type")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("Applications");
                });

            // HMDtoAgentBind is stored in HMDBindList. LastTimeSeen is a non-nullable DateTime
            // kept as TEXT. PlaygroundsGids is one TEXT column rather than a relationship to
            // Playgrounds.
            _ = modelBuilder.Entity("ControlService.Models.HMDtoAgentBind", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("HMD")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("HMDSerial")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("IP")
                        .HasColumnType("TEXT");

                    _ = b.Property<DateTime>("LastTimeSeen")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("PVPTeamId")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("PlaygroundsGids")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("HMDBindList");
                });

            // This entity is keyed by Gid rather than Id, and Gid is generated on insert like the
            // other integer keys. Its Childs collection is declared in the second pass and stored
            // in a separate table that refers back to this Gid.
            _ = modelBuilder.Entity("ControlService.Models.LocalPlaygroundSettings", b =>
                {
                    _ = b.Property<int>("Gid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("CustomName")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("IsChild")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("IsPromoAvaliable")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("UseCustomIcon")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("UseCustomName")
                        .HasColumnType("INTEGER");

                    _ = b.HasKey("Gid");

                    _ = b.ToTable("LocalPlaygroundSettings");
                });

            _ = modelBuilder.Entity("ControlService.Models.Location", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("Locations");
                });

            // Playground's LocationItemId is an int?, so a playground can exist without a
            // location. Gid here is an ordinary column, distinct from the generated Id key.
            _ = modelBuilder.Entity("ControlService.Models.Playground", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("CustomName")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("IsChild")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("IsNative")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("IsPromoAvaliable")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int?>("LocationItemId")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("TechSessionControl")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Token")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("UseCustomIcon")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("UseCustomName")
                        .HasColumnType("INTEGER");

                    _ = b.HasKey("Id");

                    // Indexes the foreign key of the optional LocationItem relationship declared
                    // in the second pass, which makes finding the playgrounds of one location an
                    // index lookup.
                    _ = b.HasIndex("LocationItemId");

                    _ = b.ToTable("Playgrounds");
                });

            // QRSSGuid and PlaygroundGid are plain columns, and no relationship is declared for
            // them. Nothing in the model makes the database check them against QRSSList or
            // Playgrounds rows.
            _ = modelBuilder.Entity("ControlService.Models.QRSS.QRSStoPlaygroundBind", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("PlaygroundGid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<Guid>("QRSSGuid")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("QRSStoPlaygroundBindList");
                });

            // Started and Stopped are nullable DateTime values kept as TEXT, so a log row can
            // exist before a session has started or stopped. AppId is an int? foreign key to
            // Applications, set up in the second pass.
            _ = modelBuilder.Entity("ControlService.Models.SessionLog", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<int?>("AppId")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("BuildVersion")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("DurationMinutes")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("Gid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<Guid>("Guid")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Language")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("LaunchedByHub")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("Launches")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("PlaygroundGid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("SessionType")
                        .HasColumnType("TEXT");

                    _ = b.Property<DateTime?>("Started")
                        .HasColumnType("TEXT");

                    _ = b.Property<DateTime?>("Stopped")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("TrackingType")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    // Indexes AppId, the foreign key of the App relationship declared in the
                    // second pass.
                    _ = b.HasIndex("AppId");

                    _ = b.ToTable("SessionHistory");
                });

            // Only the key and two Guid columns are declared here. The ProcessDescriptor owned
            // type added in the second pass puts its columns, including the one Up creates, into
            // the same SessionAgentsDescriptors row.
            _ = modelBuilder.Entity("ControlService.Models.SessionSaveAgentsModel", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<Guid>("AgentGuid")
                        .HasColumnType("TEXT");

                    _ = b.Property<Guid>("SessionGuid")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("SessionAgentsDescriptors");
                });

            // SavedSessions rows stand on their own. No relationship links their SessionGuid to
            // the SessionGuid column of SessionAgentsDescriptors. SessionState is stored as an
            // INTEGER and Session as TEXT.
            _ = modelBuilder.Entity("ControlService.Models.SessionSaveModel", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Session")
                        .HasColumnType("TEXT");

                    _ = b.Property<Guid>("SessionGuid")
                        .HasColumnType("TEXT");

                    _ = b.Property<DateTime?>("SessionStarted")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("SessionState")
                        .HasColumnType("INTEGER");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("SavedSessions");
                });

            // The Settings key is named SettingsID. Every owned settings group added in the second
            // pass uses a SettingsID key that also points back at this row, so one SettingsItems
            // row holds the main settings and all the groups.
            _ = modelBuilder.Entity("ControlService.Models.Settings.Settings", b =>
                {
                    _ = b.Property<int>("SettingsID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("AgentClientRequestRetryCount")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("AgentClientRequestTimeoutInSeconds")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("AgentClientSecondsBtwRequestRetry")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("AndroidDebugToolPath")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("BuildsToDownloadPath")
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("CheckBuildOnTalmetiaComMinutes")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("CheckNewBuildsTimerMinutes")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("CheckNewTorrentTimerMinutes")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("CurrentlocationGid")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("DaysBeforeDeleteBackup")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("DaysToCreateBackup")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("DaysToRemoveSavedSessions")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("DefaultHubServerIp")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("DefaultLanguage")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("DefaultServerIp")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("DefaultTrackingType")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("EnableBuildSync")
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("EnableTorrentLoading")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("LocationType")
                        .HasColumnType("INTEGER");

                    // LoginDate is a string property, unlike the DateTime properties elsewhere, so
                    // EF Core stores and compares it as text exactly as given.
                    _ = b.Property<string>("LoginDate")
                        .HasColumnType("TEXT");

                    // ServicePort is a uint. SQLite's INTEGER holds signed 64-bit values, so the
                    // whole uint range from 0 to 4294967295 fits without loss.
                    _ = b.Property<uint>("ServicePort")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("ServiceWSPort")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("SteamGridTaskDelay")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBetweenGpuCheck")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBetweenLoadOnAgentsInSeconds")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBetweenSteamVDALVRLaunch")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBtwAppListUpdate")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBtwScheduleUpdate")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBtwTechAccessUpdate")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeBtwUpdateAgents")
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("TimeRangeToCheckBookingInMinutes")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("TrackingIniDirectory")
                        .HasColumnType("TEXT");

                    _ = b.Property<bool>("UseTwoHelmetSets")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("UserString")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("SettingsID");

                    _ = b.ToTable("SettingsItems");
                });

            // VideoSurfaceSettings has only a key and one flag here. Its Surfaces collection,
            // declared in the second pass, lives in the MplayerSettings table.
            _ = modelBuilder.Entity("ControlService.Models.Settings.VideoSurfaceSettings", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<bool>("EnableVideoSurfaceStreaming")
                        .HasColumnType("INTEGER");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("VideoSurfaceSettingsList");
                });

            // AppId here is a plain int with no relationship to Applications declared, so one
            // application can appear in several AppBuildBindings rows, each with its own
            // BuildVersion.
            _ = modelBuilder.Entity("ControlService.Modules.Builds.AppBuildBinding", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<int>("AppId")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("BuildVersion")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("AppBuildBindings");
                });

            // The key is a Guid with ValueGeneratedOnAdd. For Guid keys EF Core creates the value
            // on the client when the entity is added, so the insert already carries it. IsRequired
            // makes IPAddress, Name and Port NOT NULL TEXT columns, and Port is a string rather
            // than a number.
            _ = modelBuilder.Entity("QRSS.API.QRSSSettings", b =>
                {
                    _ = b.Property<Guid>("Guid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    _ = b.Property<int>("CurrentSettingsID")
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("IPAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("Port")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Guid");

                    _ = b.ToTable("QRSSList");
                });

            // MultiverseData is stored in Multiverses. BaseStationCollection and
            // UniverseCollection are single TEXT columns, so each collection is held as one string
            // per row.
            _ = modelBuilder.Entity("Valve.VR.Model.MultiverseData", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    _ = b.Property<string>("BaseStationCollection")
                        .HasColumnType("TEXT");

                    _ = b.Property<string>("UniverseCollection")
                        .HasColumnType("TEXT");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("Multiverses");
                });

            // This second pass over Agent names the same entity type as the earlier block, so EF
            // Core adds to that type instead of creating a new one. Because all plain entities are
            // declared first, every type that a relationship or owner names already exists. Each
            // OwnsOne below maps an owned type into Agents with ToTable, splitting the table so
            // that the owned row's key is also a foreign key to the agent's Id.
            _ = modelBuilder.Entity("ControlService.Models.Agent", b =>
                {
                    // RemoteMachine's key AgentId is both its key and its link to the owning
                    // agent. Its own Id and Guid properties are ordinary columns, not keys. It
                    // nests RemoteMachineCredentials, which in turn nests Credentials, three
                    // levels deep in one Agents row.
                    _ = b.OwnsOne("AMSproto.RemoteMachine.RemoteMachine", "RemoteMachine", b1 =>
                        {
                            _ = b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("ActivityStatus")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("CurrentLocationUsing")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<Guid>("DataCenter")
                                .HasColumnType("TEXT");

                            _ = b1.Property<Guid>("Guid")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("InstanceName")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("IpAddress")
                                .HasColumnType("TEXT");

                            _ = b1.Property<DateTime>("LastBookTime")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("LastStopReason")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<DateTime>("LastUnBookTime")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Name")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("OwningStatus")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("Port")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("Price")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<Guid>("Region")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("State")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            // Keying on AgentId makes the relationship one to one: an agent has at
                            // most one RemoteMachine, and the owned part can never outlive its
                            // agent row.
                            _ = b1.HasKey("AgentId");

                            _ = b1.ToTable("Agents");

                            _ = b1.WithOwner()
                                .HasForeignKey("AgentId");

                            // Each nesting level gets a key named from its owner's type and key:
                            // RemoteMachineAgentId here, and
                            // RemoteMachineCredentialsRemoteMachineAgentId one level down. Each
                            // one is a foreign key to the level above, so all three resolve to the
                            // same agent Id.
                            _ = b1.OwnsOne("AMSproto.RemoteMachine.RemoteMachineCredentials", "RemoteMachineCredentials", b2 =>
                                {
                                    _ = b2.Property<int>("RemoteMachineAgentId")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<Guid>("EcsId")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<int>("RmId")
                                        .HasColumnType("INTEGER");

                                    _ = b2.HasKey("RemoteMachineAgentId");

                                    _ = b2.ToTable("Agents");

                                    _ = b2.WithOwner()
                                        .HasForeignKey("RemoteMachineAgentId");

                                    // Credentials is the innermost level. Its Host, User, Password
                                    // and VpnHost become nullable TEXT columns of Agents, named
                                    // with the full navigation path as prefix.
                                    _ = b2.OwnsOne("AMSproto.RemoteMachine.Credentials", "Credentials", b3 =>
                                        {
                                            _ = b3.Property<int>("RemoteMachineCredentialsRemoteMachineAgentId")
                                                .HasColumnType("INTEGER");

                                            _ = b3.Property<string>("Host")
                                                .HasColumnType("TEXT");

                                            _ = b3.Property<string>("Password")
                                                .HasColumnType("TEXT");

                                            _ = b3.Property<string>("User")
                                                .HasColumnType("TEXT");

                                            _ = b3.Property<string>("VpnHost")
                                                .HasColumnType("TEXT");

                                            _ = b3.HasKey("RemoteMachineCredentialsRemoteMachineAgentId");

                                            _ = b3.ToTable("Agents");

                                            _ = b3.WithOwner()
                                                .HasForeignKey("RemoteMachineCredentialsRemoteMachineAgentId");
                                        });

                                    // Registers Credentials as the navigation from
                                    // RemoteMachineCredentials, finishing the middle level before
                                    // RemoteMachineCredentials itself is registered on
                                    // RemoteMachine below.
                                    _ = b2.Navigation("Credentials");
                                });

                            _ = b1.Navigation("RemoteMachineCredentials");
                        });

                    // The Bhaptics settings are split into Agents and keyed by AgentId. The owned
                    // Id and Port are ordinary columns, prefixed with Bhaptics_ so they do not
                    // clash with Agent's own Id and Port.
                    _ = b.OwnsOne("ControlService.Models.AgentBhapticsSettings", "Bhaptics", b1 =>
                        {
                            _ = b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("Enabled")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Endpoint")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("Port")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("AgentId");

                            _ = b1.ToTable("Agents");

                            _ = b1.WithOwner()
                                .HasForeignKey("AgentId");
                        });

                    // The Oculus settings are split into Agents and hold five flags plus two
                    // nested helmets. Every level resolves back to the same agent Id.
                    _ = b.OwnsOne("ControlService.Models.AgentOculusSettings", "Oculus", b1 =>
                        {
                            _ = b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("UseALVR")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("UseOculusQuest")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("UseSecondOculus")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("UseTwoHelmets")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("UseVirtualDesktop")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("AgentId");

                            _ = b1.ToTable("Agents");

                            _ = b1.WithOwner()
                                .HasForeignKey("AgentId");

                            // Helmet1 and Helmet2 use the same OculusHelmet type twice. Owned
                            // types are told apart by their navigation, so each gets its own set
                            // of Agents columns prefixed with its own path. Both are keyed by
                            // AgentOculusSettingsAgentId, which is the agent's Id.
                            _ = b1.OwnsOne("ControlService.Models.OculusHelmet", "Helmet1", b2 =>
                                {
                                    _ = b2.Property<int>("AgentOculusSettingsAgentId")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<int>("Id")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("OculusQuestIp")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<int>("OculusQuestPort")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("OculusQuestSerial")
                                        .HasColumnType("TEXT");

                                    _ = b2.HasKey("AgentOculusSettingsAgentId");

                                    _ = b2.ToTable("Agents");

                                    _ = b2.WithOwner()
                                        .HasForeignKey("AgentOculusSettingsAgentId");
                                });

                            // Helmet2 repeats Helmet1's mapping column for column. A change to one
                            // helmet's properties has to be mirrored in the other, or the two
                            // column sets will no longer match.
                            _ = b1.OwnsOne("ControlService.Models.OculusHelmet", "Helmet2", b2 =>
                                {
                                    _ = b2.Property<int>("AgentOculusSettingsAgentId")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<int>("Id")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("OculusQuestIp")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<int>("OculusQuestPort")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("OculusQuestSerial")
                                        .HasColumnType("TEXT");

                                    _ = b2.HasKey("AgentOculusSettingsAgentId");

                                    _ = b2.ToTable("Agents");

                                    _ = b2.WithOwner()
                                        .HasForeignKey("AgentOculusSettingsAgentId");
                                });

                            _ = b1.Navigation("Helmet1");

                            _ = b1.Navigation("Helmet2");
                        });

                    // BuildSyncSettings is owned by Agent and split into Agents, keyed by AgentId.
                    // TimeBtwStatusMessages and DownPath are stored per agent.
                    _ = b.OwnsOne("HTTPProtocol.Models.Settings.BuildSyncSettings", "BuildSyncSettings", b1 =>
                        {
                            _ = b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("DownPath")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("Id")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("TimeBtwStatusMessages")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("AgentId");

                            _ = b1.ToTable("Agents");

                            _ = b1.WithOwner()
                                .HasForeignKey("AgentId");
                        });

                    // LocalSurfaceSettings is likewise split into Agents. Its ID property is an
                    // ordinary column; the key is AgentId.
                    _ = b.OwnsOne("HTTPProtocol.Models.Settings.LocalSurfaceSettings", "LocalSurfaceSettings", b1 =>
                        {
                            _ = b1.Property<int>("AgentId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("ID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("MPVPath")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("MPVPlaylistPath")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("MPVstandartArguments")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("AgentId");

                            _ = b1.ToTable("Agents");

                            _ = b1.WithOwner()
                                .HasForeignKey("AgentId");
                        });

                    // VNCSettings uses VNCId instead of AgentId as its key and foreign key. The
                    // name differs, but WithOwner().HasForeignKey points it at Agent's key, so it
                    // still holds the owning agent's Id.
                    _ = b.OwnsOne("ControlService.Models.Settings.Agents.VNCSettings", "VNCSettings", b1 =>
                        {
                            _ = b1.Property<int>("VNCId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("EnableVNC")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("VNCPassword")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("VNCPort")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("VNCWebSocketPortPermanent")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("VNCWebSocketPortTemporary")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("WebsockifyPath")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("VNCId");

                            _ = b1.ToTable("Agents");

                            _ = b1.WithOwner()
                                .HasForeignKey("VNCId");
                        });

                    // These Navigation calls register the named Agent properties as the way to
                    // reach each owned block. They add no columns.
                    _ = b.Navigation("Bhaptics");

                    _ = b.Navigation("BuildSyncSettings");

                    _ = b.Navigation("LocalSurfaceSettings");

                    _ = b.Navigation("Oculus");

                    _ = b.Navigation("RemoteMachine");

                    _ = b.Navigation("VNCSettings");
                });

            // OwnsMany puts the Child rows in a table of their own,
            // LocalPlaygroundSettings_Childs, because a collection cannot be split into its
            // owner's row. The rows refer back to the owner through LocalPlaygroundSettingsGid.
            _ = modelBuilder.Entity("ControlService.Models.LocalPlaygroundSettings", b =>
                {
                    _ = b.OwnsMany("ControlService.Models.Child", "Childs", b1 =>
                        {
                            _ = b1.Property<int>("LocalPlaygroundSettingsGid")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<long>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            // The key combines the owner's Gid with the long Id. Example: (Gid 5,
                            // Id 1) and (Gid 7, Id 1) are two distinct keys, so Id alone does not
                            // identify a child.
                            _ = b1.HasKey("LocalPlaygroundSettingsGid", "Id");

                            _ = b1.ToTable("LocalPlaygroundSettings_Childs");

                            _ = b1.WithOwner()
                                .HasForeignKey("LocalPlaygroundSettingsGid");
                        });

                    _ = b.Navigation("Childs");
                });

            // LocationItem is an optional reference because its foreign key LocationItemId is
            // nullable. WithMany("Playgrounds") gives Location the matching collection, which is
            // registered at the very end.
            _ = modelBuilder.Entity("ControlService.Models.Playground", b =>
                {
                    _ = b.HasOne("ControlService.Models.Location", "LocationItem")
                        .WithMany("Playgrounds")
                        .HasForeignKey("LocationItemId");

                    // AgentsGuid rows hold agent Guids owned by a playground, in the AgentsGuid
                    // table, under the composite key of PlaygroundId and Id. No relationship to
                    // Agents is declared, so the Guid column is not checked against agent rows.
                    _ = b.OwnsMany("ControlService.Models.AgentsGuid", "Agents", b1 =>
                        {
                            _ = b1.Property<int>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            _ = b1.Property<Guid>("Guid")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("PlaygroundId", "Id");

                            _ = b1.ToTable("AgentsGuid");

                            _ = b1.WithOwner()
                                .HasForeignKey("PlaygroundId");
                        });

                    // Child is owned here a second time, by Playground, into Playgrounds_Childs
                    // with the foreign key PlaygroundId. The two Child collections therefore never
                    // share a table or rows.
                    _ = b.OwnsMany("ControlService.Models.Child", "Childs", b1 =>
                        {
                            _ = b1.Property<int>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<long>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("PlaygroundId", "Id");

                            _ = b1.ToTable("Playgrounds_Childs");

                            _ = b1.WithOwner()
                                .HasForeignKey("PlaygroundId");
                        });

                    _ = b.Navigation("Agents");

                    _ = b.Navigation("Childs");

                    _ = b.Navigation("LocationItem");
                });

            // WithMany() has no argument, so Application has no collection of its sessions. AppId
            // being an int? lets a log row exist without an application.
            _ = modelBuilder.Entity("ControlService.Models.SessionLog", b =>
                {
                    _ = b.HasOne("ControlService.Models.Application", "App")
                        .WithMany()
                        .HasForeignKey("AppId");

                    // BookingSession is split into SessionHistory and keyed by SessionLogId. Its
                    // AppId is a long, separate from SessionLog's int? AppId, and the
                    // BookingSession_ column prefix keeps the two apart in the same table.
                    _ = b.OwnsOne("Talmetia.Model.Session", "BookingSession", b1 =>
                        {
                            _ = b1.Property<int>("SessionLogId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<long>("AppId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("BookingSessionDate")
                                .HasColumnType("TEXT");

                            _ = b1.Property<ulong?>("BookingSessionId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("BookingSessionTime")
                                .HasColumnType("TEXT");

                            _ = b1.Property<DateTime?>("Ended")
                                .HasColumnType("TEXT");

                            _ = b1.Property<Guid>("Id")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("PlayersCount")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<long?>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("SessionType")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<DateTime>("Started")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("SessionLogId");

                            _ = b1.ToTable("SessionHistory");

                            _ = b1.WithOwner()
                                .HasForeignKey("SessionLogId");
                        });

                    _ = b.Navigation("App");

                    _ = b.Navigation("BookingSession");
                });

            // ProcessDescriptor is the owned type whose UseShellExecute property Up adds storage
            // for. Its columns sit in SessionAgentsDescriptors with the ProcessDescriptor_ prefix,
            // keyed by SessionSaveAgentsModelId, which is the owner's Id.
            _ = modelBuilder.Entity("ControlService.Models.SessionSaveAgentsModel", b =>
                {
                    _ = b.OwnsOne("Agent.Models.ProcessDescriptor", "ProcessDescriptor", b1 =>
                        {
                            _ = b1.Property<int>("SessionSaveAgentsModelId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("AppName")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("AppVersion")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Args")
                                .HasColumnType("TEXT");

                            _ = b1.Property<Guid>("GUID")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("IsRun")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("IsSessionInstance")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Name")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("PID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Path")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("PlaygroundId")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("PlaygroundName")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("SessionStarted")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("SessionType")
                                .HasColumnType("TEXT");

                            // UseShellExecute is a non-nullable bool on the type, yet the column
                            // Up creates allows NULL. EF Core makes the columns of an owned type
                            // that shares its owner's table nullable, so a row can stand for an
                            // owner that has no ProcessDescriptor.
                            _ = b1.Property<bool>("UseShellExecute")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("SessionSaveAgentsModelId");

                            _ = b1.ToTable("SessionAgentsDescriptors");

                            _ = b1.WithOwner()
                                .HasForeignKey("SessionSaveAgentsModelId");
                        });

                    _ = b.Navigation("ProcessDescriptor");
                });

            // Every OwnsOne here splits a settings group into SettingsItems, with SettingsID as
            // both key and foreign key. The columns take the navigation name as a prefix, which
            // keeps, for example, the Token of AmsSettings and the Token of GameStatisticsSettings
            // in separate columns.
            _ = modelBuilder.Entity("ControlService.Models.Settings.Settings", b =>
                {
                    _ = b.OwnsOne("ControlService.Models.Settings.Agents.AgentsSettings", "Agents", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("AmsCallbackUrl")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("PlayAudio")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("ServiceIp")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // AmsSettings adds sixteen columns to the same SettingsItems row. Its
                    // ServicePort is an int, separate from the uint ServicePort of Settings
                    // itself, and the AmsSettings_ prefix keeps the two apart.
                    _ = b.OwnsOne("ControlService.Models.Settings.AmsSettings", "AmsSettings", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Location")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Login")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("MaxCount")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Password")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("ProlongateAfterSession")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("ProlongateAfterSessionMin")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("RabbitServicePort")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Region")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("RmUnbookTimeoutMin")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("ServicePort")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("ServiceProtocol")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("ServiceUrl")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Token")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("UseAms")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("VirtualServiceHost")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // The navigation is named buildsSettings with a lower-case b. The Navigation
                    // call at the end and the column prefix use that exact spelling, because these
                    // names are case-sensitive.
                    _ = b.OwnsOne("ControlService.Models.Settings.BuildsSettings", "buildsSettings", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("BuildsFolder")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // DownloadsSettings holds the build server details and three interval values.
                    // All of them are columns of the single SettingsItems row.
                    _ = b.OwnsOne("ControlService.Models.Settings.DownloadsSettings", "DownloadsSettings", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("BuildServerLogin")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("BuildServerPassword")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("BuildsServerDirectory")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("BuildsServerHost")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("EnableDownloads")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("SecondsBtwBuildsStatus")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("SecondsBtwCheckAgentsStatus")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("SecondsBtwCheckLoadings")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // GameStatisticsSettings is split into SettingsItems, yet its Callbacks
                    // collection goes to its own GameStatisticsCallback table. Those rows refer
                    // back through GameStatisticsSettingsSettingsID, which is the settings row's
                    // SettingsID.
                    _ = b.OwnsOne("ControlService.Models.Settings.GameStatisticsSettings", "GameStatisticsSettings", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Token")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("UseToken")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");

                            _ = b1.OwnsMany("ControlService.Models.Settings.GameStatisticsCallback", "Callbacks", b2 =>
                                {
                                    // Unlike the Child collections, callbacks are keyed by their
                                    // own Guid alone. EF Core creates that Guid on the client when
                                    // a callback is added, and the foreign key is left out of the
                                    // key.
                                    _ = b2.Property<Guid>("Guid")
                                        .ValueGeneratedOnAdd()
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<int>("GameStatisticsSettingsSettingsID")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("Token")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<string>("Url")
                                        .HasColumnType("TEXT");

                                    _ = b2.HasKey("Guid");

                                    // Because the foreign key is not part of the key here, it gets
                                    // its own index so that loading the callbacks of one settings
                                    // row does not scan the table.
                                    _ = b2.HasIndex("GameStatisticsSettingsSettingsID");

                                    _ = b2.ToTable("GameStatisticsCallback");

                                    _ = b2.WithOwner()
                                        .HasForeignKey("GameStatisticsSettingsSettingsID");
                                });

                            _ = b1.Navigation("Callbacks");
                        });

                    // MaMaSettings nests two more owned types. Both are also stored in
                    // SettingsItems and keyed by MaMaSettingsSettingsID, which again resolves to
                    // the row's SettingsID.
                    _ = b.OwnsOne("ControlService.Models.Settings.MaMaSettings", "MaMaSettings", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Domain")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("HubServerIp")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("MMServiceUrl")
                                .HasColumnType("TEXT");

                            _ = b1.Property<bool>("RabbitMQEnabled")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Secret")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");

                            // ServerLcsSettings adds one ServerIp column, named with the nested
                            // path as prefix, to the same SettingsItems row.
                            _ = b1.OwnsOne("ControlService.Models.Settings.MaMaServerLcsSettings", "ServerLcsSettings", b2 =>
                                {
                                    _ = b2.Property<int>("MaMaSettingsSettingsID")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("ServerIp")
                                        .HasColumnType("TEXT");

                                    _ = b2.HasKey("MaMaSettingsSettingsID");

                                    _ = b2.ToTable("SettingsItems");

                                    _ = b2.WithOwner()
                                        .HasForeignKey("MaMaSettingsSettingsID");
                                });

                            // RabbitMQSettings brings its own Host, Login, Password, Port and
                            // VirtualHost. The nested column prefix keeps these apart from the
                            // same-named properties of AmsSettings and DownloadsSettings in the
                            // one table.
                            _ = b1.OwnsOne("ControlService.Models.Settings.RabbitMQSettings", "RabbitMQSettings", b2 =>
                                {
                                    _ = b2.Property<int>("MaMaSettingsSettingsID")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<bool>("Durable")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("Host")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<string>("Login")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<string>("Password")
                                        .HasColumnType("TEXT");

                                    _ = b2.Property<int>("Port")
                                        .HasColumnType("INTEGER");

                                    _ = b2.Property<string>("VirtualHost")
                                        .HasColumnType("TEXT");

                                    _ = b2.HasKey("MaMaSettingsSettingsID");

                                    _ = b2.ToTable("SettingsItems");

                                    _ = b2.WithOwner()
                                        .HasForeignKey("MaMaSettingsSettingsID");
                                });

                            _ = b1.Navigation("RabbitMQSettings");

                            _ = b1.Navigation("ServerLcsSettings");
                        });

                    // SessionSettings stores the session defaults as five more columns of
                    // SettingsItems. DefaultDuration, ProlongationTime and the others are plain
                    // ints, with no unit recorded in the model.
                    _ = b.OwnsOne("ControlService.Models.Settings.SessionSettings", "SessionSettings", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<bool>("AutoCloseSession")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("DefaultDuration")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("EndNotificationCount")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("ProlongationTime")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int>("TimeBeforeSessionEnd")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // RalreLio is split into SettingsItems like the other groups. Its Login,
                    // Password, Tvscreenpath and Url become nullable TEXT columns with the
                    // RalreLio_ prefix.
                    _ = b.OwnsOne("ControlService.Models.Settings.RalreLioSettings", "RalreLio", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<string>("Login")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Password")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Tvscreenpath")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Url")
                                .HasColumnType("TEXT");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // ZeroPose stores twelve float properties, m0 to m11, as REAL columns in
                    // SettingsItems. They are listed in ordinal name order, which is why m10 and
                    // m11 sit between m1 and m2.
                    _ = b.OwnsOne("HTTPProtocol.Models.SteamVR.HmdMatrix34", "ZeroPose", b1 =>
                        {
                            _ = b1.Property<int>("SettingsID")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<float>("m0")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m1")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m10")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m11")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m2")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m3")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m4")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m5")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m6")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m7")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m8")
                                .HasColumnType("REAL");

                            _ = b1.Property<float>("m9")
                                .HasColumnType("REAL");

                            _ = b1.HasKey("SettingsID");

                            _ = b1.ToTable("SettingsItems");

                            _ = b1.WithOwner()
                                .HasForeignKey("SettingsID");
                        });

                    // These Navigation calls register each owned group under its Settings property
                    // name. The names must match the OwnsOne navigation names above exactly,
                    // including the lower-case buildsSettings.
                    _ = b.Navigation("Agents");

                    _ = b.Navigation("AmsSettings");

                    _ = b.Navigation("DownloadsSettings");

                    _ = b.Navigation("GameStatisticsSettings");

                    _ = b.Navigation("MaMaSettings");

                    _ = b.Navigation("SessionSettings");

                    _ = b.Navigation("RalreLio");

                    _ = b.Navigation("ZeroPose");

                    _ = b.Navigation("buildsSettings");
                });

            // MplayerSettings rows are owned by VideoSurfaceSettings through Surfaces, in their
            // own table. They are keyed by their own generated Id, with the int?
            // VideoSurfaceSettingsId as a separate foreign key.
            _ = modelBuilder.Entity("ControlService.Models.Settings.VideoSurfaceSettings", b =>
                {
                    _ = b.OwnsMany("VideoSurface.API.MplayerSettings", "Surfaces", b1 =>
                        {
                            _ = b1.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            _ = b1.Property<Guid>("Guid")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Ip")
                                .HasColumnType("TEXT");

                            _ = b1.Property<string>("Name")
                                .HasColumnType("TEXT");

                            _ = b1.Property<int>("Port")
                                .HasColumnType("INTEGER");

                            _ = b1.Property<int?>("VideoSurfaceSettingsId")
                                .HasColumnType("INTEGER");

                            _ = b1.HasKey("Id");

                            // Indexes VideoSurfaceSettingsId because it is not part of the key,
                            // the same arrangement as the callbacks table.
                            _ = b1.HasIndex("VideoSurfaceSettingsId");

                            _ = b1.ToTable("MplayerSettings");

                            _ = b1.WithOwner()
                                .HasForeignKey("VideoSurfaceSettingsId");
                        });

                    _ = b.Navigation("Surfaces");
                });

            // Completes the Location to Playground relationship from the Location side by
            // registering the Playgrounds collection that Playground named in WithMany. This is
            // the only block that Location gets in the second pass.
            _ = modelBuilder.Entity("ControlService.Models.Location", b =>
                {
                    _ = b.Navigation("Playgrounds");
                });
        }
    }
}
