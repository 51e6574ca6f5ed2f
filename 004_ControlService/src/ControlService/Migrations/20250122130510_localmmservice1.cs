/*
 * Moves the local matchmaking URL setting from the HMDBindList and Agents tables to one column of
 * the SettingsItems table, and removes the SQLite AUTOINCREMENT flag from four primary keys. Up
 * applies these changes. Down reverses each step in its own order, so the schema matches the one
 * before this migration. The target model snapshot generated alongside this class maps
 * MaMaSettings as an owned type stored in SettingsItems, which is why its column takes the
 * MaMaSettings_ prefix.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class localmmservice1 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, and nothing copies them into the new
            // SettingsItems column.
            migrationBuilder.DropColumn(
                name: "MatchMakingLocalUrl",
                table: "HMDBindList");

            migrationBuilder.DropColumn(
                name: "MatchMakingLocalUrl",
                table: "Agents");

            // Removing AUTOINCREMENT leaves the key as a plain INTEGER PRIMARY KEY. SQLite then
            // assigns max(id)+1, so the id of a deleted highest row can be reused. EF Core's
            // SQLite provider applies this kind of alteration by rebuilding the table.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The column is nullable, so every existing settings row reads null here until a value
            // is saved.
            migrationBuilder.AddColumn<string>(
                name: "MaMaSettings_MMLocalUrl",
                table: "SettingsItems",
                type: "TEXT",
                nullable: true);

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
            // Any URL stored in this column is lost on rollback.
            migrationBuilder.DropColumn(
                name: "MaMaSettings_MMLocalUrl",
                table: "SettingsItems");

            // Restoring AUTOINCREMENT means SQLite no longer reuses ids from deleted rows.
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

            // The re-added column starts null for every row, because the values dropped in Up are
            // not recovered.
            migrationBuilder.AddColumn<string>(
                name: "MatchMakingLocalUrl",
                table: "HMDBindList",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "Agents",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // As with HMDBindList, the restored column holds null in every existing agent row.
            migrationBuilder.AddColumn<string>(
                name: "MatchMakingLocalUrl",
                table: "Agents",
                type: "TEXT",
                nullable: true);
        }
    }
}
