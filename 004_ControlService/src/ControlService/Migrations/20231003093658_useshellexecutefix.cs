/*
 * Schema migration that, going up, drops the SQLite autoincrement annotation from the integer key
 * columns of SettingsItems, SessionHistory and SavedSessions, then adds a non-null UseShellExecute
 * flag to Agents. Down reverses both steps, dropping the flag first and then restoring the
 * annotation on the three columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class useshellexecutefix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the old annotation is given and no new one, so the column keeps its name,
            // INTEGER type and non-null rule and loses just the autoincrement marker; the next two
            // calls do the same for the other tables.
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

            // SQLite has no boolean type, so the flag is stored as INTEGER, and defaultValue false
            // fills every existing Agents row with 0 so the non-null rule holds.
            migrationBuilder.AddColumn<bool>(
                name: "UseShellExecute",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes the last step of Up first, so the steps run in reverse order.
            migrationBuilder.DropColumn(
                name: "UseShellExecute",
                table: "Agents");

            // Here the annotation is set rather than old, putting autoincrement back on the
            // column.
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
