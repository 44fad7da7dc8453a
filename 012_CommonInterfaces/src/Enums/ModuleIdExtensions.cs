using System;

namespace Common.Interfaces.Enums
{
    public static class ModuleIdExtensions
    {
        /// <summary>
        /// True for a module that keeps the data of both ears in one session (stored as
        /// <see cref="Earside.Both"/>); false for the modules with a session per ear (REM, live
        /// speech map, immittance, hearing instrument test, IMC).
        /// </summary>
        public static bool IsSingleSessionPerEarside(this ModuleId moduleId) =>
            moduleId != ModuleId.Rem && moduleId != ModuleId.Lsm && moduleId != ModuleId.Impedance && moduleId != ModuleId.Hit && moduleId != ModuleId.Imc;

        /// <summary>
        /// The module whose sessions hold this module's data: the live speech map saves in REM.
        /// </summary>
        public static ModuleId DataSaveIn(this ModuleId moduleId) => moduleId == ModuleId.Lsm ? ModuleId.Rem : moduleId;

        /// <summary>
        /// The module whose hardware this module runs on: the live speech map uses the REM device,
        /// VRA and the hearing loss / hearing aid simulators the audiometer.
        /// </summary>
        public static ModuleId HardwareNeeded(this ModuleId moduleId)
        {
            switch (moduleId)
            {
                case ModuleId.Lsm:
                    return ModuleId.Rem;
                case ModuleId.VROA:
                case ModuleId.HlsMha:
                    return ModuleId.Aud;
                default:
                    return moduleId;
            }
        }

        /// <summary>
        /// The module whose calibration this module's measurements rest on: the live speech map
        /// uses the REM calibration, VRA, the simulators and tinnitus the audiometer's; None for a
        /// module with no calibration of its own.
        /// </summary>
        public static ModuleId CalibrationNeeded(this ModuleId moduleId)
        {
            switch (moduleId)
            {
                case ModuleId.Aud:
                case ModuleId.VROA:
                case ModuleId.HlsMha:
                case ModuleId.Tinnitus:
                    return ModuleId.Aud;
                case ModuleId.Rem:
                case ModuleId.Lsm:
                    return ModuleId.Rem;
                case ModuleId.Hit:
                    return ModuleId.Hit;
                default:
                    return ModuleId.None;
            }
        }

        /// <summary>
        /// True for a module with print elements of its own (audiometry, REM, immittance, HIT, VRA).
        /// </summary>
        public static bool CanPrint(this ModuleId moduleId) =>
            moduleId == ModuleId.Aud || moduleId == ModuleId.Rem || moduleId == ModuleId.Impedance || moduleId == ModuleId.Hit || moduleId == ModuleId.VROA;

        /// <summary>
        /// The identifier a database keeps for the module: the module's number in the first field of
        /// an otherwise empty Guid.
        /// </summary>
        public static Guid GetGuidFromEnum(this ModuleId moduleId) => new Guid((int)moduleId, 0, 0, new byte[8]);

        /// <summary>
        /// The module of an identifier made by <see cref="GetGuidFromEnum"/>; None for any other Guid.
        /// </summary>
        public static ModuleId GetEnumFromGUID(this Guid guid)
        {
            var moduleId = (ModuleId)BitConverter.ToInt32(guid.ToByteArray(), 0);
            return Enum.IsDefined(typeof(ModuleId), moduleId) && moduleId.GetGuidFromEnum() == guid ? moduleId : ModuleId.None;
        }
    }
}
