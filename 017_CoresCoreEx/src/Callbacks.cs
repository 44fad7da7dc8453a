/*
 * Delegate signatures for change notifications that carry either a bool state or a double
 * position.
 */
namespace Cores.CoreEx
{
  public delegate void IsOpenChangedDelegate(bool isPlaying);
  public delegate void IsPlayingChangedDelegate(bool isPlaying);
  public delegate void PositionChangedDelegate(double position);
}
