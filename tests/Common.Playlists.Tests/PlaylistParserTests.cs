/*
 * Feeds PlaylistParser.Parse lines held in memory together with a file path, then checks the
 * playlist it builds. The checks cover the header keys, the [Tracks] section, word-list sections
 * with their masking options and word timings, and a playlist without speech material. The path
 * gives the playlist's Id and the folder that track file names are resolved against.
 */
using System.IO;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Xunit;

namespace Common.Playlists.Tests
{
    public class PlaylistParserTests
    {
        [Fact]
        public void SpeechMaterialIsReadWithTracksWordListsAndMasking()
        {
            var path = Path.Combine("audio", "spondees.playlist");
            // The lines mix trailing ';' and '//' comments, key=value headers and bracketed
            // sections; the assertions below need the comments stripped from Name and from the
            // last word.
            var playlist = PlaylistParser.Parse(new[]
            {
                "; spondee words",
                "Name=Spondees // shown name",
                "Type=speechfile",
                "LeftAudGain=-1.5",
                "Material=WordList",
                "Schema=3.0.0.0",
                "[Tracks]",
                "Cal.wav, calibrationtone",
                "List1.wav",
                "[List 1]",
                "Track=1",
                "Channel=right",
                "Masking=swn,forced,isoffset,level:40",
                "airplane, 0:01.500, 2.250",
                "baseball ; last word",
            }, path);

            // Id is the path's file name without its extension, while Name comes from the Name=
            // line.
            Assert.Equal("spondees", playlist.Id);
            Assert.Equal("Spondees", playlist.Name);
            Assert.Equal(PlaylistType.SpeechFile, playlist.PlaylistType);
            Assert.Equal(-1.5, playlist.LeftAudGain);
            // The calibrationtone tag on the first track line makes track 0 the calibration track;
            // tracks are numbered from zero in file order.
            Assert.Equal(0, playlist.CalibrationTrackIndex);
            Assert.Equal(new[] { "Cal", "List1" }, playlist.AudioTracks.Select(t => t.Name));
            // Track file names are resolved against the playlist's folder, so List1.wav becomes
            // audio/List1.wav.
            Assert.Equal(Path.Combine("audio", "List1.wav"), playlist.AudioTracks[1].FileName);

            var material = playlist.SpeechMaterial;
            Assert.Equal(SpeechMaterialType.WordList, material.Type);
            Assert.Equal("3.0.0.0", material.Schema);
            var list = Assert.IsType<WordList>(Assert.Single(material.WordLists));
            Assert.Equal("List 1", list.Name);
            // Track=1 refers to the second [Tracks] entry, List1.wav.
            Assert.Equal(1, list.TrackIndex);
            Assert.Equal(Earside.Right, list.Earside);
            Assert.Equal(SignalType.SpeechNoise, list.MaskingSignal);
            // The comma-separated masking options: swn selects speech noise, forced and isoffset
            // become flags, and level:40 sets the level.
            Assert.Equal(MaskingFlags.Forced | MaskingFlags.IsOffset, list.MaskingFlags);
            Assert.Equal(40, list.MaskingLevel);
            Assert.Equal(new[] { "airplane", "baseball" }, list.Words.Select(w => w.Text));
            // Times are held in milliseconds: 0:01.500 is minutes:seconds, so 1.5 s gives 1500;
            // the bare 2.250 is seconds, giving 2250.
            Assert.Equal(1500, list.Words[0].StartTime);
            Assert.Equal(2250, list.Words[0].EndTime);
        }

        [Fact]
        public void WordTimesWithFewerThanThreeDecimalsAreFractionsOfASecond()
        {
            var playlist = PlaylistParser.Parse(new[]
            {
                "Material=WordList",
                "[Tracks]",
                "List1.wav",
                "[List 1]",
                "Track=0",
                "hotdog, 0:01.5, 2.25",
            }, "spondees.playlist");

            var word = Assert.Single(Assert.IsType<WordList>(Assert.Single(playlist.SpeechMaterial.WordLists)).Words);
            // 0:01.5 and 2.25 give the same 1500 and 2250 as the three-decimal forms, so the
            // digits after the point are read as a fraction of a second, not as a millisecond
            // count.
            Assert.Equal(1500, word.StartTime);
            Assert.Equal(2250, word.EndTime);
        }

        [Fact]
        public void PlainPlaylistIsNoSpeechMaterial()
        {
            var playlist = PlaylistParser.Parse(new[] { "[Tracks]", "Sound 1.wav" }, "sounds.playlist");

            // With no Type= or Material= line the playlist is a plain file list with no
            // calibration track, and the space in the track name is kept.
            Assert.Equal(PlaylistType.File, playlist.PlaylistType);
            Assert.Null(playlist.CalibrationTrackIndex);
            Assert.Null(playlist.SpeechMaterial);
            Assert.Equal("Sound 1", Assert.Single(playlist.AudioTracks).Name);
        }
    }
}
