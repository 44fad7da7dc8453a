/*
 * Describes one stored exam for data-contract serialization under short member names, and a
 * collection type lets a list of them serialize as one named collection. The exam type travels as
 * its enum name through a string property rather than as the enum itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelvoVex
{
    [DataContract(Name = "ExamMetadata")]
    public class ExamMetadata
    {
        [DataMember(Name = "ID")]
        public Int32 Id { get; set; }
        /// <summary>
        /// Not a data member, so it reaches serialized output only through TypeString.
        /// </summary>
        public ExamType Type { get; set; }
        [DataMember(Name = "TY")]
        public String TypeString
        {
            get
            { return Enum.GetName(typeof(ExamType), Type); }
            set
            {
                ExamType e;
                // Null or unparseable text falls back to UNKNOWN instead of failing
                // deserialization, while a numeric string still parses even if no member has that
                // value.
                if (ExamType.TryParse(value, out e))
                { Type = e; }
                else
                { Type = ExamType.UNKNOWN; }
            }
        }
        [DataMember(Name = "RE")]
        public Int32 ExamRevision { get; set; }
        [DataMember(Name = "RT")]
        public Int32 TracesRevision { get; set; }
        [DataMember(Name = "ED")]
        public DateTime ExamDate { get; set; }
        [DataMember(Name = "TF")]
        public Boolean TransferredFlag { get; set; }
    }

    [CollectionDataContract(Name = "ExamList")]
    public class ExamMetadataList : List<ExamMetadata>
    {
    }
}
