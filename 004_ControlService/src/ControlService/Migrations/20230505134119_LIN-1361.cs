/*
 * Schema change for a SQLite database. Up removes the autoincrement flag from three integer keys,
 * adds a required day count to SettingsItems, and changes GpuLoadWatcherLogs.gpuUsage from a
 * floating-point column to an integer one. Down undoes each of these steps, so the two methods
 * must stay mirror images.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class LIN1361 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // OldAnnotation records that the key used to autoincrement; the new definition has no
            // such annotation, so the flag is removed and the type and nullability stay the same.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // Because the column is non-null, existing rows need a value, so each current settings
            // row gets 30.
            migrationBuilder.AddColumn<int>(
                name: "DaysBeforeDeleteBackup",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                defaultValue: 30);

            // This drops autoincrement on the SessionHistory key in the same way as for
            // SettingsID.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // This drops autoincrement on the SavedSessions key in the same way.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The CLR type changes from double to int, and the SQLite storage type changes from
            // REAL to INTEGER to match.
            migrationBuilder.AlterColumn<int>(
                name: "gpuUsage",
                table: "GpuLoadWatcherLogs",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(double),
                oldType: "REAL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This removes the column added in Up, including the default of 30 it held for each
            // row.
            migrationBuilder.DropColumn(
                name: "DaysBeforeDeleteBackup",
                table: "SettingsItems");

            // Annotation, unlike OldAnnotation in Up, puts the autoincrement flag back on the key.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // This restores autoincrement on the SessionHistory key.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionHistory",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // This restores autoincrement on the SavedSessions key.
            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SavedSessions",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // This turns gpuUsage back into a double stored as REAL.
            migrationBuilder.AlterColumn<double>(
                name: "gpuUsage",
                table: "GpuLoadWatcherLogs",
                type: "REAL",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER");
        }
    }
}
