// Stand-in for the licensed DSL m[i/o] fitting engine (native DSLmio library): its instance object,
// its curve container and the C functions that the decompiled C++/CLI DslWrapper calls as members
// of <Module>. The licensed formula is not rebuilt: an instance keeps the client, thresholds,
// transforms and hearing aid it is given, and no target, predicted transform or threshold in SPL
// is ever reported.
using System.Runtime.InteropServices;

namespace DSL
{
    /// <summary>A curve handed to or read from the engine: values at frequencies, in one unit.</summary>
    public unsafe struct DataContainer
    {
        public enum Units
        {
            HL,
            ACPressure,
            Force,
        }

        public const int MaxPoints = 32;

        public Units Unit;
        public int Count;
        public fixed int Frequencies[MaxPoints];
        public fixed double Values[MaxPoints];
    }

    /// <summary>An engine instance, with the inputs it was given.</summary>
    public struct DSLmio
    {
        public Client_Type ClientType;
        public ushort Age;
        public Transducer_Type Transducer;
        public DataContainer Ac;
        public DataContainer Bc;
        public DataContainer Ucl;
        public DataContainer Recd;
        public DataContainer Reug;
        public Hearing_Aid_Style Style;
        public Venting_Correction.STD_Venting_Size Vent;
        public Circuit_Type Circuit;
        public Binaural_Type Binaural;
        public Program_Type Program;
    }

    public static unsafe class DSLmioCalls
    {
        public static DSLmio* CreateDSLmioIntance(Client_Type clientType)
        {
            DSLmio* dslmio = (DSLmio*)Marshal.AllocHGlobal(sizeof(DSLmio));
            *dslmio = new DSLmio { ClientType = clientType };
            return dslmio;
        }

        /// <summary>Releases what the instance holds; its memory is freed by delete.</summary>
        public static void DestroyDSLmioIntance(DSLmio* dslmio)
        {
        }

        /// <summary>C++ operator delete.</summary>
        public static void delete(void* memory, uint size)
        {
            if (memory != null)
                Marshal.FreeHGlobal((System.IntPtr)memory);
        }

        public static void DSLmio_set_age(DSLmio* dslmio, ushort age)
        {
            dslmio->Age = age;
        }

        /// <summary>No engine, so no version.</summary>
        public static string DslmioVersion()
        {
            return string.Empty;
        }

        public static void DSLmio_set_threshold(DSLmio* dslmio, Threshold_Type type, Transducer_Type transducer, DataContainer* curve)
        {
            dslmio->Transducer = transducer;
            if (type == Threshold_Type.AC)
                dslmio->Ac = *curve;
            else if (type == Threshold_Type.BC)
                dslmio->Bc = *curve;
            else
                dslmio->Ucl = *curve;
        }

        /// <summary>A measured transform of the client.</summary>
        public static void DSLmio_set_transform(DSLmio* dslmio, Acoustic_Transform_Procedures procedure, DataContainer* curve)
        {
            if (procedure == Acoustic_Transform_Procedures.Manual_REUG)
                dslmio->Reug = *curve;
            else
                dslmio->Recd = *curve;
        }

        public static void DSLmio_set_hearing_aid(DSLmio* dslmio, Hearing_Aid_Style style, Venting_Correction.STD_Venting_Size vent,
            Circuit_Type circuit, Binaural_Type binaural, Program_Type program)
        {
            dslmio->Style = style;
            dslmio->Vent = vent;
            dslmio->Circuit = circuit;
            dslmio->Binaural = binaural;
            dslmio->Program = program;
        }

        /// <summary>Target for a verification format and signal at an input level; false, as no formula is here.</summary>
        public static bool DSLmio_report_target(DSLmio* dslmio, Verification_Format format, Verification_Signal signal, double inputLevel,
            DataContainer* target)
        {
            return false;
        }

        /// <summary>A transform of the instance's client, or with no instance an adult's; false, as no formula is here.</summary>
        public static bool DSLmio_report_transform(DSLmio* dslmio, Acoustic_Transform_Type type, Acoustic_Transform_Procedures procedure,
            DataContainer* transform)
        {
            return false;
        }

        /// <summary>A threshold curve converted to the unit asked for; false, as no formula is here.</summary>
        public static bool DSLmio_report_threshold(DSLmio* dslmio, Threshold_Type type, DataContainer.Units unit, DataContainer* threshold)
        {
            return false;
        }
    }
}
