using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Modules.AudBaseModule.ViewModels
{
    public partial class OutputViewModel
    {
        /// <summary>
        /// The transducer of an output that the output map leaves out: the first known transducer
        /// of the output's kind (AC, bone, free field).
        /// </summary>
        private ITransducer GetTransducer()
        {
            return m_transducerManager.Transducers?.FirstOrDefault(transducer => transducer.Type == m_outputType.TransducerType());
        }
    }
}
