// Stand-in for Unity IAP (UnityEngine.Purchasing): an empty namespace, as the game only names it in a
// using line. The one internal type makes the namespace exist.
namespace UnityEngine.Purchasing
{
    internal static class Empty
    {
    }
}
