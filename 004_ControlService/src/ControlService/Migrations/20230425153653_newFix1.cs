/*
 * Moves each agent's Oculus settings out of the separate AgentOculusSettings table and into
 * Oculus_-prefixed columns of Agents, which is where the owned Oculus type is mapped in the target
 * model. Up first cuts the old link. It then keeps the old link column under a new name so it can
 * carry the old key, adds the new columns with their indexes and helmet foreign keys, copies every
 * agent's settings row across in one UPDATE, and drops the old table. The same migration removes
 * the Sqlite autoincrement flag from the keys of SettingsItems, SessionHistory and SavedSessions.
 * Down rebuilds the earlier schema in roughly reverse order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class newFix1 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index are dropped before the rename because both are bound to
            // the OculusId column.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_AgentOculusSettings_OculusId",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_OculusId",
                table: "Agents");

            // After the rename, the column still holds each agent's old AgentOculusSettings key,
            // and the UPDATE below uses it to find the source row. For example, an agent with
            // OculusId 5 has Oculus_UseVirtualDesktop = 5 until the UPDATE replaces that value
            // with the copied bool. The rename must therefore run before the copy.
            migrationBuilder.RenameColumn(
                name: "OculusId",
                table: "Agents",
                newName: "Oculus_UseVirtualDesktop");

            // OldAnnotation marks that this key used to carry Sqlite:Autoincrement, and the new
            // definition has no such annotation. Type and nullability stay the same and only the
            // autoincrement flag goes. The next two calls do the same for SessionHistory and
            // SavedSessions.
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

            // Every new Oculus_ column is nullable, including the bools and Oculus_Id. Existing
            // Agents rows can therefore take the columns without defaults, and an agent with no
            // settings row can keep NULL in all of them.
            migrationBuilder.AddColumn<int>(
                name: "Oculus_Helmet1Id",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Oculus_Helmet2Id",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Oculus_Id",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "Oculus_UseALVR",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "Oculus_UseOculusQuest",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "Oculus_UseSecondOculus",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "Oculus_UseTwoHelmets",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            // These indexes and the two foreign keys to OculusHelmet.Id back the Helmet1 and
            // Helmet2 navigations of the owned Oculus type. A NULL helmet id references nothing.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_Oculus_Helmet1Id",
                table: "Agents",
                column: "Oculus_Helmet1Id");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_Oculus_Helmet2Id",
                table: "Agents",
                column: "Oculus_Helmet2Id");

            // The helmet foreign keys are added before the copy, so the helmet ids copied from
            // AgentOculusSettings must exist in OculusHelmet.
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

            // The old FK (FK_Agents_AgentOculusSettings_OculusId, now on Oculus_UseVirtualDesktop) is only removed by
            // the table rebuild at the end of this migration; until then it rejects the copied bools and the DROP TABLE.
            migrationBuilder.Sql("PRAGMA foreign_keys = 0;", suppressTransaction: true);

            // Every subquery matches on the carried key in Oculus_UseVirtualDesktop. SQLite
            // evaluates each right-hand side against the row as it was before the update, so the
            // final assignment that overwrites Oculus_UseVirtualDesktop does not change what the
            // earlier subqueries match. With key 5 and settings row 5 holding Helmet1Id 2 and
            // UseVirtualDesktop 1, the agent ends with Oculus_Id 5, Oculus_Helmet1Id 2 and
            // Oculus_UseVirtualDesktop 1. A key that is NULL or matches no row leaves NULL in all
            // eight columns.
            migrationBuilder.Sql(
                "UPDATE \"Agents\" SET " +
                "\"Oculus_Id\" = (SELECT s.\"Id\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_Helmet1Id\" = (SELECT s.\"Helmet1Id\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_Helmet2Id\" = (SELECT s.\"Helmet2Id\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_UseALVR\" = (SELECT s.\"UseALVR\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_UseOculusQuest\" = (SELECT s.\"UseOculusQuest\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_UseSecondOculus\" = (SELECT s.\"UseSecondOculus\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_UseTwoHelmets\" = (SELECT s.\"UseTwoHelmets\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\"), " +
                "\"Oculus_UseVirtualDesktop\" = (SELECT s.\"UseVirtualDesktop\" FROM \"AgentOculusSettings\" AS s WHERE s.\"Id\" = \"Agents\".\"Oculus_UseVirtualDesktop\");");

            // The old table is dropped only after the copy, because the UPDATE reads from it.
            migrationBuilder.DropTable(
                name: "AgentOculusSettings");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes the helmet foreign keys and indexes before the columns they cover are
            // dropped.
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

            // Down drops seven of the eight Oculus_ columns; the eighth is kept and renamed below.
            migrationBuilder.DropColumn(
                name: "Oculus_Helmet1Id",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Helmet2Id",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_Id",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_UseALVR",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_UseOculusQuest",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_UseSecondOculus",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Oculus_UseTwoHelmets",
                table: "Agents");

            // Renaming back gives OculusId whatever value Oculus_UseVirtualDesktop holds at this
            // point, because no step in Down copies the settings back.
            migrationBuilder.RenameColumn(
                name: "Oculus_UseVirtualDesktop",
                table: "Agents",
                newName: "OculusId");

            // Annotation, in place of OldAnnotation, puts the Sqlite:Autoincrement flag back on
            // these three keys.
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

            // The table is recreated in its earlier shape, with non-nullable bools and nullable
            // helmet ids. No step in Down inserts rows into it.
            migrationBuilder.CreateTable(
                name: "AgentOculusSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Helmet1Id = table.Column<int>(type: "INTEGER", nullable: true),
                    Helmet2Id = table.Column<int>(type: "INTEGER", nullable: true),
                    UseALVR = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseOculusQuest = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseSecondOculus = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseTwoHelmets = table.Column<bool>(type: "INTEGER", nullable: false),
                    UseVirtualDesktop = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the target of the Agents.OculusId foreign key added at the end of
                    // Down.
                    table.PrimaryKey("PK_AgentOculusSettings", x => x.Id);
                    // Each helmet column references OculusHelmet.Id, as the Oculus_Helmet1Id and
                    // Oculus_Helmet2Id columns did in Agents.
                    table.ForeignKey(
                        name: "FK_AgentOculusSettings_OculusHelmet_Helmet1Id",
                        column: x => x.Helmet1Id,
                        principalTable: "OculusHelmet",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_AgentOculusSettings_OculusHelmet_Helmet2Id",
                        column: x => x.Helmet2Id,
                        principalTable: "OculusHelmet",
                        principalColumn: "Id");
                });

            // This index on OculusId restores the one dropped at the start of Up.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_OculusId",
                table: "Agents",
                column: "OculusId");

            migrationBuilder.CreateIndex(
                name: "IX_AgentOculusSettings_Helmet1Id",
                table: "AgentOculusSettings",
                column: "Helmet1Id");

            migrationBuilder.CreateIndex(
                name: "IX_AgentOculusSettings_Helmet2Id",
                table: "AgentOculusSettings",
                column: "Helmet2Id");

            // This foreign key is added last because it references AgentOculusSettings, which
            // exists only after CreateTable above.
            migrationBuilder.AddForeignKey(
                name: "FK_Agents_AgentOculusSettings_OculusId",
                table: "Agents",
                column: "OculusId",
                principalTable: "AgentOculusSettings",
                principalColumn: "Id");
        }
    }
}
