/*
 * Tag enums whose implicit values count from 0. ResourceStyle matches ResStyle through NewPixar at
 * 17 and adds AmericanComic at 18 and PenDrawing at 19. LODType matches LODValue and adds LODGroup
 * at 6. PictureSizeType matches ImageSize, with Default at 0, and adds Size1350 at 11.
 */
namespace SolvaRel.Tag
{
    public enum ResourceStyle
    {
        None,
        TwiceElement,
        Pixar,
        InkPaintingStyle,
        Poto,
        Realistic,
        Realistic2019,
        Caricature,
        WaterColour,
        OilPainting,
        Sketch,
        BlackAndWhitePrints,
        Inkpainting,
        AmericanNostalgia,
        QHandDrawn,
        RealisticLOD0,
        NewTwiceElement,
        NewPixar,
        AmericanComic,
        PenDrawing
    }

    public enum LODType
    {
        None,
        LOD0,
        LOD1,
        LOD2,
        LOD3,
        LOD4,
        LODGroup,
    }

    public enum PictureSizeType
    {
        Default,
        Size80,
        Size120,
        Size160,
        Size240,
        Size320,
        Size480,
        Size640,
        Size960,
        Size1080,
        Size1200,
        Size1350,
    }

    public enum RenderPipelineType
    {
        None,
        BRP,
        URP,
        HDRP,
    }
}
