/*
 * Exposes one shared string constant, LibName, from a static class.
 */
using UnityEngine;

public static class Native
{
    public const string LibName = "GrappleRacerNative";
}
