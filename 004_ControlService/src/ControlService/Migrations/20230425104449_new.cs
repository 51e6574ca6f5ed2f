/*
 * Schema migration for the SQLite database. Up adds a required integer TimeBetweenGpuCheck column
 * to SettingsItems and removes the autoincrement annotation from the key columns of SettingsItems,
 * SessionHistory and SavedSessions. Down undoes both changes. Entity Framework runs Up when the
 * migration is applied and Down when it is reverted, so the two methods must stay exact mirrors.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class @new : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 0, because the column is non-nullable and rows already present
            // need a value.
            migrationBuilder.AddColumn<int>(
                name: "TimeBetweenGpuCheck",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Type and nullability stay the same; only the annotation changes, and OldAnnotation
            // records that this column autoincremented before this step.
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
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the column together with its stored values, so any data in it is lost on
            // revert.
            migrationBuilder.DropColumn(
                name: "TimeBetweenGpuCheck",
                table: "SettingsItems");

            // Annotation here restores autoincrement, which is the inverse of the OldAnnotation
            // call in Up.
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
        }
    }
}
