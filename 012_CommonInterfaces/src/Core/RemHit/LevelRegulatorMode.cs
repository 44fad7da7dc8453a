
namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Implicit numbering from Undefined = 0, so inserting a member shifts the later ones.
	/// </summary>
	public enum LevelRegulatorMode
	{
		Undefined,
        /// <summary>
        /// Inactive: not regulating.
        /// </summary>
        Inactive,	
        /// <summary> It sets the level to the level defined by the signaltype </summary>
		Regulate, 		
        /// <summary> Passive it uses the old outputlevel </summary>
		Measure,		
        /// <summary> Sends noise to the speaker when in a playlist, goes to Passive (measure) when stopped </summary>
		Passive,   
        /// <summary> Only sends out idle signal </summary>
        Idle
    }
}
