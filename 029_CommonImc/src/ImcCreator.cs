using Common.Config.TestSettings.Rem;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Playlists;
using Cores.Core.Rem;
using Seldavex.Imc.ServerWrapper;

namespace Common.Imc
{
    /// <summary>
    /// Creates the IMC2 server: an <see cref="ImcControl"/> behind the server wrapper, linked to the
    /// IMC2 client that the practice software opened, or standing alone for a local fitting program.
    /// </summary>
    public class ImcCreator : IImcCreator
    {
        public object CreateImcServerWrapper(object imcClient, IModuleController moduleController)
        {
            return new ServerWrapper(imcClient, new ImcControl(moduleController));
        }

        public object CreateStandaloneImcServerWrapper(IModuleController moduleController)
        {
            return new ServerWrapper(null, new ImcControl(moduleController));
        }

        /// <summary>
        /// The REM core that the IMC server measures with, set up as the REM module sets up its own.
        /// </summary>
        internal static IRemCore CreateRemCore(IModuleController moduleController, RemSettings remSettings)
        {
            return new RemCore(2, remSettings.MeasurementSettings, remSettings.GeneralRemSettings, new PlaylistManager("REM"))
            {
                Hardware = moduleController.GetHardware(ModuleId.Rem),
                Dispatcher = moduleController.Dispatcher
            };
        }
    }
}
