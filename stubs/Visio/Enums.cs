// Stand-in for Visio's interop assembly: keeps a drawing in memory; no rendering, no formula engine, no file format.
namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// These enums hold only some of the members of Visio's enums of the same names.
    /// </summary>
    public enum VisSectionIndices { visSectionObject = 1, visSectionCharacter = 3, visSectionParagraph = 4, visSectionConnectionPts = 7 }

    public enum VisRowIndices { visRowCharacter = 0, visRowParagraph = 0, visRowLine = 2, visRowFill = 3, visRowLast = -2 }

    public enum VisCellIndices
    {
        visFillForegnd = 0, visCnnctX = 0, visX = 0,
        visLineColor = 1, visCharacterColor = 1, visCnnctY = 1, visY = 1,
        visCharacterStyle = 2, visHorzAlign = 6, visCharacterSize = 7
    }

    public enum VisRowTags { visTagDefault = 0 }

    public enum VisSelectArgs { visSelect = 2, visDeselectAll = 256 }

    public enum VisBoundingBoxArgs { visBBoxUprightWH = 1 }

    public enum VisOpenSaveArgs { visOpenRO = 2, visOpenDocked = 4 }

    public enum VisShapeTypes { visTypeGroup = 2 }

    public enum VisSelectMode { visSelModeSkipSuper = 256 }
}
