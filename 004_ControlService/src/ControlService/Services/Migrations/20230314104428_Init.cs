/*
 * Defines an Entity Framework Core migration that creates and removes a single table,
 * ServerConfigurations, which holds one flat row of server settings per Guid key. Up builds the
 * table with all its columns and its primary key, and Down drops the whole table, reversing Up.
 * The attributes bind the migration to DataContext and give it the identifier
 * "20230314104428_Init". EF Core orders migrations by that identifier and records it in its
 * history table once the migration has been applied.
 */
using System;
using ControlService.DataBaseContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ControlService.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataContext))]
    [Migration("20230314104428_Init")]
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only Id and six integer columns are required: AMS_Configuration_SetID, the four
            // Rendering settings Platform, Stereo, SceneRes and Tracking, and VideoConfigID. Every
            // other column may be left null in a row. The ushort port columns and the bool flags
            // are stored with the INTEGER store type, and the Guid key uses TEXT, so reading them
            // back relies on the provider converting those values.
            migrationBuilder.CreateTable(
                name: "ServerConfigurations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AMSProtocolConnectionElement_IpAddress = table.Column<string>(type: "TEXT", nullable: true),
                    AMSProtocolConnectionElement_Port = table.Column<ushort>(type: "INTEGER", nullable: true),
                    RTPserv__listenIPAddress = table.Column<string>(type: "TEXT", nullable: true),
                    RTPserv__listenPort = table.Column<ushort>(type: "INTEGER", nullable: true),
                    RTPserv__GameName = table.Column<string>(type: "TEXT", nullable: true),
                    AMS_Configuration_SetID = table.Column<int>(type: "INTEGER", nullable: false),
                    MMLobby__IpAddress = table.Column<string>(type: "TEXT", nullable: true),
                    MMLobby__Port = table.Column<ushort>(type: "INTEGER", nullable: true),
                    Rendering__Platform = table.Column<int>(type: "INTEGER", nullable: false),
                    Rendering__Stereo = table.Column<int>(type: "INTEGER", nullable: false),
                    Rendering__SceneRes = table.Column<int>(type: "INTEGER", nullable: false),
                    Rendering__Tracking = table.Column<int>(type: "INTEGER", nullable: false),
                    Rendering__CustomStereoResolution = table.Column<int>(type: "INTEGER", nullable: true),
                    Rendering__Window__Width = table.Column<int>(type: "INTEGER", nullable: true),
                    Rendering__Window__Height = table.Column<int>(type: "INTEGER", nullable: true),
                    Rendering__Window__PositionX = table.Column<int>(type: "INTEGER", nullable: true),
                    Rendering__Window__PositionY = table.Column<int>(type: "INTEGER", nullable: true),
                    VideoConfigID = table.Column<int>(type: "INTEGER", nullable: false),
                    PlatformConfig_VideoConfigID = table.Column<int>(type: "INTEGER", nullable: true),
                    PlatformConfig_DeviceFleetID = table.Column<int>(type: "INTEGER", nullable: true),
                    RTPSessionConfig_StimulDestPort = table.Column<int>(type: "INTEGER", nullable: true),
                    SystemConfig_manualStimulationSelector = table.Column<bool>(type: "INTEGER", nullable: true),
                    SystemConfig_AllowInputDevicesSelection = table.Column<bool>(type: "INTEGER", nullable: true),
                    SystemConfig_LimitBoxResolutions = table.Column<bool>(type: "INTEGER", nullable: true),
                    Destination = table.Column<string>(type: "TEXT", nullable: true),
                    DestinationDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    DestinationHost = table.Column<string>(type: "TEXT", nullable: true),
                    DestinationPassword = table.Column<string>(type: "TEXT", nullable: true),
                    DestinationPath = table.Column<string>(type: "TEXT", nullable: true),
                    DestinationPort = table.Column<string>(type: "TEXT", nullable: true),
                    DestinationUser = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key. The table declares no indexes or foreign keys, so values
                    // such as VideoConfigID and PlatformConfig_DeviceFleetID are not checked
                    // against any other table.
                    table.PrimaryKey("PK_ServerConfigurations", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored configuration row along with it, so rolling
            // back past this migration loses all saved settings.
            migrationBuilder.DropTable(
                name: "ServerConfigurations");
        }
    }
}
