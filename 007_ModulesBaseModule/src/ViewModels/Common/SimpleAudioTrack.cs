/*
 * Plain settable holder for a track's name, optional index and file name.
 */
using Common.Interfaces.Playlists;

namespace Modules.BaseModule.ViewModels.Common
{
	public class SimpleAudioTrack : IAudioTrack
	{
		public SimpleAudioTrack()
		{
		}

		public string Name { get; set; }

		public int? Index { get; set; }

		public string FileName { get; set; }
	}
}
