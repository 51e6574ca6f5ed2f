/*
 * Moves each agent's two Oculus helmets out of the separate OculusHelmet table and into inline
 * columns on Agents, matching the owned Helmet1 and Helmet2 in the target model. It also turns off
 * SQLite autoincrement on three keys. Up drops the helmet foreign keys and indexes, renames the
 * two old id columns so they can be reused, and adds the other inline columns. It then copies
 * every helmet's values across in one UPDATE and only after that drops OculusHelmet. Down drops
 * the added columns, renames the two back, restores autoincrement, and recreates OculusHelmet with
 * its indexes and foreign keys.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class newFix3 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint and index names embed the old column names, so both must go before
            // the renames below. They must also go before OculusHelmet, the table they point at,
            // is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_OculusHelmet_Oculus_Helmet1Id",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Agents_OculusHelmet_Oculus_Helmet2Id",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_Oculus_Helmet1Id",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_Oculus_Helmet2Id",
                table: "Agents");

            // The old Helmet2Id column keeps its values under the name of the port column it will
            // become. The UPDATE still reads it as helmet 2's id before overwriting it with the
            // port.
            migrationBuilder.RenameColumn(
                name: "Oculus_Helmet2Id",
                table: "Agents",
                newName: "Oculus_Helmet2_OculusQuestPort");

            // The old Helmet1Id column becomes helmet 2's inline id. Until the UPDATE runs, it
            // still holds helmet 1's id, which is why the Helmet1 subqueries look up rows through
            // it.
            migrationBuilder.RenameColumn(
                name: "Oculus_Helmet1Id",
                table: "Agents",
                newName: "Oculus_Helmet2_Id");

            // Dropping the Sqlite:Autoincrement annotation leaves a plain INTEGER PRIMARY KEY.
            // SQLite then assigns the current maximum key plus one, so the key of a deleted
            // highest row can be issued again. The same applies to SessionHistory and
            // SavedSessions below.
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

            // All the added helmet columns are nullable, so agents that reference no helmet can be
            // left with NULLs.
            migrationBuilder.AddColumn<int>(
                name: "Oculus_Helmet1_Id",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Oculus_Helmet1_OculusQuestIp",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Oculus_Helmet1_OculusQuestPort",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Oculus_Helmet1_OculusQuestSerial",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Oculus_Helmet2_OculusQuestIp",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Oculus_Helmet2_OculusQuestSerial",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // Oculus_Helmet1Id/Oculus_Helmet2Id (renamed above to Oculus_Helmet2_Id/Oculus_Helmet2_OculusQuestPort) still hold
            // the OculusHelmet ids and their old FKs live until the rebuild at the end of this migration.
            migrationBuilder.Sql("PRAGMA foreign_keys = 0;", suppressTransaction: true);

            // SQLite evaluates every SET expression against the row as it was before the UPDATE,
            // so the order of the assignments does not matter. For example, take a row where
            // Oculus_Helmet2_Id = 5 and Oculus_Helmet2_OculusQuestPort = 7. The Helmet1 columns
            // get helmet 5's Id, Ip, Port and Serial. Oculus_Helmet2_Id becomes 7, and the port
            // column is replaced by helmet 7's port. A NULL id, or an id with no matching row,
            // makes the subquery return NULL, so those columns end up NULL.
            migrationBuilder.Sql(
                "UPDATE \"Agents\" SET " +
                "\"Oculus_Helmet1_Id\" = (SELECT h.\"Id\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_Id\"), " +
                "\"Oculus_Helmet1_OculusQuestIp\" = (SELECT h.\"OculusQuestIp\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_Id\"), " +
                "\"Oculus_Helmet1_OculusQuestPort\" = (SELECT h.\"OculusQuestPort\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_Id\"), " +
                "\"Oculus_Helmet1_OculusQuestSerial\" = (SELECT h.\"OculusQuestSerial\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_Id\"), " +
                "\"Oculus_Helmet2_Id\" = (SELECT h.\"Id\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_OculusQuestPort\"), " +
                "\"Oculus_Helmet2_OculusQuestIp\" = (SELECT h.\"OculusQuestIp\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_OculusQuestPort\"), " +
                "\"Oculus_Helmet2_OculusQuestSerial\" = (SELECT h.\"OculusQuestSerial\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_OculusQuestPort\"), " +
                "\"Oculus_Helmet2_OculusQuestPort\" = (SELECT h.\"OculusQuestPort\" FROM \"OculusHelmet\" AS h WHERE h.\"Id\" = \"Agents\".\"Oculus_Helmet2_OculusQuestPort\");");

            migrationBuilder.DropTable(
                name: "OculusHelmet");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The six columns Up added are removed first. This leaves only the two renamed columns
            // to restore.
            migrationBuilder.DropColumn(
                name: "Oculus_Helmet1_Id",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Helmet1_OculusQuestIp",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Helmet1_OculusQuestPort",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Helmet1_OculusQuestSerial",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Helmet2_OculusQuestIp",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Helmet2_OculusQuestSerial",
                table: "Agents");

            // These two renames reverse Up's. Whatever values the columns hold at this point carry
            // over into Oculus_Helmet2Id and Oculus_Helmet1Id.
            migrationBuilder.RenameColumn(
                name: "Oculus_Helmet2_OculusQuestPort",
                table: "Agents",
                newName: "Oculus_Helmet2Id");

            migrationBuilder.RenameColumn(
                name: "Oculus_Helmet2_Id",
                table: "Agents",
                newName: "Oculus_Helmet1Id");

            // Restoring the Sqlite:Autoincrement annotation brings back SQLite's AUTOINCREMENT
            // behaviour, under which a deleted key is never handed out again. The same holds for
            // the next two tables.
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

            // This recreates OculusHelmet in its earlier shape, with an autoincrementing Id and a
            // non-nullable port. It must exist before the foreign keys below can reference it.
            migrationBuilder.CreateTable(
                name: "OculusHelmet",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OculusQuestIp = table.Column<string>(type: "TEXT", nullable: true),
                    OculusQuestPort = table.Column<int>(type: "INTEGER", nullable: false),
                    OculusQuestSerial = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OculusHelmet", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Agents_Oculus_Helmet1Id",
                table: "Agents",
                column: "Oculus_Helmet1Id");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_Oculus_Helmet2Id",
                table: "Agents",
                column: "Oculus_Helmet2Id");

            // Both helmet id columns point at OculusHelmet.Id without a cascade option. The
            // indexes created just above back these lookups.
            migrationBuilder.AddForeignKey(
                name: "FK_Agents_OculusHelmet_Oculus_Helmet1Id",
                table: "Agents",
                column: "Oculus_Helmet1Id",
                principalTable: "OculusHelmet",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Agents_OculusHelmet_Oculus_Helmet2Id",
                table: "Agents",
                column: "Oculus_Helmet2Id",
                principalTable: "OculusHelmet",
                principalColumn: "Id");
        }
    }
}
