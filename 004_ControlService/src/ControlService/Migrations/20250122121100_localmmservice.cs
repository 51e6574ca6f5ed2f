/*
 * Moves a SQLite database to the model recorded for this migration, and back again. Up removes the
 * autoincrement annotation from four integer primary keys. It adds a check interval and a local
 * matchmaking flag to the settings table, and a matchmaking URL column to agents and HMD bindings.
 * It then creates the HMD argument and session tables, plus an index on the HMD id. Down drops
 * what Up created and puts the annotation back, though values held in the dropped tables and
 * columns are lost.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class localmmservice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the annotation changes here; the type and nullability stay the same. SQLite
            // cannot alter a column in place, so EF Core rebuilds the table to apply this. Without
            // AUTOINCREMENT the INTEGER key still gets a value on insert, but SQLite may reuse the
            // number of the highest row once that row is deleted.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The column is non-nullable, so rows already in the table are filled with 5 when it
            // is added.
            migrationBuilder.AddColumn<int>(
                name: "LocalMMSessionsCheckInterval",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                defaultValue: 5);

            // The column belongs to the owned MaMaSettings part that is stored in this same table,
            // hence the prefix. It is nullable, so existing rows read NULL here until a value is
            // saved.
            migrationBuilder.AddColumn<bool>(
                name: "MaMaSettings_EnableLocalMM",
                table: "SettingsItems",
                type: "INTEGER",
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

            // This is nullable text, so existing bindings hold NULL until a URL is written. The
            // Agents column below is added the same way.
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
                .OldAnnotation("Sqlite:Autoincrement", true);

            migrationBuilder.AddColumn<string>(
                name: "MatchMakingLocalUrl",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // HMDUID and Arguments are NOT NULL, matching IsRequired in the model snapshot, so
            // inserting a row without either one fails.
            migrationBuilder.CreateTable(
                name: "HMDArgsBinds",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    HMDUID = table.Column<string>(type: "TEXT", nullable: false),
                    Arguments = table.Column<string>(type: "TEXT", nullable: false),
                    Active = table.Column<bool>(type: "INTEGER", nullable: false),
                    SessionGuid = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HMDArgsBinds", x => x.Id);
                });

            // PlaygroundToken is required while HMDs may be NULL. ValidUntil and SessionGuid are
            // stored as TEXT, since SQLite has no native date or Guid type.
            migrationBuilder.CreateTable(
                name: "Sessions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LocationGid = table.Column<int>(type: "INTEGER", nullable: false),
                    PlaygroundToken = table.Column<string>(type: "TEXT", nullable: false),
                    SessionGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    HMDs = table.Column<string>(type: "TEXT", nullable: true),
                    Active = table.Column<bool>(type: "INTEGER", nullable: false),
                    ValidUntil = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Sessions", x => x.Id);
                });

            // The index can only be built after its table exists. It is not unique, so several
            // rows may share one HMD id, and lookups by that id avoid a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_HMDArgsBinds_HMDUID",
                table: "HMDArgsBinds",
                column: "HMDUID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped first. Dropping HMDArgsBinds also removes its index in SQLite, so
            // no separate DropIndex step is needed.
            migrationBuilder.DropTable(
                name: "HMDArgsBinds");

            migrationBuilder.DropTable(
                name: "Sessions");

            // Any values stored in this column and the three columns dropped below are discarded.
            migrationBuilder.DropColumn(
                name: "LocalMMSessionsCheckInterval",
                table: "SettingsItems");

            migrationBuilder.DropColumn(
                name: "MaMaSettings_EnableLocalMM",
                table: "SettingsItems");

            migrationBuilder.DropColumn(
                name: "MatchMakingLocalUrl",
                table: "HMDBindList");

            migrationBuilder.DropColumn(
                name: "MatchMakingLocalUrl",
                table: "Agents");

            // Re-adds the autoincrement annotation that Up removed, which again rebuilds the
            // table.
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
