// Stand-in for the Facebook SDK's JSON helper (namespace Facebook.MiniJSON, class Json). The game's
// files import the namespace and call nothing in it.
namespace Facebook.MiniJSON
{
    public static class Json
    {
    }
}
