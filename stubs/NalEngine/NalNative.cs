// Stand-in for the native entry points of the licensed NAL-NL1 (NALNL1v150.dll) and NAL-NL2 (NAL-NL2.dll)
// fitting-formula libraries, as Common.TargetCalculator calls them. The formulas are not rebuilt: the
// settings calls are accepted and every value the library would write is left as 999, its marker for
// "no value at this frequency", so no target, transform or REDD is ever computed.
namespace NalEngine
{
    internal static class NoValue
    {
        public static void Fill(double[] values)
        {
            if (values == null)
                return;
            for (int i = 0; i < values.Length; i++)
                values[i] = 999d;
        }
    }

    public static class NalNl1Imports
    {
        public enum TARGET_TYPE
        {
            REIG,
            REAG,
            TWOCCGAIN,
        }

        public static void setBWC(int channels, double[] crossOver) { }

        public static void CompressionThreshold(double[] ct, int bandWidth, int targetType, double wbct, int aidType, int direction, int mic, bool[] selection) => NoValue.Fill(ct);

        public static void SetRECDindiv(double[] recd) { }

        public static void SetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic) { }

        public static void RealEarInsertionGain(double[] gain, int[] ac, int[] bc, int level, int limiting, int channels, int direction, int mic, int[] acOther, int noOfAids) => NoValue.Fill(gain);

        public static void RealEarAidedGain(double[] gain, int[] ac, int[] bc, int level, int direction, int mic, int limiting, int channels, int[] acOther, int noOfAids, bool plusLevel, int type) => NoValue.Fill(gain);

        public static void Speech_o_Gram(double[] speechRms, double[] speechMax, double[] speechMin, double[] speechThresh, int[] ac, int[] bc, int level, int direction, int mic, int[] acOther, int noOfAids)
        {
            NoValue.Fill(speechRms);
            NoValue.Fill(speechMax);
            NoValue.Fill(speechMin);
            NoValue.Fill(speechThresh);
        }

        public static void TccCouplerGain(double[] gain, int[] ac, int[] bc, int level, int direction, int mic, int limiting, int channels, int target, int aidType, int[] acOther, int noOfAids, bool plusLevel, int type, int tubing, int vent, int coupler, int[] lineareFreq) => NoValue.Fill(gain);

        public static void getMPO(double[] mpo, int type, int[] ac, int[] bc, int channels, int limiting) => NoValue.Fill(mpo);

        public static void GetRECDindiv(double[] recd, int defValues, int dateOfBirth, int aidType, int tubing, int vent) => NoValue.Fill(recd);

        public static void GetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic) => NoValue.Fill(reur);

        public static void GetREDDindiv(double[] redd, int defValues) => NoValue.Fill(redd);

        public static void GetREDDindiv9(double[] redd, int defValues) => NoValue.Fill(redd);
    }

    public static class NalNl2Imports
    {
        public enum TARGET_TYPE
        {
            REIG,
            REAG,
            TWOCCGAIN,
        }

        /// <summary>
        /// In the NAL-NL2 library these patient settings (adult or child, experience, tonal
        /// language, gender, compression speed) change the targets that the later gain calls
        /// return. This stub discards every one of them, so neither their values nor the order of
        /// the calls has any effect on the results.
        /// </summary>
        public static void SetAdultChild(int adultChild, int dateOfBirth) { }

        public static void SetExperience(int experience) { }

        public static void SetTonalLanguage(int tonal) { }

        public static void SetGender(int gender) { }

        public static void SetCompSpeed(int compSpeed) { }

        public static void setBWC(int channels, double[] crossOver) { }

        public static void CompressionThreshold_NL2(double[] ct, int bandWidth, int targetType, double wbct, int aidType, int direction, int mic, int[] calcCh) => NoValue.Fill(ct);

        public static void SetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic) { }

        public static void SetRECDh_indiv_NL2(double[] recd) { }

        public static void SetRECDt_indiv_NL2(double[] recd) { }

        public static void SetREDDindiv(double[] redd, int defValues) { }

        public static void RealEarInsertionGain_NL2(double[] gain, double[] ac, double[] bc, int level, int limiting, int channels, int direction, int mic, double[] acOther, int noOfAids) => NoValue.Fill(gain);

        public static void RealEarAidedGain_NL2(double[] gain, double[] ac, double[] bc, int level, int limiting, int channels, int direction, int mic, double[] acOther, int noOfAids) => NoValue.Fill(gain);

        public static void Speech_o_Gram_NL2(double[] speechRms, double[] speechMax, double[] speechMin, double[] speechThresh, double[] ac, double[] bc, int level, int limiting, int channels, int mic, int direction, double[] acOther, int noOfAids)
        {
            NoValue.Fill(speechRms);
            NoValue.Fill(speechMax);
            NoValue.Fill(speechMin);
            NoValue.Fill(speechThresh);
        }

        public static void TccCouplerGain_NL2(double[] gain, double[] ac, double[] bc, int level, int limiting, int channels, int direction, int mic, int target, int aidType, double[] acOther, int noOfAids, int tubing, int vent, int rear, int[] lineareFreq) => NoValue.Fill(gain);

        public static void getMPO_NL2(double[] mpo, int type, double[] ac, double[] bc, int channels, int limiting) => NoValue.Fill(mpo);

        public static void GetRECDh_indiv_NL2(double[] recd, int defValues, int dateOfBirth, int aidType, int tubing, int vent, int coupler, int fittingDepth) => NoValue.Fill(recd);

        public static void GetRECDt_indiv_NL2(double[] recd, int defValues, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth) => NoValue.Fill(recd);

        public static void GetRECDt_indiv9_NL2(double[] recd, int defValues, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth) => NoValue.Fill(recd);

        public static void GetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic) => NoValue.Fill(reur);

        public static void GetREURindiv9(double[] reur, int defValues, int dateOfBirth, int direction, int mic) => NoValue.Fill(reur);

        public static void GetREDDindiv(double[] redd, int defValues) => NoValue.Fill(redd);

        public static void GetREDDindiv9(double[] redd, int defValues) => NoValue.Fill(redd);
    }
}
