/*
 * Defines the style contract in DGN platform types: a cell name and scale, a font, text size and
 * justification, two angles and two spacings, X/Y offsets, integer fill and pattern modes, and a
 * template element.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System;

namespace Map.AddIn.WFS.ViewModels
{
    public interface IStyle
    { 
        String Name { get; set; }
        string CellName { get; set; }
        string Font { get; set; }
        int Justification { get; set; }
        double CellScale { get; set; }
        double Angle { get; set; }
        double Angle2 { get; set; }
        double Spacing { get; set; }
        double Spacing2 { get; set; }
        double OffsetX { get; set; }
        double OffsetY { get; set; }
        Element Template  { get; set; }
        /// <summary>
        /// This and the other getter-only members below cannot be assigned through the interface,
        /// only read.
        /// </summary>
        LevelId LevelId { get; }
        int FillMode { get; set; }
        int PatternMode { get; set; }
        uint FillColorDGN { get; }   
        DgnTextStyle TextStyleDGN { get; }        
        double TextHeight { get; set; }
        double TextWidth { get; set; }
        DgnFont FontDGN { get; }

    } 
}
