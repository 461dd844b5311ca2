using System;

namespace EvbeDex.ZallaLio.Remoting
{
    /// <summary>
    /// Weight added to a message's spam score for each SPF result. Only FAIL (30) and SOFTFAIL (10)
    /// add weight by default, so one FAIL alone reaches the default high spam weight of 30.
    /// </summary>
    [Serializable]
    public class SPF_SettingsData
    {
        /// <summary>
        /// enabled
        /// </summary>
        public bool enabled = true;

        /// <summary>
        /// weighting factor for a PASS result
        /// </summary>
        public int wtPass = 0;

        /// <summary>
        /// weighting factor for a FAIL result
        /// </summary>
        public int wtFail = 30;

        /// <summary>
        /// weighting factor for a SOFTFAIL result
        /// </summary>
        public int wtSoftFail = 10;
        
        /// <summary>
        /// weighting factor for a NEUTRAL result
        /// </summary>
        public int wtNeutral = 0;

        /// <summary>
        /// weighting factor for a NONE result
        /// </summary>
        public int wtNone = 0;

        /// <summary>
        /// weighting factor for a NO RECORD result
        /// </summary>
        public int wtNoRecord = 0;

        /// <summary>
        /// weighting factor for a SPF TempError
        /// </summary>
        public int wtTempError = 0;

        /// <summary>
        /// weighting factor for a SPF PermError
        /// </summary>
        public int wtPermError = 0;
        
        public SPF_SettingsData()
        { }
    }
}
