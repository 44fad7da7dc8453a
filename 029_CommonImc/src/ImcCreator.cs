using Common.Config.TestSettings.Rem;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Data;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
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
        /// The REM core that the IMC server measures with. The REM engine (Cores.Core.Rem) is not in
        /// this tree; until it is, this is the core registered with the suite, if any.
        /// </summary>
        internal static IRemCore CreateRemCore(IModuleController moduleController, RemSettings remSettings)
        {
            return SuiteProps.Resolve<IRemCore>();
        }
    }
}
