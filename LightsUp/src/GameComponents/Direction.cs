/*
 * Four sides, numbered Top 0, Left 1, Bottom 2, Right 3.
 */
namespace LightsUp.GameComponents {
public enum Direction { Top = 0, Left, Bottom, Right }
}
