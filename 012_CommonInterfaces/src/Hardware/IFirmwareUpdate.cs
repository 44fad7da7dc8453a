/*
 * Describes one firmware update from VersionFrom to VersionTo, optional or not. Update or UpdateUI
 * runs it, and the Progress event reports on it.
 */
using System;

using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IFirmwareUpdate
    {
        string VersionFrom { get; }
        string VersionTo { get; }
        bool IsOptional { get; }

        bool Update();
        
        bool HaveUI { get; }
        bool UpdateUI();

        event Action<ProgressState, int, string> Progress;
    }
}
