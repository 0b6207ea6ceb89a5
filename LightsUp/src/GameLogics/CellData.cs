/*
 * Holds one saved board cell: its bubble type, quarter-turn rotation count and board coordinates,
 * as GameLevel.CaptureCells fills it.
 */
using LightsUp.GameComponents;

namespace LightsUp.GameLogics
{
    public class CellData
    {
        public BubbleType BubbleType;
        public int RotationQuarterCount = 0;
        public int Board_X = 0;
        public int Board_Y = 0;

        public CellData() { }
        public CellData(BubbleType bubbleType, int rotationQuarterCount, int board_X, int board_Y)
        {
            BubbleType = bubbleType;
            RotationQuarterCount = rotationQuarterCount;
            Board_X = board_X;
            Board_Y = board_Y;
        }
    }
}
