/*
 * Flags set in the Inspector plus an extra sprite list; the class has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class PixiExportProperties : MonoBehaviour {

    public bool ExportNode;
    public bool ExportSprites;
    public List<Sprite> AdditionalSpritesToExport;
}
