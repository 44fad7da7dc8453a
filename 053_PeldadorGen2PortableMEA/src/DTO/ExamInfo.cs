/*
 * Read-only record of one exam: its id, type, time and transferred flag. The internal constructor
 * sets all four, so only this assembly creates instances, and callers read them through IExamInfo.
 */
using Peldador.Gen2.PortableMEA.Interfaces;
using System;

namespace Peldador.Gen2.PortableMEA.DTO
{
    public class ExamInfo : IExamInfo
    {
        public int Id { get; private set; }

        public ExamType Type { get; private set; }

        public DateTime DateTime { get; private set; }

        public bool Transferred { get; private set; }

        internal ExamInfo(int id, ExamType type, DateTime dateTime, bool transferred)
        {
            Id = id;
            Type = type;
            DateTime = dateTime;
            Transferred = transferred;
        }
    }
}
