using System;

namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Info on the type, date and status of an exam
    /// </summary>
    public interface IExamInfo {
        /// <summary>
        /// Gets the exam's unique identifier.
        /// </summary>
        /// <value>
        /// The exam identifier.
        /// </value>
        int Id { get; }

        /// <summary>
        /// Gets the exam's type.
        /// </summary>
        /// <value>
        /// The exam's type.
        /// </value>
        ExamType Type { get; }

        /// <summary>
        /// When the exam was done
        /// </summary>
        /// <value>
        /// The exam's date and time.
        /// </value>
        DateTime DateTime { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IExamInfo"/> has been transferred to the PC.
        /// </summary>
        /// <value>
        ///   <c>true</c> if transferred; otherwise, <c>false</c>.
        /// </value>
        bool Transferred { get; }
    }
}
