// Stand-in for the Google Play Games plug-in (namespaces GooglePlayGames and
// GooglePlayGames.BasicApi). One of the game's files imports both namespaces but uses none of
// their members, so they hold nothing more than the namespaces.
namespace GooglePlayGames
{
    internal static class NamespaceMarker { }
}

namespace GooglePlayGames.BasicApi
{
    internal static class NamespaceMarker { }
}
