/*
 * Enumerates four corner directions, NW, NE, SW and SE, in that order.
 */
namespace Ralrazo.NewCore.Utilities
{
    public enum Direction { NW, NE, SW, SE }
}
