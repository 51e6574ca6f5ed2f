/*
 * Up adds a non-null integer AnchorPresetID column to Playgrounds and LocalPlaygroundSettings. It
 * also removes the Sqlite:Autoincrement annotation from the integer keys of SettingsItems,
 * SessionHistory, SessionAgentsDescriptors and Agents. Down undoes both changes, so the two
 * methods must stay mirror images.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class anchorpresetID : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the Sqlite:Autoincrement annotation changes here: the type stays INTEGER and
            // the column stays non-null. EF Core's SQLite provider carries out such a column
            // change by rebuilding the table.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // This is the same annotation-only change as for SettingsItems, applied to the
            // SessionHistory key.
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

            // The column is non-null, so rows that already exist need a default. Every existing
            // Playgrounds row receives -1 here.
            migrationBuilder.AddColumn<int>(
                name: "AnchorPresetID",
                table: "Playgrounds",
                type: "INTEGER",
                nullable: false,
                defaultValue: -1);

            // LocalPlaygroundSettings rows get 0 instead of the -1 used for Playgrounds, so after
            // upgrading the two tables start from different values.
            migrationBuilder.AddColumn<int>(
                name: "AnchorPresetID",
                table: "LocalPlaygroundSettings",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // The Agents key loses the Sqlite:Autoincrement annotation in the same way as the
            // other three keys.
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
            // Dropping the column discards every AnchorPresetID value stored since Up ran.
            migrationBuilder.DropColumn(
                name: "AnchorPresetID",
                table: "Playgrounds");

            migrationBuilder.DropColumn(
                name: "AnchorPresetID",
                table: "LocalPlaygroundSettings");

            // From here on, Down adds the Sqlite:Autoincrement annotation back to each key that Up
            // altered, with type and nullability unchanged.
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
