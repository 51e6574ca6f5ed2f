/*
 * Strips the SQLite autoincrement annotation from four integer columns in existing tables, then
 * creates a presets table and seeds it with four rows; Down undoes each step in the opposite
 * order. The Entity Framework Core migration runner calls Up when moving the schema forward and
 * Down when rolling back past this migration. Each AlterColumn keeps the type and nullability the
 * same, so the annotation is the only part of each column definition that changes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    public partial class defaulttrackerspreset : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the old annotation is given and no new one, which tells the provider to drop
            // AUTOINCREMENT from this column. If the column is the table's INTEGER PRIMARY KEY,
            // SQLite still assigns a value on insert without AUTOINCREMENT, but the value of a
            // deleted highest row may be handed out again.
            migrationBuilder.AlterColumn<int>(
                name: "SettingsID",
                table: "SettingsItems",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);

            // The same annotation removal is applied here and in the next two calls, one
            // AlterColumn per table.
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

            // Id keeps AUTOINCREMENT in this table, so SQLite tracks the highest id ever used.
            // After the seed rows with ids 1 to 4, the next row inserted without an id gets 5.
            // IsActive is declared INTEGER because SQLite has no boolean type, and the provider
            // stores true as 1 and false as 0. Every text column is nullable.
            migrationBuilder.CreateTable(
                name: "DefaultTrackersPresets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    LL = table.Column<string>(type: "TEXT", nullable: true),
                    LH = table.Column<string>(type: "TEXT", nullable: true),
                    LF = table.Column<string>(type: "TEXT", nullable: true),
                    RT = table.Column<string>(type: "TEXT", nullable: true),
                    RF = table.Column<string>(type: "TEXT", nullable: true),
                    RL = table.Column<string>(type: "TEXT", nullable: true),
                    RH = table.Column<string>(type: "TEXT", nullable: true),
                    HD = table.Column<string>(type: "TEXT", nullable: true),
                    PresetName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DefaultTrackersPresets", x => x.Id);
                });

            // This must run after CreateTable because it writes into the new table. The ids are
            // given explicitly, so the seeded rows get the same keys 1 to 4 in every database this
            // migration is applied to. Unused slots hold empty strings rather than NULL, so a
            // query that filters with IS NULL will not match them.
            migrationBuilder.InsertData(
                table: "DefaultTrackersPresets",
                columns: new[] { "Id", "HD", "IsActive", "LF", "LH", "LL", "PresetName", "RF", "RH", "RL", "RT" },
                values: new object[,]
                {
                    { 1, "VRLINKHMDQUEST2", true, "", "VRLINKQ2_Controller_Left", "", "Steam Link Quest 2", "", "VRLINKQ2_Controller_Right", "", "" },
                    { 2, "VRLINKHMDQUEST3", true, "", "VRLINKQ3_Controller_Left", "", "Steam Link Quest 3", "", "VRLINKQ3_Controller_Right", "", "" },
                    { 3, "PICO_HMD", true, "", "PICO_CONTROLLER_LEFT", "", "Pico", "", "PICO_CONTROLLER_RIGHT", "", "" },
                    { 4, "1PASH5D1P17365", true, "", "1PASH5D1P17365_Controller_Left", "", "Virtual Desktop Quest 2 / Quest 3", "", "1PASH5D1P17365_Controller_Right", "", "" }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes the seeded rows, so Down needs no DeleteData step
            // before this.
            migrationBuilder.DropTable(
                name: "DefaultTrackersPresets");

            // Here the annotation is added as the new one, which restores AUTOINCREMENT on the
            // same four columns that Up changed.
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
