/*
 * Two process-wide static Hashtables, reachable anywhere in this assembly.
 */
using System.Collections;

internal class SharedTables
{
    internal static Hashtable primaryTable;
    internal static Hashtable secondaryTable;
}
