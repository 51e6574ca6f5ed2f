/*
 * Moves the SQLite schema to the model described in BuildTargetModel. Up removes the stored
 * defaults from five nullable AmsSettings_* columns of SettingsItems. It also drops the
 * Sqlite:Autoincrement annotation from the integer keys of SettingsItems, SessionHistory,
 * SessionAgentsDescriptors and Agents, and adds a required IsDeleted flag to Applications. Down
 * undoes each step, dropping IsDeleted first and then restoring the same defaults and annotations.
 * Because EF Core runs Down to move the database back below this migration, each value on one side
 * must mirror the other for a round trip to restore the earlier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class _1219dbFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // oldDefaultValue records the default being removed. Only the default changes; type
            // and nullability stay as they were. After this, a row inserted without this column
            // gets NULL rather than 8586. SQLite cannot change a column in place, so EF Core's
            // SQLite provider applies this by rebuilding the table and copying its rows.
            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_ServicePort",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true,
                oldDefaultValue: 8586);

            // Same pattern as the ServicePort step: only the default of 2 is dropped.
            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_RmUnbookTimeoutMin",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true,
                oldDefaultValue: 2);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_RabbitServicePort",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true,
                oldDefaultValue: 5672);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_ProlongateAfterSessionMin",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true,
                oldDefaultValue: 2);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_MaxCount",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true,
                oldDefaultValue: 4);

            // Only the Sqlite:Autoincrement annotation goes away; OldAnnotation describes the
            // prior state. The model still marks SettingsID as ValueGeneratedOnAdd, so SQLite
            // keeps assigning keys through the INTEGER PRIMARY KEY. Without AUTOINCREMENT, it may
            // reuse the value of a deleted highest row.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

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
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Existing Applications rows need a value for the new NOT NULL column, so defaultValue
            // false fills them and every stored application reads as not deleted.
            migrationBuilder.AddColumn<bool>(
                name: "IsDeleted",
                table: "Applications",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // This is the last of the four key columns losing the annotation, matching the model's
            // plain ValueGeneratedOnAdd Id for Agents.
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
            // Dropping IsDeleted discards every stored flag. Applying Up again resets them all to
            // false.
            migrationBuilder.DropColumn(
                name: "IsDeleted",
                table: "Applications");

            // Puts back the default removed in Up, so it must equal Up's oldDefaultValue of 8586.
            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_ServicePort",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                defaultValue: 8586,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_RmUnbookTimeoutMin",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                defaultValue: 2,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_RabbitServicePort",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                defaultValue: 5672,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_ProlongateAfterSessionMin",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                defaultValue: 2,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "AmsSettings_MaxCount",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: true,
                defaultValue: 4,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true);

            // Annotation, not OldAnnotation, re-adds AUTOINCREMENT to the key, reversing the Up
            // step. The next three steps do the same for SessionHistory, SessionAgentsDescriptors
            // and Agents.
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
                table: "SessionAgentsDescriptors",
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
        }
    }
}
