/*
 * Declares an internal class ArrayCopy that has no members.
 */
using System.Runtime.InteropServices;

namespace Helpers
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class ArrayCopy
    {
    }
}
