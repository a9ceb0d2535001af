/*
 * Lists the codes the native calls report through out parameters or return values; when Init,
 * StartBrowse or ResolveName reports anything but NoError, the wrapper throws an mDNSException
 * that carries the code.
 */
namespace CALDEZO.mDNS
{
    /// <summary>
    /// Native return values.
    /// </summary>
    public enum mStatus
    {
        /// <summary>
        /// The only positive value; since the wrapper compares only against NoError, Waiting also
        /// raises mDNSException.
        /// </summary>
        Waiting = 1,
        NoError = 0,
        /// <summary>
        /// Error codes fall by one from -65537 to -65567, then resume at -65787 for the connection
        /// and cache values.
        /// </summary>
        UnknownErr = -65537,
        NoSuchNameErr = -65538,
        NoMemoryErr = -65539,
        BadParamErr = -65540,
        BadReferenceErr = -65541,
        BadStateErr = -65542,
        BadFlagsErr = -65543,
        UnsupportedErr = -65544,
        NotInitializedErr = -65545,
        NoCache = -65546,
        AlreadyRegistered = -65547,
        NameConflict = -65548,
        Invalid = -65549,
        Firewall = -65550,
        Incompatible = -65551,
        BadInterfaceErr = -65552,
        Refused = -65553,
        NoSuchRecord = -65554,
        NoAuth = -65555,
        NoSuchKey = -65556,
        NATTraversal = -65557,
        DoubleNAT = -65558,
        BadTime = -65559,
        BadSig = -65560,
        BadKey = -65561,
        TransientErr = -65562,
        ServiceNotRunning = -65563,
        NATPortMappingUnsupported = -65564,
        NATPortMappingDisabled = -65565,
        NoRouter = -65566,
        PollingMode = -65567,
        ConnPending = -65787,
        ConnFailed = -65788,
        ConnEstablished = -65789,
        GrowCache = -65790,
        ConfigChanged = -65791,
        MemFree = -65792,
    }
}
