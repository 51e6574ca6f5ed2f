/*
 * Moves build-server records out of a table tied to a settings row and into a standalone
 * BuildServerInfos table, as an EF Core migration for SQLite. Up first removes the autoincrement
 * annotation from four existing integer keys, then creates the new table, copies rows across with
 * plain SQL, and only then drops the old table. Down runs the same steps in reverse: it drops the
 * new table, puts the annotations back, and recreates the old table with its foreign key to
 * SettingsItems, without copying any rows back.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class multipleserversbuilds2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Type and nullability stay INTEGER and non-null, so the only change is removing the
            // Sqlite:Autoincrement annotation that the previous model carried on this key.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The same annotation-only change as for SettingsItems.SettingsID, applied here to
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

            // The new table has no DownloadsSettingsSettingsID column and no foreign key, so a
            // build server no longer hangs off a SettingsItems row, and its Id autoincrements on
            // its own.
            migrationBuilder.CreateTable(
                name: "BuildServerInfos",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    IsDisabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    BuildsServerDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    BuildServerLogin = table.Column<string>(type: "TEXT", nullable: true),
                    BuildServerPassword = table.Column<string>(type: "TEXT", nullable: true),
                    BuildsServerHost = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BuildServerInfos", x => x.Id);
                });

            // The column list leaves out Id, so every copied row gets a fresh autoincrement key,
            // and the old owner column is dropped. Rows go in grouped by their old settings row
            // and then by old Id. For example, old rows (settings 2, Id 1) and (settings 1, Id 5)
            // get new Ids 1 and 2 in the order (settings 1, Id 5), then (settings 2, Id 1),
            // assuming the table is empty and keys start at 1.
            migrationBuilder.Sql(
                "INSERT INTO \"BuildServerInfos\" (\"Guid\", \"IsDisabled\", \"IsDefault\", \"BuildsServerDirectory\", \"BuildServerLogin\", \"BuildServerPassword\", \"BuildsServerHost\") " +
                "SELECT \"Guid\", \"IsDisabled\", \"IsDefault\", \"BuildsServerDirectory\", \"BuildServerLogin\", \"BuildServerPassword\", \"BuildsServerHost\" " +
                "FROM \"BuildServerInfo\" ORDER BY \"DownloadsSettingsSettingsID\", \"Id\";");

            // This has to come after the INSERT above, because it reads from this table and the
            // rows would be gone otherwise.
            migrationBuilder.DropTable(
                name: "BuildServerInfo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows stored in BuildServerInfos are discarded here, since Down does not move them
            // into the recreated table.
            migrationBuilder.DropTable(
                name: "BuildServerInfos");

            // Restores the Sqlite:Autoincrement annotation that Up removed, with type and
            // nullability unchanged.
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

            // The old shape comes back: Id has no autoincrement annotation, and every row needs a
            // DownloadsSettingsSettingsID.
            migrationBuilder.CreateTable(
                name: "BuildServerInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    DownloadsSettingsSettingsID = table.Column<int>(type: "INTEGER", nullable: false),
                    BuildServerLogin = table.Column<string>(type: "TEXT", nullable: true),
                    BuildServerPassword = table.Column<string>(type: "TEXT", nullable: true),
                    BuildsServerDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    BuildsServerHost = table.Column<string>(type: "TEXT", nullable: true),
                    Guid = table.Column<Guid>(type: "TEXT", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDisabled = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BuildServerInfo", x => x.Id);
                    // With Restrict, a SettingsItems row cannot be deleted while any
                    // BuildServerInfo row still refers to its SettingsID.
                    table.ForeignKey(
                        name: "FK_BuildServerInfo_SettingsItems_DownloadsSettingsSettingsID",
                        column: x => x.DownloadsSettingsSettingsID,
                        principalTable: "SettingsItems",
                        principalColumn: "SettingsID",
                        onDelete: ReferentialAction.Restrict);
                });
        }
    }
}
