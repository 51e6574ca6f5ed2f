/*
 * Updates a SQLite database so that each Agents row can carry a remote machine record stored in
 * its own columns, and drops the AUTOINCREMENT flag from four integer primary keys. Up first
 * alters the keys of SettingsItems, SessionHistory, SavedSessions and Agents, then adds 25
 * nullable RemoteMachine_ columns to Agents. Down drops those 25 columns and then puts the
 * autoincrement annotation back on the same four keys. The column names and types here must agree
 * with the model that BuildTargetModel in the paired partial class describes for the Agents entity
 * and its owned RemoteMachine chain.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class agentmodel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // OldAnnotation records that the key used to be Sqlite:Autoincrement, and the new
            // definition has no such annotation, so EF Core emits a change that removes it. On
            // SQLite, EF Core carries out AlterColumn by rebuilding the table and copying the
            // existing rows across, so ids and data survive.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Without AUTOINCREMENT, SQLite still assigns an INTEGER PRIMARY KEY itself but uses
            // the current largest id plus one. For example, with rows 1, 2 and 3, deleting row 3
            // lets the next insert reuse id 3 instead of taking 4.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Same change as for SessionHistory, so SavedSessions ids can also be reused after the
            // highest row is deleted.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Agents is rebuilt here before the new columns are added below, so the rebuild copies
            // only the columns the table already has.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Each column is named as navigation, underscore, property, because the owned
            // RemoteMachine shares the Agents table. The columns are nullable even where the model
            // property is a non-nullable int, Guid or DateTime, because an agent row may exist
            // without a remote machine; existing rows get NULL here.
            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_ActivityStatus",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_CurrentCloudInstanceName",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_CurrentLocationUsing",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_CurrentZone",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // Guid values are stored in SQLite as TEXT, as they are for the other Guid columns in
            // this model.
            migrationBuilder.AddColumn<Guid>(
                name: "RemoteMachine_DataCenter",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "RemoteMachine_Guid",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // RemoteMachine_Id is an ordinary data column. The owned record is keyed by the
            // agent's own Id through AgentId, not by this value.
            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_Id",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_InstanceName",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_IpAddress",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // DateTime values go into TEXT columns, matching how SessionHistory stores Started and
            // Stopped.
            migrationBuilder.AddColumn<DateTime>(
                name: "RemoteMachine_LastBookTime",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_LastStopReason",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "RemoteMachine_LastUnBookTime",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_Name",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_OwningStatus",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_Port",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_Price",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "RemoteMachine_Region",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // Nested owned types chain their navigation names. Agent owns RemoteMachine, which
            // owns RemoteMachineCredentials, which owns Credentials, so Host becomes
            // RemoteMachine_RemoteMachineCredentials_Credentials_Host in the same Agents row.
            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_Host",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_Password",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_User",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_VpnHost",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // EcsId and RmId belong to the middle level, RemoteMachineCredentials, so their names
            // skip the Credentials segment.
            migrationBuilder.AddColumn<Guid>(
                name: "RemoteMachine_RemoteMachineCredentials_EcsId",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_RemoteMachineCredentials_RmId",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            // State and Type come last only because the columns are added in alphabetical order.
            // SQLite appends each added column at the end of the table whatever its name.
            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_State",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RemoteMachine_Type",
                table: "Agents",
                type: "INTEGER",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the same 25 columns that Up added, so any remote machine data stored in
            // them is lost when this migration is reverted.
            migrationBuilder.DropColumn(
                name: "RemoteMachine_ActivityStatus",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_CurrentCloudInstanceName",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_CurrentLocationUsing",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_CurrentZone",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_DataCenter",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Guid",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Id",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_InstanceName",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_IpAddress",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_LastBookTime",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_LastStopReason",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_LastUnBookTime",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Name",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_OwningStatus",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Port",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Price",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Region",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_Host",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_Password",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_User",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_RemoteMachineCredentials_Credentials_VpnHost",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_RemoteMachineCredentials_EcsId",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_RemoteMachineCredentials_RmId",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_State",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_Type",
                table: "Agents");

            // Annotation, rather than OldAnnotation, marks the key as Sqlite:Autoincrement again,
            // which puts back the AUTOINCREMENT behavior that Up removed.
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

            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Agents is altered last in Down, after its RemoteMachine_ columns are gone, so the
            // rebuilt table matches its shape before Up ran.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);
        }
    }
}
