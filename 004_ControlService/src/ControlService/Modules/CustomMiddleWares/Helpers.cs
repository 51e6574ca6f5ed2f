// Imported by Program.cs; no type of its own yet.
namespace ControlService.Modules.CustomMiddleWares.Helpers
{
}
