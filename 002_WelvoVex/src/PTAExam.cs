/*
 * Models a pure-tone exam as a tree in which an exam owns traces, and each trace pairs one
 * parameter set with its ordered points. Constructors create empty lists and the list setters are
 * private, so callers fill them by adding to the existing list. Parameters is not set by the
 * constructor and stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace WelvoVex
{
	public class PTAPoint
	{
		public Boolean Masked { get; set; }
		public Boolean NoResponse { get; set; }
		public Int16 StimulusFrequency { get; set; }
		public Int16 StimulusDBLevel { get; set; }
		public Int16 MaskingDBLevel { get; set; }
	}

	public class PTATraceParameters
	{
        public Int32 Revision { get; set; }
        public TRANSDUCERS StimulusTransducer { get; set; }
		public SIDE StimulusSide{ get; set; }
		public Boolean IsUCL { get; set; }
        public INPUT StimulusInput { get; set; }
        public Single StimulusPulsePeriod { get; set; }
        public TRANSDUCERS MaskingTransducer { get; set; }
        public SIDE MaskingSide { get; set; }
        public INPUT MaskingInput { get; set; }
	}

	public class PTATrace
	{
        public PTATraceParameters Parameters { get; set; }
		public List<PTAPoint> Points { get; private set; }
        public PTATrace()
        {
            Points = new List<PTAPoint>();
        }
	}

	public class PTAExam
	{
		public Int32 Revision { get; set; }
		public DateTime DateTime { get; set; }
		public List<PTATrace> Traces { get; private set; }
        public PTAExam()
        {
            Traces = new List<PTATrace>();
        }
	}
}
