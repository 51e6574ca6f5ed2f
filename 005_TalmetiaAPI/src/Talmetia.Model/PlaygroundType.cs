/*
 * The kinds of playground that a Playground's Type can hold.
 */
namespace Talmetia.Model
{
    public enum PlaygroundType
    {
        RalreLio,
        QuakeArena,
        Menu
    }
}
