// Stand-in for the `Helpers` namespace of an outside utility package that several of the game's
// files import; they use none of its members, so it holds nothing more than the namespace.
namespace Helpers
{
    internal static class NamespaceMarker { }
}
