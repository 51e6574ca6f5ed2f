/*
 * Moves the SQLite schema between two model snapshots: Up removes two text columns from Agents,
 * adds nullable port and virtual-host columns to SettingsItems, and drops the Sqlite:Autoincrement
 * annotation from the integer keys of four tables, while Down restores the prior shape. EF Core
 * runs Up when migrating forward past this migration and Down when reverting below it, so the two
 * methods must stay mirror images for a round trip to yield the same schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class newAmsMigration2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any values stored in these columns; Down adds them back empty, so
            // a revert does not recover that data.
            migrationBuilder.DropColumn(
                name: "RemoteMachine_CurrentCloudInstanceName",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "RemoteMachine_CurrentZone",
                table: "Agents");

            // Only the annotation changes here: OldAnnotation records that the key had
            // Sqlite:Autoincrement before, and its absence on the new side removes it, while the
            // type stays INTEGER and non-null.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Both new columns are nullable, so existing rows need no default and hold null until
            // written.
            migrationBuilder.AddColumn<int>(
                name: "AmsSettings_Port",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AmsSettings_VirtualHost",
                table: "SettingsItems",
                type: "TEXT",
                nullable: true);

            // Same annotation removal as for SettingsID, repeated for each remaining table key.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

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
            // Down undoes Up in reverse order: the new columns go first, then the autoincrement
            // annotation is put back, then the dropped Agents columns return.
            migrationBuilder.DropColumn(
                name: "AmsSettings_Port",
                table: "SettingsItems");

            migrationBuilder.DropColumn(
                name: "AmsSettings_VirtualHost",
                table: "SettingsItems");

            // Annotation here, unlike OldAnnotation in Up, marks Sqlite:Autoincrement as the
            // target state, restoring the key setting Up removed.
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

            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // Recreated as nullable TEXT, which lets existing Agents rows take the column without
            // a default value.
            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_CurrentCloudInstanceName",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RemoteMachine_CurrentZone",
                table: "Agents",
                type: "TEXT",
                nullable: true);
        }
    }
}
