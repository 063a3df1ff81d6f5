/*
 * Tags an object as a fuse, matched by fuseId against FuseBox2's requiredFuseId.
 */
using UnityEngine;

public class Fuse2 : MonoBehaviour
{
    [Tooltip("ID string to identify the fuse type (optional).")]
    public string fuseId = "DefaultFuse";
}
