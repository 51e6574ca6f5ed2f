/*
 * Moves the SQLite schema of the ControlService data context to the target model built alongside
 * this migration, and back. Up removes the two order tables. It also removes most columns of
 * SavedSessions, so the table ends up with the target model's Id, CreatedAt and Session columns,
 * Session being obtained by renaming Started. Then it takes the AUTOINCREMENT keyword off the
 * integer keys of four tables. Down undoes these steps in roughly reverse order, but it restores
 * structure only: values held in dropped columns and tables are gone, and re-added columns start
 * out null or at their stated default.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class savesessions2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Order is dropped first because it holds foreign keys to OrderGame and to
            // SavedSessions. Removing it before OrderGame is dropped and before SavedSessions is
            // reshaped leaves no constraint pointing at either while they change. Any rows it
            // holds are lost, and Down recreates the table empty.
            migrationBuilder.DropTable(
                name: "Order");

            // With Order gone, nothing references OrderGame any more, so dropping it cannot trip a
            // foreign key check on existing order rows.
            migrationBuilder.DropTable(
                name: "OrderGame");

            // SavedSessions stores each process-descriptor group (Admin, ClientServer, Observer,
            // Server) flattened into thirteen prefixed columns, one per descriptor field, and all
            // four groups are removed here. The same thirteen field names appear in the target
            // model as the owned ProcessDescriptor stored in SessionAgentsDescriptors, but nothing
            // here copies values across.
            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_AppName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_AppVersion",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_Args",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_GUID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_IsRun",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_IsSessionInstance",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_Name",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_PID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_Path",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_PlaygroundId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_PlaygroundName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_SessionStarted",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "AdminProcessDescriptor_SessionType",
                table: "SavedSessions");

            // AgentsGuids is a single TEXT column. In the target model, agent links are rows of
            // SessionAgentsDescriptors with SessionGuid and AgentGuid columns. This migration
            // moves no data into those rows.
            migrationBuilder.DropColumn(
                name: "AgentsGuids",
                table: "SavedSessions");

            // AppId, BuildId and PlaygroundId are plain integer columns with no foreign key
            // declared in this migration, so dropping them needs no constraint handling. Their
            // values are not carried into any remaining column.
            migrationBuilder.DropColumn(
                name: "AppId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "BuildId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_AppName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_AppVersion",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_Args",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_GUID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_IsRun",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_IsSessionInstance",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_Name",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_PID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_Path",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_PlaygroundId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_PlaygroundName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_SessionStarted",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ClientServerProcessDescriptor_SessionType",
                table: "SavedSessions");

            // InitialLaunch is removed without its value being folded into the renamed Session
            // column. No statement here reads old column values before a drop.
            migrationBuilder.DropColumn(
                name: "InitialLaunch",
                table: "SavedSessions");

            // The three Language_ columns together hold one flattened value. Dropping all three
            // removes it whole, and Down re-adds them as nullable, so a rollback shows no language
            // at all.
            migrationBuilder.DropColumn(
                name: "Language_Id",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "Language_Name",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "Language_Title",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_AppName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_AppVersion",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_Args",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_GUID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_IsRun",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_IsSessionInstance",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_Name",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_PID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_Path",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_PlaygroundId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_PlaygroundName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_SessionStarted",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ObserverProcessDescriptor_SessionType",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "PlaygroundId",
                table: "SavedSessions");

            // The eight ScheduleItem_ columns are removed as a group. Down re-adds them with their
            // former CLR types, all nullable.
            migrationBuilder.DropColumn(
                name: "ScheduleItem_AvailablePersons",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_BookingSessionDate",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_BookingSessionId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_BookingSessionTime",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_IsPartialPaymentAvailable",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_PlaygroundId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_PrepaidAmountPercentage",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ScheduleItem_Price",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_AppName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_AppVersion",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_Args",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_GUID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_IsRun",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_IsSessionInstance",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_Name",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_PID",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_Path",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_PlaygroundId",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_PlaygroundName",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_SessionStarted",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "ServerProcessDescriptor_SessionType",
                table: "SavedSessions");

            // After these drops, SavedSessions has no SessionGuid column, while
            // SessionAgentsDescriptors keeps a SessionGuid per row. The target model declares no
            // foreign key between the two tables, so any matching between them is left to
            // application code.
            migrationBuilder.DropColumn(
                name: "SessionGuid",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "State",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "TType",
                table: "SavedSessions");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "SavedSessions");

            // Renaming instead of dropping keeps whatever each row stored under Started. Those
            // values are now read through the Session property, which the target model maps as a
            // string in a TEXT column. The rename runs after every drop, so the columns left
            // afterwards match the target model.
            migrationBuilder.RenameColumn(
                name: "Started",
                table: "SavedSessions",
                newName: "Session");

            // Only the annotation changes. The type stays INTEGER and NOT NULL, but the old
            // Sqlite:Autoincrement flag is removed without a new one, so the key column loses the
            // AUTOINCREMENT keyword. SQLite has no statement that changes an existing column's
            // definition, so the provider applies this by rebuilding SettingsItems and copying its
            // rows.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Without AUTOINCREMENT, the integer primary key still gets a value on insert, but
            // SQLite takes one more than the current largest id, so ids can be reused. For
            // example, with rows 1, 2 and 3, deleting 3 and inserting again yields 3, whereas
            // AUTOINCREMENT would yield 4. The target model still marks this key
            // ValueGeneratedOnAdd, which this behaviour satisfies.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // SessionAgentsDescriptors gets the same change, so its ids can likewise be reused
            // after the row with the highest id is deleted.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Agents gets the same change as well. Its owned settings, which the target model maps
            // into the same table, are copied along with each row when the table is rebuilt.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down begins by giving the Session column its old name back, so the values Up kept
            // are again under Started. The contents themselves are not converted in either
            // direction.
            migrationBuilder.RenameColumn(
                name: "Session",
                table: "SavedSessions",
                newName: "Started");

            // Setting the annotation anew restores the AUTOINCREMENT keyword. From then on, SQLite
            // records the highest id handed out, so new rows never reuse an id freed by a delete.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // SessionAgentsDescriptors regains AUTOINCREMENT here too; Agents follows much later
            // in Down.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Every descriptor column comes back nullable, so all existing SavedSessions rows hold
            // null in them. The data Up dropped is not recovered.
            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_AppName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_AppVersion",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_Args",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            // GUID columns are re-added as Guid values in TEXT storage, the same way the target
            // model stores each of its Guid properties.
            migrationBuilder.AddColumn<Guid>(
                name: "AdminProcessDescriptor_GUID",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            // Booleans are stored as INTEGER in SQLite, and as nullable columns they come back
            // null rather than false.
            migrationBuilder.AddColumn<bool>(
                name: "AdminProcessDescriptor_IsRun",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "AdminProcessDescriptor_IsSessionInstance",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_Name",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AdminProcessDescriptor_PID",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_Path",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AdminProcessDescriptor_PlaygroundId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_PlaygroundName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_SessionStarted",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminProcessDescriptor_SessionType",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AgentsGuids",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            // A non-nullable column needs a value for rows that already exist, so AppId starts at
            // 0 in every row. That 0 is not the row's former application. BuildId and PlaygroundId
            // below are handled the same way.
            migrationBuilder.AddColumn<int>(
                name: "AppId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BuildId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_AppName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_AppVersion",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_Args",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ClientServerProcessDescriptor_GUID",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ClientServerProcessDescriptor_IsRun",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ClientServerProcessDescriptor_IsSessionInstance",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_Name",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ClientServerProcessDescriptor_PID",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_Path",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ClientServerProcessDescriptor_PlaygroundId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_PlaygroundName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_SessionStarted",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientServerProcessDescriptor_SessionType",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            // InitialLaunch is non-null with default false, so every restored row reads as false
            // whatever it held before Up ran.
            migrationBuilder.AddColumn<bool>(
                name: "InitialLaunch",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Language_Id comes back as a nullable int, unlike the non-null AppId and
            // PlaygroundId, so restored rows show null here rather than 0.
            migrationBuilder.AddColumn<int>(
                name: "Language_Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Language_Name",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Language_Title",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_AppName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_AppVersion",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_Args",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ObserverProcessDescriptor_GUID",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ObserverProcessDescriptor_IsRun",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ObserverProcessDescriptor_IsSessionInstance",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_Name",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ObserverProcessDescriptor_PID",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_Path",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ObserverProcessDescriptor_PlaygroundId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_PlaygroundName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_SessionStarted",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObserverProcessDescriptor_SessionType",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PlaygroundId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // The ScheduleItem_ columns come back with mixed CLR types (long, DateTime, ulong,
            // bool, string) but only two SQLite storage types, INTEGER and TEXT. The CLR type
            // tells the provider how to map values, while the column type is what SQLite records.
            migrationBuilder.AddColumn<long>(
                name: "ScheduleItem_AvailablePersons",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ScheduleItem_BookingSessionDate",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<ulong>(
                name: "ScheduleItem_BookingSessionId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ScheduleItem_BookingSessionTime",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ScheduleItem_IsPartialPaymentAvailable",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ScheduleItem_PlaygroundId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ScheduleItem_PrepaidAmountPercentage",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ScheduleItem_Price",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_AppName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_AppVersion",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_Args",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ServerProcessDescriptor_GUID",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ServerProcessDescriptor_IsRun",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ServerProcessDescriptor_IsSessionInstance",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_Name",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ServerProcessDescriptor_PID",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_Path",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ServerProcessDescriptor_PlaygroundId",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_PlaygroundName",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_SessionStarted",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ServerProcessDescriptor_SessionType",
                table: "SavedSessions",
                type: "TEXT",
                nullable: true);

            // SessionGuid is non-null, so existing rows get the default written here instead of
            // their former identifiers. All rows rolled back this way share that one value and
            // can't be told apart by it.
            migrationBuilder.AddColumn<Guid>(
                name: "SessionGuid",
                table: "SavedSessions",
                type: "TEXT",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // State, TType and Type all come back as non-null integers with default 0, so
            // rolled-back rows share that value in each of the three columns.
            migrationBuilder.AddColumn<int>(
                name: "State",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "TType",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Restores AUTOINCREMENT on Agents, the fourth table Up changed. It runs after the
            // SavedSessions columns are re-added and touches only the Agents table.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // The principal table is created before the one that references it, in the opposite
            // order to the drops in Up. It starts empty.
            migrationBuilder.CreateTable(
                name: "OrderGame",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key column and keeps AUTOINCREMENT, so recreated games get
                    // ids that are never reused after deletes.
                    table.PrimaryKey("PK_OrderGame", x => x.Id);
                });

            // Order is recreated empty. Its Id carries no Autoincrement annotation because SQLite
            // allows AUTOINCREMENT only on a single-column INTEGER PRIMARY KEY, and this key spans
            // two columns.
            migrationBuilder.CreateTable(
                name: "Order",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    GameId = table.Column<int>(type: "INTEGER", nullable: false),
                    SavedSessionId = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    ScheduleItemSessionSaveModelId = table.Column<int>(type: "INTEGER", nullable: false),
                    PlayersCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Price = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key pairs the owning saved session's id with Id, so an Id value may
                    // repeat under different sessions but not within one. For example, rows (5, 1)
                    // and (6, 1) can coexist, but a second (5, 1) cannot.
                    table.PrimaryKey("PK_Order", x => new { x.ScheduleItemSessionSaveModelId, x.Id });
                    // With NoAction, deleting a game that orders still reference is refused when
                    // SQLite enforces foreign keys, instead of removing those orders.
                    table.ForeignKey(
                        name: "FK_Order_OrderGame_GameId",
                        column: x => x.GameId,
                        principalTable: "OrderGame",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                    // Cascade ties each order to its saved session: deleting a SavedSessions row
                    // also deletes its Order rows, provided foreign keys are enforced on the
                    // connection.
                    table.ForeignKey(
                        name: "FK_Order_SavedSessions_ScheduleItemSessionSaveModelId",
                        column: x => x.ScheduleItemSessionSaveModelId,
                        principalTable: "SavedSessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GameId is the only foreign key column that does not lead the primary key. The key's
            // first column already serves lookups by ScheduleItemSessionSaveModelId, so only
            // GameId gets its own index.
            migrationBuilder.CreateIndex(
                name: "IX_Order_GameId",
                table: "Order",
                column: "GameId");
        }
    }
}
