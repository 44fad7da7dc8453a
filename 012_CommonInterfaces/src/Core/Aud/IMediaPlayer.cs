/*
 * Declares the contract a media player implements: a source path with an optional track list,
 * play, stop and eject controls, and index, length, position, repeat and single-track settings,
 * with property changes reported through INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.Aud
{

    public interface IMediaPlayer : INotifyPropertyChanged
    {

        string Name { get; }

        string Path { get; set; }

        bool IsTrackProvider { get; }

        string TracksId { get; }

        IList<string> Tracks { get; set; }

        bool CanLoad { get; }

        string FileFilter { get; }

        bool Play();

        void Stop();

        bool IsPlaying { get; }

        int Index { get; set; }

        int Length { get; }

        int Position { get; set; }

        bool Repeat { get; set; }

        bool SingleTrack { get; set; }

        void Eject();

        bool CanEject { get; }

    }

}
