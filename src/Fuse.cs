/*
 * Marks an object as a fuse carrying the ID string that FuseBox compares.
 */
using UnityEngine;

public class Fuse : MonoBehaviour
{
    [Header("Fuse ID")]
    public string fuseID = "MainFuse";
}
