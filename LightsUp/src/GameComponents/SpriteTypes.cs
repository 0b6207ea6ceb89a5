/*
 * Enums for material, bug, gift, bubble and cell kinds; MaterialType starts at None = -1, so Steel
 * is 0, and GiftType sets each value, 1 to 4.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using GartatiaTools;

namespace LightsUp.GameComponents {
    public enum MaterialType { None = -1, Steel = 0, Cooper, Silver, Gold }
    public enum BugType { Small = 0, Medium, Large, Queen, King }
    public enum GiftType { One = 1, Two = 2, Three = 3, Bomb = 4}
    public enum BubbleType { I = 0, L, T, Cross, Half, Unknown }
    public enum CellState { 
        None = 0, Normal, 
        LeftBorderConnected, RightBorderConnected, 
        Hint, Frozen, 
        Burnt 
    }

}
