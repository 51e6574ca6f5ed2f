/*
 * Moves the single build-server connection (host, directory, login, password) from four columns on
 * SettingsItems into a new BuildServerInfo table, so one settings row can own several build
 * servers. Up creates the table, copies each existing server into it as a first, default and
 * enabled entry, and only then drops the old columns. Up also clears the Sqlite:Autoincrement
 * annotation on four integer keys, and Down reverses each step in the opposite direction.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class multipleBuildsServers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Bool columns are stored as INTEGER, so IsDefault and IsDisabled hold 1 or 0 in
            // SQLite.
            migrationBuilder.CreateTable(
                name: "BuildServerInfo",
                columns: table => new
                {
                    DownloadsSettingsSettingsID = table.Column<int>(type: "INTEGER", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDisabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    BuildsServerHost = table.Column<string>(type: "TEXT", nullable: true),
                    BuildsServerDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    BuildServerLogin = table.Column<string>(type: "TEXT", nullable: true),
                    BuildServerPassword = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is composite, so Id only has to be unique within one SettingsItems
                    // row; two settings rows can each have a server with Id 1.
                    table.PrimaryKey("PK_BuildServerInfo", x => new { x.DownloadsSettingsSettingsID, x.Id });
                    // With cascade delete, removing a SettingsItems row also removes every
                    // BuildServerInfo row that points at it.
                    table.ForeignKey(
                        name: "FK_BuildServerInfo_SettingsItems_DownloadsSettingsSettingsID",
                        column: x => x.DownloadsSettingsSettingsID,
                        principalTable: "SettingsItems",
                        principalColumn: "SettingsID",
                        onDelete: ReferentialAction.Cascade);
                });

            // This copy has to run before the DropColumn calls below, because it reads the old
            // columns. Only settings rows whose host is not null produce a row, and a row with a
            // null host gets no server. Each copied server gets Id 1, IsDefault 1 and IsDisabled
            // 0. Its Guid is built from 16 random bytes written as uppercase hex in groups of
            // 8-4-4-4-12 digits, for example 4 random bytes become the first 8 characters.
            migrationBuilder.Sql(
                "INSERT INTO \"BuildServerInfo\" (\"DownloadsSettingsSettingsID\", \"Id\", \"Guid\", \"IsDefault\", \"IsDisabled\", " +
                "\"BuildsServerHost\", \"BuildsServerDirectory\", \"BuildServerLogin\", \"BuildServerPassword\") " +
                "SELECT \"SettingsID\", 1, " +
                "upper(hex(randomblob(4))) || '-' || upper(hex(randomblob(2))) || '-' || upper(hex(randomblob(2))) || '-' || " +
                "upper(hex(randomblob(2))) || '-' || upper(hex(randomblob(6))), 1, 0, " +
                "\"DownloadsSettings_BuildsServerHost\", \"DownloadsSettings_BuildsServerDirectory\", " +
                "\"DownloadsSettings_BuildServerLogin\", \"DownloadsSettings_BuildServerPassword\" " +
                "FROM \"SettingsItems\" WHERE \"DownloadsSettings_BuildsServerHost\" IS NOT NULL;");

            // From here on the old single-server values exist only in BuildServerInfo.
            migrationBuilder.DropColumn(
                name: "DownloadsSettings_BuildServerLogin",
                table: "SettingsItems");

            migrationBuilder.DropColumn(
                name: "DownloadsSettings_BuildServerPassword",
                table: "SettingsItems");

            migrationBuilder.DropColumn(
                name: "DownloadsSettings_BuildsServerDirectory",
                table: "SettingsItems");

            migrationBuilder.DropColumn(
                name: "DownloadsSettings_BuildsServerHost",
                table: "SettingsItems");

            // Passing only OldAnnotation, with no new Annotation, takes the Sqlite:Autoincrement
            // marker off the key; the column keeps its INTEGER type and stays non-null.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // This is the same autoincrement removal as for SettingsID, applied to
            // SessionHistory.Id.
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
            // Dropping the table first discards every stored server, including any added after Up
            // ran, before the old columns are restored.
            migrationBuilder.DropTable(
                name: "BuildServerInfo");

            // Down puts the Sqlite:Autoincrement annotation back that Up removed, and does the
            // same for the three tables below.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // The re-added columns are nullable and start empty for existing rows, because nothing
            // copies values back into them from BuildServerInfo.
            migrationBuilder.AddColumn<string>(
                name: "DownloadsSettings_BuildServerLogin",
                table: "SettingsItems",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DownloadsSettings_BuildServerPassword",
                table: "SettingsItems",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DownloadsSettings_BuildsServerDirectory",
                table: "SettingsItems",
                type: "TEXT",
                nullable: true);

            // A null host here matches the state of rows that Up skipped when it copied servers.
            migrationBuilder.AddColumn<string>(
                name: "DownloadsSettings_BuildsServerHost",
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
                .Annotation("Sqlite:Autoincrement", true);

            migrationBuilder.AlterColumn<int>(
                name: "Id",
                table: "SessionAgentsDescriptors",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);

            // This is the last reversal of Up's key changes; Agents.Id gets its autoincrement
            // annotation back.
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
