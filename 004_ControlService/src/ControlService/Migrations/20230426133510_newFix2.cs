/*
 * Moves each agent's Bhaptics and VNC settings out of the separate AgentBhapticsSettings and
 * VNCSettings tables and into columns on the Agents table, then drops those two tables and the
 * Trackers table. Up renames the three old foreign key columns instead of dropping them. Their key
 * values then survive long enough to drive two correlated UPDATE statements, which in turn
 * overwrite them with VNC values. It also removes the SQLite autoincrement annotation from three
 * id columns. Down restores the old names, annotations, tables, indexes and foreign keys, but
 * moves no data back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class newFix2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The three foreign keys are dropped first, then their indexes. The key columns are
            // about to be renamed and later overwritten with values that are not keys, so keeping
            // the constraints would tie those values to rows in the old tables.
            migrationBuilder.DropForeignKey(
                name: "FK_Agents_AgentBhapticsSettings_BhapticsId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Agents_Trackers_TrackersId",
                table: "Agents");

            migrationBuilder.DropForeignKey(
                name: "FK_Agents_VNCSettings_VNCSettingsVNCId",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_BhapticsId",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_TrackersId",
                table: "Agents");

            migrationBuilder.DropIndex(
                name: "IX_Agents_VNCSettingsVNCId",
                table: "Agents");

            // Renaming instead of dropping keeps each agent's old key in place. After these three
            // renames, VNCSettings_VNCWebSocketPortTemporary holds the old VNC key,
            // VNCSettings_VNCWebSocketPortPermanent holds the old tracker key and
            // VNCSettings_VNCPort holds the old Bhaptics key, until the updates below replace
            // them. For example, an agent with BhapticsId 3 has VNCSettings_VNCPort 3 at this
            // point.
            migrationBuilder.RenameColumn(
                name: "VNCSettingsVNCId",
                table: "Agents",
                newName: "VNCSettings_VNCWebSocketPortTemporary");

            migrationBuilder.RenameColumn(
                name: "TrackersId",
                table: "Agents",
                newName: "VNCSettings_VNCWebSocketPortPermanent");

            migrationBuilder.RenameColumn(
                name: "BhapticsId",
                table: "Agents",
                newName: "VNCSettings_VNCPort");

            // Only the Sqlite:Autoincrement annotation changes here; the type stays INTEGER and
            // the column stays non-null. Down puts the annotation back on the same three columns.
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

            // All seven new columns are nullable, even where the matching column in the old table
            // was not. An agent whose old key finds no row gets NULL from the subqueries below.
            migrationBuilder.AddColumn<bool>(
                name: "Bhaptics_Enabled",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Bhaptics_Endpoint",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Bhaptics_Id",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Bhaptics_Port",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "VNCSettings_EnableVNC",
                table: "Agents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "VNCSettings_VNCPassword",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "VNCSettings_WebsockifyPath",
                table: "Agents",
                type: "TEXT",
                nullable: true);

            // SQLite ignores a change to foreign_keys made inside an open transaction, so this
            // statement runs with suppressTransaction, outside the migration's transaction, ahead
            // of the data copy and the table drops.
            migrationBuilder.Sql("PRAGMA foreign_keys = 0;", suppressTransaction: true);

            // This update must run before the VNC update, because that update overwrites
            // VNCSettings_VNCPort, the column that still carries the old Bhaptics key. Each column
            // is filled by its own correlated subquery on Id, so an agent with no matching row, or
            // with a NULL key, gets NULL. Example: VNCSettings_VNCPort 3 selects the
            // AgentBhapticsSettings row with Id 3 and copies its Id, Enabled, Endpoint and Port.
            migrationBuilder.Sql(
                "UPDATE Agents SET " +
                "Bhaptics_Id = (SELECT Id FROM AgentBhapticsSettings WHERE Id = Agents.VNCSettings_VNCPort), " +
                "Bhaptics_Enabled = (SELECT Enabled FROM AgentBhapticsSettings WHERE Id = Agents.VNCSettings_VNCPort), " +
                "Bhaptics_Endpoint = (SELECT Endpoint FROM AgentBhapticsSettings WHERE Id = Agents.VNCSettings_VNCPort), " +
                "Bhaptics_Port = (SELECT Port FROM AgentBhapticsSettings WHERE Id = Agents.VNCSettings_VNCPort);");

            // Every subquery looks up VNCSettings by VNCSettings_VNCWebSocketPortTemporary, which
            // this same statement also assigns, last. SQLite evaluates all right-hand sides
            // against the row's values from before the update, so each lookup still sees the old
            // VNC key. Example: an agent with old key 5 receives the six values of VNCSettings row
            // 5, and that row's temporary port replaces the 5. The old tracker key in
            // VNCSettings_VNCWebSocketPortPermanent is replaced as well, and no Trackers values
            // are copied.
            migrationBuilder.Sql(
                "UPDATE Agents SET " +
                "VNCSettings_EnableVNC = (SELECT EnableVNC FROM VNCSettings WHERE VNCId = Agents.VNCSettings_VNCWebSocketPortTemporary), " +
                "VNCSettings_VNCPassword = (SELECT VNCPassword FROM VNCSettings WHERE VNCId = Agents.VNCSettings_VNCWebSocketPortTemporary), " +
                "VNCSettings_WebsockifyPath = (SELECT WebsockifyPath FROM VNCSettings WHERE VNCId = Agents.VNCSettings_VNCWebSocketPortTemporary), " +
                "VNCSettings_VNCPort = (SELECT VNCPort FROM VNCSettings WHERE VNCId = Agents.VNCSettings_VNCWebSocketPortTemporary), " +
                "VNCSettings_VNCWebSocketPortPermanent = (SELECT VNCWebSocketPortPermanent FROM VNCSettings WHERE VNCId = Agents.VNCSettings_VNCWebSocketPortTemporary), " +
                "VNCSettings_VNCWebSocketPortTemporary = (SELECT VNCWebSocketPortTemporary FROM VNCSettings WHERE VNCId = Agents.VNCSettings_VNCWebSocketPortTemporary);");

            // The tables are dropped only after both updates have read from them.
            migrationBuilder.DropTable(
                name: "AgentBhapticsSettings");

            migrationBuilder.DropTable(
                name: "Trackers");

            migrationBuilder.DropTable(
                name: "VNCSettings");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes the seven added columns and copies none of their values back into
            // tables.
            migrationBuilder.DropColumn(
                name: "Bhaptics_Enabled",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Bhaptics_Endpoint",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Bhaptics_Id",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "Bhaptics_Port",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "VNCSettings_EnableVNC",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "VNCSettings_VNCPassword",
                table: "Agents");

            migrationBuilder.DropColumn(
                name: "VNCSettings_WebsockifyPath",
                table: "Agents");

            // These renames restore the old key column names, but the columns keep whatever Up
            // last wrote into them. For an upgraded agent, those are VNC port values rather than
            // keys.
            migrationBuilder.RenameColumn(
                name: "VNCSettings_VNCWebSocketPortTemporary",
                table: "Agents",
                newName: "VNCSettingsVNCId");

            migrationBuilder.RenameColumn(
                name: "VNCSettings_VNCWebSocketPortPermanent",
                table: "Agents",
                newName: "TrackersId");

            migrationBuilder.RenameColumn(
                name: "VNCSettings_VNCPort",
                table: "Agents",
                newName: "BhapticsId");

            // This restores the autoincrement annotation that Up removed.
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

            // The three tables are recreated empty and in their old shapes, where Enabled, Port
            // and the VNC port columns are non-null. They are created before the indexes and
            // foreign keys below, because a foreign key needs its principal table to exist.
            migrationBuilder.CreateTable(
                name: "AgentBhapticsSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    Endpoint = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AgentBhapticsSettings", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Trackers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Antilatency = table.Column<string>(type: "TEXT", nullable: true),
                    Custom = table.Column<string>(type: "TEXT", nullable: true),
                    Oculus = table.Column<string>(type: "TEXT", nullable: true),
                    Optitrack = table.Column<string>(type: "TEXT", nullable: true),
                    Vive = table.Column<string>(type: "TEXT", nullable: true),
                    Vivepro = table.Column<string>(type: "TEXT", nullable: true),
                    Vrtrix = table.Column<string>(type: "TEXT", nullable: true),
                    WMR = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Trackers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VNCSettings",
                columns: table => new
                {
                    VNCId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EnableVNC = table.Column<bool>(type: "INTEGER", nullable: false),
                    VNCPassword = table.Column<string>(type: "TEXT", nullable: true),
                    VNCPort = table.Column<int>(type: "INTEGER", nullable: false),
                    VNCWebSocketPortPermanent = table.Column<int>(type: "INTEGER", nullable: false),
                    VNCWebSocketPortTemporary = table.Column<int>(type: "INTEGER", nullable: false),
                    WebsockifyPath = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VNCSettings", x => x.VNCId);
                });

            // Indexes and foreign keys are put back on the renamed columns under the same names Up
            // dropped. Each foreign key points at the primary key of its recreated table.
            migrationBuilder.CreateIndex(
                name: "IX_Agents_BhapticsId",
                table: "Agents",
                column: "BhapticsId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_TrackersId",
                table: "Agents",
                column: "TrackersId");

            migrationBuilder.CreateIndex(
                name: "IX_Agents_VNCSettingsVNCId",
                table: "Agents",
                column: "VNCSettingsVNCId");

            migrationBuilder.AddForeignKey(
                name: "FK_Agents_AgentBhapticsSettings_BhapticsId",
                table: "Agents",
                column: "BhapticsId",
                principalTable: "AgentBhapticsSettings",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Agents_Trackers_TrackersId",
                table: "Agents",
                column: "TrackersId",
                principalTable: "Trackers",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Agents_VNCSettings_VNCSettingsVNCId",
                table: "Agents",
                column: "VNCSettingsVNCId",
                principalTable: "VNCSettings",
                principalColumn: "VNCId");
        }
    }
}
