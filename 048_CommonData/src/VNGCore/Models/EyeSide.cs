/*
 * Selects the left or the right eye; Left is the default value.
 */
namespace VNGCore.Models;

public enum EyeSide
{
    Left,
    Right
}
